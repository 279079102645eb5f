/*
 * Computes summary statistics for one zone's CO₂ storage yield properties and exports them as a
 * DataTable. The constructor stores the zone id and title, then fills ResultStatistics by calling
 * InsertYieldProperty once per property. Each call reduces that property's values across all
 * results to extended statistics. It drops properties the active zone reports as unused, and for
 * input properties it also looks up an enabled distribution and its correlations. Every row then
 * gets a "Yield | " long description, and DataLoaded is bumped unless the build is silent.
 * GetDataTable flattens ResultStatistics into rows with a fixed column layout.
 */
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    public class CO2StatisticsViewModel : ReactiveObject
    {
        /// <summary>
        /// ZoneGuid is assigned before PopulateResultStatistics runs because InsertYieldProperty
        /// reads it to find the zone and to match distribution entries.
        /// </summary>
        public CO2StatisticsViewModel(string title, List<IZoneResult> results, Guid zoneGuid, bool buildSilently = false)
        {
            ZoneGuid = zoneGuid;
            Title = title;
            PopulateResultStatistics(results, buildSilently);
        }
        public Guid ZoneGuid { get; set; }

        private string _Title;
        public string Title
        {
            get => _Title;
            set => this.RaiseAndSetIfChanged(ref _Title, value);
        }

        private List<ResultStatisticsModel> _ResultStatistics = new List<ResultStatisticsModel>();
        public List<ResultStatisticsModel> ResultStatistics
        {
            get => _ResultStatistics;
            set => this.RaiseAndSetIfChanged(ref _ResultStatistics, value);
        }

        /// <summary>
        /// This is a counter rather than a flag, so each non-silent load produces a new value and a
        /// new change notification.
        /// </summary>
        private int _DataLoaded;
        public int DataLoaded
        {
            get => _DataLoaded;
            set => this.RaiseAndSetIfChanged(ref _DataLoaded, value);
        }

        /// <summary>
        /// Rows are appended to ResultStatistics and never cleared here, so calling this again on
        /// the same instance adds a second set of rows. The unit strings come from the active
        /// prospect's configuration, so the units shown follow that prospect's unit settings.
        /// </summary>
        public void PopulateResultStatistics(List<IZoneResult> results, bool buildSilently = false)
        {
            var prospectConfig = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config;
            var CO2StorageYieldStr = prospectConfig.ProspectUnits.CO2UnitString_CO2StorageYieldStr;
            var CO2DensityStr = prospectConfig.ProspectUnits.CO2UnitString_CO2DensityStr;
            var CO2UnitString = prospectConfig.ProspectUnits.CO2UnitsStringAbrv;
            var PCO2iStr = prospectConfig.ProspectUnits.PressureUnitStr;
            var ZStr = prospectConfig.ProspectUnits.CompressibilityUnitStr;

            // The Select is lazy, so the cast runs again each time a property selector enumerates
            // it. An IZoneResult that is not a ZoneResult throws InvalidCastException at that
            // point.
            var zoneResults = results.Select(x => (ZoneResult)x);
            var zone = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones[ZoneGuid];

            // The arguments are, in order: the selector expression used to ask the zone whether
            // the property is used, the row key, the key matched against distribution property
            // paths, the display title, the unit, an empty category, the numeric format string,
            // and the values across all results. The order of these calls fixes the row order in
            // ResultStatistics and in the exported table.
            InsertYieldProperty<ZoneResult>(
                c => c.CO2Porosity,
                nameof(ZoneResult.CO2Porosity),
                nameof(Models.Yield.CO2Yield.PorositySample),
                "Porosity, ɸ",
                "%",
                "",
                "P1",
                zoneResults.Select(x => x.CO2Porosity)
                );
            InsertYieldProperty<ZoneResult>
                (c => c.CO2Density,
                nameof(ZoneResult.CO2Density),
                nameof(Models.Yield.CO2Yield.CO2DensitySample),
                "CO₂ Density, ρCO₂",
                CO2DensityStr,
                "",
                "N2",
                zoneResults.Select(x => x.CO2Density));
            InsertYieldProperty<ZoneResult>(
                c => c.StorageEfficiency,
                nameof(ZoneResult.StorageEfficiency),
                nameof(Models.Yield.CO2Yield.StorageEfficiency),
                "Storage Efficiency, Es",
                "%",
                "",
                "P1",
                zoneResults.Select(x => x.StorageEfficiency));
            InsertYieldProperty<ZoneResult>(
                c => c.VolumetricAndDisplacementEfficiency,
                nameof(ZoneResult.VolumetricAndDisplacementEfficiency),
                nameof(Models.Yield.CO2Yield.VolumetricAndDisplacementEfficiency),
                "Volumetric & Displacement Efficiency, EV",
                "%",
                "",
                "P1",
                zoneResults.Select(x => x.VolumetricAndDisplacementEfficiency));
            InsertYieldProperty<ZoneResult>(
                c => c.MicroscopicDisplacementEfficiency,
                nameof(ZoneResult.MicroscopicDisplacementEfficiency),
                nameof(Models.Yield.CO2Yield.MicroscopicDisplacementEfficiencySample),
                "Microscopic Displacement Efficiency, Ed",
                "%",
                "",
                "P1",
                zoneResults.Select(x => x.MicroscopicDisplacementEfficiency));
            InsertYieldProperty<ZoneResult>(
                c => c.VerticalDisplacementEfficiency,
                nameof(ZoneResult.VerticalDisplacementEfficiency),
                nameof(Models.Yield.CO2Yield.VerticalDisplacementEfficiencySample),
                "Vertical Displacement Efficiency, Ev",
                "%",
                "",
                "P1",
                zoneResults.Select(x => x.VerticalDisplacementEfficiency));
            InsertYieldProperty<ZoneResult>(
                c => c.HorizontalDisplacementEfficiency,
                nameof(ZoneResult.HorizontalDisplacementEfficiency),
                nameof(Models.Yield.CO2Yield.HorizontalDisplacementEfficiencySample),
                "Horizontal Displacement Efficiency, Eh",
                "%",
                "",
                "P1",
                zoneResults.Select(x => x.HorizontalDisplacementEfficiency));
            InsertYieldProperty<ZoneResult>(
                c => c.Accessibility,
                nameof(ZoneResult.Accessibility),
                nameof(Models.Yield.CO2Yield.AccessibilitySample),
                "Accessibility, Ea",
                "%",
                "",
                "P1",
                zoneResults.Select(x => x.Accessibility));
            // Compressibility rows all take their unit from the prospect's compressibility unit
            // string (ZStr).
            InsertYieldProperty<ZoneResult>(
                c => c.CO2CompressibilityFactor,
                nameof(ZoneResult.CO2CompressibilityFactor),
                nameof(Models.Yield.CO2Yield.CO2CompressibilityFactorSample),
                "CO₂ Compressibility Factor, Zco₂if",
                ZStr,
                "",
                "N2",
                zoneResults.Select(x => x.CO2CompressibilityFactor));
            InsertYieldProperty<ZoneResult>(
                c => c.OriginalGasCompressibilityFactor,
                nameof(ZoneResult.OriginalGasCompressibilityFactor),
                nameof(Models.Yield.CO2Yield.OriginalGasCompressibilityFactorSample),
                "Original Gas Compressibility Factor, Zgas_or",
                ZStr,
                "",
                "N2",
                zoneResults.Select(x => x.OriginalGasCompressibilityFactor));
            InsertYieldProperty<ZoneResult>(
                c => c.FinalWaterSaturation,
                nameof(ZoneResult.FinalWaterSaturation),
                nameof(Models.Yield.CO2Yield.FinalWaterSaturation),
                "Final Water Saturation, Swf",
                "%",
                "",
                "P1",
                zoneResults.Select(x => x.FinalWaterSaturation));
            InsertYieldProperty<ZoneResult>(
                c => c.InitialOilSaturation,
                nameof(ZoneResult.InitialOilSaturation),
                nameof(Models.Yield.CO2Yield.InitialOilSaturationSample),
                "Initial Oil Saturation, Soi",
                "%",
                "",
                "P1",
                zoneResults.Select(x => x.InitialOilSaturation));
            // "N4" shows four decimals; most other non-percentage rows use "N2".
            InsertYieldProperty<ZoneResult>(
                c => c.OilSwellingFactor,
                nameof(ZoneResult.OilSwellingFactor),
                nameof(Models.Yield.CO2Yield.OilSwellingFactorSample),
                "Oil Swelling Factor, SF",
                "m³/m³",
                "",
                "N4",
                zoneResults.Select(x => x.OilSwellingFactor));
            InsertYieldProperty<ZoneResult>(
                c => c.FinalBrineCO2Concentration,
                nameof(ZoneResult.FinalBrineCO2Concentration),
                nameof(Models.Yield.CO2Yield.FinalBrineCO2ConcentrationSample),
                "Final Brine CO₂ Concentration, RCWf",
                "kg/m³",
                "",
                "N2",
                zoneResults.Select(x => x.FinalBrineCO2Concentration));
            InsertYieldProperty<ZoneResult>(
                c => c.FinalOilCO2Concentration,
                nameof(ZoneResult.FinalOilCO2Concentration),
                nameof(Models.Yield.CO2Yield.FinalOilCO2ConcentrationSample),
                "Final Oil CO₂ Concentration, RCOf",
                "kg/m³",
                "",
                "N2",
                zoneResults.Select(x => x.FinalOilCO2Concentration));
            InsertYieldProperty<ZoneResult>(
                c => c.FinalCO2Saturation,
                nameof(ZoneResult.FinalCO2Saturation),
                nameof(Models.Yield.CO2Yield.FinalCO2SaturationSample),
                "Final CO₂ Saturation, SCO2f",
                "%",
                "",
                "P1",
                zoneResults.Select(x => x.FinalCO2Saturation));
            InsertYieldProperty<ZoneResult>(
                c => c.FinalOilSaturation,
                nameof(ZoneResult.FinalOilSaturation),
                nameof(Models.Yield.CO2Yield.FinalOilSaturation),
                "Final Oil Saturation, Sof",
                "%",
                "",
                "P1",
                zoneResults.Select(x => x.FinalOilSaturation));
            InsertYieldProperty<ZoneResult>(
                c => c.FinalGasSaturation,
                nameof(ZoneResult.FinalGasSaturation),
                nameof(Models.Yield.CO2Yield.FinalGasSaturationSample),
                "Final Gas Saturation, Sgf",
                "%",
                "",
                "P1",
                zoneResults.Select(x => x.FinalGasSaturation));
            InsertYieldProperty<ZoneResult>(
                c => c.WaterCompressibility,
                nameof(ZoneResult.WaterCompressibility),
                nameof(Models.Yield.CO2Yield.WaterCompressibilitySample),
                "Water Compressibility, Cw",
                ZStr,
                "",
                "N2",
                zoneResults.Select(x => x.WaterCompressibility));
            InsertYieldProperty<ZoneResult>(
                c => c.BulkRockCompressibility,
                nameof(ZoneResult.BulkRockCompressibility),
                nameof(Models.Yield.CO2Yield.BulkRockCompressibilitySample),
                "Bulk Rock Compressibility, CB",
                ZStr,
                "",
                "N2",
                zoneResults.Select(x => x.BulkRockCompressibility));
            InsertYieldProperty<ZoneResult>(
                c => c.PoreCompressibility,
                nameof(ZoneResult.PoreCompressibility),
                nameof(Models.Yield.CO2Yield.PoreCompressibility),
                "Pore Compressibility, Cɸ",
                ZStr,
                "",
                "N2",
                zoneResults.Select(x => x.PoreCompressibility));
            // Both reservoir pressure rows use the prospect's pressure unit string.
            InsertYieldProperty<ZoneResult>(
                c => c.InitialReservoirPressure,
                nameof(ZoneResult.InitialReservoirPressure),
                nameof(Models.Yield.CO2Yield.InitialReservoirPressureSample),
                "Initial Reservoir Pressure, PCO₂i",
                PCO2iStr,
                "",
                "N2",
                zoneResults.Select(x => x.InitialReservoirPressure));
            InsertYieldProperty<ZoneResult>(
                c => c.FinalReservoirPressure,
                nameof(ZoneResult.FinalReservoirPressure),
                nameof(Models.Yield.CO2Yield.FinalReservoirPressureSample),
                "Final Reservoir Pressure, PCO₂f",
                PCO2iStr,
                "",
                "N2",
                zoneResults.Select(x => x.FinalReservoirPressure));
            InsertYieldProperty<ZoneResult>(
                c => c.CO2TrappedInPores,
                nameof(ZoneResult.CO2TrappedInPores),
                nameof(Models.Yield.CO2Yield.CO2TrappedInPores),
                "CO₂ Trapped in Pores",
                "kg/m³",
                "",
                "N2",
                zoneResults.Select(x => x.CO2TrappedInPores));
            InsertYieldProperty<ZoneResult>(
                c => c.CO2DissolvedInOil,
                nameof(ZoneResult.CO2DissolvedInOil),
                nameof(Models.Yield.CO2Yield.CO2DissolvedInOil),
                "CO₂ Dissolved in Oil",
                "kg/m³",
                "",
                "N2",
                zoneResults.Select(x => x.CO2DissolvedInOil));
            InsertYieldProperty<ZoneResult>(
                c => c.CO2DissolvedInBrine,
                nameof(ZoneResult.CO2DissolvedInBrine),
                nameof(Models.Yield.CO2Yield.CO2DissolvedInBrine),
                "CO₂ Dissolved in Brine",
                "kg/m³",
                "",
                "N2",
                zoneResults.Select(x => x.CO2DissolvedInBrine));
            InsertYieldProperty<ZoneResult>(
                c => c.TotalTrappedAndDissolvedCO2,
                nameof(ZoneResult.TotalTrappedAndDissolvedCO2),
                nameof(Models.Yield.CO2Yield.TotalTrappedAndDissolvedCO2),
                "Total Trapped and Dissolved CO₂",
                "kg/m³",
                "",
                "N2",
                zoneResults.Select(x => x.TotalTrappedAndDissolvedCO2));
            InsertYieldProperty<ZoneResult>(
                c => c.CO2StorageYield,
                nameof(ZoneResult.CO2StorageYield),
                nameof(Models.Yield.CO2Yield.CO2StorageYield),
                "CO₂ Storage Yield",
                CO2StorageYieldStr,
                "",
                "N2",
                zoneResults.Select(x => x.CO2StorageYield));

            // The prefix is added only after every row exists, so GetDataTable's first column
            // reads, for example, "Yield | Porosity, ɸ".
            foreach (var item in ResultStatistics)
            {
                item.LongDescription = "Yield | " + item.Name;
            }
            // Silent builds still fill ResultStatistics but raise no DataLoaded change.
            if (!buildSilently)
            {
                DataLoaded++;
            }
        }

        /// <summary>
        /// Adds one statistics row for a property unless the active zone reports it as unused.
        /// Input properties get the display name of their enabled distribution, defaulting to
        /// "Deterministic", plus a text list of their non-zero correlations. Other used properties
        /// get an empty distribution string and no correlation text. The generic parameter T plays
        /// no part; the expression is always typed on ZoneResult.
        /// </summary>
        private void InsertYieldProperty<T>(
            System.Linq.Expressions.Expression<Func<ZoneResult, object>> expression,
            string key,
            string inputKey,
            string title,
            string unit,
            string category,
            string numFormat,
            IEnumerable<double> values
            )
        {
            // Statistics are computed over all values before the usage check, so they are
            // calculated even for properties that then add no row.
            var stats = values.ToArray().GetStatisticsExtended();
            // The zone is looked up again by ZoneGuid on each call, and its usage status for the
            // selected property decides whether a row is added and which kind.
            var propStatus = ((Zone)ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones[ZoneGuid]).IsPropertyUsed(expression);
            if (propStatus != Zone.PropertyStatus.unused)
            {
                ResultStatisticsModel model;
                if (propStatus == Zone.PropertyStatus.input)
                {
                    // This remains the label when no enabled distribution entry matches the zone
                    // and input key.
                    string libCorrelStr = "Deterministic";
                    var correlStr = String.Empty;

                    var distMap = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Distributions;
                    // Matching is by substring. The entry's property path must contain both the
                    // zone Guid's default string form and inputKey, and the first enabled entry in
                    // map order is chosen.
                    var distMapEntry = distMap
                            .Where(x => x.IsEnabled)
                            .Where(x => x.Property.Contains(ZoneGuid.ToString()))
                            .Where(x => x.Property.Contains(inputKey))
                            .FirstOrDefault();
                    if (distMapEntry != null)
                    {
                        // Only the first distribution returned for the matched property path is
                        // used for the label.
                        var info = DistributionService.DistributionsFromMap(
                                distMap,
                                distMapEntry.Property,
                                true
                            )
                            .FirstOrDefault();
                        // A null display name falls back to "Deterministic", the same text used
                        // when no entry matched.
                        libCorrelStr = info.DisplayName ?? "Deterministic";

                        // Fetches correlated pairs in which this property path takes part, using
                        // Either cardinality.
                        var correls = CorrelationService.Current.GetPairsFor(
                            distMapEntry.Property,
                            CorrelatedPairDataPathCardinality.Either);

                        // Pairs whose Rho is approximately zero, or whose primary parameter has a
                        // blank display name, are skipped. The rest are joined with "; ", each as
                        // name plus ": r=" and Rho in N2 format. For example, Rho 0.654 for
                        // "Porosity, ɸ" gives "Porosity, ɸ: r=0.65".
                        correlStr =
                            string.Join(
                                "; ",
                                correls
                                    .Where(x =>
                                        !MoreMath.AlmostEquals(x.Rho, 0.0) &&
                                        !string.IsNullOrWhiteSpace(x.PrimaryParameterInfo.DisplayName))
                                    .Select(x => x.PrimaryParameterInfo.DisplayName + ": r=" + x.Rho.ToString("N2"))
                            );
                    }
                    // Input rows carry the distribution label and the correlation text. For an
                    // input without a matching entry, these are "Deterministic" and an empty
                    // string.
                    model = new ResultStatisticsModel(key, title, unit, category, numFormat, stats, propStatus, libCorrelStr, true, false, correlStr);
                }
                else
                {
                    // Non-input rows pass null for correlation text rather than an empty string.
                    model = new ResultStatisticsModel(key, title, unit, category, numFormat, stats, propStatus, "", true, false, null);
                }
                ResultStatistics.Add(model);
            }
        }

        /// <summary>
        /// Builds an export table with one row per ResultStatistics entry, in list order. The
        /// column headers and their colours are fixed, except that the name column takes the view
        /// model's Title and the mean column depends on the application's mean setting.
        /// </summary>
        public System.Data.DataTable GetDataTable()
        {
            System.Data.DataTable table = new System.Data.DataTable();
            table.TableName = Title;

            // The same setting selects both the mean column's header and which statistic fills it,
            // keeping the header and the values consistent.
            var mean = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionMean;
            string headerColor = "#a6a6a6";
            table.Columns.Add(BuildDataColumn($"Long Descriptor", typeof(string), headerColor, "#000000"));
            table.Columns.Add(BuildDataColumn(Title, typeof(string), headerColor, "#000000"));
            table.Columns.Add(BuildDataColumn($"Unit", typeof(string), headerColor, "#000000"));
            table.Columns.Add(BuildDataColumn($"P99", typeof(double), headerColor, "#000000"));
            table.Columns.Add(BuildDataColumn($"P90", typeof(double), headerColor, "#000000"));
            table.Columns.Add(BuildDataColumn($"P50", typeof(double), headerColor, "#000000"));
            table.Columns.Add(BuildDataColumn(mean == Models.Options.DistributionMeanType.AverageBetweenP99_P01 ?
                $"P99-P01 Mean":
                $"Mean", typeof(double), headerColor, "#000000"));
            table.Columns.Add(BuildDataColumn($"P10", typeof(double), headerColor, "#000000"));
            table.Columns.Add(BuildDataColumn($"P01", typeof(double), headerColor, "#000000"));
            table.Columns.Add(BuildDataColumn($"P10:P90 Ratio", typeof(double), headerColor, "#000000"));
            table.Columns.Add(BuildDataColumn($"Pmean", typeof(double), headerColor, "#000000"));
            // The last four columns get a different text colour from the statistics columns.
            table.Columns.Add(BuildDataColumn($"Shape", typeof(string), headerColor, "#0404f9"));
            table.Columns.Add(BuildDataColumn($"Min Clip", typeof(string), headerColor, "#0404f9"));
            table.Columns.Add(BuildDataColumn($"Max Clip", typeof(string), headerColor, "#0404f9"));
            table.Columns.Add(BuildDataColumn($"Correls", typeof(string), headerColor, "#0404f9"));
            string correlStr = "";
            foreach (var rs in ResultStatistics)
            {
                var unit = rs.Unit;
                // Percentage rows use the "P1" format, which multiplies by 100 for display, so the
                // raw values are fractions. For example, 0.253 shows on screen as 25.3 % but
                // exports as 0.253 with unit "fraction".
                if (unit == "%") unit = "fraction";
                // The array order must match the column order added above, because
                // DataRowCollection.Add maps values by position.
                table.Rows.Add(new object[]
                {
                        rs.LongDescription,
                        rs.Name,
                        unit,
                        rs.Statistics.P99,
                        rs.Statistics.P90,
                        rs.Statistics.P50,
                        mean == Models.Options.DistributionMeanType.AverageBetweenP99_P01 ?
                        rs.Statistics.ClippedMean:
                        rs.Statistics.Mean,
                        rs.Statistics.P10,
                        rs.Statistics.P01,
                        rs.Statistics.P10P90Ratio,
                        rs.Statistics.PMean,
                        rs.DistributionShape,
                        rs.Statistics.Minimum > rs.Statistics.P99 ? $"{rs.Statistics.Minimum}" : string.Empty,
                        rs.Statistics.Maximum < rs.Statistics.P01 ? $"{rs.Statistics.Maximum}" : string.Empty,
                        rs.CorrelString
                });
            }

            return table;
        }

        /// <summary>
        /// Stores header and text colours as hex strings in the column's ExtendedProperties, under
        /// the keys "HeaderColorHex" and "ColumnTextColorHex". Whatever renders or exports the
        /// table must read those exact keys.
        /// </summary>
        private System.Data.DataColumn BuildDataColumn(string name, Type type, string headerColor, string columnTextColor = "#000000")
        {
            var dataColumn = new System.Data.DataColumn(name, type);
            dataColumn.ExtendedProperties["HeaderColorHex"] = headerColor;
            dataColumn.ExtendedProperties["ColumnTextColorHex"] = columnTextColor;
            return dataColumn;
        }
    }
}
