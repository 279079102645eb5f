/*
 * Shows a grid of rock volume statistics, one named child control per statistic, filled from the
 * view model's ResultStatistics collection. While the view is activated, the view model is bound
 * to the DataContext, its Title to the expander header, and a subscription to DataLoaded rebuilds
 * every child row each time that value changes to something other than zero. Each row gets a fresh
 * DumbStatsOneLineViewModel that wraps the entry found by its key string. A button handler exports
 * the whole view as a PNG image.
 */
#pragma warning disable 108 // Suppress CS0108 warning: Display inherited base class member name by using the new keyword.
using System;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using ZenmeTix.Extensions;
using System.Reactive.Linq;
using System.Windows.Controls;
using ZenmeTix.Volumetrics.Wpf.Views.Controls;
using ZenmeTix.Wpf;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    public partial class RockVolumeStatisticsView : RockVolumeStatisticsViewBase
    {
        /// <summary>
        /// Construction loads the XAML first and only then registers the activation block, so the
        /// named child controls referenced inside it already exist when activation runs.
        /// </summary>
        public RockVolumeStatisticsView()
        {
            InitializeComponent();
            // Everything registered here is added to the activation's disposables, so the bindings
            // and the DataLoaded subscription are torn down when the view deactivates and set up
            // again on the next activation.
            this.WhenActivated(disposables =>
            {
                // Pushing ViewModel into DataContext lets plain XAML bindings in the markup see
                // the same view model that the ReactiveUI bindings use; a new ViewModel instance
                // flows through to DataContext as well.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                // One-way only: the header text follows Title changes but edits to the TextBlock
                // never flow back to the view model.
                this.OneWayBind(ViewModel, vm => vm.Title, v => v.ExpanderTitle.Text).DisposeWith(disposables);
                // WhenAnyValue emits the current DataLoaded value as soon as it subscribes and
                // again on every change, and it emits only while ViewModel is non-null, so the
                // handler can dereference ViewModel without a null check.
                this.WhenAnyValue(x => x.ViewModel.DataLoaded).Subscribe((dataLoaded) =>
                {
                    // A zero value means there is nothing to show yet, so the rows keep whatever
                    // view models they already have; for example, the first emission of 0 at
                    // subscription is ignored, and a later change to 1 triggers the full rebuild
                    // below.
                    if (dataLoaded == 0) return;
                    // Each row is looked up by an exact string key using Equals on Key, so a key
                    // spelled or cased differently matches nothing; the lookup scans
                    // ResultStatistics from the start for every row, and every entry it passes
                    // before a match must have a non-null Key.
                    GrossRockVolume.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GrossRockVolume")));
                    GrossOilRockVolume.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GrossOilRockVolume")));
                    GrossGasRockVolume.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GrossGasRockVolume")));
                    NetRockVolume.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("NetRockVolume")));
                    NetOilRockVolume.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("NetOilRockVolume")));
                    NetGasRockVolume.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("NetGasRockVolume")));
                    // From here on some control names and keys differ, such as TotalOilPoreVolume
                    // reading "OilPoreVolume" and TotalSaturatedOilPoreVolume reading
                    // "OilSaturatedPoreVolume"; renaming a control does not change which entry it
                    // shows.
                    TotalPoreVolume.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("TotalPoreVolume")));
                    TotalOilPoreVolume.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("OilPoreVolume")));
                    TotalGasPoreVolume.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GasPoreVolume")));
                    TotalSaturatedPoreVolume.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("TotalSaturatedPoreVolume")));
                    TotalSaturatedOilPoreVolume.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("OilSaturatedPoreVolume")));
                    TotalSaturatedGasPoreVolume.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GasSaturatedPoreVolume")));
                    ProductiveArea.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("ProductiveArea")));
                    // Array, Average and Aggregate variants are separate entries with their own
                    // keys, and each is wired to its own control, rather than being derived from
                    // the single-value entry above it.
                    ProductiveAreaArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("ProductiveAreaArray")));
                    ProductiveAreaAverage.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("ProductiveAreaAverage")));
                    ClosedArea.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("ClosedArea")));
                    ClosedAreaArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("ClosedAreaArray")));
                    // The HC-prefixed controls read keys without that prefix, for example
                    // HCColumnHeight shows the "ColumnHeight" entry.
                    HCColumnHeight.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("ColumnHeight")));
                    HCColumnHeightArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("ColumnHeightArray")));
                    HCColumnHeightAggregate.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("ColumnHeightAggregate")));
                    // The PercentTrapFill controls read the "PercentFill" and "PercentFillArray"
                    // entries.
                    PercentTrapFill.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("PercentFill")));
                    PercentTrapFillArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("PercentFillArray")));
                    // Thickness controls drop the word in their keys: GrossIntervalThickness reads
                    // "GrossInterval" and GrossReservoirThickness reads "GrossReservoir".
                    GrossIntervalThickness.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GrossInterval")));
                    GrossIntervalThicknessArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GrossIntervalArray")));
                    GrossIntervalThicknessAggregate.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GrossIntervalAggregate")));
                    GrossReservoirThickness.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GrossReservoir")));
                    GrossReservoirThicknessArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GrossReservoirArray")));
                    GrossReservoirThicknessAggregate.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GrossReservoirAggregate")));
                    AverageNetThickness.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("AverageNetThickness")));
                    AverageNetThicknessArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("AverageNetThicknessArray")));
                    AverageNetThicknessAggregate.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("AverageNetThicknessAggregate")));
                    GrossPay.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GrossPay")));
                    GrossPayArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GrossPayArray")));
                    AvgGrossPay.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("AvgGrossPay")));
                    AvgGrossPayArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("AvgGrossPayArray")));
                    GrossPayAggregate.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GrossPayAggregate")));
                    AvgGrossPayAggregate.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("AvgGrossPayAggregate")));
                    GeometricCorrectionFactor.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GeometricCorrectionFactor")));
                    GeometricCorrectionFactorArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GeometricCorrectionFactorArray")));
                    NetToGross.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("NetToGross")));
                    NetToGrossArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("NetToGrossArray")));
                    NetToGrossAverage.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("NetToGrossAverage")));
                    CrossCheckNetPay.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("CrossCheckNetPay")));
                    // The AverageNetPay controls read "AvgNetPay", "NetPayArray" and
                    // "NetPayAggregate", so the average prefix appears only on the single-value
                    // key.
                    AverageNetPay.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("AvgNetPay")));
                    AverageNetPayArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("NetPayArray")));
                    AverageNetPayAggregate.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("NetPayAggregate")));
                    // These two controls read "NetReservoir" and "NetReservoirThickness" without
                    // the Average prefix their names carry.
                    AverageNetReservoir.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("NetReservoir")));
                    AverageNetReservoirThickness.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("NetReservoirThickness")));
                    CrestalDepth.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("CrestalDepth")));
                    CrestalDepthArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("CrestalDepthArray")));
                    MaximumSpillPoint.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("MaximumSpillPoint")));
                    MaximumSpillPointArray.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("MaximumSpillPointArray")));
                    // Single-value entries with no matching array variant in this view are wired
                    // here on their own.
                    NumberOfPayZones.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("NumberOfPayZones")));
                    OilProportion.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("OilProportion")));
                    GasOilContact.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GasOilContactArray")));
                    OilWaterContact.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("OilWaterContactArray")));
                    GasWaterContact.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GasWaterContactArray")));
                    GasOilContact.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GasOilContact")));
                    OilWaterContact.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("OilWaterContact")));
                    GasWaterContact.ViewModel = new DumbStatsOneLineViewModel(ViewModel.ResultStatistics.Find(x => x.Key.Equals("GasWaterContact")));
                }).DisposeWith(disposables);
            });
        }
        /// <summary>
        /// Handles a routed click event; the sender and event arguments are not used, and the image
        /// captured is always this entire statistics view rather than the clicked element.
        /// </summary>
        private void ScreenShot_Click(object sender, RoutedEventArgs e)
        {
            // UiHelpers renders the element passed in and writes it out as a PNG; passing this
            // means the header and every statistics row currently laid out are included.
            UiHelpers.SaveUIElementAsPng(this);
        }

    }
}
