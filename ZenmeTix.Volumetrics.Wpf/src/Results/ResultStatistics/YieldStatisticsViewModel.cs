/*
 * Builds and exports summary statistics for one zone's yield-related Monte Carlo results. The
 * constructor stores the zone Guid and title, then PopulateResultStatistics reads the active
 * prospect's unit strings and calls InsertYieldProperty once per yield property.
 * InsertYieldProperty computes extended statistics and, only when the zone uses that property,
 * appends a ResultStatisticsModel; input properties also carry a distribution name and correlation
 * text. After filling, each row gets a "Yield | " long description and DataLoaded is incremented
 * unless building silently. GetDataTable flattens ResultStatistics into a DataTable whose columns
 * carry header and text colour hex strings as extended properties.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using Options = ZenmeTix.Volumetrics.Models.Options;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics {
    public class YieldStatisticsViewModel : ReactiveObject, ICanReturnDataTable{
        public Guid ZoneGuid { get; set; }
        private string _Title;
        /// <summary>
        /// RaiseAndSetIfChanged stores the value and raises PropertyChanged only when it differs
        /// from the current one.
        /// </summary>
        public string Title { get { return _Title; } set { this.RaiseAndSetIfChanged(ref _Title, value); } }

        private int _DataLoaded;
        private List<ResultStatisticsModel> _ResultStatistics = new List<ResultStatisticsModel>();

        /// <summary>
        /// Replacing the list raises a change notification, but adding rows to it raises none,
        /// because List&lt;T&gt; has no change events of its own.
        /// </summary>
        public List<ResultStatisticsModel> ResultStatistics {
            get { return _ResultStatistics; }
            set {
                this.RaiseAndSetIfChanged(ref _ResultStatistics, value);
            }
        }

        /// <summary>
        /// A counter rather than a flag: each non-silent population raises it by one (0 to 1, 1 to
        /// 2), so every completed load produces a new value and a change notification.
        /// </summary>
        public int DataLoaded {
            get { return _DataLoaded; }
            set { this.RaiseAndSetIfChanged(ref _DataLoaded, value); }
        }

        public YieldStatisticsViewModel(string title, List<IZoneResult> results, Guid zoneGuid, 
            bool buildSilently = false) {
            // ZoneGuid must be set before PopulateResultStatistics runs, because both the CO2
            // check and InsertYieldProperty index the prospect's Zones by it.
            ZoneGuid = zoneGuid;
            Title = title;
            PopulateResultStatistics(results, buildSilently);
        }
        /// <summary>
        /// Rows are appended to ResultStatistics without clearing it first, so a second call adds a
        /// second set of rows after the first.
        /// </summary>
        public void PopulateResultStatistics(List<IZoneResult> results, bool buildSilently = false) {
            var config = (ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active).Config;

            string gasUnit = config.ProspectUnits.YieldUnitString_GasAbrv;
            string oilUnit = config.ProspectUnits.YieldUnitString_OilAbrv;
            string FVFUnit = config.ProspectUnits.YieldUnitString_FVF;
            string gefUnit = config.ProspectUnits.YieldUnitString_GEF;
            string solGasUnit = config.ProspectUnits.YieldUnitString_SolutionGas;
            string condUnit = config.ProspectUnits.YieldUnitString_Cond;
            // The CO2 test decides which oil recovery efficiency row is built further down: the
            // incremental (ΔRE) variant or the plain one.
            bool HasCO2 = Products.HasCO2(Lookup.ActiveProspect().Data.Zones[ZoneGuid].ProductIdentification.Products);
            // The cast is deferred. It runs inside each InsertYieldProperty call when the values
            // are materialised, so every element of results must be a ZoneResult. Each property
            // re-enumerates the list.
            var zoneResults = results.Select(x => (ZoneResult)x);

            // Each call passes the ZoneResult property as an expression, the output key, the input
            // key used to find its distribution (empty when none is searched for), title, unit, an
            // empty category, a .NET number format, and that property's value for every result.
            InsertYieldProperty(c => c.OilRecoverable, "OilRecoverable", "", "Recoverable Oil Yield", oilUnit, "", "N0", zoneResults.Select(x => x.OilRecoverable));
            InsertYieldProperty(c => c.OilInPlace, "OilInPlace", "", "Oil In-Place Resource Density", oilUnit, "", "N0", zoneResults.Select(x => x.OilInPlace));
            InsertYieldProperty(c => c.GasRecoverable, "GasRecoverable", "", "Recoverable Raw Gas Yield", gasUnit, "", "N0", zoneResults.Select(x => x.GasRecoverable));
            InsertYieldProperty(c => c.GasInPlace, "GasInPlace", "", "In-Place Raw Gas Resource Density", gasUnit, "", "N0", zoneResults.Select(x => x.GasInPlace));
            // Percent properties use "P" formats, so stored values are fractions: 0.215 displays
            // as 21.5% with P1.
            InsertYieldProperty(c => c.ReservoirPorosity, "ReservoirPorosity", "PorositySample", "Porosity", "%", "", "P1", zoneResults.Select(x => x.ReservoirPorosity));
            InsertYieldProperty(c => c.ReservoirHCSaturation, "ReservoirHCSaturation", "SaturationSample", "HC Saturation", "%", "", "P1", zoneResults.Select(x => x.ReservoirHCSaturation));
            InsertYieldProperty(c => c.ReservoirWaterSaturation, "ReservoirWaterSaturation", "", "Water Saturation", "%", "", "P1", zoneResults.Select(x => x.ReservoirWaterSaturation));
            InsertYieldProperty(c => c.FormationVolumeFactor, "FormationVolumeFactor", "FormationVolumeFactorSample", "Oil Formation Volume Factor", FVFUnit, "", "N4", zoneResults.Select(x => x.FormationVolumeFactor));
            if(HasCO2) {
                InsertYieldProperty(c => c.IncrementalOilRecoveryEfficiency, "IncrementalOilRecoveryEfficiency", "RecoveryEfficiencySample", "Incremental Oil Recovery Efficiency, ΔRE", "%", "", "P1", zoneResults.Select(x => x.IncrementalOilRecoveryEfficiency));
            } else {
                InsertYieldProperty(c => c.OilRecoveryEfficiency, "OilRecoveryEfficiency", "RecoveryEfficiencySample", "Oil Recovery Efficiency", "%", "", "P1", zoneResults.Select(x => x.OilRecoveryEfficiency));
            }
            InsertYieldProperty(c => c.GasExpansionFactor, "GasExpansionFactor", "", "Gas Expansion Factor", gefUnit, "", "N1", zoneResults.Select(x => x.GasExpansionFactor));
            InsertYieldProperty(c => c.GasRecoveryEfficiency, "GasRecoveryEfficiency", "RecoveryEfficiencySample", "Gas Recovery Efficiency", "%", "", "P1", zoneResults.Select(x => x.GasRecoveryEfficiency));
            InsertYieldProperty(c => c.SurfaceLossFuelFlared, "SurfaceLossFuelFlared", "SurfaceLossFlared", "Surface Loss (Fuel,Flared)", "%", "", "P2", zoneResults.Select(x => x.SurfaceLossFuelFlared));
            InsertYieldProperty(c => c.SurfaceLossInerts, "SurfaceLossInerts", "SurfaceLossNonHC", "Surface Loss (Non-HC Gas)", "%", "", "P2", zoneResults.Select(x => x.SurfaceLossInerts));
            InsertYieldProperty(c => c.SolutionGasGOR, "SolutionGasGOR", "SolutionGasGOR", "Solution Gas GOR", solGasUnit, "", "N1", zoneResults.Select(x => x.SolutionGasGOR));
            InsertYieldProperty(c => c.SolutionGasRecoveryEfficiency, "SolutionGasRecoveryEfficiency", "SolutionGasRecoveryEfficiency", "Solution Gas Recovery Efficiency", "%", "", "P1", zoneResults.Select(x => x.SolutionGasRecoveryEfficiency));
            InsertYieldProperty(c => c.CondensateFromSolutionGas, "CondensateFromSolutionGas", "CondensateSample", "Condensate (from Solution Gas) Yield", condUnit, "", "N1", zoneResults.Select(x => x.CondensateFromSolutionGas));
            InsertYieldProperty(c => c.SolutionGasShrinkage, "SolutionGasShrinkage", "SolutionGasShrinkage", "Solution Gas Shrinkage", "%", "", "P2", zoneResults.Select(x => x.SolutionGasShrinkage));
            InsertYieldProperty(c => c.CondensateYield, "CondensateYield", "CondensateSample", "Condensate (from Non-Associated Gas) Yield", condUnit, "", "N1", zoneResults.Select(x => x.CondensateYield));
            InsertYieldProperty(c => c.CondensateRecoveryEfficiency, "CondensateRecoveryEfficiency", "CondensateRecoveryEfficiency", "Condensate Yield Recovery Efficiency", "%", "", "P1", zoneResults.Select(x => x.CondensateRecoveryEfficiency));
            InsertYieldProperty(c => c.FreeGasShrinkage, "FreeGasShrinkage", "FreeGasShrinkage", "Non-Associated Gas Shrinkage", "%", "", "P2", zoneResults.Select(x => x.FreeGasShrinkage));

            // Assignment rather than concatenation means rows left from an earlier call are simply
            // re-labelled, not prefixed twice.
            foreach(var r in ResultStatistics) {
                r.LongDescription = "Yield | " + r.Name;
            }
            // A silent build fills the rows but leaves DataLoaded untouched, so no change
            // notification is raised for the load.
            if(!buildSilently) {
                DataLoaded++;
            }
        }

        private void InsertYieldProperty(System.Linq.Expressions.Expression<Func<ZoneResult, object>> expression, string key, string inputKey, string title, string unit, string category, string numFormat, IEnumerable<double> values) {
            // Statistics are computed before the usage check, so every value sequence is cast and
            // enumerated even when the property produces no row.
            var stats = values.ToArray().GetStatisticsExtended();
            var propStatus = ((Zone)ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones[ZoneGuid]).IsPropertyUsed(expression);
            // Properties the zone reports as unused produce no row, so the table holds only
            // properties that apply to this zone.
            if(propStatus != Zone.PropertyStatus.unused) {
                ResultStatisticsModel result;
                if(propStatus == Zone.PropertyStatus.input) {
                    // Stays "Deterministic" with empty correlation text when no enabled
                    // distribution matches.
                    var dist = "Deterministic";
                    string correl = string.Empty;
                    var distributionMap = ((IMonteCarloPortfolio)ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active).Distributions;
                    // The first enabled distribution is taken whose property path contains both
                    // this zone's Guid text and the input key.
                    var inputDistri = distributionMap.Where(x => x.IsEnabled).Where(x => x.Property.Contains(ZoneGuid.ToString())).Where(x => x.Property.Contains(inputKey)).FirstOrDefault();
                    if(inputDistri != null) {
                        var distInfo = DistributionService.DistributionsFromMap(distributionMap, inputDistri.Property).FirstOrDefault();
                        // A null display name falls back to "Deterministic" as well.
                        dist = distInfo.DisplayName ?? "Deterministic";
                        var correlationPairs = CorrelationService.Current.GetPairsFor(inputDistri.Property,ZenmeTix.Wpf.Controls.CorrelatedPairDataPathCardinality.AsPrimary);
                        // Drops pairs whose Rho is within 1E-9 of zero or whose primary parameter
                        // has a blank display name, then formats the rest to two decimals and
                        // joins them, e.g. "A: r=0.65; B: r=-0.30".
                        correl = String.Join("; ", correlationPairs.Where(x => !MoreMath.AlmostEquals(x.Rho,0,1E-9)).Where(x => !string.IsNullOrWhiteSpace(x.PrimaryParameterInfo.DisplayName)).Select(x => $"{x.PrimaryParameterInfo.DisplayName}: r={x.Rho.ToString("N2")}"));
                    }

                    result = new ResultStatisticsModel(key, title, unit, category, numFormat, stats, propStatus, dist, true, false,correl );
                } else {
                    // Any used status other than input gets an empty distribution string and no
                    // correlation text.
                    result = new ResultStatisticsModel(key, title, unit, category, numFormat, stats, propStatus, "");
                }
                ResultStatistics.Add(result);
            }
        }

        /// <summary>
        /// Builds 15 columns whose order must match the 15 values passed to Rows.Add below.
        /// Changing one list without the other shifts values under the wrong headers, or fails when
        /// a string lands in a double column.
        /// </summary>
        public DataTable GetDataTable() {
            var tableName = Title;
            DataTable dataTable = new DataTable();
            dataTable.TableName = tableName;

            // This setting comes from the application config, not the prospect config read during
            // population. It selects both the mean column's header and which statistic fills it.
            var meanType = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionMean;

            var headerColor = "#a6a6a6";
            var correlationTextColor = "#0404f9";
            //Indicate the column names
            dataTable.Columns.Add(BuildDataColumn("Long Descriptor", typeof(string), headerColor));
            // The second column is headed with the view model's Title but holds each row's Name.
            dataTable.Columns.Add(BuildDataColumn(Title, typeof(string), headerColor));
            dataTable.Columns.Add(BuildDataColumn("Unit", typeof(string), headerColor));
            dataTable.Columns.Add(BuildDataColumn("P99", typeof(double), headerColor));
            dataTable.Columns.Add(BuildDataColumn("P90", typeof(double), headerColor));
            dataTable.Columns.Add(BuildDataColumn("P50", typeof(double), headerColor));

            dataTable.Columns.Add(BuildDataColumn(meanType == Options.DistributionMeanType.AverageOfAll ? "Mean" : "P99-P01 Mean", typeof(double), headerColor));
            dataTable.Columns.Add(BuildDataColumn("P10", typeof(double), headerColor));
            dataTable.Columns.Add(BuildDataColumn("P01", typeof(double), headerColor));
            dataTable.Columns.Add(BuildDataColumn("P10:P90 Ratio", typeof(double), headerColor));
            dataTable.Columns.Add(BuildDataColumn("Pmean", typeof(double), headerColor));

            // Only the last four text columns (shape, clips, correlations) get the blue text
            // colour; the others keep the default black.
            dataTable.Columns.Add(BuildDataColumn("Shape", typeof(string), headerColor, correlationTextColor));
            dataTable.Columns.Add(BuildDataColumn("Min Clip", typeof(string), headerColor, correlationTextColor));
            dataTable.Columns.Add(BuildDataColumn("Max Clip", typeof(string), headerColor, correlationTextColor));

            dataTable.Columns.Add(BuildDataColumn("Correls", typeof(string), headerColor, correlationTextColor));

            string tempUnit = "";
            foreach (var i in ResultStatistics) {
                tempUnit = i.Unit;
                // Percent rows carry raw fractions, so the exported unit is relabelled: a value
                // shown as 21.5% is written as 0.215 with unit "fraction".
                if(tempUnit == "%") {
                    tempUnit = "fraction";
                }
                // A NaN P10:P90 ratio is written as 0.0. A clip cell holds a value only when
                // Minimum exceeds P99 or Maximum falls below P01. For example, Minimum 0.05 with
                // P99 0.03 writes "0.05"; otherwise the cell is empty. These clip values use
                // ToString with the current culture, not numFormat.
                dataTable.Rows.Add(i.LongDescription, i.Name, tempUnit,
                    i.Statistics.P99, i.Statistics.P90, i.Statistics.P50,
                    meanType == Options.DistributionMeanType.AverageOfAll ? i.Statistics.Mean : i.Statistics.ClippedMean,
                    i.Statistics.P10, i.Statistics.P01, double.IsNaN(i.Statistics.P10P90Ratio) ? 0.0 : i.Statistics.P10P90Ratio,
                    i.Statistics.PMean, 
                    i.DistributionShape, i.Statistics.Minimum > i.Statistics.P99 ? i.Statistics.Minimum.ToString() : string.Empty, i.Statistics.Maximum < i.Statistics.P01 ? i.Statistics.Maximum.ToString() : string.Empty,
                    i.CorrelString);
            }

            return dataTable;
        }

        /// <summary>
        /// Stores the colours as hex strings under fixed ExtendedProperties keys. Text defaults to
        /// black when no colour is given.
        /// </summary>
        private DataColumn BuildDataColumn(string name, Type type, string headerColor, string columnTextColor = "#000000") {
            var col = new DataColumn(name, type);
            col.ExtendedProperties["HeaderColorHex"] = headerColor;
            col.ExtendedProperties["ColumnTextColorHex"] = columnTextColor;
            return col;
        }
    }
}
