/*
 * Code-behind for a view that shows resource statistics as a grid of one-line child controls. On
 * activation it mirrors the view model into DataContext, binds the expander title, and subscribes
 * to two view model properties. Each nonzero DataLoaded value rebuilds every child view model by
 * looking up its statistic key in ResultStatistics. The product triple decides which of the CO2
 * and oil-and-gas panels are visible. All subscriptions are tied to the activation scope, so they
 * are disposed when the view deactivates.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using ZenmeTix.Volumetrics.Wpf.Views.Controls;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    public partial class ResourceStatisticsView : ResourceStatisticsViewBase
    {
        public ResourceStatisticsView()
        {
            // Must run before the activation block, because the handlers below use the named
            // controls that InitializeComponent creates from the XAML.
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // Copying the view model into DataContext lets plain XAML bindings in the markup
                // resolve against the same object the reactive bindings use.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Title, v => v.ExpanderTitle.Text)
                    .DisposeWith(disposables);
                // The chained WhenAnyValue also fires when ViewModel itself is replaced, so a new
                // view model's current DataLoaded value is handled straight away.
                this.WhenAnyValue(x => x.ViewModel.DataLoaded)
                    .Subscribe(dataLoaded =>
                    {
                        // Zero means no results yet. Returning early leaves the child controls
                        // with their previous view models instead of building them from an empty
                        // list.
                        if (dataLoaded == 0) return;
                        // Each row wraps the entry found by exact key match. Each nonzero
                        // DataLoaded value builds new instances, so rows never keep stale data
                        // from an earlier load. Renaming a key on the producing side silently
                        // breaks only the matching row.
                        OilInPlace.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("InPlaceOilEUR")));
                        SolutionGasInPlace.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("InPlaceSolutionGasEUR")));
                        CondensatefromSolutionGasInPlace.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("InPlaceCondensateFromSolutionGasEUR")));
                        RawGasInPlace.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("InPlaceGasRawEUR")));
                        CondensatefromRawGasInPlace.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("InPlaceCondensateFromRawGasEUR")));
                        RecoverableOil.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("OilEUR")));
                        RawSolutionGasfromOil.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("RecoverableRawSolutionGas")));
                        CondensatefromRawSolutionGas.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("CondensateFromSolutionGasCalculated")));
                        SalesSolutionGasfromOil.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("SolutionGasSalesCalculated")));
                        RawNonAssociatedGas.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("RecoverableRawGasEUR")));
                        SalesNonAssociatedGas.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("RecoverableSalesGas")));
                        CondensatefromRawGas.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("CondensateFromRawGasCalculated")));
                        TotalOil.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("OilEUR2")));
                        Condensate.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("TotalCondensate")));
                        OilandCondensate.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("TotalLiquids")));
                        SalesGas.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("TotalGas")));
                        // The two equivalent totals (oil here, gas below) are the only rows given
                        // an explicit background colour through the initializer.
                        OilEquivalent.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("OilEquivalentEUR"))) { BackgroundColorHex = "#d0e4f2" };
                        InPlaceOilEquivalent.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("InPlaceOilEquivalent")));
                        GasEquivalent.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GasEquivalentEUR"))) { BackgroundColorHex = "#d0e4f2" };
                        InPlaceGasEquivalent.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("InPlaceGasEquivalent")));
                        OilEquivByArea.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("OilEquivalentByArea")));
                        GasEquivByArea.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GasEquivalentByArea")));
                        LiquidsByArea.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("TotalLiquidsByArea")));
                        GasByArea.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("TotalGasByArea")));
                        GasInPlaceByArea.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("InPlaceGasEURByArea")));
                        OilInPlaceByArea.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("InPlaceOilEURByArea")));
                        // Only the oil-equivalent-by-area row is checked; its Statistics being
                        // null hides the whole per-area panel, including the gas, liquids and
                        // in-place by-area rows. Those rows are still assigned above either way.
                        if (OilEquivByArea.ViewModel.Statistics == null)
                        {
                            ResourcePerAreaUnitPanel.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            ResourcePerAreaUnitPanel.Visibility = Visibility.Visible;
                        }

                        // The CO2 rows are always rebuilt. Whether they are shown is decided
                        // separately by the product triple subscription below.
                        CO2StorageCapacity.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("CO2StorageCapacity")));
                        CO2StorageCapacityGas.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("CO2StorageCapacityGas")));
                        CO2StorageCapacityByArea.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("CO2StorageCapacityByArea")));
                        CO2StorageCapacityGasByArea.ViewModel =
                            new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("CO2StorageCapacityGasByArea")));
                    })
                    .DisposeWith(disposables);
                // Runs independently of DataLoaded, so panel visibility can change without any
                // statistics being loaded. As with DataLoaded, it also re-evaluates whenever
                // ViewModel is replaced.
                this.WhenAnyValue(x=>x.ViewModel.ProductsThruple)
                    .Subscribe(p =>
                    {
                        // Item3 alone controls the CO2 panel.
                        if (p.Item3)
                        {
                            CO2Panel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            CO2Panel.Visibility = Visibility.Collapsed;
                        }

                        // Either Item1 or Item2 shows the oil-and-gas panel. For example, (false,
                        // true, false) shows oil and gas and collapses CO2, and (false, false,
                        // true) shows only CO2.
                        if (p.Item2 || p.Item1)
                        {
                            OilAndGasPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            OilAndGasPanel.Visibility = Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Click handler wired from the XAML. It saves the whole view as a PNG through the shared
        /// helper.
        /// </summary>
        private void ScreenShot_Click(object sender, RoutedEventArgs e)
        {
            // Passes this view as the element to capture. The three remaining arguments are left
            // null, so the helper works from its own handling of null for them.
            UiHelpers.SaveUIElementAsPng(this, null, null, null);
        }
    }
}
