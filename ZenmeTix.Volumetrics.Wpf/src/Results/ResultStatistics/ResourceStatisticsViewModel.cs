/*
 * Turns a list of Monte Carlo resource results into grouped summary statistics for display and
 * export. PopulateResultStatistics reads unit labels from the active prospect's configuration. It
 * then builds one ResultStatisticsModel per quantity, each from that quantity's positive values
 * only, in category order. GetDataTable later walks that list in the same order to build a
 * DataTable, inserting a sub-heading row at each category change. Both methods share the
 * ResultStatistics list and the MeanOverride flag. Because the list is refilled in place, views
 * learn of a rebuild through the DataLoaded counter rather than through the ResultStatistics
 * setter.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    using ZenmeTix.MonteCarlo;
    using ZenmeTix.Volumetrics.Models;
    using ZenmeTix.Volumetrics.Models.Options;
    using ZenmeTix.Wpf;
    using MathNet.Numerics.Statistics;
    using ReactiveUI;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// Reactive view model behind one statistics table; it also provides that table as a DataTable
    /// through ICanReturnDataTable.
    /// </summary>
    public class ResourceStatisticsViewModel : ReactiveObject, ICanReturnDataTable
    {
        /// <summary>
        /// Starts as an empty list rather than null, so the Clear call in the first
        /// PopulateResultStatistics run has a list to work on.
        /// </summary>
        private List<ResultStatisticsModel> _ResultStatistics = new List<ResultStatisticsModel>();
        private string _Title;
        /// <summary>
        /// Flags for which product groups get rows: oil or gas turns on the hydrocarbon sections,
        /// and CO2 turns on the storage-capacity section.
        /// </summary>
        private (bool OilProducts, bool GasProducts, bool CO2Products) _Products;
        /// <summary>
        /// Change counter raised after each non-silent rebuild; only its changes matter, not its
        /// value.
        /// </summary>
        private Int32 _DataLoaded;
        /// <summary>
        /// When true, every statistic is built with the override, and GetDataTable reports the
        /// plain mean instead of the configured mean type.
        /// </summary>
        private Boolean _meanOverride;

        /// <summary>
        /// The order of assignments matters: ProductsThruple and MeanOverride are read inside
        /// PopulateResultStatistics, so both must be set before the list is built.
        /// </summary>
        public ResourceStatisticsViewModel(string title, string shortTitle, (bool OilProducts, bool GasProducts, bool CO2Products) products, List<ResourceResults> results, bool meanOverride, bool buildSilently = false)
        {
            Title = title;
            ProductsThruple = products;
            MeanOverride = meanOverride;
            PopulateResultStatistics(results, shortTitle, buildSilently);
        }

        public string Title
        {
            get => _Title;
            set => this.RaiseAndSetIfChanged(ref _Title, value);
        }

        public (bool OilProducts, bool GasProducts, bool CO2Products) ProductsThruple
        {
            get => _Products;
            set => this.RaiseAndSetIfChanged(ref _Products, value);
        }

        public List<ResultStatisticsModel> ResultStatistics
        {
            get => _ResultStatistics;
            set => this.RaiseAndSetIfChanged(ref _ResultStatistics, value);
        }

        public Int32 DataLoaded
        {
            get => _DataLoaded;
            set => this.RaiseAndSetIfChanged(ref _DataLoaded, value);
        }

        public Boolean MeanOverride
        {
            get => _meanOverride;
            set => this.RaiseAndSetIfChanged(ref _meanOverride, value);
        }

        /// <summary>
        /// Rebuilds ResultStatistics from results, using title only as the prefix of each
        /// LongDescription. Each quantity is projected from every result, and only values greater
        /// than zero are kept, which also drops NaN. The kept values go to GetStatisticsExtended.
        /// Rows are added in category order: In-Place (7), Recoverable (7), Total Recoverable (6),
        /// then the optional Resource per Area Unit (6) and CO₂ (4) groups. GetDataTable depends on
        /// this order to place its sub-headings.
        /// </summary>
        public void PopulateResultStatistics(List<ResourceResults> results, string title, bool buildSilently = false)
        {
            // The active prospect is cast to the Monte Carlo portfolio interface to reach its
            // Config. A prospect of another type makes this cast throw InvalidCastException, and
            // units always come from whichever prospect is active at call time.
            IProspectConfig conf = ((IMonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>)ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active).Config;
            // The equivalent-unit labels feed only the oil- and gas-equivalent rows. The base
            // liquid and gas labels below feed the single-product rows.
            string liquidUnitStringAbrv = conf.ProspectUnits.GetEquivalentStringAbrv(conf.ProspectUnits.LiquidUnit);
            string gasUnitStringAbrv = conf.ProspectUnits.GetEquivalentStringAbrv(conf.ProspectUnits.GasUnit);

            string baseOilLongUnitString = conf.ProspectUnits.LiquidUnitStringAbrv;
            string baseGasLongUnitString = conf.ProspectUnits.GasUnitStringAbrv;
            string baseCO2LongUnitString = conf.ProspectUnits.CO2UnitsStringAbrv;

            // The CO₂ volume rows use this fixed literal, not a configured unit. The matching
            // per-area label is built from the same literal.
            string baseCO2GasLongUnitString = "BCF";

            // Per-area CO₂ labels join the CO₂ unit and the area unit with a slash. With mass unit
            // "t" and area unit "km2", the label would read "t/km2".
            string CO2RatioUnitString = conf.ProspectUnits.CO2UnitsStringAbrv + "/" + conf.ProspectUnits.AreaUnitsStringAbrv;
            string CO2GasRatioUnitString = "BCF" + "/" + conf.ProspectUnits.AreaUnitsStringAbrv;

            string baseByAreaUnitString = conf.ProspectUnits.EquivalentResource == ProspectUnitsTypes.EquivalentResource.Oil ? conf.ProspectUnits.OilBaseUnitString + "/" + conf.ProspectUnits.AreaUnitsString : conf.ProspectUnits.GasBaseUnitString + "/" + conf.ProspectUnits.AreaUnitsString;
            string oilByAreaUnitString = conf.ProspectUnits.OilBaseUnitString + "/" + conf.ProspectUnits.AreaUnitsString;
            string gasByAreaUnitString = conf.ProspectUnits.GasBaseUnitString + "/" + conf.ProspectUnits.AreaUnitsString;

            // Clear and Add change the existing list in place and never call the setter, so no
            // property-changed event fires for ResultStatistics. The DataLoaded increment at the
            // end is the only signal.
            ResultStatistics.Clear();

            // Oil and gas share one condition, so choosing either product adds the complete
            // hydrocarbon block, oil and gas rows alike. If no flag is set, the list stays empty.
            if ((ProductsThruple.OilProducts == true) || (ProductsThruple.GasProducts == true))
            {
                // Each entry passes the property name, display name, unit, category, "N1", the
                // statistics and MeanOverride. The tooltip gives the formula that produced the
                // values.
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.InPlaceOilEUR), "Oil In-Place", baseOilLongUnitString, "In-Place", "N1", results.Select(x => x.InPlaceOilEUR).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "NRV x Oil Proportion x In-Place Oil Resource Density" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.InPlaceSolutionGasEUR), "Solution Gas In-Place", baseGasLongUnitString, "In-Place", "N1", results.Select(x => x.InPlaceSolutionGasEUR).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "In-Place Oil x Initial Solution Gas GOR" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.InPlaceCondensateFromSolutionGasEUR), "Condensate from Solution Gas In-Place", baseOilLongUnitString, "In-Place", "N1", results.Select(x => x.InPlaceCondensateFromSolutionGasEUR).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "In-Place Solution Gas x Initial Condensate Yield (BBLs/MMSCF) from Solution Gas" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.InPlaceGasRawEUR), "Raw Gas In-Place", baseGasLongUnitString, "In-Place", "N1", results.Select(x => x.InPlaceGasRawEUR).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "NRV x (1-Oil Proportion) x In-Place Gas Resource Density" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.InPlaceCondensateFromRawGasEUR), "Condensate from Raw Gas In-Place", baseOilLongUnitString, "In-Place", "N1", results.Select(x => x.InPlaceCondensateFromRawGasEUR).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "In-Place Raw Gas x Initial Condensate Yield (BBLs/MMSCF relative to Raw Gas Volume)" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.InPlaceOilEquivalent), "In-Place Oil Equivalent", liquidUnitStringAbrv, "In-Place", "N1", results.Select(x => x.InPlaceOilEquivalent).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "In-Place Total Liquids + (In-Place Total Sales Gas / Gas to Oil Conversion Factor)" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.InPlaceGasEquivalent), "In-Place Gas Equivalent", gasUnitStringAbrv, "In-Place", "N1", results.Select(x => x.InPlaceGasEquivalent).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "(In-Place Total Liquids x Oil to Gas Conversion Factor) + In-Place Total Sales Gas" });

                // The Recoverable group starts here. Its seven rows must stay together after the
                // In-Place rows so that GetDataTable emits a single heading for them.
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.OilEUR), "Oil", baseOilLongUnitString, "Recoverable", "N1", results.Select(x => x.OilEUR).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "In-Place Oil x Oil Recovery Efficiency" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.RecoverableRawSolutionGas), "Raw Solution Gas from Oil", baseGasLongUnitString, "Recoverable", "N1", results.Select(x => x.RecoverableRawSolutionGas).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "Pressure Support: In-Place Oil x Solution Gas GOR x Oil Recovery Efficiency &#x0a;Pressure Depletion: In-Place Oil x Solution Gas GOR x Solution Gas Recovery Efficiency" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.CondensateFromSolutionGasCalculated), "Condensate from Raw Solution Gas", baseOilLongUnitString, "Recoverable", "N1", results.Select(x => x.CondensateFromSolutionGasCalculated).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "Recoverable Raw Solution Gas x Condensate Yield (average over life)" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.SolutionGasSalesCalculated), "Sales Solution Gas from Oil", baseGasLongUnitString, "Recoverable", "N1", results.Select(x => x.SolutionGasSalesCalculated).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "Pressure Support: In-Place Oil x Solution Gas GOR x Oil Recovery Efficiency x (1-Shrinkage)*&#x0a;Pressure Depletion: In-Place Oil x Solution Gas GOR x Solution Gas Recovery Efficiency x (1 - Shrinkage)*&#x0a;&#x0a;where *Shrinkage = sum of the percentages of gas volume reduction from condensate removal, removal of non-hydrocarbon gases, fuel use and flaring " });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.RecoverableRawGasEUR), "Raw Non-Associated Gas", baseGasLongUnitString, "Recoverable", "N1", results.Select(x => x.RecoverableRawGasEUR).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "In-Place Raw Gas x Gas Recovery Efficiency" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.RecoverableSalesGas), "Sales Non-Associated Gas", baseGasLongUnitString, "Recoverable", "N1", results.Select(x => x.RecoverableSalesGas).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "Recoverable Raw Gas x Shrinkages" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.CondensateFromRawGasCalculated), "Condensate from Raw Non-Associated Gas", baseOilLongUnitString, "Recoverable", "N1", results.Select(x => x.CondensateFromRawGasCalculated).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "Non-Retrograde: Recoverable Raw Gas x Initial Condensate Yield&#x0a;Retrograd: Recoverable Raw Gas x Initial Condensate Yield x Condensate Recovery Efficiency (adjusts to Average Condensate Yield over producing life)" });

                // Shows the same OilEUR values as the Recoverable Oil row, under the Total
                // Recoverable category. The first argument is "OilEUR2" rather than
                // nameof(OilEUR), so the two entries stay distinct.
                ResultStatistics.Add(new ResultStatisticsModel("OilEUR2", "Oil", baseOilLongUnitString, "Total Recoverable", "N1", results.Select(x => x.OilEUR).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "Recoverable Oil" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.TotalCondensate), "Condensate", baseOilLongUnitString, "Total Recoverable", "N1", results.Select(x => x.TotalCondensate).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "Sum of Recoverable Condensate from Non-Associated Gas and Condensate from Solution Gas" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.TotalLiquids), "Oil and Condensate", baseOilLongUnitString, "Total Recoverable", "N1", results.Select(x => x.TotalLiquids).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "Sum of Recoverable Oil + Condensate" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.TotalGas), "Sales Gas", baseGasLongUnitString, "Total Recoverable", "N1", results.Select(x => x.TotalGas).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "Sum of Recoverable Sales Gas from Non-Associated Gas and Sales Solution Gas" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.OilEquivalentEUR), "Oil Equivalent", liquidUnitStringAbrv, "Total Recoverable", "N1", results.Select(x => x.OilEquivalentEUR).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "Total Liquids + (Total Sales Gas / Gas to Oil Conversion Factor)" });
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.GasEquivalentEUR), "Gas Equivalent", gasUnitStringAbrv, "Total Recoverable", "N1", results.Select(x => x.GasEquivalentEUR).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                { ToolTip = "(Total Liquids x Oil to Gas Conversion Factor) + Total Sales Gas" });
                // All six per-area rows depend on this one test. They appear only if at least one
                // result has an OilEquivalentByArea above zero, even if the other per-area
                // quantities have positive values.
                if (results.Select(x => x.OilEquivalentByArea).Any(y => y > 0))
                {
                    ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.OilEquivalentByArea), "Oil Equivalent Resources/Area", oilByAreaUnitString, "Resource per Area Unit", "N1", results.Select(x => x.OilEquivalentByArea).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null));
                    ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.GasEquivalentByArea), "Gas Equivalent Resources/Area", gasByAreaUnitString, "Resource per Area Unit", "N1", results.Select(x => x.GasEquivalentByArea).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null));
                    ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.TotalLiquidsByArea), "Total Liquid Resources/Area", oilByAreaUnitString, "Resource per Area Unit", "N1", results.Select(x => x.TotalLiquidsByArea).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null));
                    ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.TotalGasByArea), "Total Gas Resources/Area", gasByAreaUnitString, "Resource per Area Unit", "N1", results.Select(x => x.TotalGasByArea).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null));
                    ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.InPlaceGasEURByArea), "Gas In-Place Resources/Area", gasByAreaUnitString, "Resource per Area Unit", "N1", results.Select(x => x.InPlaceGasEURByArea).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null));
                    ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.InPlaceOilEURByArea), "Oil In-Place Resources/Area", oilByAreaUnitString, "Resource per Area Unit", "N1", results.Select(x => x.InPlaceOilEURByArea).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null));
                }
            }

            // The CO₂ block does not depend on the oil and gas flags. With CO2Products alone set,
            // the list holds just these four rows.
            if (ProductsThruple.CO2Products == true)
            {
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.CO2StorageCapacity), "Total CO₂ Storage Capacity [Mass]", baseCO2LongUnitString, "CO₂ Storage Capacity", "N1", results.Select(x => x.CO2StorageCapacity).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null)
                {ToolTip = "CO₂ Storage Capacity"});
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.CO2StorageCapacityGas), "Total CO₂ Storage Capacity [Volume]", baseCO2GasLongUnitString, "CO₂ Storage Capacity", "N1", results.Select(x => x.CO2StorageCapacityGas).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null) 
                {ToolTip = "CO₂ Storage Capacity"});
                // The by-area CO₂ rows pass "N2" where every other row passes "N1". Their display
                // names repeat the mass and volume labels of the totals, and their category tells
                // them apart.
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.CO2StorageCapacityByArea), "Total CO₂ Storage Capacity [Mass]", CO2RatioUnitString, "CO₂ Storage Capacity By Area", "N2", results.Select(x => x.CO2StorageCapacityByArea).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null) 
                {ToolTip = "CO₂ Storage Capacity By Area"});
                ResultStatistics.Add(new ResultStatisticsModel(nameof(ResourceResults.CO2StorageCapacityGasByArea), "Total CO₂ Storage Capacity [Volume]", CO2GasRatioUnitString, "CO₂ Storage Capacity By Area", "N2", results.Select(x => x.CO2StorageCapacityGasByArea).Where(x => x > 0).ToArray().GetStatisticsExtended(), false, MeanOverride, null) 
                {ToolTip = "CO₂ Storage Capacity By Area"});
            }

            // Runs after all rows exist, so every row, CO₂ included, gets a LongDescription. With
            // title "Case 1", the first oil row reads "Case 1 | In-Place | Oil In-Place".
            foreach (ResultStatisticsModel sm in ResultStatistics)
            {
                sm.LongDescription = title + " | " + sm.Category + " | " + sm.Name;
            }

            // buildSilently lets a caller refill the list without notifying anything bound to
            // DataLoaded. Otherwise the counter goes up by one per rebuild.
            if (!buildSilently)
            {
                DataLoaded++;
            }
        }

        /// <summary>
        /// Builds an export table from the current ResultStatistics. Fifteen columns are declared.
        /// Each statistic row fills the first eleven in column order, and the rest stay DBNull.
        /// Each category change adds a sub-heading row with only the second column set. The indices
        /// of those rows are stored in ExtendedProperties["SubHeadRows"].
        /// </summary>
        public DataTable GetDataTable()
        {
            DataTable table = new DataTable();
            table.TableName = Title;

            // The mean shown comes from the application's distribution settings unless
            // MeanOverride forces AverageOfAll. The same meanType picks both the header text at
            // column 7 and the value written into it, so the two always agree.
            DistributionMeanType meanType = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Config.DistributionSettings.DistributionMean;
            if (MeanOverride)
            {
                meanType = DistributionMeanType.AverageOfAll;
            }

            if (table.TableName.Contains("("))
            {
                table.TableName.Insert(table.TableName.IndexOf('('), System.Environment.NewLine);
            }

            // The same header colour is applied to every column through BuildDataColumn.
            string color = "#a6a6a6";
            table.Columns.Add(BuildDataColumn("Long Descriptor", typeof(string), color));
            // The second column is named after Title and holds each row's short Name. Category
            // sub-heading rows put their text here as well.
            table.Columns.Add(BuildDataColumn(Title, typeof(string), color));
            table.Columns.Add(BuildDataColumn("Unit", typeof(string), color));
            table.Columns.Add(BuildDataColumn("P99", typeof(double), color));
            table.Columns.Add(BuildDataColumn("P90", typeof(double), color));
            table.Columns.Add(BuildDataColumn("P50", typeof(double), color));
            table.Columns.Add(BuildDataColumn(meanType == DistributionMeanType.AverageOfAll ? "Mean" : "P99-P01 Mean", typeof(double), color));
            table.Columns.Add(BuildDataColumn("P10", typeof(double), color));
            table.Columns.Add(BuildDataColumn("P01", typeof(double), color));
            table.Columns.Add(BuildDataColumn("P10:P90 Ratio", typeof(double), color));
            table.Columns.Add(BuildDataColumn("Pmean", typeof(double), color));
            table.Columns.Add(BuildDataColumn("Shape", typeof(string), color));
            table.Columns.Add(BuildDataColumn("Min Clip", typeof(string), color));
            table.Columns.Add(BuildDataColumn("Max Clip", typeof(string), color));
            table.Columns.Add(BuildDataColumn("Correls", typeof(string), color));

            // Starts empty, so the first statistic always differs from it and always opens a
            // heading row.
            var lastCat = "";
            var catRowIds = new List<int>();
            // Statistics whose mean is NaN are swapped for an empty DistributionStatistics. The
            // swap is made on the model itself, so ResultStatistics keeps the replacement after
            // export.
            foreach (var rs in ResultStatistics)
            {
                // Check for NaN values
                if (double.IsNaN(rs.Statistics.Mean))
                {
                    rs.Statistics = new DistributionStatistics();
                }

                var unit = rs.Unit;

                // A heading is added only where the category changes from the previous row, so
                // grouping relies on same-category rows sitting next to each other. With the full
                // hydrocarbon set, the headings land at rows 0, 8 and 16, and each is followed by
                // its seven, seven and six statistic rows.
                if (rs.Category != lastCat)
                {
                    lastCat = rs.Category;
                    table.Rows.Add("", rs.Category);
                    // Records the index of the row just added. Rows.Count - 1 is taken right after
                    // the add, before any statistic row follows.
                    catRowIds.Add(table.Rows.Count - 1);
                }

                // Only the local copy is relabelled. A statistic with unit "%" appears as
                // "fraction" in the table, and the model's Unit stays "%".
                if (unit == "%")
                {
                    unit = "fraction";
                }
                // The values follow the column order: long description, name, unit, P99, P90, P50,
                // mean, P10, P01, P10:P90 ratio and Pmean. The mean slot takes Mean for
                // AverageOfAll and ClippedMean for any other type, matching the "P99-P01 Mean"
                // header.
                table.Rows.Add(rs.LongDescription, rs.Name, unit, rs.Statistics.P99, rs.Statistics.P90, rs.Statistics.P50, meanType == DistributionMeanType.AverageOfAll ? rs.Statistics.Mean : rs.Statistics.ClippedMean, rs.Statistics.P10, rs.Statistics.P01, rs.Statistics.P10P90Ratio, rs.Statistics.PMean);
            }

            // Consumers can use this list of row indices to style the category rows apart from the
            // statistic rows.
            table.ExtendedProperties["SubHeadRows"] = catRowIds;

            return table;
        }

        /// <summary>
        /// Creates a typed column and stores the given hex colour under the "HeaderColorHex"
        /// extended property, where code that renders the table can read it.
        /// </summary>
        private DataColumn BuildDataColumn(string name, Type type, string color)
        {
            var col = new DataColumn(name, type);
            col.ExtendedProperties["HeaderColorHex"] = color;
            return col;
        }
    }
}
