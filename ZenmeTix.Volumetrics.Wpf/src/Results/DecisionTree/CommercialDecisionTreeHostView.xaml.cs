/*
 * Hosts the commercial decision tree and three-arm views for a results page and fills in the
 * prospect and zone threshold labels. Each time the control is activated it builds a fresh view
 * model from the given results view model, binds the child controls and result selector to it, and
 * triggers its LoadData command. All bindings and subscriptions are tied to the activation's
 * disposables, so they are released on deactivation.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.DecisionTree
{
    public class CommercialDecisionTreeHostViewBase : ReactiveUserControl<CommercialDecisionTreeHostViewModel>
    {
    }

    public partial class CommercialDecisionTreeHostView
    {
        public CommercialDecisionTreeHostView( ResultsViewModel resultsVM )
        {
            InitializeComponent();

            this.WhenActivated( ( CompositeDisposable disposables ) =>
            {
                // A new view model is created on every activation, so state from an earlier
                // activation is not carried over.
                this.ViewModel = new CommercialDecisionTreeHostViewModel( resultsVM );

                // Three-arm values are shown with one decimal place, e.g. 12.345 becomes "12.3".
                ThreeArm.InstanceToViewConversion = x => x.ToString( "N1" );
                EquivUnitsLabel.Text = this.ViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv;
                // DataContext follows the view model so that plain XAML bindings resolve against
                // it.
                this.WhenAnyValue( v => v.ViewModel ).BindTo( this, v => v.DataContext ).DisposeWith( disposables );
                this.OneWayBind( this.ViewModel, vm => vm.DecisionTree, v => v.DecisionTree.ViewModel ).DisposeWith( disposables );
                this.OneWayBind( this.ViewModel, vm => vm.ThreeArmViewModel, v => v.ThreeArm.ViewModel ).DisposeWith( disposables );

                if(ViewModel.Prospect.Config.ProspectThreshold.IsActive)
                    ProspectMCFS_Message.Text = $"Prospect Threshold = {ViewModel.Prospect?.Config.ProspectThreshold.MMBOE_Limit} " + ViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv;
                else
                    ProspectMCFS_Message.Text = "Prospect Threshold not applied";

                // Reacts to every change of the selected result, including changes made through
                // the selector bound below.
                this.WhenAnyValue( x => x.ViewModel.SelectedResult )
                    .Subscribe( _ =>
                    {
                        // With no selection the zone message keeps whatever text and visibility it
                        // last had.
                        if( this.ViewModel.SelectedResult == null )
                            return;

                        if( this.ViewModel.SelectedResult.Type == ResultsSelectionType.Zone )
                        {
                            ZoneMCFS_Message.Visibility = Visibility.Visible;

                            // The selected item's Guid is the key into the prospect's zone
                            // collection.
                            var zone = ViewModel.Prospect.Data.Zones[ ViewModel.SelectedResult.Guid ];

                            if( zone.ZoneThreshold.IsActive )
                                ZoneMCFS_Message.Text = "Zone Threshold = " + zone.ZoneThreshold.MMBOE_Limit.ToString() + " " + ViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv;
                            else
                                ZoneMCFS_Message.Text = "Zone Threshold not applied";
                        }
                        else
                            ZoneMCFS_Message.Visibility = Visibility.Collapsed;
                    } ).DisposeWith( disposables );
                this.OneWayBind( this.ViewModel, vm => vm.ResultSelectionItems, v => v.ResultsSelector.ItemsSource ).DisposeWith( disposables );

                // Two-way binding, so picking an entry in the selector updates SelectedResult and
                // fires the subscription above.
                this.Bind( this.ViewModel, vm => vm.SelectedResult, v => v.ResultsSelector.SelectedItem ).DisposeWith( disposables );

                //Wait until I end so this eventually resolves to non-null, then execute myself
                this.WhenAnyValue( x => x.ViewModel.LoadData )
                    .SelectMany( async x =>
                    {
                        // Waits for the first CanExecute notification; an empty sequence of the
                        // same element type is returned otherwise, so both branches yield one
                        // type.
                        if( await x.CanExecute.Any() )
                            return x.Execute();
                        else
                            return Observable.Empty<System.Collections.Generic.IEnumerable<DecisionTreeOutcomeViewModel>>();
                    } )
                    .Subscribe().DisposeWith( disposables );
            } );
        }

        /// <summary>
        /// Saves the whole control, not just the tree, as a PNG.
        /// </summary>
        private void ScreenShot_Click( object sender, RoutedEventArgs e ) => UiHelpers.SaveUIElementAsPng( this );
    }
}
