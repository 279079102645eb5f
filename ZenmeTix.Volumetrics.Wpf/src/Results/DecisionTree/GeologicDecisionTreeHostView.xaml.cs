/*
 * Shows a decision-tree results screen. On each activation it builds a view model from the given
 * results view model, binds the tree and three-arm child views to it, and fills the threshold
 * labels using the prospect's equivalent-unit abbreviation. A combobox drives the selected result,
 * and each change of selection shows or hides the zone threshold message. Outcome data is loaded
 * through the view model's LoadData command.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.DecisionTree
{
    /// <summary>
    /// Interaction logic for GeologicDecisionTreeHostView.xaml
    /// </summary>
    public partial class GeologicDecisionTreeHostView : GeologicDecisionTreeHostViewBase
    {
        public GeologicDecisionTreeHostView(ResultsViewModel resultsVM)
        {
            InitializeComponent();
            
            this.WhenActivated(disposables =>
            {
                // Runs inside WhenActivated, so every activation replaces the view model with a
                // new one.
                this.ViewModel = new GeologicDecisionTreeHostViewModel(resultsVM);
                // Shows three-arm values with one decimal place, e.g. 1234.56 becomes "1,234.6"
                // under en-US culture.
                ThreeArm.InstanceToViewConversion = (x => x.ToString("N1"));
                EquivUnitsLabel.Text = ViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv;

                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DecisionTree, v => v.DecisionTree.ViewModel);
                this.OneWayBind(ViewModel, vm => vm.ThreeArmViewModel, v => v.ThreeArm.ViewModel);

                // If Prospect is null, the null-conditional plus "?? false" falls to the "not
                // applied" text.
                if (ViewModel.Prospect?.Config.ProspectThreshold.IsActive ?? false)
                {
                    ProspectMCFS_Message.Text = "Prospect Threshold = " + ViewModel.Prospect?.Config.ProspectThreshold.MMBOE_Limit.ToString() + " " +
                        ViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv;
                }
                else
                {
                    ProspectMCFS_Message.Text = "Prospect Threshold not applied";
                }

                // Control zone threshold visibility
                this.WhenAnyValue(x => x.ViewModel.SelectedResult).Subscribe(_ =>
                {
                    // A null selection leaves the zone message as it was.
                    if (ViewModel.SelectedResult == null) { return; }
                    if (ViewModel.SelectedResult.Type == ResultsSelectionType.Zone)
                    {
                        ZoneMCFS_Message.Visibility = System.Windows.Visibility.Visible;
                        // Looks up the zone by the selected result's Guid in the prospect's Zones
                        // collection.
                        var z = ViewModel.Prospect.Data.Zones[ViewModel.SelectedResult.Guid];
                        if (z.ZoneThreshold.IsActive)
                        {
                            ZoneMCFS_Message.Text = "Zone Threshold = " + z.ZoneThreshold.MMBOE_Limit.ToString() + " " + ViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv;
                        }
                        else
                        {
                            ZoneMCFS_Message.Text = "Zone Threshold not applied";
                        }
                    }
                    else
                    {
                        ZoneMCFS_Message.Visibility = System.Windows.Visibility.Collapsed;
                    }
                });

                // Setup outcomes combobox
                this.OneWayBind(ViewModel, vm => vm.ResultSelectionItems, v => v.ResultsSelector.ItemsSource).DisposeWith(disposables);
                // This is a two-way binding, so a combobox choice sets SelectedResult and fires
                // the visibility subscription above.
                this.Bind(ViewModel, vm => vm.SelectedResult, v => v.ResultsSelector.SelectedItem).DisposeWith(disposables);

                // Obtain distribution of results values
                this.WhenAnyValue(x => x.ViewModel.LoadData)
                    .SelectMany(async x => { return (await x.CanExecute.Any()) ? x.Execute() : Observable.Empty<System.Collections.Generic.IEnumerable<DecisionTreeOutcomeViewModel>>(); })
                    .Subscribe();
            });
        }

        private void ScreenShot_Click(object sender, RoutedEventArgs e)
        {
            // Saves this whole control as a PNG through the shared helper.
            UiHelpers.SaveUIElementAsPng((System.Windows.Controls.UserControl)this);
        }
    }
}
