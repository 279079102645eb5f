/*
 * Builds the tornado charts for one prospect's results, with one set of charts for each active
 * zone. The constructor takes the prospect's trial results and keeps the successful ones. For each
 * active zone it picks that zone's ZoneResult out of every kept trial, and GetZoneCharts turns
 * those results into twelve TornadoChartViewModel instances through the private chart builders.
 * Each builder gathers one value per trial for a parent quantity and its driver quantities,
 * reduces each list with GetStatistics, and wraps the results in TornadoBar objects. It then uses
 * the zone's products, volume method or used properties to decide which bars appear and whether
 * the chart is active. After all zones are built, the EUR, NRV, yield and in-place charts get an
 * x-axis range shared across zones, and SetUnits must run before any builder because the axis
 * titles read its strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using ReactiveUI.Legacy;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Charting;
using System.Windows.Media;
using RandomColorGenerator;
using static RandomColorGenerator.RandomColor;
using CO2InjectionStorageMethod = ZenmeTix.Volumetrics.Models.Options.ProductTypes.CO2InjectionStorageMethod;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    /// <summary>
    /// Holds two observable lists that a view binds to: the per-zone chart sets and their host view
    /// models. All chart building happens in the constructor. No other member of this class
    /// refreshes these lists, so new results mean constructing a new instance.
    /// </summary>
    public class TornadoChartsViewModel : ReactiveObject
    {

        #region Private Properties

        /// <summary>
        /// Unit strings copied from the prospect's unit settings by SetUnits. They are empty until
        /// SetUnits runs, so a builder called before it would produce axis titles with blank units.
        /// </summary>
        private string GasProductUnit       = "";
        private string OilProductUnit       = "";
        private string EURAbbreviation      = "";
        private string OilEquivUnit         = "";
        private string GasEquivUnit         = "";
        private string OilTotalUnit         = "";
        private string GasTotalUnit         = "";
        /// <summary>
        /// The fields ending in Str, plus CO2Unit and CO2StorageYieldUnit, are built by SetUnits as
        /// a leading space plus a parenthesised unit, such as " (%)". They can therefore be
        /// appended directly after a title word with no extra spacing.
        /// </summary>
        private string GasProductStr        = "";
        private string OilProductStr        = "";
        private string PercentStr           = "";
        private string AreaStr              = "";
        private string DepthStr             = "";
        private string VolumeStr            = "";
        private string GasYieldStr          = "";
        private string OilYieldStr          = "";
        private string CO2Unit              = "";
        private string CO2StorageYieldUnit  = "";

        /// <summary>
        /// One host view model per entry of ZoneChartsList, added in the same order at the end of
        /// the constructor. Change tracking is switched on at creation.
        /// </summary>
        private ReactiveList<ZoneTornadoesViewHostViewModel> _ZoneTornadoesViewHostViewModels = new ReactiveList<ZoneTornadoesViewHostViewModel> { ChangeTrackingEnabled = true };

        /// <summary>
        /// One ZoneAndTornadoCharts per active zone, in the order Prospect.Data.Zones yields the
        /// active zones. Its charts have their shared axis ranges applied in the constructor before
        /// the host view models are created.
        /// </summary>
        private ReactiveList<ZoneAndTornadoCharts> _ZoneChartsList = new ReactiveList<ZoneAndTornadoCharts> { ChangeTrackingEnabled = true };

        #endregion Private Properties

        

        /// <summary>
        /// Runs the whole pipeline once: load units, select trials, build charts per zone, apply
        /// shared axis ranges, then wrap each zone for display. The order matters because every
        /// later step reads state set by an earlier one.
        /// </summary>
        public TornadoChartsViewModel(ResultsViewModel resultsViewModel)
        {
            // Prospect must be set first, because SetUnits reads Prospect.Config and GetEURChart
            // reads the prospect's equivalent-resource setting.
            Prospect = resultsViewModel.Prospect;
            // Unit strings are loaded before any chart is built, because every builder copies them
            // into its axis title when it runs.
            SetUnits();
            // The first record returned by GetTrialData is dropped with Skip(1), and the rest are
            // sorted by HCEquivalentEUR from largest to smallest. Every zone's result list is
            // projected from this one ordered list, so position i in each zone's list comes from
            // the same trial.
            var ProspectTrialResults = resultsViewModel.UnfilteredTrialDataStorage.GetTrialData<IProspect, IProspectResult>(resultsViewModel.Prospect, x => x.Results).Skip(1).OrderByDescending(r => r.Resources.HCEquivalentEUR).ToList();
            // Keeps trials whose geologic outcome is successful and whose notes do not contain
            // "LocFail". When Notes is null, the null-conditional call gives a null bool?, and
            // comparing that with false is false, so trials with null notes are dropped as well.
            var ProspectSuccessResults = ProspectTrialResults.Where(x => x.GeologicOutcome.IsSuccessful && x.GeologicOutcome.Notes?.Contains("LocFail") == false).ToList();
            // The list is cleared before it is refilled, so zone chart sets are never appended on
            // top of earlier entries.
            ZoneChartsList.Clear();
            // Only zones with IsActive true get charts. Inactive zones are absent from both public
            // lists, so the list index does not match the zone's position in Prospect.Data.Zones.
            foreach (var zone in Prospect.Data.Zones.Where(i => i.IsActive == true))
            {
                // Looks up each kept trial's result for this zone by its Uid, then casts each
                // entry with as. Any entry that is not a ZoneResult becomes null, and every
                // builder drops nulls with a Where filter before gathering values.
                var results = ProspectSuccessResults.Select(y => y.ZoneResults[zone.Uid]).ToList().ConvertAll(izr => izr as ZoneResult);
                // The zone is cast with as. A zone that is not a Zone instance would reach
                // GetZoneCharts as null.
                ZoneChartsList.Add(GetZoneCharts(zone as Zone, results));
            }
            
            // Minimums start at a large sentinel and maximums at zero, so the first chart compared
            // always replaces both. If there are no active zones, the loops below never run and no
            // chart is touched.
            double MinEUR = 999999999999; double MaxEUR = 0;
            double MinNRV = 999999999999; double MaxNRV = 0;
            double MinOilIP = 999999999999; double MaxOilIP = 0;
            double MinGasIP = 999999999999; double MaxGasIP = 0;
            double MinOilYield = 999999999999; double MaxOilYield = 0;
            double MinGasYield = 999999999999; double MaxGasYield = 0;

            // Collects, across all zones, the largest absolute Pvalue of each parent's high-side
            // item and the smallest absolute Pvalue of each parent's low-side item, separately for
            // six chart kinds. The CO2 charts take no part in this shared range.
            foreach (var charts in ZoneChartsList)
            {
                // Math.Abs is applied before comparing, so a negative Pvalue takes part through
                // its magnitude. For example, a high side of -300 counts as 300.
                if (Math.Abs(charts.EURChart.ParentHighSideBarItem.Pvalue) > MaxEUR) { MaxEUR = Math.Abs(charts.EURChart.ParentHighSideBarItem.Pvalue); }
                if (Math.Abs(charts.EURChart.ParentLowSideBarItem.Pvalue) < MinEUR) { MinEUR = Math.Abs(charts.EURChart.ParentLowSideBarItem.Pvalue); }
                if (Math.Abs(charts.NRVChart.ParentHighSideBarItem.Pvalue) > MaxNRV) { MaxNRV = Math.Abs(charts.NRVChart.ParentHighSideBarItem.Pvalue); }
                if (Math.Abs(charts.NRVChart.ParentLowSideBarItem.Pvalue) < MinNRV) { MinNRV = Math.Abs(charts.NRVChart.ParentLowSideBarItem.Pvalue); }
                if (Math.Abs(charts.OilYieldChart.ParentHighSideBarItem.Pvalue) > MaxOilYield) { MaxOilYield = Math.Abs(charts.OilYieldChart.ParentHighSideBarItem.Pvalue); }
                if (Math.Abs(charts.OilYieldChart.ParentLowSideBarItem.Pvalue) < MinOilYield) { MinOilYield = Math.Abs(charts.OilYieldChart.ParentLowSideBarItem.Pvalue); }
                if (Math.Abs(charts.InPlaceOilChart.ParentHighSideBarItem.Pvalue) > MaxOilIP) { MaxOilIP = Math.Abs(charts.InPlaceOilChart.ParentHighSideBarItem.Pvalue); }
                if (Math.Abs(charts.InPlaceOilChart.ParentLowSideBarItem.Pvalue) < MinOilIP) { MinOilIP = Math.Abs(charts.InPlaceOilChart.ParentLowSideBarItem.Pvalue); }
                if (Math.Abs(charts.InPlaceGasChart.ParentHighSideBarItem.Pvalue) > MaxGasIP) { MaxGasIP = Math.Abs(charts.InPlaceGasChart.ParentHighSideBarItem.Pvalue); }
                if (Math.Abs(charts.InPlaceGasChart.ParentLowSideBarItem.Pvalue) < MinGasIP) { MinGasIP = Math.Abs(charts.InPlaceGasChart.ParentLowSideBarItem.Pvalue); }
                if (Math.Abs(charts.GasYieldChart.ParentHighSideBarItem.Pvalue) > MaxGasYield) { MaxGasYield = Math.Abs(charts.GasYieldChart.ParentHighSideBarItem.Pvalue); }
                if (Math.Abs(charts.GasYieldChart.ParentLowSideBarItem.Pvalue) < MinGasYield) { MinGasYield = Math.Abs(charts.GasYieldChart.ParentLowSideBarItem.Pvalue); }
            }

            // Writes the shared range into each zone's charts, so the same chart kind uses
            // identical axis limits in every zone and bars can be compared across zones.
            foreach(var charts in ZoneChartsList)
            {
                // Only the EUR axis gets padding: 10% above the largest value and half of the
                // smallest. For example, zones with high sides 200 and 150 and low sides 80 and 50
                // give XAxisMax 220 and XAxisMin 25.
                charts.EURChart.XAxisMax = MaxEUR * 1.1;
                charts.EURChart.XAxisMin = MinEUR * .5;
                // NRV, yield and in-place axes use the raw shared extremes with no padding, so
                // their outermost bars reach the axis edges.
                charts.NRVChart.XAxisMax = MaxNRV;
                charts.NRVChart.XAxisMin = MinNRV;
                charts.OilYieldChart.XAxisMax = MaxOilYield;
                charts.OilYieldChart.XAxisMin = MinOilYield;
                charts.GasYieldChart.XAxisMax = MaxGasYield;
                charts.GasYieldChart.XAxisMin = MinGasYield;
                charts.InPlaceOilChart.XAxisMax = MaxOilIP;
                charts.InPlaceOilChart.XAxisMin = MinOilIP;
                charts.InPlaceGasChart.XAxisMax = MaxGasIP;
                charts.InPlaceGasChart.XAxisMin = MinGasIP;
            }

            // Host view models are created only after the axis ranges are set, so each host
            // receives charts that already hold their final limits.
            foreach(var zone in ZoneChartsList)
            {
                ZoneTornadoesViewHostViewModels.Add(new ZoneTornadoesViewHostViewModel(zone));
            }

        }

        /// <summary>
        /// Builds all twelve charts for one zone from the same per-trial results, reading the
        /// zone's product list, volume method and CO2 settings. It does not apply the shared axis
        /// range, which only the constructor does across all zones.
        /// </summary>
        public ZoneAndTornadoCharts GetZoneCharts(Zone zone, List<ZoneResult> results)
        {
            ZoneAndTornadoCharts charts = new ZoneAndTornadoCharts();
            charts.Zone = zone;
            // Every builder that takes the zone's product list uses it to choose bars or to set
            // IsActive. The NRV chart is the only one built without it.
            charts.EURChart = GetEURChart(results, zone.ProductIdentification.Products);
            charts.NRVChart = GetNRVChart(results);
            charts.OilYieldChart = GetOilYieldChart(results, zone.ProductIdentification.Products);
            charts.GasYieldChart = GetGasYieldChart(results, zone.ProductIdentification.Products);
            // The in-place charts also need the zone's rock volume evaluation method, because it
            // controls whether the area and net pay bars appear.
            charts.InPlaceOilChart = GetInPlaceOilChart(results, zone.ProductIdentification.Products, zone.Volume.RockVolumeEvaluationMethod);
            charts.InPlaceGasChart = GetInPlaceGasChart(results, zone.ProductIdentification.Products, zone.Volume.RockVolumeEvaluationMethod);
            // The later CO2 builders receive the whole zone, because they ask it which CO2
            // properties are used before adding bars and read its storage method.
            charts.CO2MassChart = GetCO2Chart(results, zone.ProductIdentification.Products);
            charts.StorageYieldChart = GetStorageYieldChart(results, zone.ProductIdentification.Products, zone);
            charts.StorageEfficiencyChart = GetStorageEfficiencyChart(results, zone.ProductIdentification.Products, zone);
            charts.CO2TrappedInPoresChart = GetCO2TrappedInPoresChart(results, zone.ProductIdentification.Products, zone);
            charts.CO2DissolvedInOilChart = GetCO2DissolvedInOilChart(results, zone.ProductIdentification.Products, zone);
            charts.CO2DissolvedInBrineChart = GetCO2DissolvedInBrineChart(results, zone.ProductIdentification.Products, zone);
            return charts;
        }
        
        #region Geologic EUR Tornado

        /// <summary>
        /// Builds the geologic EUR tornado. It has the oil-equivalent EUR as the parent bar and
        /// volume, rock, fluid and recovery inputs as drivers, with the oil and gas bars chosen by
        /// the zone's primary products.
        /// </summary>
        private TornadoChartViewModel GetEURChart(List<ZoneResult> results, ProductList products)
        {
            // A null result list yields a chart made with null bars and a null title. Every
            // builder uses this same empty-chart form.
            if (results == null)
                return new TornadoChartViewModel(null, null);
            List<TornadoBar> items = new List<TornadoBar>();
            int LocFails = results.IndexOf(null);
            // Every list below drops null results with the same filter, so all of them have the
            // same length and stay aligned trial by trial for GetStatistics.
            List<double> EURs = results.Where(x => x!=null).Select(x => x.Resources.HCEquivalentEUR).ToList() ;
            List<double> GRVs = results.Where(x => x != null).Select(x => x.Resources.GrossRockVolume).ToList();
            List<double> NRVs = results.Where(x => x != null).Select(x => x.Resources.NetRockVolume).ToList();
            List<double> ProductiveAreas = results.Where(x => x != null).Select(x => x.ProductiveArea).ToList();
            List<double> AvgNetPays = results.Where(x => x != null).Select(x => x.AvgNetPay).ToList();
            List<double> HCColumnHeights = results.Where(x => x != null).Select(x => x.ColumnHeight).ToList();
            List<double> NetGrossRockVolumeRatios = results.Where(x => x != null).Select(x => x.NetToGross).ToList();
            List<double> OilYields = results.Where(x => x != null).Select(x => x.Resources.OilYield).ToList();
            List<double> GasYields = results.Where(x => x != null).Select(x => x.Resources.GasYield).ToList();
            List<double> Porosities = results.Where(x => x != null).Select(x => x.ReservoirPorosity).ToList();
            List<double> HCSats = results.Where(x => x != null).Select(x => x.ReservoirHCSaturation).ToList();
            List<double> OilFVFs = results.Where(x => x != null).Select(x => x.FormationVolumeFactor).ToList();
            List<double> OilREs = results.Where(x => x != null).Select(x => x.OilRecoveryEfficiency).ToList();
            List<double> GREs = results.Where(x => x != null).Select(x => x.GasRecoveryEfficiency).ToList();

            // Each list is turned into an array and reduced by GetStatistics. The TornadoBar
            // constructor then takes these statistics together with the bar's label.
            var EURStats = EURs.ToArray().GetStatistics();
            var GRVStats = GRVs.ToArray().GetStatistics();
            var NRVStats = NRVs.ToArray().GetStatistics();
            var ProdAreaStats = ProductiveAreas.ToArray().GetStatistics();
            var AvgNetPayStats = AvgNetPays.ToArray().GetStatistics();
            var HCColHStats = HCColumnHeights.ToArray().GetStatistics();
            var NetGrossRatioStats = NetGrossRockVolumeRatios.ToArray().GetStatistics();
            var OilYieldStats = OilYields.ToArray().GetStatistics();
            var GasYieldStats = GasYields.ToArray().GetStatistics();
            var PorosityStats = Porosities.ToArray().GetStatistics();
            var HCSatStats = HCSats.ToArray().GetStatistics();
            var OilFVFStats = OilFVFs.ToArray().GetStatistics();
            var OilStats = OilREs.ToArray().GetStatistics();
            var GasStats = GREs.ToArray().GetStatistics();

            // The string argument is the label the bar is created with. The variable names do not
            // follow display order; display order comes only from the order of items.Add calls
            // below.
            TornadoBar bar0 = new TornadoBar(GRVStats, "GRV");
            TornadoBar bar1 = new TornadoBar(NRVStats, "NRV");
            TornadoBar bar2 = new TornadoBar(ProdAreaStats, "Productive Area");
            TornadoBar bar3 = new TornadoBar(AvgNetPayStats, "Avg Net Pay");
            TornadoBar bar4 = new TornadoBar(HCColHStats, "HC Column Height");
            TornadoBar bar13 = new TornadoBar(NetGrossRatioStats, "Net/Gross");
            TornadoBar bar6 = new TornadoBar(GasYieldStats, "Gas Yield");
            // The two yield bars get explicit RGB colors. All other drivers that are added use
            // named WPF colors set in the block below.
            bar6.MarkerColor = System.Windows.Media.Color.FromRgb(102, 204, 0);
            TornadoBar bar5 = new TornadoBar(OilYieldStats, "Oil Yield");
            bar5.MarkerColor = System.Windows.Media.Color.FromRgb(204, 204, 0);
            TornadoBar bar7 = new TornadoBar(PorosityStats, "Porosity");
            TornadoBar bar8 = new TornadoBar(HCSatStats, "HC Saturation");
            TornadoBar bar9 = new TornadoBar(OilFVFStats, "Oil FVF");
            TornadoBar bar10 = new TornadoBar(OilStats, "Oil Recovery Efficiency");
            TornadoBar bar11 = new TornadoBar(GasStats, "Gas Recovery Efficiency");
            TornadoBar bar12 = new TornadoBar(EURStats, "EUR (Oil Equivalent)");
            // Marks the EUR bar as the chart's parent. It is added last, after all driver bars.
            bar12.IsParent = true;

            // Colors are assigned after construction, so later assignments to the same bar
            // override earlier ones.
            bar0.MarkerColor = System.Windows.Media.Colors.LightGray;
            bar1.MarkerColor = System.Windows.Media.Colors.DimGray;
            bar13.MarkerColor = System.Windows.Media.Colors.BurlyWood;
            bar11.MarkerColor = System.Windows.Media.Colors.Yellow;
            bar10.MarkerColor = System.Windows.Media.Colors.GreenYellow;
            bar1.MarkerColor = System.Windows.Media.Colors.DarkBlue;
            bar2.MarkerColor = System.Windows.Media.Colors.Gold;
            bar9.MarkerColor = System.Windows.Media.Colors.OliveDrab;
            bar3.MarkerColor = System.Windows.Media.Colors.Tan;
            bar7.MarkerColor = System.Windows.Media.Colors.Aqua;
            bar8.MarkerColor = System.Windows.Media.Colors.Orange;

            // Gas yield and gas recovery efficiency are added only when the products include a
            // primary gas. A zone with both primary gas and primary oil gets both pairs, gas
            // first.
            if (Products.HasPrimaryGas(products))
            {
                items.Add(bar6);
                items.Add(bar11);
            }
            // Oil yield and oil recovery efficiency are added only for a primary oil product.
            if (Products.HasPrimaryOil(products))
            {
                items.Add(bar5);
                items.Add(bar10);
            }
            // GRV and NRV are always added, whatever the products are.
            items.Add(bar0);
            items.Add(bar1);
            // Productive area and average net pay are added only when their bar's Delta is greater
            // than zero. A driver whose Delta is zero or negative is left off the chart.
            if (bar2.Delta > 0)
                items.Add(bar2);
            if (bar3.Delta > 0)
                items.Add(bar3);
            items.Add(bar13);
            items.Add(bar7);
            items.Add(bar8);
            items.Add(bar9);
            // The parent bar goes in after all drivers.
            items.Add(bar12);

            // The chart is built from the finished bar list, its title and an extra integer
            // argument that the other builders do not pass.
            var chart = new TornadoChartViewModel(items, "Geologic EUR", 10);
            // ParentName is the short name set alongside the parent bar, "EUR" here, which differs
            // from the chart title.
            chart.ParentName = "EUR";

            // An EquivalentResource of Oil labels the axis as oil equivalent. Any other value
            // labels it as gas equivalent.
            var OilOrGas = (Prospect.Config as ProspectConfig).ProspectUnits.EquivalentResource == ProspectUnitsTypes.EquivalentResource.Oil ? "Oil" : "Gas";
            // For example, an Oil equivalent resource gives the title "Geologic EUR (Oil
            // Equivalent)", a new line, and then EURAbbreviation in parentheses.
            chart.XAxisTitle = "Geologic EUR (" + OilOrGas + " Equivalent)" + Environment.NewLine + "(" + EURAbbreviation + ")";
            return chart;
        }

        #endregion Geologic EUR Tornado

        #region In-Place Resource Charts

        /// <summary>
        /// Builds the oil in-place tornado. The oil in-place resource is the parent, with net oil
        /// rock volume, area, net pay, porosity, saturation, FVF and in-place density as drivers.
        /// </summary>
        private TornadoChartViewModel GetInPlaceOilChart(List<ZoneResult> results, ProductList products, VolumeEvaluationMethod method)
        {
            if (results == null)
                return new TornadoChartViewModel(null, null);
            // For the AvDGRV and NetRockVolume methods, the productive area and
            // net pay bars are left out of the chart.
            bool hasAreasAndThickness = method != VolumeEvaluationMethod.AvDGRV && method != VolumeEvaluationMethod.NetRockVolume;
            List<TornadoBar> items = new List<TornadoBar>();
            // Each list starts as five ones. When the zone has no primary oil these lists are
            // kept, so statistics and bars are still built from them and the chart is then marked
            // inactive.
            List<double> netOilRockVolumes = new List<double> { 1, 1, 1, 1, 1 };
            List<double> netPays = new List<double> { 1, 1, 1, 1, 1 };
            List<double> productiveAreas = new List<double> { 1, 1, 1, 1, 1 };
            List<double> inPlaceOilEURs = new List<double> { 1, 1, 1, 1, 1 };
            List<double> oilInPlaces = new List<double> { 1, 1, 1, 1, 1 };
            List<double> oilPorosities = new List<double> { 1, 1, 1, 1, 1 };
            List<double> oilHCSats = new List<double> { 1, 1, 1, 1, 1 };
            List<double> oilFVFs = new List<double> { 1, 1, 1, 1, 1 };


            // Only a zone with a primary oil product fills the lists with per-trial values, all
            // filtered of nulls in the same way so they stay aligned.
            if (Products.HasPrimaryOil(products))
            {
                netOilRockVolumes = results.Where(x => x != null).Select(x => x.Resources.NetOilRockVolume).ToList();
                productiveAreas = results.Where(x => x != null).Select(x => x.ProductiveArea).ToList();
                netPays = results.Where(x => x != null).Select(x => x.AvgNetPay).ToList();
                inPlaceOilEURs = results.Where(x => x != null).Select(x => x.Resources.InPlaceOilEUR).ToList();
                oilInPlaces = results.Where(x => x != null).Select(x => x.OilInPlace).ToList();
                oilPorosities = results.Where(x => x != null).Select(x => x.ReservoirPorosity).ToList();
                oilHCSats = results.Where(x => x != null).Select(x => x.ReservoirHCSaturation).ToList();
                oilFVFs = results.Where(x => x != null).Select(x => x.FormationVolumeFactor).ToList();
            }

            // Statistics are computed whether the lists came from trials or stayed as ones, so bar
            // construction always receives data.
            var oilInPlaceStats = inPlaceOilEURs.ToArray().GetStatistics();
            var oilNetVolumeStats = netOilRockVolumes.ToArray().GetStatistics();
            var oilProductiveAreaStats = productiveAreas.ToArray().GetStatistics();
            var netPayStats = netPays.ToArray().GetStatistics();
            var inPlaceOilDensityStats = oilInPlaces.ToArray().GetStatistics();
            var oilPorosityStats = oilPorosities.ToArray().GetStatistics();
            var oilHCSatStats = oilHCSats.ToArray().GetStatistics();
            var oilFVFStats = oilFVFs.ToArray().GetStatistics();

            TornadoBar bar0 = new TornadoBar(oilNetVolumeStats, "Net Oil Rock Volume");
            TornadoBar bar1 = new TornadoBar(oilProductiveAreaStats, "Productive Area");
            TornadoBar bar2 = new TornadoBar(netPayStats, "Avg Net Pay");
            // The parent bar "Oil In-Place Resource" comes from Resources.InPlaceOilEUR. The
            // density bar built below comes from the result's OilInPlace value.
            TornadoBar bar3 = new TornadoBar(oilInPlaceStats, "Oil In-Place Resource");
            bar3.IsParent = true;
            TornadoBar bar4 = new TornadoBar(oilPorosityStats, "Porosity");
            TornadoBar bar5 = new TornadoBar(oilHCSatStats, "HC Saturation");
            TornadoBar bar6 = new TornadoBar(oilFVFStats, "Oil FVF");
            TornadoBar bar7 = new TornadoBar(inPlaceOilDensityStats, "Oil In-Place Resource Density");

            bar0.MarkerColor = System.Windows.Media.Colors.DarkBlue;
            bar1.MarkerColor = System.Windows.Media.Colors.Gold;
            bar6.MarkerColor = System.Windows.Media.Colors.OliveDrab;
            bar2.MarkerColor = System.Windows.Media.Colors.Tan;
            bar4.MarkerColor = System.Windows.Media.Colors.Aqua;
            bar5.MarkerColor = System.Windows.Media.Colors.Orange;
            bar7.MarkerColor = System.Windows.Media.Colors.Gray;

            // The drivers go in first, in the order FVF, saturation, porosity, density, then net
            // pay and area when allowed, then net rock volume, with the parent last.
            items.Add(bar6);
            items.Add(bar5);
            items.Add(bar4);
            items.Add(bar7);
            // Net pay and productive area are skipped together whenever the method is AvDGRV or
            // NetRockVolume.
            if (hasAreasAndThickness)
                items.Add(bar2);
            if (hasAreasAndThickness)
                items.Add(bar1);
            items.Add(bar0);
            items.Add(bar3);
            

            // Unlike the EUR chart, this chart is created with only items and title.
            var chart = new TornadoChartViewModel(items, "Oil In-Place");


            // The chart is active only for a primary oil product. Without one it is still
            // returned, built from the lists of ones, and marked inactive.
            if (Products.HasPrimaryOil(products))
                chart.IsActive = true;
            else
                chart.IsActive = false;

            chart.ParentName = "Oil In-Place";
            // OilTotalUnit is wrapped in parentheses here because, unlike the Str fields, it has
            // no leading space or parentheses of its own.
            chart.XAxisTitle = "Oil In-Place (" + OilTotalUnit + ")";
            return chart;
        }
        /// <summary>
        /// Builds the gas in-place tornado. It follows the same structure and rules as the oil
        /// version, with the gas expansion factor in place of FVF and the primary gas product as
        /// the gate.
        /// </summary>
        private TornadoChartViewModel GetInPlaceGasChart(List<ZoneResult> results, ProductList products, VolumeEvaluationMethod method)
        {
            if (results == null)
                return new TornadoChartViewModel(null, null);
            // As in the oil chart, the AvDGRV and NetRockVolume methods leave out the area and net
            // pay bars.
            bool hasAreasAndThickness = method != VolumeEvaluationMethod.AvDGRV && method != VolumeEvaluationMethod.NetRockVolume;
            List<TornadoBar> items = new List<TornadoBar>();
            List<double> netGasRockVolumes = new List<double> { 1, 1, 1, 1, 1 };
            List<double> netPays = new List<double> { 1, 1, 1, 1, 1 };
            List<double> gasInPlaces = new List<double> { 1, 1, 1, 1, 1 };
            List<double> inPlaceGasEURs = new List<double> { 1, 1, 1, 1, 1 };
            List<double> productiveAreas = new List<double> { 1, 1, 1, 1, 1 };
            List<double> gasPorosities = new List<double> { 1, 1, 1, 1, 1 };
            List<double> gasHCSats = new List<double> { 1, 1, 1, 1, 1 };
            List<double> gasExpansionFactors = new List<double> { 1, 1, 1, 1, 1 };

            // Only a zone with a primary gas product replaces the lists of ones with per-trial
            // values.
            if (Products.HasPrimaryGas(products))
            {
                gasInPlaces = results.Where(x => x != null).Select(x => x.Resources.InPlaceGasRawEUR).ToList();
                // The list named inPlaceGasEURs takes GasInPlace, and gasInPlaces above takes
                // Resources.InPlaceGasRawEUR. The bars below follow these lists, not their names.
                inPlaceGasEURs = results.Where(x => x != null).Select(x => x.GasInPlace).ToList();
                netGasRockVolumes = results.Where(x => x != null).Select(x => x.Resources.NetGasRockVolume).ToList();
                productiveAreas = results.Where(x => x != null).Select(x => x.ProductiveArea).ToList();
                netPays = results.Where(x => x != null).Select(x => x.AvgNetPay).ToList();
                gasPorosities = results.Where(x => x != null).Select(x => x.ReservoirPorosity).ToList();
                gasHCSats = results.Where(x => x != null).Select(x => x.ReservoirHCSaturation).ToList();
                gasExpansionFactors = results.Where(x => x != null).Select(x => x.GasExpansionFactor).ToList();
            }
            var inPlaceGasStats = inPlaceGasEURs.ToArray().GetStatistics();
            var gasNetVolumeStats = netGasRockVolumes.ToArray().GetStatistics();
            var gasInPlaceStats = gasInPlaces.ToArray().GetStatistics();
            var gasProductiveAreaStats = productiveAreas.ToArray().GetStatistics();
            var netPayStats = netPays.ToArray().GetStatistics();
            var gasPorosityStats = gasPorosities.ToArray().GetStatistics();
            var gasHCSatStats = gasHCSats.ToArray().GetStatistics();
            var gasExpansionFactorStats = gasExpansionFactors.ToArray().GetStatistics();

            TornadoBar bar0 = new TornadoBar(gasNetVolumeStats, "Net Gas Rock Volume");
            // The parent bar "Gas In-Place Resource" is built from gasInPlaceStats, which comes
            // from Resources.InPlaceGasRawEUR.
            TornadoBar bar1 = new TornadoBar(gasInPlaceStats, "Gas In-Place Resource");
            bar1.IsParent = true;
            TornadoBar bar2 = new TornadoBar(gasProductiveAreaStats, "Productive Area");
            TornadoBar bar3 = new TornadoBar(netPayStats, "Avg Net Pay");
            TornadoBar bar4 = new TornadoBar(gasPorosityStats, "Porosity");
            TornadoBar bar5 = new TornadoBar(gasHCSatStats, "HC Saturation");
            TornadoBar bar6 = new TornadoBar(gasExpansionFactorStats, "GEF");
            // The density bar is built from inPlaceGasStats, which comes from the result's
            // GasInPlace value.
            TornadoBar bar7 = new TornadoBar(inPlaceGasStats, "Gas In-Place Resource Density");

            bar0.MarkerColor = System.Windows.Media.Colors.DarkBlue;
            bar2.MarkerColor = System.Windows.Media.Colors.Gold;
            bar6.MarkerColor = System.Windows.Media.Colors.GreenYellow;
            bar3.MarkerColor = System.Windows.Media.Colors.Tan;
            bar4.MarkerColor = System.Windows.Media.Colors.Aqua;
            bar5.MarkerColor = System.Windows.Media.Colors.Orange;
            bar7.MarkerColor = System.Windows.Media.Colors.Gray;

            // The order matches the oil chart: expansion factor, saturation, porosity, density,
            // the optional net pay and area, net rock volume, and the parent last.
            items.Add(bar6);
            items.Add(bar5);
            items.Add(bar4);
            items.Add(bar7);
            if(hasAreasAndThickness)
                items.Add(bar3);
            if (hasAreasAndThickness)
                items.Add(bar2);
            items.Add(bar0);
            items.Add(bar1);

            var chart = new TornadoChartViewModel(items, "Gas In-Place");

            chart.ParentName = "Gas In-Place";
            chart.XAxisTitle = "Gas In-Place (" + GasTotalUnit + ")";
            // IsActive follows HasPrimaryGas. It is set after the titles, but the outcome is the
            // same as in the oil chart.
            if (Products.HasPrimaryGas(products))
                chart.IsActive = true;
            else
                chart.IsActive = false;

            return chart;
        }
        /// <summary>
        /// Builds the net rock volume tornado. NRV is the parent, and net pay, percent fill, column
        /// height, productive area and GRV are the drivers. It has no product gate, so it is never
        /// marked inactive by this method.
        /// </summary>
        private TornadoChartViewModel GetNRVChart(List<ZoneResult> results)
        {
            if (results == null)
                return new TornadoChartViewModel(null, null);
            List<TornadoBar> items = new List<TornadoBar>();
            // The null filter is applied twice here. That gives the same list as a single filter,
            // so NRVs still lines up with the other lists.
            List<double> NRVs = results.Where(x => x != null).Where(x => x != null).Select(x => x.Resources.NetRockVolume).ToList();
            List<double> GRVs = results.Where(x => x != null).Select(x => x.Resources.GrossRockVolume).ToList(); ;
            List<double> productiveAreas = results.Where(x => x != null).Select(x => x.ProductiveArea).ToList();
            List<double> columnHeights = results.Where(x => x != null).Select(x => x.ColumnHeight).ToList();
            List<double> PercentFill = results.Where(x => x != null).Select(x => x.PercentFill).ToList();
            // This list holds AvgNetPay values and feeds the "Avg Net Pay" bar.
            List<double> NRARatio = results.Where(x => x != null).Select(x => x.AvgNetPay).ToList();

            var NRARatioStats = NRARatio.ToArray().GetStatistics();
            var PercentFillStats = PercentFill.ToArray().GetStatistics();
            var columnHStats = columnHeights.ToArray().GetStatistics();
            var productiveAreaStats = productiveAreas.ToArray().GetStatistics();
            var GRVStats = GRVs.ToArray().GetStatistics();
            var NRVStats = NRVs.ToArray().GetStatistics();

            TornadoBar bar0 = new TornadoBar(NRARatioStats, "Avg Net Pay");
            TornadoBar bar1 = new TornadoBar(PercentFillStats, "Percent Fill");
            TornadoBar bar2 = new TornadoBar(columnHStats, "Column Height");
            TornadoBar bar3 = new TornadoBar(productiveAreaStats, "Productive Area");
            TornadoBar bar4 = new TornadoBar(GRVStats, "GRV");
            TornadoBar bar5 = new TornadoBar(NRVStats, "NRV");
            bar5.IsParent = true;

            bar0.MarkerColor = System.Windows.Media.Colors.Tan;
            bar1.MarkerColor = System.Windows.Media.Colors.Purple;
            bar2.MarkerColor = System.Windows.Media.Colors.DodgerBlue;
            bar3.MarkerColor = System.Windows.Media.Colors.Gold;
            bar4.MarkerColor = System.Windows.Media.Colors.Green;

            // All six bars are always added, drivers first and the NRV parent last, with no
            // condition on Delta or method.
            items.Add(bar0);
            items.Add(bar1);
            items.Add(bar2);
            items.Add(bar3);
            items.Add(bar4);
            items.Add(bar5);

            var chart = new TornadoChartViewModel(items, "Net Rock Volume");
            chart.ParentName = "NRV";
            // VolumeStr already carries the leading space and parentheses set by SetUnits.
            chart.XAxisTitle = "Net Rock Volume " + VolumeStr;
            return chart;
        }

        #endregion In-Place Resource Charts

        #region Yield and Recovery Efficiency Charts

        /// <summary>
        /// Builds the oil yield tornado. Oil yield is the parent, and FVF, porosity, HC saturation
        /// and oil recovery efficiency are the drivers.
        /// </summary>
        private TornadoChartViewModel GetOilYieldChart(List<ZoneResult> results, ProductList products)
        {
            if (results == null)
                return new TornadoChartViewModel(null, null);
            List<TornadoBar> items = new List<TornadoBar>();
            List<double> OilYields = new List<double> { 1, 1, 1, 1, 1 };
            List<double> OilREs = new List<double> { 1, 1, 1, 1, 1 };
            List<double> oilHCSats = new List<double> { 1, 1, 1, 1, 1 };
            List<double> oilPorosities = new List<double> { 1, 1, 1, 1, 1 };
            List<double> oilFVFs = new List<double> { 1, 1, 1, 1, 1 };


            // Without a primary oil product the five-element lists of ones are kept, and the chart
            // is marked inactive below.
            if (Products.HasPrimaryOil(products))
            {
                OilYields = results.Where(x => x != null).Select(x => x.Resources.OilYield).ToList();
                OilREs = results.Where(x => x != null).Select(x => x.OilRecoveryEfficiency).ToList();
                oilHCSats = results.Where(x => x != null).Select(x => x.ReservoirHCSaturation).ToList();
                oilPorosities = results.Where(x => x != null).Select(x => x.ReservoirPorosity).ToList();
                oilFVFs = results.Where(x => x != null).Select(x => x.FormationVolumeFactor).ToList();
            }
            
            var OilYieldStats = OilYields.ToArray().GetStatistics();
            var OilREStats = OilREs.ToArray().GetStatistics();
            var OilHCSatStats = oilHCSats.ToArray().GetStatistics();
            var OilPorosityStats = oilPorosities.ToArray().GetStatistics();
            var oilFVFsStats = oilFVFs.ToArray().GetStatistics();
            
            TornadoBar bar0 = new TornadoBar(oilFVFsStats, "Oil FVF");
            TornadoBar bar1 = new TornadoBar(OilPorosityStats, "Porosity");
            TornadoBar bar2 = new TornadoBar(OilHCSatStats, "HC Saturation");
            // The "Recovery Efficiency" bar is built from OilRecoveryEfficiency.
            TornadoBar bar3 = new TornadoBar(OilREStats, "Recovery Efficiency");
            TornadoBar bar4 = new TornadoBar(OilYieldStats, "Oil Yield");
            bar4.IsParent = true;

            bar0.MarkerColor = System.Windows.Media.Colors.Gold;
            bar1.MarkerColor = System.Windows.Media.Colors.Aqua;
            bar2.MarkerColor = System.Windows.Media.Colors.Orange;
            bar3.MarkerColor = System.Windows.Media.Colors.SlateGray;

            // The bars are added in a fixed order with the parent last. No bar here depends on
            // Delta or the zone's method.
            items.Add(bar0);
            items.Add(bar1);
            items.Add(bar2);
            items.Add(bar3);
            items.Add(bar4);
            var chart = new TornadoChartViewModel(items, "Oil Yield");

            // Activity depends only on whether the products include a primary oil.
            if (Products.HasPrimaryOil(products))
                chart.IsActive = true;
            else
                chart.IsActive = false;

            chart.ParentName = "Oil Yield";
            // OilYieldStr is set by SetUnits to the oil base unit over acre-feet, for example "
            // (bbl/ac-ft)" when the base unit string is "bbl".
            chart.XAxisTitle = "Oil Yield " + OilYieldStr;
            return chart;
        }
        /// <summary>
        /// Builds the gas yield tornado. Gas yield is the parent, and expansion factor, porosity,
        /// saturation and gas recovery efficiency are the drivers, gated on a primary gas product.
        /// </summary>
        private TornadoChartViewModel GetGasYieldChart(List<ZoneResult> results, ProductList products)
        {
            if (results == null)
                return new TornadoChartViewModel(null, null);
            List<TornadoBar> items = new List<TornadoBar>();
            List<double> GasYields = new List<double> { 1, 1, 1, 1, 1 };
            List<double> GasREs = new List<double> { 1, 1, 1, 1, 1 };
            List<double> gasHCSats = new List<double> { 1, 1, 1, 1, 1 };
            List<double> gasPorosities = new List<double> { 1, 1, 1, 1, 1 };
            List<double> gasExpansionFactors = new List<double> { 1, 1, 1, 1, 1 };

            // Per-trial values replace the lists of ones only when the products include a primary
            // gas.
            if (Products.HasPrimaryGas(products))
            {
                GasYields = results.Where(x => x != null).Select(x => x.Resources.GasYield).ToList();
                GasREs = results.Where(x => x != null).Select(x => x.GasRecoveryEfficiency).ToList();
                gasHCSats = results.Where(x => x != null).Select(x => x.ReservoirHCSaturation).ToList();
                gasPorosities = results.Where(x => x != null).Select(x => x.ReservoirPorosity).ToList();
                gasExpansionFactors = results.Where(x => x != null).Select(x => x.GasExpansionFactor).ToList();
            }
            
            var GasYieldStats = GasYields.ToArray().GetStatistics();
            var GasREStats = GasREs.ToArray().GetStatistics();
            var GasHCSatStats = gasHCSats.ToArray().GetStatistics();
            var GasPorosityStats = gasPorosities.ToArray().GetStatistics();
            var gasExpansionFactorsStats = gasExpansionFactors.ToArray().GetStatistics();


            TornadoBar bar0 = new TornadoBar(gasExpansionFactorsStats, "Gas Expansion Factor");
            TornadoBar bar1 = new TornadoBar(GasPorosityStats, "Porosity");
            // The bar labelled "Saturation" is built from ReservoirHCSaturation, the same value
            // the other charts label "HC Saturation".
            TornadoBar bar2 = new TornadoBar(GasHCSatStats, "Saturation");
            TornadoBar bar3 = new TornadoBar(GasREStats, "Recovery Efficiency");
            TornadoBar bar4 = new TornadoBar(GasYieldStats, "Gas Yield");
            bar4.IsParent = true;

            bar0.MarkerColor = System.Windows.Media.Colors.Pink;
            bar1.MarkerColor = System.Windows.Media.Colors.Aqua;
            bar2.MarkerColor = System.Windows.Media.Colors.Orange;
            bar3.MarkerColor = System.Windows.Media.Colors.Yellow;

            // The drivers are added in fixed order, with the parent gas yield bar last.
            items.Add(bar0);
            items.Add(bar1);
            items.Add(bar2);
            items.Add(bar3);
            items.Add(bar4);

            var chart = new TornadoChartViewModel(items, "Gas Yield");

            // Activity depends only on whether the products include a primary gas.
            if (Products.HasPrimaryGas(products))
                chart.IsActive = true;
            else
                chart.IsActive = false;
            chart.ParentName = "Gas Yield";
            // GasYieldStr is the gas base unit over acre-feet, wrapped by SetUnits with a leading
            // space and parentheses.
            chart.XAxisTitle = "Gas Yield " + GasYieldStr;

            return chart;
        }

        #endregion Yield and Recovery Efficiency Charts

        #region CO2 Charts

        /// <summary>
        /// Builds the total CO2 storage capacity tornado. Storage yield, net rock volume, CO2
        /// density and CO2 porosity are the drivers, and the chart is gated on HasCO2.
        /// </summary>
        private TornadoChartViewModel GetCO2Chart(List<ZoneResult> results, ProductList products)
        {
            if (results == null)
                return new TornadoChartViewModel(null, null);
            List<TornadoBar> items = new List<TornadoBar>();
            List<double> CO2Masses = new List<double> { 1, 1, 1, 1, 1 };
            List<double> CO2StorageYield = new List<double> { 1, 1, 1, 1, 1 };
            List<double> NRVs = new List<double> { 1, 1, 1, 1, 1 };
            List<double> CO2Densities = new List<double> { 1, 1, 1, 1, 1 };
            List<double> CO2Porosities = new List<double> { 1, 1, 1, 1, 1 };

            // Without CO2 in the products, the lists of ones are kept and the chart is marked
            // inactive.
            if (Products.HasCO2(products))
            {
                CO2Masses = results.Where(x => x != null).Select(x => x.Resources.CO2StorageCapacity).ToList();
                CO2StorageYield = results.Where(x => x != null).Select(x => x.CO2StorageYield).ToList();
                NRVs = results.Where(x => x != null).Select(x => x.Resources.NetRockVolume).ToList();
                CO2Densities = results.Where(x => x != null).Select(x => x.CO2Density).ToList();
                CO2Porosities = results.Where(x => x != null).Select(x => x.CO2Porosity).ToList();
            }

            var CO2MassStats = CO2Masses.ToArray().GetStatistics();
            var CO2DensityStats = CO2Densities.ToArray().GetStatistics();
            var NRVStats = NRVs.ToArray().GetStatistics();
            var CO2StorageYieldStats = CO2StorageYield.ToArray().GetStatistics();
            var CO2PorosityStats = CO2Porosities.ToArray().GetStatistics();

            // bar0 is the parent and comes from Resources.CO2StorageCapacity. The net rock volume
            // bar comes from Resources.NetRockVolume, as in the NRV chart.
            TornadoBar bar0 = new TornadoBar(CO2MassStats, "Total CO₂ Storage Capacity");
            TornadoBar bar1 = new TornadoBar(CO2StorageYieldStats, "CO₂ Storage Yield");
            TornadoBar bar2 = new TornadoBar(NRVStats, "Net Rock Volume");
            TornadoBar bar3 = new TornadoBar(CO2DensityStats, "CO₂ Density");
            TornadoBar bar4 = new TornadoBar(CO2PorosityStats, "Porosity");
            bar0.IsParent = true;

            // Only the four drivers get colors here. The parent bar keeps whatever color
            // TornadoBar gives it by default.
            bar1.MarkerColor = System.Windows.Media.Colors.Pink;
            bar2.MarkerColor = System.Windows.Media.Colors.Aqua;
            bar3.MarkerColor = System.Windows.Media.Colors.Orange;
            bar4.MarkerColor = System.Windows.Media.Colors.Yellow;

            // The parent bar0 is added after its four drivers, even though it is created first.
            items.Add(bar1);
            items.Add(bar2);
            items.Add(bar3);
            items.Add(bar4);
            items.Add(bar0);
            // The chart title is "CO₂ Yield", but the parent name and axis title use "Total CO₂
            // Storage Capacity".
            var chart = new TornadoChartViewModel(items, "CO₂ Yield");
            if (Products.HasCO2(products))
                chart.IsActive = true;
            else
                chart.IsActive = false;

            chart.ParentName = "Total CO₂ Storage Capacity";
            // No space is written before CO2Unit, because SetUnits already starts it with " (".
            chart.XAxisTitle = "Total CO₂ Storage Capacity" + CO2Unit;

            return chart;
        }
        /// <summary>
        /// Builds the CO2 storage efficiency tornado. The parent is chosen by the zone's storage
        /// method, and only the drivers the zone marks as used are shown.
        /// </summary>
        private TornadoChartViewModel GetStorageEfficiencyChart(List<ZoneResult> results, ProductList products, Zone zone)
        {
            // Both guards return the empty chart, a null result list and a product list without
            // CO2 alike, before any list is built.
            if (results == null)
                return new TornadoChartViewModel(null, null);
            if (!Products.HasCO2(products))
                return new TornadoChartViewModel(null, null);
            List<TornadoBar> items = new List<TornadoBar>();
            List<double> Efficiencies = new List<double> { 1, 1, 1, 1, 1 };
            List<double> VolumetricAndDisplacements = new List<double> { 1, 1, 1, 1, 1 };
            List<double> MicroscopicDisplacements = new List<double> { 1, 1, 1, 1, 1 };
            List<double> VerticalDisplacements = new List<double> { 1, 1, 1, 1, 1 };
            List<double> HorizontalDisplacements = new List<double> { 1, 1, 1, 1, 1 };
            List<double> Accessibilitys = new List<double> { 1, 1, 1, 1, 1 };
            List<double> GasCompressibilityFactors = new List<double> { 1, 1, 1, 1, 1 };
            List<double> CO2CompressibilityFactors = new List<double> { 1, 1, 1, 1, 1 };
            List<double> FinalReservoirPressures = new List<double> { 1, 1, 1, 1, 1 };
            List<double> InitialReservoirPressures = new List<double> { 1, 1, 1, 1, 1 };
            List<double> BulkRockCompressibilities = new List<double> { 1, 1, 1, 1, 1 };
            List<double> WaterCompressibilities = new List<double> { 1, 1, 1, 1, 1 };

            // Storage efficiency and volumetric-and-displacement efficiency are multiplied by 100,
            // so a stored 0.12 becomes 12 to match the "(%)" axis title. The four displacement and
            // accessibility factors below are kept unscaled.
            Efficiencies = results.Where(x => x != null).Select(x => x.StorageEfficiency * 100.0).ToList();
            VolumetricAndDisplacements = results.Where(x => x != null).Select(x => x.VolumetricAndDisplacementEfficiency * 100.0).ToList();
            MicroscopicDisplacements = results.Where(x => x != null).Select(x => x.MicroscopicDisplacementEfficiency).ToList();
            VerticalDisplacements = results.Where(x => x != null).Select(x => x.VerticalDisplacementEfficiency).ToList();
            HorizontalDisplacements = results.Where(x => x != null).Select(x => x.HorizontalDisplacementEfficiency).ToList();
            Accessibilitys = results.Where(x => x != null).Select(x => x.Accessibility).ToList();
            // The remaining gas and CO2 compressibility, pressure and rock and water
            // compressibility values are gathered unscaled, all filtered of nulls in the same way.
            GasCompressibilityFactors = results.Where(x => x != null).Select(x => x.OriginalGasCompressibilityFactor).ToList();
            CO2CompressibilityFactors = results.Where(x => x != null).Select(x => x.CO2CompressibilityFactor).ToList();
            FinalReservoirPressures = results.Where(x => x != null).Select(x => x.FinalReservoirPressure).ToList();
            InitialReservoirPressures = results.Where(x => x != null).Select(x => x.InitialReservoirPressure).ToList();
            BulkRockCompressibilities = results.Where(x => x != null).Select(x => x.BulkRockCompressibility).ToList();
            WaterCompressibilities = results.Where(x => x != null).Select(x => x.WaterCompressibility).ToList();
            

            var EfficienciesStats = Efficiencies.ToArray().GetStatistics();
            var VolumetricAndDisplacementsStats = VolumetricAndDisplacements.ToArray().GetStatistics();
            var MicroscopicDisplacementsStats = MicroscopicDisplacements.ToArray().GetStatistics();
            var VerticalDisplacementsStats = VerticalDisplacements.ToArray().GetStatistics();
            var HorizontalDisplacementsStats = HorizontalDisplacements.ToArray().GetStatistics();
            var AccessibilitysStats = Accessibilitys.ToArray().GetStatistics();
            var GasCompressibilityFactorsStats = GasCompressibilityFactors.ToArray().GetStatistics();
            var CO2CompressibilityFactorsStats = CO2CompressibilityFactors.ToArray().GetStatistics();
            var FinalReservoirPressuresStats = FinalReservoirPressures.ToArray().GetStatistics();
            var InitialReservoirPressuresStats = InitialReservoirPressures.ToArray().GetStatistics();
            var BulkRockCompressibilitiesStats = BulkRockCompressibilities.ToArray().GetStatistics();
            var WaterCompressibilitiesStats = WaterCompressibilities.ToArray().GetStatistics();
            TornadoBar bar0 = new TornadoBar(EfficienciesStats, "CO₂ Storage Efficiency");
            TornadoBar bar1 = new TornadoBar(VolumetricAndDisplacementsStats, "Volumetric and Displacement Efficiency");
            TornadoBar bar2 = new TornadoBar(MicroscopicDisplacementsStats, "Microscopic Displacement Efficiency");
            TornadoBar bar3 = new TornadoBar(VerticalDisplacementsStats, "Vertical Displacement Efficiency");
            TornadoBar bar4 = new TornadoBar(HorizontalDisplacementsStats, "Horizontal Displacement Efficiency");
            TornadoBar bar5 = new TornadoBar(AccessibilitysStats, "Accessibility");
            TornadoBar bar6 = new TornadoBar(GasCompressibilityFactorsStats, "Original Gas Compressibility Factor");
            TornadoBar bar7 = new TornadoBar(CO2CompressibilityFactorsStats, "CO₂ Compressibility Factor");
            TornadoBar bar8 = new TornadoBar(FinalReservoirPressuresStats, "Final Reservoir Pressure");
            TornadoBar bar9 = new TornadoBar(InitialReservoirPressuresStats, "Initial Reservoir Pressure");
            TornadoBar bar10 = new TornadoBar(BulkRockCompressibilitiesStats, "Bulk Rock Compressibility");
            TornadoBar bar11 = new TornadoBar(WaterCompressibilitiesStats, "Water Compressibility");

            // The storage method decides which bar is the parent. DepletedGasReservoirResidualGasZone
            // matches both tests, so both bars become parents. Bar0 is then checked first and wins
            // the chart title.
            var StorageMethod = zone.Yield.CO2Yield.CO2_Method;
            // bar0, the overall storage efficiency, becomes the parent for the open saline
            // aquifer, brine-filled trap and depleted gas residual gas zone methods.
            if (StorageMethod == CO2InjectionStorageMethod.SalineAquiferOpenSystem ||
                StorageMethod == CO2InjectionStorageMethod.BrineFilledTrap ||
                StorageMethod == CO2InjectionStorageMethod.DepletedGasReservoirResidualGasZone)
                bar0.IsParent = true;
            // bar1 becomes the parent for CO2 enhanced oil recovery, depleted oil residual oil
            // zone and depleted gas residual gas zone.
            if (StorageMethod == CO2InjectionStorageMethod.CO2EnhancedOilRecovery ||
                StorageMethod == CO2InjectionStorageMethod.DepletedOilReservoirResidualOilZone ||
                StorageMethod == CO2InjectionStorageMethod.DepletedGasReservoirResidualGasZone)
                bar1.IsParent = true;
            // The color generator is reseeded with the same value before colors are drawn, so the
            // sequence of colors from GetColor repeats each time this method runs.
            Seed(2007);
            // Dark and Light luminosities alternate from bar1 through bar11. bar0 is left without
            // a color from this block.
            bar1.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar2.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Light);
            bar3.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar4.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Light);
            bar5.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar6.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Light);
            bar7.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar8.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Light);
            bar9.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar10.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Light);
            bar11.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            
            // Each driver is added only when the zone reports that property as anything other than
            // unused. The order of these checks sets the display order.
            if (zone.IsPropertyUsed(x => x.MicroscopicDisplacementEfficiency) != Zone.PropertyStatus.unused)
                items.Add(bar2);
            if (zone.IsPropertyUsed(x => x.VerticalDisplacementEfficiency) != Zone.PropertyStatus.unused)
                items.Add(bar3);
            if (zone.IsPropertyUsed(x => x.HorizontalDisplacementEfficiency) != Zone.PropertyStatus.unused)
                items.Add(bar4);
            if (zone.IsPropertyUsed(x => x.Accessibility) != Zone.PropertyStatus.unused)
                items.Add(bar5);
            if (zone.IsPropertyUsed(x => x.OriginalGasCompressibilityFactor) != Zone.PropertyStatus.unused)
                items.Add(bar6);
            if (zone.IsPropertyUsed(x => x.CO2CompressibilityFactor) != Zone.PropertyStatus.unused)
                items.Add(bar7);
            if (zone.IsPropertyUsed(x => x.FinalReservoirPressure) != Zone.PropertyStatus.unused)
                items.Add(bar8);
            if (zone.IsPropertyUsed(x => x.InitialReservoirPressure) != Zone.PropertyStatus.unused)
                items.Add(bar9);
            if (zone.IsPropertyUsed(x => x.BulkRockCompressibility) != Zone.PropertyStatus.unused)
                items.Add(bar10);
            if (zone.IsPropertyUsed(x => x.WaterCompressibility) != Zone.PropertyStatus.unused)
                items.Add(bar11);
            // The two candidate parents are checked last, so whichever of them are used follow all
            // drivers, bar1 before bar0.
            if (zone.IsPropertyUsed(x => x.VolumetricAndDisplacementEfficiency) != Zone.PropertyStatus.unused)
                items.Add(bar1);
            if (zone.IsPropertyUsed(x => x.StorageEfficiency) != Zone.PropertyStatus.unused)
                items.Add(bar0);
            
            // A list of zero or one bar hides the chart by returning the empty chart, so a parent
            // with no drivers is never shown.
            if (items.Count <= 1)
            {
                return new TornadoChartViewModel(null, null); //Chart Hidden
            }

            // Starts as the empty chart. It is only replaced when bar0 or bar1 was marked parent
            // above.
            var chart = new TornadoChartViewModel(null, null);
            // bar0 is tested first. For the depleted gas residual gas zone method, where both bars
            // are parents, the chart takes the storage efficiency title and axis.
            if (bar0.IsParent)
            {
                chart = new TornadoChartViewModel(items, "CO₂ Storage Efficiency");
                if (Products.HasCO2(products))
                    chart.IsActive = true;
                else
                    chart.IsActive = false;

                chart.ParentName = "CO₂ Storage Efficiency";
                chart.XAxisTitle = "CO₂ Storage Efficiency (%)";
                if (items.Count == 1)
                    chart.IsActive = false;

                return chart;
            }
            else if (bar1.IsParent)
            {
                // Reached only when bar1 alone is parent, the enhanced oil recovery and depleted
                // oil methods. The chart then uses the volumetric-and-displacement naming.
                chart = new TornadoChartViewModel(items, "Volumetric and Displacement Efficiency");
                if (Products.HasCO2(products))
                    chart.IsActive = true;
                else
                    chart.IsActive = false;

                chart.ParentName = "Volumetric and Displacement Efficiency";
                chart.XAxisTitle = "Volumetric and Displacement Efficiency (%)";
                if (items.Count == 1)
                    chart.IsActive = false;

                return chart;
            }
            // A storage method matching neither parent list reaches here and returns the empty
            // chart built above.
            return chart;//Chart hidden
        }
        /// <summary>
        /// Builds the CO2 storage yield tornado. Storage yield is the parent, and efficiency and
        /// the trapped and dissolved CO2 amounts are the drivers. Each driver is shown only when
        /// the zone uses it.
        /// </summary>
        private TornadoChartViewModel GetStorageYieldChart(List<ZoneResult> results, ProductList products, Zone zone)
        {
            if (results == null)
                return new TornadoChartViewModel(null, null);
            if (!Products.HasCO2(products))
                return new TornadoChartViewModel(null, null);
            List<TornadoBar> items = new List<TornadoBar>();
            List<double> CO2Yields = new List<double> { 1, 1, 1, 1, 1 };
            List<double> Efficiencys = new List<double> { 1, 1, 1, 1, 1 };
            List<double> CO2TrappedInPoress = new List<double> { 1, 1, 1, 1, 1 };
            List<double> CO2DissolvedInOils = new List<double> { 1, 1, 1, 1, 1 };
            List<double> CO2DissolvedInBrines = new List<double> { 1, 1, 1, 1, 1 };
            List<double> TotalTrappedAndDissolvedCO2s = new List<double> { 1, 1, 1, 1, 1 };

            // Storage efficiency here is taken as stored, without the ×100 scaling used by the
            // storage efficiency chart.
            CO2Yields = results.Where(x => x != null).Select(x => x.CO2StorageYield).ToList();
            Efficiencys = results.Where(x => x != null).Select(x => x.StorageEfficiency).ToList();
            CO2TrappedInPoress = results.Where(x => x != null).Select(x => x.CO2TrappedInPores).ToList();
            CO2DissolvedInOils = results.Where(x => x != null).Select(x => x.CO2DissolvedInOil).ToList();
            CO2DissolvedInBrines = results.Where(x => x != null).Select(x => x.CO2DissolvedInBrine).ToList();
            TotalTrappedAndDissolvedCO2s = results.Where(x => x != null).Select(x => x.TotalTrappedAndDissolvedCO2).ToList();
            
            var CO2YieldStats = CO2Yields.ToArray().GetStatistics();
            var EfficienciesStats = Efficiencys.ToArray().GetStatistics();
            var CO2TrappedInPoresStats = CO2TrappedInPoress.ToArray().GetStatistics();
            var CO2DissolvedInOilsStats = CO2DissolvedInOils.ToArray().GetStatistics();
            var CO2DissolvedInBrinesStats = CO2DissolvedInBrines.ToArray().GetStatistics();
            var TotalTrappedAndDissolvedCO2Stats = TotalTrappedAndDissolvedCO2s.ToArray().GetStatistics();

            // The storage yield bar is the fixed parent and is always added last, whatever the
            // zone's property usage.
            TornadoBar bar0 = new TornadoBar(CO2YieldStats, "Storage Yield");
            bar0.IsParent = true;
            TornadoBar bar1 = new TornadoBar(EfficienciesStats, "CO₂ Storage Efficiency");
            TornadoBar bar2 = new TornadoBar(CO2TrappedInPoresStats, "CO₂ Trapped in Pores");
            TornadoBar bar3 = new TornadoBar(CO2DissolvedInOilsStats, "CO₂ Dissolved in Oil");
            TornadoBar bar4 = new TornadoBar(CO2DissolvedInBrinesStats, "CO₂ Dissolved in Brine");
            TornadoBar bar5 = new TornadoBar(TotalTrappedAndDissolvedCO2Stats, "Total Trapped and Dissolved CO₂");

            // Reseeding gives the same color sequence on every build. Here all six bars, the
            // parent included, draw Dark colors.
            Seed(2007);
            bar0.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar1.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar2.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar3.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar4.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar5.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);

            // Each driver is added only when its property is not unused, in the order efficiency,
            // trapped in pores, dissolved in oil, dissolved in brine, total.
            if (zone.IsPropertyUsed(x => x.StorageEfficiency) != Zone.PropertyStatus.unused)
                items.Add(bar1);
            if (zone.IsPropertyUsed(x => x.CO2TrappedInPores) != Zone.PropertyStatus.unused)
                items.Add(bar2);
            if (zone.IsPropertyUsed(x => x.CO2DissolvedInOil) != Zone.PropertyStatus.unused)
                items.Add(bar3);
            if (zone.IsPropertyUsed(x => x.CO2DissolvedInBrine) != Zone.PropertyStatus.unused)
                items.Add(bar4);
            if (zone.IsPropertyUsed(x => x.TotalTrappedAndDissolvedCO2) != Zone.PropertyStatus.unused)
                items.Add(bar5);
            items.Add(bar0);
            // Because the parent is always added, a count of one means no driver is used, and the
            // chart is hidden.
            if (items.Count == 1)
            {
                return new TornadoChartViewModel(null, null); //Chart Hidden
            }

            var chart = new TornadoChartViewModel(items, "CO₂ Storage Yield");

            if (Products.HasCO2(products))
                chart.IsActive = true;
            else
                chart.IsActive = false;

            chart.ParentName = "CO₂ Storage Yield";
            // CO2StorageYieldUnit already starts with " (", so it is appended directly after the
            // title text.
            chart.XAxisTitle = "CO₂ Storage Yield" + CO2StorageYieldUnit;
            return chart;
        }
        /// <summary>
        /// Builds the tornado for CO2 trapped in pores. CO2 density and final CO2 saturation are
        /// the drivers. Unlike the other CO2 charts, the parent itself is added only when the zone
        /// uses it.
        /// </summary>
        private TornadoChartViewModel GetCO2TrappedInPoresChart(List<ZoneResult> results, ProductList products, Zone zone)
        {
            if (results == null)
                return new TornadoChartViewModel(null, null);
            if (!Products.HasCO2(products))
                return new TornadoChartViewModel(null, null);
            List<TornadoBar> items = new List<TornadoBar>();
            List<double> CO2TrappedInPoress = new List<double> { 1, 1, 1, 1, 1 };
            List<double> CO2Densitys = new List<double> { 1, 1, 1, 1, 1 };
            List<double> FinalCO2Saturations = new List<double> { 1, 1, 1, 1, 1 };

            // The three lists are filled from non-null results in the same order, so they stay
            // aligned trial by trial.
            CO2TrappedInPoress = results.Where(x => x != null).Select(x => x.CO2TrappedInPores).ToList();
            CO2Densitys = results.Where(x => x != null).Select(x => x.CO2Density).ToList();
            FinalCO2Saturations = results.Where(x => x != null).Select(x => x.FinalCO2Saturation).ToList();
            
            var CO2TrappedInPoresStats = CO2TrappedInPoress.ToArray().GetStatistics();
            var CO2DensityStats = CO2Densitys.ToArray().GetStatistics();
            var FinalCO2SaturationsStats = FinalCO2Saturations.ToArray().GetStatistics();

            TornadoBar bar0 = new TornadoBar(CO2DensityStats, "CO₂ Density");
            TornadoBar bar1 = new TornadoBar(FinalCO2SaturationsStats, "Final CO₂ Saturation");
            TornadoBar bar2 = new TornadoBar(CO2TrappedInPoresStats, "CO₂ Trapped in Pores");
            bar2.IsParent = true;

            // The reseed makes the two driver colors repeat on every build. The parent keeps
            // TornadoBar's default color.
            Seed(2007);
            bar0.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar1.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);

            // Both drivers and the parent pass through the same used-property check.
            if (zone.IsPropertyUsed(x => x.CO2Density) != Zone.PropertyStatus.unused)
                items.Add(bar0);
            if (zone.IsPropertyUsed(x => x.FinalCO2Saturation) != Zone.PropertyStatus.unused)
                items.Add(bar1);
            if (zone.IsPropertyUsed(x => x.CO2TrappedInPores) != Zone.PropertyStatus.unused)
                items.Add(bar2);

            // Only exactly one bar hides the chart. With no used properties the list is empty, and
            // the code goes on to build a chart from it.
            if (items.Count == 1)
            {
                return new TornadoChartViewModel(null, null); //Chart Hidden
            }

            var chart = new TornadoChartViewModel(items, "CO₂ Trapped in Pores");

            if (Products.HasCO2(products))
                chart.IsActive = true;
            else
                chart.IsActive = false;

            chart.ParentName = "CO₂ Trapped in Pores";
            // The axis unit here is written as fixed text, not taken from the prospect's unit
            // settings.
            chart.XAxisTitle = "CO₂ Trapped in Pores (kg/m³)";

            if (items.Count == 1)
                chart.IsActive = false;
            return chart;

        }
        /// <summary>
        /// Builds the tornado for CO2 dissolved in oil. Initial and final oil saturation, the oil
        /// swelling factor and the final oil CO2 concentration are the drivers, each shown only
        /// when used.
        /// </summary>
        private TornadoChartViewModel GetCO2DissolvedInOilChart(List<ZoneResult> results, ProductList products, Zone zone)
        {
            if (results == null)
                return new TornadoChartViewModel(null, null);
            if (!Products.HasCO2(products))
                return new TornadoChartViewModel(null, null);
            List<TornadoBar> items = new List<TornadoBar>();
            List<double> CO2DissolvedInOils = new List<double> { 1, 1, 1, 1, 1 };
            List<double> FinalOilSaturations = new List<double> { 1, 1, 1, 1, 1 };
            List<double> InitialOilSaturations = new List<double> { 1, 1, 1, 1, 1 };
            List<double> OilSwellingFactors = new List<double> { 1, 1, 1, 1, 1 };
            List<double> FinalOilCO2Concentrations = new List<double> { 1, 1, 1, 1, 1 };

            // All five lists are filled from non-null results in the same order, so each index
            // refers to the same trial.
            CO2DissolvedInOils = results.Where(x => x != null).Select(x => x.CO2DissolvedInOil).ToList();
            FinalOilSaturations = results.Where(x => x != null).Select(x => x.FinalOilSaturation).ToList();
            InitialOilSaturations = results.Where(x => x != null).Select(x => x.InitialOilSaturation).ToList();
            OilSwellingFactors = results.Where(x => x != null).Select(x => x.OilSwellingFactor).ToList();
            FinalOilCO2Concentrations = results.Where(x => x != null).Select(x => x.FinalOilCO2Concentration).ToList();
            
            var CO2DissolvedInOilsStats = CO2DissolvedInOils.ToArray().GetStatistics();
            var FinalOilSaturationsStats = FinalOilSaturations.ToArray().GetStatistics();
            var InitialOilSaturationsStats = InitialOilSaturations.ToArray().GetStatistics();
            var OilSwellingFactorsStats = OilSwellingFactors.ToArray().GetStatistics();
            var FinalOilCO2ConcentrationsStats = FinalOilCO2Concentrations.ToArray().GetStatistics();

            TornadoBar bar0 = new TornadoBar(InitialOilSaturationsStats, "Initial Oil Saturation");
            TornadoBar bar1 = new TornadoBar(OilSwellingFactorsStats, "Oil Swelling Factor");
            TornadoBar bar2 = new TornadoBar(FinalOilCO2ConcentrationsStats, "Final Oil CO₂ Concentration");
            TornadoBar bar3 = new TornadoBar(FinalOilSaturationsStats, "Final Oil Saturation");
            TornadoBar bar4 = new TornadoBar(CO2DissolvedInOilsStats, "CO₂ Dissolved in Oil");
            bar4.IsParent = true;

            // Colors are drawn starting with bar3 after the reseed, so bar3 takes the first color
            // in the sequence and bar0 the second.
            Seed(2007);
            bar3.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar0.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar1.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar2.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);

            // The drivers are added in the order initial saturation, swelling factor, CO2
            // concentration, final saturation. Each is skipped when the zone marks it unused.
            if (zone.IsPropertyUsed(x => x.InitialOilSaturation) != Zone.PropertyStatus.unused)
                items.Add(bar0);
            if (zone.IsPropertyUsed(x => x.OilSwellingFactor) != Zone.PropertyStatus.unused)
                items.Add(bar1);
            if (zone.IsPropertyUsed(x => x.FinalOilCO2Concentration) != Zone.PropertyStatus.unused)
                items.Add(bar2);
            if (zone.IsPropertyUsed(x => x.FinalOilSaturation) != Zone.PropertyStatus.unused)
                items.Add(bar3);
            // The parent is always added, so a count of one below means none of the four drivers
            // is used.
            items.Add(bar4);
            if (items.Count == 1)
            {
                return new TornadoChartViewModel(null, null); //Chart Hidden
            }

            var chart = new TornadoChartViewModel(items, "CO₂ Dissolved in Oil");

            if (Products.HasCO2(products))
                chart.IsActive = true;
            else
                chart.IsActive = false;

            chart.ParentName = "CO₂ Dissolved in Oil";
            // As in the other dissolved and trapped charts, the axis unit is fixed text rather
            // than coming from SetUnits.
            chart.XAxisTitle = "CO₂ Dissolved in Oil (kg/m³)";

            if (items.Count == 1)
                chart.IsActive = false;
            return chart;
        }
        /// <summary>
        /// Builds the tornado for CO2 dissolved in brine. The final water, gas, oil and CO2
        /// saturations and the final brine CO2 concentration are the drivers, each shown only when
        /// used.
        /// </summary>
        private TornadoChartViewModel GetCO2DissolvedInBrineChart(List<ZoneResult> results, ProductList products, Zone zone)
        {
            if (results == null)
                return new TornadoChartViewModel(null, null);
            if(!Products.HasCO2(products))
                return new TornadoChartViewModel(null, null);
            List<TornadoBar> items = new List<TornadoBar>();
            List<double> FinalWaterSaturations = new List<double> { 1, 1, 1, 1, 1 };
            List<double> FinalGasSaturations = new List<double> { 1, 1, 1, 1, 1 };
            List<double> FinalBrineCO2Concentrations = new List<double> { 1, 1, 1, 1, 1 };
            List<double> FinalOilSaturations = new List<double> { 1, 1, 1, 1, 1 };
            List<double> FinalCO2Saturations = new List<double> { 1, 1, 1, 1, 1 };
            List<double> CO2DissolvedInBrines = new List<double> { 1, 1, 1, 1, 1 };

            // The six lists are filled from non-null results in the same order, so statistics for
            // every bar cover the same trials.
            FinalGasSaturations = results.Where(x => x != null).Select(x => x.FinalGasSaturation).ToList();
            FinalWaterSaturations = results.Where(x => x != null).Select(x => x.FinalWaterSaturation).ToList();
            FinalBrineCO2Concentrations = results.Where(x => x != null).Select(x => x.FinalBrineCO2Concentration).ToList();
            FinalOilSaturations = results.Where(x => x != null).Select(x => x.FinalOilSaturation).ToList();
            FinalCO2Saturations = results.Where(x => x != null).Select(x => x.FinalCO2Saturation).ToList();
            CO2DissolvedInBrines = results.Where(x => x != null).Select(x => x.CO2DissolvedInBrine).ToList();
            
            var FinalWaterSaturationsStats = FinalWaterSaturations.ToArray().GetStatistics();
            var FinalGasSaturationsStats = FinalGasSaturations.ToArray().GetStatistics();
            var FinalBrineCO2ConcentrationsStats = FinalBrineCO2Concentrations.ToArray().GetStatistics();
            var FinalOilSaturationsStats = FinalOilSaturations.ToArray().GetStatistics();
            var FinalCO2SaturationsStats = FinalCO2Saturations.ToArray().GetStatistics();
            var CO2DissolvedInBrinesStats = CO2DissolvedInBrines.ToArray().GetStatistics();

            TornadoBar bar0 = new TornadoBar(FinalWaterSaturationsStats, "Final Water Saturation");
            TornadoBar bar1 = new TornadoBar(FinalGasSaturationsStats, "Final Gas Saturation");
            TornadoBar bar2 = new TornadoBar(FinalBrineCO2ConcentrationsStats, "Final Brine CO₂ Concentration");
            TornadoBar bar3 = new TornadoBar(FinalOilSaturationsStats, "Final Oil Saturation");
            TornadoBar bar4 = new TornadoBar(FinalCO2SaturationsStats, "Final CO₂ Saturation");
            TornadoBar bar5 = new TornadoBar(CO2DissolvedInBrinesStats, "CO₂ Dissolved in Brine");
            bar5.IsParent = true;

            // After the reseed, the five drivers draw Dark colors in order from bar0 to bar4. The
            // parent is not colored here.
            Seed(2007);
            bar0.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar1.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar2.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar3.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
            bar4.MarkerColor = GetColor(ColorScheme.Random, Luminosity.Dark);
          

            // The drivers are added in the order water, gas, brine concentration, oil, CO2
            // saturation, each gated by the zone's used-property check.
            if (zone.IsPropertyUsed(x => x.FinalWaterSaturation) != Zone.PropertyStatus.unused)
                items.Add(bar0);
            if (zone.IsPropertyUsed(x => x.FinalGasSaturation) != Zone.PropertyStatus.unused)
                items.Add(bar1);
            if (zone.IsPropertyUsed(x => x.FinalBrineCO2Concentration) != Zone.PropertyStatus.unused)
                items.Add(bar2);
            if (zone.IsPropertyUsed(x => x.FinalOilSaturation) != Zone.PropertyStatus.unused)
                items.Add(bar3);
            if (zone.IsPropertyUsed(x => x.FinalCO2Saturation) != Zone.PropertyStatus.unused)
                items.Add(bar4);
            // The brine parent is always added, so the chart is hidden below exactly when no
            // driver is used.
            items.Add(bar5);
            if (items.Count == 1)
            {
                return new TornadoChartViewModel(null, null); //Chart Hidden
            }

            var chart = new TornadoChartViewModel(items, "CO₂ Dissolved in Brine");

            if (Products.HasCO2(products))
                chart.IsActive = true;
            else
                chart.IsActive = false;

            chart.ParentName = "CO₂ Dissolved in Brine";
            // The axis title carries a fixed unit rather than one from the prospect's unit
            // settings.
            chart.XAxisTitle = "CO₂ Dissolved in Brine (kg/m³)";

            if (items.Count == 1)
                chart.IsActive = false;
            return chart;
        }
        #endregion CO2 Charts
        

        #region Public Properties

        /// <summary>
        /// Bound list of host view models, one per active zone. The constructor fills it through
        /// the getter and Add, so it raises collection changes rather than a property change.
        /// </summary>
        public ReactiveList<ZoneTornadoesViewHostViewModel> ZoneTornadoesViewHostViewModels
        {
            get { return _ZoneTornadoesViewHostViewModels; }
            // RaiseAndSetIfChanged only stores the value and raises the property change when the
            // new list differs from the current one.
            set { this.RaiseAndSetIfChanged(ref _ZoneTornadoesViewHostViewModels, value); }
        }

        /// <summary>
        /// The per-zone chart sets. The constructor clears it and adds one entry per active zone,
        /// then wraps each entry in a host view model.
        /// </summary>
        public ReactiveList<ZoneAndTornadoCharts> ZoneChartsList
        {
            get { return _ZoneChartsList; }
            set { this.RaiseAndSetIfChanged(ref _ZoneChartsList, value); }
        }

        /// <summary>
        /// The prospect whose results are charted. The constructor sets it before anything else,
        /// and SetUnits and GetEURChart read its Config.
        /// </summary>
        private IProspect Prospect { get; set; }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Copies unit names from the prospect's ProspectConfig into the string fields, so every
        /// builder can append them to axis titles. It must run after Prospect is set and before any
        /// chart builder.
        /// </summary>
        private void SetUnits()
        {
            // Config must be a ProspectConfig. Otherwise as yields null and the next line throws a
            // NullReferenceException.
            var config = Prospect.Config as ProspectConfig;
            GasProductUnit = config.ProspectUnits.GasBaseUnitString;
            OilProductUnit = config.ProspectUnits.OilBaseUnitString;
            EURAbbreviation = config.ProspectUnits.EquivalentUnitStringAbrv;
            // The two equivalent strings come from passing the liquid unit and the gas unit to
            // GetEquivalentStringAbrv.
            OilEquivUnit = config.ProspectUnits.GetEquivalentStringAbrv(config.ProspectUnits.LiquidUnit);
            GasEquivUnit = config.ProspectUnits.GetEquivalentStringAbrv(config.ProspectUnits.GasUnit);
            OilTotalUnit = config.ProspectUnits.LiquidUnitStringAbrv;
            GasTotalUnit = config.ProspectUnits.GasUnitStringAbrv;
            // These strings get a leading space and parentheses, for example " (bbl)" for a base
            // unit string "bbl", ready to follow a title word.
            GasProductStr = " (" + config.ProspectUnits.GasBaseUnitString + ")";
            OilProductStr = " (" + config.ProspectUnits.OilBaseUnitString + ")";
            PercentStr = " (%)";
            AreaStr = " (" + config.ProspectUnits.AreaUnitsString + ")";
            DepthStr = " (" + config.ProspectUnits.DepthAndThicknessUnitsString + ")";
            VolumeStr = " (" + config.ProspectUnits.RockVolumeUnitsString + ")";
            // The yield strings always divide by acre-feet. They are built from the base unit
            // strings assigned just above, so those must be set first.
            GasYieldStr = " (" + GasProductUnit + "/ac-ft)";
            OilYieldStr = " (" + OilProductUnit + "/ac-ft)";
            // Both CO2 strings are wrapped the same way. They are appended to the CO2 capacity and
            // storage yield axis titles with no added space.
            CO2Unit = " (" + config.ProspectUnits.CO2UnitsStringAbrv + ")";
            CO2StorageYieldUnit = " (" + config.ProspectUnits.CO2UnitString_CO2StorageYieldStr + ")";
        }
        #endregion Private Methods
    }
}
