/*
 * Shows one zone's yield statistics as a set of one-line statistic rows. While the control is
 * active, it makes its view model the DataContext and binds the expander title. Each time the view
 * model's DataLoaded value turns nonzero, it looks up named entries in ResultStatistics and gives
 * each row control a new view model wrapping one entry. All bindings and the subscription are
 * disposed when the control deactivates, and a button handler saves the rendered control as a PNG.
 */
using System;
using System.Windows;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Views.Controls;
using ZenmeTix.Wpf;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    /// <summary>
    /// Gives the partial view a closed, non-generic ReactiveUserControl base that the XAML root
    /// element can name as its type.
    /// </summary>
    public class YieldStatisticsViewBase : ReactiveUserControl<YieldStatisticsViewModel> { }

    /// <summary>
    /// Interaction logic for YieldStatisticsView.xaml
    /// </summary>
    public partial class YieldStatisticsView
    {
        public YieldStatisticsView()
        {
            // Creates the named child controls that the subscription below assigns view models to,
            // so it must run before any activation logic.
            InitializeComponent();

            // Runs on every activation, and everything added to disposables is torn down on
            // deactivation, so subscriptions do not pile up when the view is shown again.
            this.WhenActivated(disposables =>
            {
                // Keeps DataContext equal to ViewModel, so plain XAML Binding expressions resolve
                // against the same object the typed bindings use.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                        vm => vm.Title,
                        v => v.ExpanderTitle.Text)
                    .DisposeWith(disposables);

                // WhenAnyValue emits the current value at once and again on every change, so each
                // nonzero value, such as a change from 1 to 2, rebuilds every row's view model.
                this.WhenAnyValue(x => x.ViewModel.DataLoaded)
                    .Subscribe(dataLoaded =>
                    {
                        if (dataLoaded == 0) return; // If not loaded, return.

                        var zone = ZenmeTixApp.GetCurrent<Volumetrics.App>()
                            .Prospects.Active.Data.Zones
                            [ViewModel.ZoneGuid];

                        // Each row receives the first statistic whose Key exactly equals the given
                        // string; if no entry matches, Find yields the element type's default
                        // value, and that is what the row's view model is built from.
                        RecoverableOilYield.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("OilRecoverable")));
                        // Row names do not always match statistic keys: this density row reads the
                        // "OilInPlace" entry.
                        OilInPlaceResourceDensity.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("OilInPlace")));
                        RecoverableGasYield.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("GasRecoverable")));
                        GasInPlaceResourceDensity.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("GasInPlace")));
                        Porosity.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("ReservoirPorosity")));
                        HCSaturation.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("ReservoirHCSaturation")));
                        WaterSaturation.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("ReservoirWaterSaturation")));
                        // The oil formation factor row reads the "FormationVolumeFactor" entry.
                        OilFormationFactor.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("FormationVolumeFactor")));
                        OilRecoveryEfficiency.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("OilRecoveryEfficiency")));
                        GasExpansionFactor.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("GasExpansionFactor")));
                        GasRecoveryEfficiency.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("GasRecoveryEfficiency")));
                        SurfaceLossFuelFlared.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("SurfaceLossFuelFlared")));
                        // The non-hydrocarbon surface loss row reads the "SurfaceLossInerts"
                        // entry.
                        SurfaceLossNonHC.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("SurfaceLossInerts")));
                        SolutionGasGOR.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("SolutionGasGOR")));
                        SolutionGasRecoveryEfficiency.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("SolutionGasRecoveryEfficiency")));
                        CondensateFromSolutionGas.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("CondensateFromSolutionGas")));
                        SolutionGasShrinkage.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("SolutionGasShrinkage")));
                        // The free-gas condensate row reads the "CondensateYield" entry, while the
                        // solution-gas row above reads "CondensateFromSolutionGas".
                        CondensateFromFreeGas.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("CondensateYield")));
                        CondensateRecoveryEfficiency.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("CondensateRecoveryEfficiency")));
                        FreeGasShrinkage.ViewModel = new DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics
                                .Find(x => x.Key.Equals("FreeGasShrinkage")));
                    })
                    .DisposeWith(disposables);

            });
        }

        private void ScreenShot_Click(object sender, RoutedEventArgs e)
        {
            // Passes this whole control, so the image covers the expander and all statistic rows,
            // not only the button's region.
            UiHelpers.SaveUIElementAsPng(this);
        }
    }
}
