/*
 * Builds summary statistics rows for one zone's Monte Carlo rock-volume results and exports them
 * as a DataTable. The constructor stores the zone id and mean setting and then calls
 * PopulateResultStatistics, which reduces each result quantity across all supplied results to one
 * statistics object per row. Most rows go through InsertZoneProperty, which drops quantities the
 * zone does not use and attaches input distribution names and correlations. The row list is
 * refilled in place and DataLoaded is bumped afterwards unless the build is silent. GetDataTable
 * later walks the rows in order and writes them, with colour metadata, into a fixed column layout.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ReactiveUI;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf;
using System.Data;
using ZenmeTix.Volumetrics.Models.Options;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    public class RockVolumeStatisticsViewModel : ReactiveObject, ICanReturnDataTable
    {
        /// <summary>
        /// Set only by the constructor; every later rebuild and the correlation label look the zone
        /// up in the active prospect by this id, so the zone must still exist there when
        /// PopulateResultStatistics runs.
        /// </summary>
        private System.Guid ZoneGuid { get; set; }

        private String _Title;
        public String Title
        {
            get => _Title;
            set => this.RaiseAndSetIfChanged(ref _Title, value);
        }

        /// <summary>
        /// Starts as an empty list so the Clear in PopulateResultStatistics never meets null.
        /// Rebuilds mutate this same list instead of assigning a new one, so the setter's change
        /// notification does not fire on a rebuild.
        /// </summary>
        private List<ResultStatisticsModel> _ResultStatistics = new List<ResultStatisticsModel>();
        public List<ResultStatisticsModel> ResultStatistics
        {
            get => _ResultStatistics;
            set => this.RaiseAndSetIfChanged(ref _ResultStatistics, value);
        }

        private int _DataLoaded;
        /// <summary>
        /// A counter rather than a flag: each non-silent rebuild raises it by one, and its change
        /// notification is what signals that the rows were refreshed, since the row list itself is
        /// changed in place.
        /// </summary>
        public int DataLoaded
        {
            get => _DataLoaded;
            set => this.RaiseAndSetIfChanged(ref _DataLoaded, value);
        }

        private bool _meanOverride;
        /// <summary>
        /// Copied into every row as it is built and also forces the arithmetic mean in
        /// GetDataTable; changing it later leaves existing rows as they were until
        /// PopulateResultStatistics runs again.
        /// </summary>
        public bool MeanOverride
        {
            get => _meanOverride;
            set => this.RaiseAndSetIfChanged(ref _meanOverride, value);
        }

        public RockVolumeStatisticsViewModel( string title, List<IZoneResult> results, System.Guid zoneGuid, bool meanOverride, bool buildSilently = false )
        {
            // Must be assigned before PopulateResultStatistics, because InsertZoneProperty and the
            // correlation label read it.
            ZoneGuid = zoneGuid;
            Title = title;
            // Assigned before PopulateResultStatistics, so rows built from the constructor carry
            // the requested MeanOverride.
            MeanOverride = meanOverride;
            PopulateResultStatistics( results, buildSilently );
        }

        /// <summary>
        /// Clears the rows and rebuilds them in a fixed order; GetDataTable writes rows in this
        /// same order. It can be called again later with new results and reuses the stored ZoneGuid
        /// and the current MeanOverride.
        /// </summary>
        public void PopulateResultStatistics( List<IZoneResult> results, bool buildSilently = false )
        {
            // Unit labels are read from the active prospect on every rebuild, so a change of
            // prospect units shows up on the next call.
            IProspectConfig config = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active.Config;
            var areaUnits = config.ProspectUnits.AreaUnitsString;
            var depthUnits = config.ProspectUnits.DepthAndThicknessUnitsString;
            var rockVolume = config.ProspectUnits.RockVolumeUnitsString;

            // A deferred query: each later Select re-enumerates results and re-casts, and any
            // element that is not a ZoneResult throws InvalidCastException on first use.
            var rv = results.Select( x => (ZoneResult) x );           
            ResultStatistics.Clear();
            // The gross and net rock volume rows go through InsertZoneProperty and may be dropped
            // for unused properties; the oil and gas splits pass an empty input key.
            InsertZoneProperty(c => c.Resources.GrossRockVolume, "GrossRockVolume", "GrossRockVolumeSample", "Gross Rock Volume", rockVolume, "", "N1", rv.Select(x => x.Resources.GrossRockVolume).ToArray() );
            InsertZoneProperty(c => c.Resources.GrossOilRockVolume, "GrossOilRockVolume", "", "Gross Rock Volume-Oil", rockVolume, "", "N1", rv.Select(x => x.Resources.GrossOilRockVolume).ToArray() );
            InsertZoneProperty(c => c.Resources.GrossGasRockVolume, "GrossGasRockVolume", "", "Gross Rock Volume-Gas", rockVolume, "", "N1", rv.Select(x => x.Resources.GrossGasRockVolume).ToArray() );
            InsertZoneProperty(c => c.Resources.NetRockVolume, "NetRockVolume", "NetRockVolumeSample", "Net Rock Volume", rockVolume, "", "N1", rv.Select(x => x.Resources.NetRockVolume).ToArray() );
            // These eight rows bypass InsertZoneProperty, so they are added whatever the zone
            // uses, carry no property status and get no distribution name or correlations.
            ResultStatistics.Add(new ResultStatisticsModel("NetOilRockVolume", "Net Rock Volume-Oil", rockVolume, "", "N1", rv.Select(x => x.Resources.NetOilRockVolume).ToArray().GetStatisticsExtended(), false, MeanOverride ));
            ResultStatistics.Add(new ResultStatisticsModel("NetGasRockVolume", "Net Rock Volume-Gas", rockVolume, "", "N1", rv.Select(x => x.Resources.NetGasRockVolume).ToArray().GetStatisticsExtended(), false, MeanOverride ));
            ResultStatistics.Add(new ResultStatisticsModel("TotalPoreVolume", "Total Pore Volume", rockVolume, "", "N1", rv.Select(x => x.TotalPoreVolume).ToArray().GetStatisticsExtended(), false, MeanOverride ));
            ResultStatistics.Add(new ResultStatisticsModel("OilPoreVolume", "Oil Pore Volume", rockVolume, "", "N1", rv.Select(x => x.OilPoreVolume).ToArray().GetStatisticsExtended(), false, MeanOverride ));
            ResultStatistics.Add(new ResultStatisticsModel("GasPoreVolume", "Gas Pore Volume", rockVolume, "", "N1", rv.Select(x => x.GasPoreVolume).ToArray().GetStatisticsExtended(), false, MeanOverride ));
            ResultStatistics.Add(new ResultStatisticsModel("TotalSaturatedPoreVolume", "Total Saturated Pore Volume", rockVolume, "", "N1", rv.Select(x => x.TotalSaturatedPoreVolume).ToArray().GetStatisticsExtended(), false, MeanOverride ));
            ResultStatistics.Add(new ResultStatisticsModel("OilSaturatedPoreVolume", "Oil Saturated Pore Volume", rockVolume, "", "N1", rv.Select(x => x.OilSaturatedPoreVolume).ToArray().GetStatisticsExtended(), false, MeanOverride ));
            ResultStatistics.Add(new ResultStatisticsModel("GasSaturatedPoreVolume", "Gas Saturated Pore Volume", rockVolume, "", "N1", rv.Select(x => x.GasSaturatedPoreVolume).ToArray().GetStatisticsExtended(), false, MeanOverride ));
            // Scalar and array variants of a quantity are inserted as separate rows. The array
            // form flattens every result's array into one sample and keeps only positive values,
            // e.g. results holding [3, 0, 5] and [2] give [3, 5, 2].
            InsertZoneProperty(c => c.ProductiveArea, "ProductiveArea", "ProductiveAreaSample", "Productive Area", areaUnits, "", "N1", rv.Select(x => x.ProductiveArea) );
            InsertZoneProperty(c => c.ProductiveAreaArray, "ProductiveArea", "ProductiveAreaSample", "Productive Area", areaUnits, "", "N1", rv.SelectMany( x => x.ProductiveAreaArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.ProductiveAreaAverage, "ProductiveAreaAverage", "", "Productive Area Average", areaUnits, "", "N1", rv.Select(x => x.ProductiveAreaAverage) );
            InsertZoneProperty(c => c.ClosedArea, "ClosedArea", "ClosedAreaSample", "Closed Area", areaUnits, "", "N1", rv.Select(x => x.ClosedArea) );
            InsertZoneProperty(c => c.ClosedAreaArray, "ClosedArea", "ClosedAreaSample", "Closed Area", areaUnits, "", "N1", rv.SelectMany( x => x.ClosedAreaArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.ColumnHeight, "ColumnHeight", "ColumnHeightSample", "HC Column Height", depthUnits, "", "N1", rv.Select(x => x.ColumnHeight) );
            InsertZoneProperty(c => c.ColumnHeightArray, "ColumnHeightArray", "ColumnHeightSample", "HC Column Height", depthUnits, "", "N1", rv.SelectMany( x => x.ColumnHeightArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.ColumnHeightAggregate, "ColumnHeightAggregate", "", "HC Column Height Aggregate", depthUnits, "", "N1", rv.Select(x => x.ColumnHeightAggregate) );
            // Percent quantities use the P1 format and the unit "%"; GetDataTable later exports
            // that unit as "fraction".
            InsertZoneProperty(c => c.PercentFill, "PercentFill", "PercentFillSample", " % Trap Fill", "%", "", "P1", rv.Select(x => x.PercentFill) );
            InsertZoneProperty(c => c.PercentFillArray, "PercentFill", "PercentFillSample", " % Trap Fill", "%", "", "P1", rv.SelectMany( x => x.PercentFillArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.GrossReservoir, "GrossReservoir", "GrossIntervalSample", "Gross Reservoir Thickness", depthUnits, "", "N2", rv.Select(x => x.GrossReservoir) );
            InsertZoneProperty(c => c.GrossReservoirArray, "GrossReservoirArray", "GrossIntervalSample", "Gross Reservoir Thickness", depthUnits, "", "N2", rv.SelectMany( x => x.GrossReservoirArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.GrossReservoirAggregate, "GrossReservoirAggregate", "", "Gross Reservoir Thickness Aggregate", depthUnits, "", "N2", rv.Select(x => x.GrossReservoirAggregate) );
            InsertZoneProperty(c => c.GrossPay, "GrossPay", "GrossIntervalSample", "Gross Pay", depthUnits, "", "N2", rv.Select(x => x.GrossPay) );
            InsertZoneProperty(c => c.GrossPayArray, "GrossPayArray", "GrossIntervalSample", "Gross Pay", depthUnits, "", "N2", rv.SelectMany( x => x.GrossPayArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.GrossPayAggregate, "GrossPayAggregate", "", "Gross Pay Aggregate", depthUnits, "", "N2", rv.Select(x => x.GrossPayAggregate) );
            InsertZoneProperty(c => c.GeometricCorrectionFactor, "GeometricCorrectionFactor", "GeometricCorrectionFactorSample", "Geometric Correction Factor", "%", "", "P1", rv.Select(x => x.GeometricCorrectionFactor) );
            InsertZoneProperty(c => c.GeometricCorrectionFactorArray, "GeometricCorrectionFactor", "GeometricCorrectionFactorSample", "Geometric Correction Factor", "%", "", "P1", rv.SelectMany( x => x.GeometricCorrectionFactorArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.AvgGrossPay, "AvgGrossPay", "", "Avg Gross Pay", depthUnits, "", "N2", rv.Select(x => x.AvgGrossPay) );
            InsertZoneProperty(c => c.AvgGrossPayArray, "AvgGrossPayArray", "", "Avg Gross Pay", depthUnits, "", "N2", rv.SelectMany( x => x.AvgGrossPayArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.AvgGrossPayAggregate, "AvgGrossPayAggregate", "", "Avg Gross Pay Aggregate", depthUnits, "", "N2", rv.Select(x => x.AvgGrossPayAggregate) );
            InsertZoneProperty(c => c.GrossInterval, "GrossInterval", "GrossIntervalSample", "Gross Interval Thickness", depthUnits, "", "N2", rv.Select(x => x.GrossInterval) );
            InsertZoneProperty(c => c.GrossIntervalArray, "GrossIntervalArray", "GrossIntervalSample", "Gross Interval Thickness", depthUnits, "", "N2", rv.SelectMany( x => x.GrossIntervalArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.GrossIntervalAggregate, "GrossIntervalAggregate", "", "Gross Interval Thickness Aggregate", depthUnits, "", "N2", rv.Select(x => x.GrossIntervalAggregate) );
            InsertZoneProperty(c => c.AverageNetThickness, "AverageNetThickness", "AverageNetThicknessSample", "Average Net Thickness", depthUnits, "", "N2", rv.Select(x => x.AverageNetThickness) );
            InsertZoneProperty(c => c.AverageNetThicknessArray, "AverageNetThicknessArray", "AverageNetThicknessSample", "Average Net Thickness", depthUnits, "", "N2", rv.SelectMany( x => x.AverageNetThicknessArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.AverageNetThicknessAggregate, "AverageNetThicknessAggregate", "", "Average Net Thickness Aggregate", depthUnits, "", "N2", rv.Select(x => x.AverageNetThicknessAggregate) );
            // The input key holds two alternatives separated by '|'; InsertZoneProperty tries them
            // in order and uses the first one that matches an enabled distribution.
            InsertZoneProperty(c => c.NetToGross, "NetToGross", "NetToGrossSample|NetToGrossRatioSample", "Net/Gross", "%", "", "P1", rv.Select(x => x.NetToGross) );
            InsertZoneProperty(c => c.NetToGrossArray, "NetToGross", "NetToGrossSample", "Net/Gross", "%", "", "P1", rv.SelectMany( x => x.NetToGrossArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.NetReservoir, "NetReservoir", "", "Avg Net Reservoir", rockVolume, "", "N2", rv.Select(x => x.NetReservoir) );
            InsertZoneProperty(c => c.NetReservoirThickness, "NetReservoirThickness", "AverageNetThicknessSample", "Avg Net Reservoir Thickness", depthUnits, "", "N2", rv.Select(x => x.NetReservoirThickness) );
            // Builds a label suffix from the zone's productive area to net pay correlation,
            // formatted with N2 in the current culture, e.g. 0.456 becomes "(r=0.46)". Every link
            // in the chain is asserted non-null, so a missing zone or volume throws here.
            var ccStr = "(r=" + Lookup.ActiveProspect()!.Data!.Zones[ZoneGuid]!.Volume!.NetRockVolume!.ProductiveAreaNetPayCorrelation.ToString("N2") + ")";
            InsertZoneProperty(c => c.CrossCheckNetPay, "CrossCheckNetPay", "", "Average Net Pay " + ccStr, depthUnits, "", "N2", rv.Select(x => x.CrossCheckNetPay) );
            InsertZoneProperty(c => c.AvgNetPay, "AvgNetPay", "NetPaySample", "Average Net Pay", depthUnits, "", "N2", rv.Select(x => x.AvgNetPay) );
            InsertZoneProperty(c => c.NetPayArray, "NetPayArray", "NetPaySample", "Average Net Pay", depthUnits, "", "N2", rv.SelectMany( x => x.NetPayArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.NetPayAggregate, "NetPayAggregate", "", "Average Net Pay Aggregate", depthUnits, "", "N2", rv.Select(x => x.NetPayAggregate) );
            InsertZoneProperty(c => c.CrestalDepth, "CrestalDepth", "CrestalDepthSample", "Crestal Depth", depthUnits, "", "N2", rv.Select(x => x.CrestalDepth) );
            InsertZoneProperty(c => c.CrestalDepthArray, "CrestalDepthArray", "CrestalDepthSample", "Crestal Depth", depthUnits, "", "N2", rv.SelectMany( x => x.CrestalDepthArray ).Where(x => x > 0) );
            InsertZoneProperty(c => c.MaximumSpillPoint, "MaximumSpillPoint", "MaximumSpillPointSample", "Maximum Spill Point", depthUnits, "", "N2", rv.Select(x => x.MaximumSpillPoint) );
            InsertZoneProperty(c => c.MaximumSpillPointArray, "MaximumSpillPointArray", "MaximumSpillPointSample", "Maximum Spill Point", depthUnits, "", "N2", rv.SelectMany( x => x.MaximumSpillPointArray ).Where(x => x > 0) );
            // Counts use the unit label "integer" but still keep one decimal through N1.
            InsertZoneProperty(c => c.NumberOfPayZones, "NumberOfPayZones", "NumberOfPayZonesSample", "Number of Pay Zones", "integer", "", "N1", rv.Select(x => x.NumberOfPayZones) );
            InsertZoneProperty(c => c.OilProportion, "OilProportion", "OilProportionPercentSample", "Oil Proportion", "%", "", "P1", rv.Select(x => x.OilProportion) );
            // Contacts are reduced as absolute values, so depths stored with either sign are
            // combined as positive numbers.
            InsertZoneProperty(c => c.GasOilContact, "GasOilContact", "GasOilContactSample", "Gas / Oil Contact", depthUnits, "", "N2", rv.Select(x => Math.Abs(x.GasOilContact)) );
            InsertZoneProperty(c => c.OilWaterContact, "OilWaterContact", "OilWaterContactSample", "Oil / Water Contact", depthUnits, "", "N2", rv.Select(x => Math.Abs(x.OilWaterContact)) );
            InsertZoneProperty(c => c.GasWaterContact, "GasWaterContact", "GasWaterContactSample", "Gas / Water Contact", depthUnits, "", "N2", rv.Select(x => Math.Abs(x.GasWaterContact)) );
            // The absolute value is taken before the positive filter, so negative contact depths
            // survive and only zeros are dropped.
            InsertZoneProperty(c => c.GasOilContactArray, "GasOilContactArray", "GasOilContactSample", "Gas / Oil Contact", depthUnits, "", "N2", rv.SelectMany( x => x.GasOilContactArray ).Select( x => Math.Abs(x)  ).Where(x => x > 0) );
            InsertZoneProperty(c => c.OilWaterContactArray, "OilWaterContactArray", "OilWaterContactSample", "Oil / Water Contact", depthUnits, "", "N2", rv.SelectMany( x => x.OilWaterContactArray ).Select( x => Math.Abs(x)  ).Where(x => x > 0) );
            InsertZoneProperty(c => c.GasWaterContactArray, "GasWaterContactArray", "GasWaterContactSample", "Gas / Water Contact", depthUnits, "", "N2", rv.SelectMany( x => x.GasWaterContactArray ).Select( x => Math.Abs(x)  ).Where(x => x > 0) );

            // Runs after all rows exist, so the direct rows and the InsertZoneProperty rows both
            // get the "Rock Volume | " prefix before their name.
            foreach ( var item in ResultStatistics )
            {
                item.LongDescription = $"Rock Volume | {item.Name}";
            }

            // Skipped for silent builds, so callers that build without a refresh signal do not
            // trigger one.
            if (!buildSilently) DataLoaded++;
        }

        /// <summary>
        /// Adds one row only if the zone uses the property that expression points to. Unused
        /// properties get no row at all, so the row count depends on the zone setup. Input
        /// properties are enriched with the name of any enabled input distribution and its non-zero
        /// correlations. Other statuses get a row with no distribution name and a null correlation
        /// string.
        /// </summary>
        private void InsertZoneProperty(Expression<Func<ZoneResult, object>> expression, string key , string inputKey, string title, string unit, string category, string numFormat, IEnumerable<double> values)
        {
            // The sample is materialised and its statistics computed before the usage check, so an
            // unused property still costs one pass over its values.
            var distStats = values.ToArray().GetStatisticsExtended();
            // The zone decides from the expression whether the property is unused, an input or
            // something else; only those three branches are handled below.
            var status = ((Models.Zone)ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active.Data.Zones[ZoneGuid]).IsPropertyUsed( expression );
            if ( status == Models.Zone.PropertyStatus.unused ) return;
            ResultStatisticsModel resultStat;
            if ( status == Models.Zone.PropertyStatus.input ) 
            {
                var distName = "Deterministic";
                var inputCorrels = String.Empty;

                DistributionMapping? distMapping = null;
                // A key without '|' yields a single part, so the loop runs exactly once.
                var inputParts = inputKey.Split( '|' );
                foreach ( var inputPart in inputParts )
                {
                    // Takes the first enabled mapping whose property path contains both the zone
                    // id text and the key part; if that entry is not a DistributionMapping the
                    // cast gives null and the next part is tried.
                    distMapping = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active.Distributions
                                                                                            .Where( x => x.IsEnabled )
                                                                                            .Where( x => x.Property.Contains( ZoneGuid.ToString() ) )
                                                                                            .Where( x => x.Property.Contains( inputPart ) ).FirstOrDefault() as DistributionMapping; 

                    if ( distMapping is not null ) break;
                }

                if ( distMapping is not null )
                {
                    // Resolves the mapping's property back to a distribution object only to read
                    // its display name, which falls back to "Deterministic" when null.
                    var dist = DistributionService.DistributionsFromMap( ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active.Distributions,
                                                                         distMapping.Property, true )
                                                                         .FirstOrDefault();
                    distName = dist.DisplayName ?? "Deterministic";
                    var correls = CorrelationService.Current.GetPairsFor( distMapping.Property, ZenmeTix.Wpf.Controls.CorrelatedPairDataPathCardinality.AsPrimary );
                    // Keeps only correlations whose coefficient is not almost zero and whose
                    // partner has a display name, joined with "; ", e.g. "A: r=0.60; B: r=-0.30".
                    // An empty string means no such pairs or no mapping.
                    inputCorrels = String.Join("; ", correls.Where( x => !x.Rho.AlmostEquals(0) && !String.IsNullOrWhiteSpace(x.PrimaryParameterInfo.DisplayName) ).Select( x => $"{x.PrimaryParameterInfo.DisplayName}: r={x.Rho:N2}" ) );
                }

                // Input rows get a distribution name and a correlation string, which may be empty.
                resultStat = new ResultStatisticsModel(key, title, unit, category, numFormat, distStats, status, distName, true, MeanOverride, inputCorrels);
            }
            else resultStat = new ResultStatisticsModel(key, title, unit, category, numFormat, distStats, status, "", true, MeanOverride, null );
            ResultStatistics.Add( resultStat );
        }

        /// <summary>
        /// Produces the export table, one row per statistic in list order. A category subheading
        /// row is emitted whenever the category changes; every row built here has the empty
        /// category, which equals the starting value, so no subheadings appear.
        /// </summary>
        public DataTable GetDataTable()
        {
            // Create the new table
            DataTable tbl = new DataTable();
            tbl.TableName = Title;

            var meanOption = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Config.DistributionSettings.DistributionMean;
            // MeanOverride wins over the application's configured mean type, which also changes
            // the header of the mean column below.
            if ( MeanOverride ) meanOption = DistributionMeanType.AverageOfAll;

            // Add the columns
            var headerColor = "#a6a6a6";
            // The column order here must match the order of values in each row array below; both
            // hold fifteen entries.
            tbl.Columns.Add(BuildDataColumn("Long Descriptor", typeof(string), headerColor));
            tbl.Columns.Add(BuildDataColumn( Title, typeof(string), headerColor ));
            tbl.Columns.Add(BuildDataColumn("Unit", typeof(string), headerColor));

            tbl.Columns.Add(BuildDataColumn("P99", typeof(double), headerColor));
            tbl.Columns.Add(BuildDataColumn("P90", typeof(double), headerColor));
            tbl.Columns.Add(BuildDataColumn("P50", typeof(double), headerColor));
            // The header tells readers which mean was chosen: "Mean" for the plain average,
            // otherwise the mean clipped to the P99 to P01 range.
            tbl.Columns.Add(BuildDataColumn(meanOption == DistributionMeanType.AverageOfAll ? "Mean" : "P99-P01 Mean", typeof(double), headerColor));
            tbl.Columns.Add(BuildDataColumn("P10", typeof(double), headerColor));
            tbl.Columns.Add(BuildDataColumn("P01", typeof(double), headerColor));
            tbl.Columns.Add(BuildDataColumn("P10:P90 Ratio", typeof(double), headerColor));
            tbl.Columns.Add(BuildDataColumn("Pmean", typeof(double), headerColor));

            // The last four text columns carry a blue text colour through column metadata; the
            // others default to black.
            tbl.Columns.Add(BuildDataColumn("Shape", typeof(string), headerColor, "#0404f9"));
            tbl.Columns.Add(BuildDataColumn("Min Clip", typeof(string), headerColor, "#0404f9"));
            tbl.Columns.Add(BuildDataColumn("Max Clip", typeof(string), headerColor, "#0404f9"));
            tbl.Columns.Add(BuildDataColumn("Correls", typeof(string), headerColor, "#0404f9"));

            string currCat = "";
            List<int> subHeadRows = new List<int>();

            foreach (var stat in ResultStatistics)
            {
                if (stat.Category != currCat)
                {
                    currCat = stat.Category;
                    // A one-value array fills only the first column; the remaining cells stay
                    // DBNull. The row's index is recorded so consumers can style it as a
                    // subheading.
                    tbl.Rows.Add(new object[] { stat.Category });
                    subHeadRows.Add(tbl.Rows.Count - 1);
                }

                string unit = stat.Unit;
                // Percent values are stored as raw doubles without the P1 format, so the unit is
                // relabelled "fraction", e.g. 0.25 rather than 25%.
                if (unit == "%")
                    unit = "fraction";

                // A NaN mean, such as from an empty sample, is written as 0 so the double column
                // never holds NaN.
                var meanVal = meanOption == DistributionMeanType.AverageOfAll ? stat.Statistics.Mean : stat.Statistics.ClippedMean;
                if (Double.IsNaN(meanVal))
                    meanVal = 0.0;

                // The NaN ratio fallback is the literal 0, which the conditional converts to
                // double, so the boxed value still fits the double column. The clip cells are
                // filled only when Minimum exceeds P99 or Maximum is below P01, otherwise left
                // empty.
                tbl.Rows.Add(new object[]
                    {
                        stat.LongDescription,
                        stat.Name,
                        unit,
                        stat.Statistics.P99,
                        stat.Statistics.P90,
                        stat.Statistics.P50,
                        meanVal,
                        stat.Statistics.P10,
                        stat.Statistics.P01,
                        Double.IsNaN(stat.Statistics.P10P90Ratio) ? 0 : stat.Statistics.P10P90Ratio,
                        stat.Statistics.PMean,
                        stat.DistributionShape,
                        stat.Statistics.Minimum > stat.Statistics.P99 ? stat.Statistics.Minimum.ToString() : string.Empty,
                        stat.Statistics.Maximum < stat.Statistics.P01 ? stat.Statistics.Maximum.ToString() : string.Empty,
                        stat.CorrelString
                    });
            }

            // Stores a copy of the subheading row indices under "SubHeadRows" for whatever renders
            // the table.
            tbl.ExtendedProperties["SubHeadRows"] = subHeadRows.ToList();

            return tbl;
        }

        /// <summary>
        /// Records header and text colours as hex strings in the column's extended properties; the
        /// table keeps them only as metadata for later rendering.
        /// </summary>
        private DataColumn BuildDataColumn(string name, Type type, string headerColor, string columnTextColor = "#000000")
        {
            var column = new DataColumn(name, type);
            column.ExtendedProperties["HeaderColorHex"] = headerColor;
            column.ExtendedProperties["ColumnTextColorHex"] = columnTextColor;
            return column;
        }
    }
}
