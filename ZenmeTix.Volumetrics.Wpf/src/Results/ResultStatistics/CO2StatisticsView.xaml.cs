/*
 * Code-behind for a WPF view that shows CO2-related result statistics for one zone. While the view
 * is active, it binds its DataContext and expander title to the view model and watches DataLoaded.
 * Once DataLoaded is non-zero, it looks up each statistic by string key in
 * ViewModel.ResultStatistics and gives the matching named control a new DumbStatsOneLineViewModel.
 * All subscriptions are registered with the activation disposables, so they end when the view
 * deactivates. A click handler exports the view as a PNG image.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    /// <summary>
    /// Interaction logic for <see cref="CO2StatisticsView.xaml"/>
    /// </summary>
    public partial class CO2StatisticsView : CO2StatisticsViewBase
    {
        /// <summary>
        /// Create an instance
        /// </summary>
        public CO2StatisticsView()
        {
            // InitializeComponent must run first so that the named controls from the XAML, such as
            // CO2Porosity, exist before the subscription below assigns their view models.
            InitializeComponent();

            // This callback runs on every activation, and everything added to disposables is torn
            // down on deactivation, so bindings are rebuilt rather than stacked when the view is
            // shown again.
            this.WhenActivated(disposables =>
            {
                // Bind ViewModel to View
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);
                // This binding is one-way: changes to Title update ExpanderTitle.Text, but edits
                // to the text never flow back to the view model.
                this.OneWayBind(ViewModel, vm => vm.Title, v => v.ExpanderTitle.Text)
                    .DisposeWith(disposables);

                // WhenAnyValue emits the current value on subscription and again on each change.
                // If data is already loaded at activation, the controls are filled at once, and
                // every later non-zero value replaces all of the statistic view models with new
                // instances.
                this.WhenAnyValue(x => x.ViewModel.DataLoaded)
                    .Subscribe(dataLoaded =>
                    {
                        // Data not loaded yet...
                        if (dataLoaded == 0) return;

                        // Data is loaded, populate controls' VMs on a zone-by-zone basis

                        // Resolve the zone
                        var zone = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones[ViewModel.ZoneGuid];

                        //
                        // Populate the view
                        //

                        // Column 1
                        CO2Porosity.ViewModel = new Controls.DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics.Find(x => x.Key.Equals("CO2Porosity")));

                        // Every block follows the same pattern. Find returns the first element
                        // whose Key equals the literal exactly (case-sensitive), so the literal
                        // must match the key used by whatever fills ResultStatistics. The control
                        // sharing that name is only a convention, and nothing checks it.
                        CO2Density.ViewModel = new Controls.DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics.Find(x => x.Key.Equals("CO2Density")));

                        // Because Equals is called on each element's Key, every element in
                        // ResultStatistics must have a non-null Key for these lookups to run.
                        StorageEfficiency.ViewModel = new Controls.DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics.Find(x => x.Key.Equals("StorageEfficiency")));

                        MicroscopicDisplacementEfficiency.ViewModel = new Controls.DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics.Find(x => x.Key.Equals("MicroscopicDisplacementEfficiency")));

                        VolumetricAndDisplacementEfficiency.ViewModel = new Controls.DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics.Find(x => x.Key.Equals("VolumetricAndDisplacementEfficiency")));

                        VerticalDisplacementEfficiency.ViewModel = new Controls.DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics.Find(x => x.Key.Equals("VerticalDisplacementEfficiency")));

                        HorizontalDisplacementEfficiency.ViewModel = new Controls.DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics.Find(x => x.Key.Equals("HorizontalDisplacementEfficiency")));

                        // If no element has a matching key, Find's default result is what this
                        // constructor receives, so the control gets no statistic from the list.
                        Accessibility.ViewModel = new Controls.DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics.Find(x => x.Key.Equals("Accessibility")));

                        CO2CompressibilityFactor.ViewModel = new Controls.DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics.Find(x => x.Key.Equals("CO2CompressibilityFactor")));

                        OriginalGasCompressibilityFactor.ViewModel = new Controls.DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics.Find(x => x.Key.Equals("OriginalGasCompressibilityFactor")));

                        FinalGasSaturation.ViewModel = new Controls.DumbStatsOneLineViewModel(
                            ViewModel.ResultStatistics.Find(x => x.Key.Equals("FinalGasSaturation")));

                        // The list is searched again from the start for each key, so a duplicate
                        // key always resolves to its first occurrence.
                        WaterCompressibility.ViewModel = new Controls.DumbStatsOneLineViewModel(
                        ViewModel.ResultStatistics.Find(x => x.Key.Equals("WaterCompressibility")));

                        BulkRockCompressibility.ViewModel = new Controls.DumbStatsOneLineViewModel(
                        ViewModel.ResultStatistics.Find(x => x.Key.Equals("BulkRockCompressibility")));

                        PoreCompressibility.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("PoreCompressibility")));

                        InitialReservoirPressure.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("InitialReservoirPressure")));

                        FinalReservoirPressure.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("FinalReservoirPressure")));

                        FinalWaterSaturation.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("FinalWaterSaturation")));

                        InitialOilSaturation.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("InitialOilSaturation")));

                        OilSwellingFactor.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("OilSwellingFactor")));

                        IncrementalOilRecoveryEfficiency.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("IncrementalOilRecoveryEfficiency")));

                        // Adding a new statistic to the view takes three matching changes: a named
                        // control in the XAML, a key in ResultStatistics, and one more block like
                        // these.
                        FinalBrineCO2Concentration.ViewModel = new Controls.DumbStatsOneLineViewModel(
                        ViewModel.ResultStatistics.Find(x => x.Key.Equals("FinalBrineCO2Concentration")));

                        FinalOilCO2Concentration.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("FinalOilCO2Concentration")));

                        FinalCO2Saturation.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("FinalCO2Saturation")));

                        FinalOilSaturation.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("FinalOilSaturation")));

                        CO2TrappedInPores.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("CO2TrappedInPores")));

                        CO2DissolvedInOil.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("CO2DissolvedInOil")));

                        CO2DissolvedInBrine.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("CO2DissolvedInBrine")));

                        TotalTrappedAndDissolvedCO2.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("TotalTrappedAndDissolvedCO2")));

                        // This is the last assignment. The controls are filled one by one within a
                        // single emission, so a failing lookup here leaves the earlier controls
                        // updated and the later ones unchanged.
                        CO2StorageYield.ViewModel = new Controls.DumbStatsOneLineViewModel(
                         ViewModel.ResultStatistics.Find(x => x.Key.Equals("CO2StorageYield")));
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Handler for the screenshot click. Sender and event arguments are not used, so it behaves
        /// the same whichever element raised the event.
        /// </summary>
        private void ScreenShot_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The extension is called on the view itself, so the image covers this whole
            // statistics view and not only the control that was clicked.
            this.SaveUIElementAsPng();
        }
    }
}
