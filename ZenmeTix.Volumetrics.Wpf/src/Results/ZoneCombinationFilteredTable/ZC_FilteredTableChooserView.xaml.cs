/*
 * Lets the user pick which zone-combination filtered table to show, and shows it in a nested view.
 * On activation the control builds its own chooser view model from the results view model passed
 * in. It then binds combo boxes to that view model's selection properties. The nested view's view
 * model follows the chooser's filtered table view model. Bindings and subscriptions are tied to
 * the activation's disposables and are released on deactivation. SetResult runs only after all of
 * them are in place.
 */
using ZenmeTix.Extensions;
using MathNet.Numerics;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationFilteredTable
{
    /// <summary>
    /// Interaction logic for ZC_FilteredTableChooserView.xaml
    /// </summary>
    public partial class ZC_FilteredTableChooserView : ZC_FilteredTableChooserViewBase
    {

        #region Constructors

        public ZC_FilteredTableChooserView(ResultsViewModel resultsViewModel)
        {
            InitializeComponent();

            // Everything below runs on each activation, so a new chooser view model is built every
            // time the control is activated.
            this.WhenActivated(disposables =>
            {
                /* Handle bindings chooser things first */
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // The DataContext subscription above is set up first so that it also picks up this
                // assignment.
                ViewModel = new ZC_FilteredTableChooserViewModel(resultsViewModel);

                // WhereNotNull keeps a null filtered table view model from clearing the hosted
                // view.
                this.WhenAnyValue(x => x.ViewModel.ZC_FilteredTableVM)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        ResultsVMVH.ViewModel = ViewModel.ZC_FilteredTableVM;
                    })
                    .DisposeWith(disposables);


                this.OneWayBind(ViewModel, vm => vm.ResultSelectionItems, v => v.ResultsSelector.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.SelectedResult, v => v.ResultsSelector.SelectedItem)
                    .DisposeWith(disposables);


                this.OneWayBind(ViewModel, vm => vm.ResultTypeItems, v => v.ResultsTypeSelector.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.SelectedResultType, v => v.ResultsTypeSelector.SelectedItem)
                    .DisposeWith(disposables);


                this.OneWayBind(ViewModel, vm => vm.GeologicOrCommerciaItems, v => v.GeologicOrCommercialSelector.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.SelectedCommerciality, v => v.GeologicOrCommercialSelector.SelectedItem)
                    .DisposeWith(disposables);

                // When the prospect threshold is inactive, the geologic/commercial selector is
                // collapsed.
                this.OneWayBind(ViewModel, vm => vm.ResultsViewModel.Prospect.Config.ProspectThreshold.IsActive,
                                v => v.GeologicOrCommercialSelector.Visibility, (a) => a ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);


                this.WhenAnyValue(x => x.CumulativeOrEveryCombinationSelector.SelectedItem)
                    .Subscribe(_ =>
                    {
                        // A Tag of "ZoneCombinations" selects Every, and any other Tag selects
                        // Cumulative. The selected item is expected to be a ComboBoxItem that has
                        // a Tag.
                        ViewModel.SelectedCumulativeOrEveryCombination = (((ComboBoxItem)CumulativeOrEveryCombinationSelector.SelectedItem).Tag.ToString() == "ZoneCombinations") ?
                                                                          CumulativeOrEveryCombination.Every :
                                                                          CumulativeOrEveryCombination.Cumulative;

                        // The currently selected entry is hidden so the dropdown offers only the
                        // other choices. All other entries are made visible again.
                        foreach (ComboBoxItem item in CumulativeOrEveryCombinationSelector.Items)
                        {
                            if (item.IsSelected)
                            {
                                item.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                item.Visibility = Visibility.Visible;
                            }
                        }
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.PercentileWindowSelector.SelectedIndex)
                    .Subscribe(_ =>
                    {
                        // SelectedIndex counts from zero while the window counts from one. For
                        // example, index 0 gives 1 and index 2 gives 3.
                        ViewModel.SelectedPercentileWindow = 1 + PercentileWindowSelector.SelectedIndex;
                        foreach (ComboBoxItem item in PercentileWindowSelector.Items)
                        {
                            if (item.IsSelected)
                            {
                                item.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                item.Visibility = Visibility.Visible;
                            }
                        }
                    })
                    .DisposeWith(disposables);

                // This is called last so that every binding and subscription above is already
                // listening when the result is set.
                ViewModel.SetResult();
            });
        }

        #endregion
    }

    /// <summary>
    /// Fixes ReactiveUserControl to the chooser view model so that the view has a non-generic base
    /// class.
    /// </summary>
    public class ZC_FilteredTableChooserViewBase : ReactiveUserControl<ZC_FilteredTableChooserViewModel> { }
}
