/*
 * Builds four zone-combination tables for one results selection. Each table covers the trials near
 * P90, P50, the mean and P10 of the filter's HC Equivalent EUR values. Update resets the trial
 * filter, registers and selects one EUR property matching the chosen level and geologic or
 * commercial view, then calls SortAndFillData. For each percentile window, GetFilteredZCTableData
 * groups trials by their outcome Notes string and averages resources per group and per active
 * zone, and FillColumnList builds matching grid columns. GetDataTables later reads the stored
 * columns and rows into DataTables, so Update must have run first.
 */
using ZenmeTix;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Helpers;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using Xceed.Wpf.DataGrid;
using static ZenmeTix.Volumetrics.Helpers;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationFilteredTable
{
    /// <summary>
    /// Holds the rows and column definitions for the four percentile tables, and the trial filter
    /// they are cut from.
    /// </summary>
    public  class ZC_FilteredTableViewModel : ReactiveObject
    {
        /// <summary>
        /// Rows for each table. SortAndFillData replaces each list whole with the output of
        /// GetFilteredZCTableData for that percentile window.
        /// </summary>
        public List<FilteredZCTableData> P90_Data { get; set; } = new List<FilteredZCTableData>();
        public List<FilteredZCTableData> P50_Data { get; set; } = new List<FilteredZCTableData>();
        public List<FilteredZCTableData> Mean_Data { get; set; } = new List<FilteredZCTableData>();
        public List<FilteredZCTableData> P10_Data { get; set; } = new List<FilteredZCTableData>();

        /// <summary>
        /// Grid columns matching the row lists. Each column's Tag holds the accessor that
        /// FillDataTable uses to read cell values from the rows.
        /// </summary>
        public List<Column> P90_TableColumns { get; set; } = new List<Column>();
        public List<Column> P50_TableColumns { get; set; } = new List<Column>();
        public List<Column> Mean_TableColumns { get; set; } = new List<Column>();
        public List<Column> P10_TableColumns { get; set; } = new List<Column>();

        // TEMPLATE PROPERTIES
        public TrialDataFilterViewModel<IProspect, IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult> TrialFilterVm { get; }

        /// <summary>
        /// Supplies the prospect (zones, levels, unit strings) and the unfiltered trial storage the
        /// filter is built over.
        /// </summary>
        public ResultsViewModel ResultsVM { get; set; }
        /// <summary>
        /// Item1 picks the result level and carries its Type, Guid and Name. Item2 picks geologic
        /// or commercial, and Item3 picks the Cumulative or Every layout. Item4 is the window
        /// half-width in percentile points; SortAndFillData divides it by 100, so 5 becomes ±0.05.
        /// It must be set before Update is called.
        /// </summary>
        public (ResultsSelectionItem, GeologicOrCommercialSelectionItem, CumulativeOrEveryCombination, double) SelectedCriteria { get; set; }
        private int _UpdateColumns;
        /// <summary>
        /// A counter rather than data: SortAndFillData increments it once per refresh, so the value
        /// always changes and RaiseAndSetIfChanged raises a notification every time.
        /// </summary>
        public int UpdateColumns { get => _UpdateColumns; set => this.RaiseAndSetIfChanged(ref _UpdateColumns, value); }

        /// <summary>
        /// Unit suffixes in the form " (unit)", read from the prospect config on every access, so
        /// they follow the current unit settings.
        /// </summary>
        private string GasProductStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.GasBaseUnitString + ")";
        private string OilProductStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.OilBaseUnitString + ")";
        private string EURAbbreviation => " (" + ResultsVM.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv + ")";
        private string OilProductTotalString => " (" + ResultsVM.Prospect.Config.ProspectUnits.LiquidUnitStringAbrv + ")";
        private string GasProductTotalString => " (" + ResultsVM.Prospect.Config.ProspectUnits.GasUnitStringAbrv + ")";

        /// <summary>
        /// Creates the trial filter over the prospect and its unfiltered trial storage.
        /// </summary>
        public ZC_FilteredTableViewModel(ResultsViewModel resultsViewModel)
        {
            ResultsVM = resultsViewModel;

            // Initializes the TrialFilterVm
            TrialFilterVm = new TrialDataFilterViewModel<IProspect, IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>(
                ResultsVM.Prospect,
                ResultsVM.UnfilteredTrialDataStorage
            );

            // Single selection matches Update, which registers exactly one property and selects
            // the first item.
            TrialFilterVm.PropertySelectorVm.Mode = SelectorMode.SingleSelection;
        }

        /// <summary>
        /// The order matters. The property must be registered before ItemVMs.First() can find an
        /// item, and SortAndFillData reads FilteredTrialData only after that item is selected.
        /// </summary>
        public void Update()
        {
            // Resets the filters
            TrialFilterVm.ResetPropertySelectorVm();

            // Sets the property to be filtered based on the selection
            SetTrialFilterProperty();

            // Selects the criteria
            TrialFilterVm.PropertySelectorVm.ItemVMs.First().IsSelected = true;

            // Sorts the data considering
            // 1. Window percentage to filter the trials within the P90, P50, P10, and "Mean" in the Zone combination table
            // 2. For "Mean" column, the corresponding geologic or commercial trial might not have the mean value. 
            //    Therefore, the "Mean" column closest trial is used.
            SortAndFillData();
        }

        /// <summary>
        /// Registers one filter property for the level in SelectedCriteria.Item1 and the view in
        /// Item2. Each call passes a label, a selector from portfolio to Results, the EUR value
        /// selector, null, false, and a predicate deciding which trials count. The Type is compared
        /// with four different values, so at most one branch registers.
        /// </summary>
        private void SetTrialFilterProperty()
        {
            // Prospect Aggregate selected
            if (SelectedCriteria.Item1.Type == ResultsSelectionType.ProspectAggregate)
            {
                // Whole-prospect case: a trial counts only when its outcome is successful and its
                // EUR value n is above zero. The other levels test success alone.
                if (SelectedCriteria.Item2.Selection == GeologicOrCommercial.Geologic)
                {
                    TrialFilterVm.Register(
                        "Geologic | HC Equivalent EUR",
                        portfolio => portfolio.Results,
                        results => results.Resources.HCEquivalentEUR,
                        null,
                        false,
                        (results, n) => results.GeologicOutcome.IsSuccessful && n > 0
                    );
                }
                else
                {
                    TrialFilterVm.Register(
                        "Commercial | HC Equivalent EUR",
                        portfolio => portfolio.Results,
                        results => results.CommercialResources.HCEquivalentEUR,
                        null,
                        false,
                        (results, n) => results.CommercialOutcome.IsSuccessful && n > 0
                    );
                }
            }

            // Stratigraphic level selected
            else if (SelectedCriteria.Item1.Type == ResultsSelectionType.StratigraphicLevel)
            {
                if (SelectedCriteria.Item2.Selection == GeologicOrCommercial.Geologic)
                {
                    // These lambdas read SelectedCriteria through this each time they run, not
                    // once at registration. The result dictionaries must hold Item1.Guid whenever
                    // the filter evaluates them.
                    TrialFilterVm.Register(
                        "Geologic | HC Equivalent EUR",
                        portfolio => portfolio.Results,
                        results => results.StratigraphicLevelResults[SelectedCriteria.Item1.Guid].Resources.HCEquivalentEUR,
                        null,
                        false,
                        (results, n) => results.StratigraphicLevelResults[SelectedCriteria.Item1.Guid].GeologicOutcome.IsSuccessful
                    );
                }
                else
                {
                    TrialFilterVm.Register(
                        "Commercial | HC Equivalent EUR",
                        portfolio => portfolio.Results,
                        results => results.StratigraphicLevelResults[SelectedCriteria.Item1.Guid].CommercialResources.HCEquivalentEUR,
                        null,
                        false,
                        (results, n) => results.StratigraphicLevelResults[SelectedCriteria.Item1.Guid].CommercialOutcome.IsSuccessful
                    );
                }
            }

            // Prospect Segment selected
            if (SelectedCriteria.Item1.Type == ResultsSelectionType.ProspectSegment)
            {
                // Segment results are looked up by the selected Guid, just as for stratigraphic
                // levels.
                if (SelectedCriteria.Item2.Selection == GeologicOrCommercial.Geologic)
                {
                    TrialFilterVm.Register(
                        "Geologic | HC Equivalent EUR",
                        portfolio => portfolio.Results,
                        results => results.ProspectSegmentResults[SelectedCriteria.Item1.Guid].Resources.HCEquivalentEUR,
                        null,
                        false,
                        (results, n) => results.ProspectSegmentResults[SelectedCriteria.Item1.Guid].GeologicOutcome.IsSuccessful
                    );
                }
                else
                {
                    TrialFilterVm.Register(
                        "Commercial | HC Equivalent EUR",
                        portfolio => portfolio.Results,
                        results => results.ProspectSegmentResults[SelectedCriteria.Item1.Guid].CommercialResources.HCEquivalentEUR,
                        null,
                        false,
                        (results, n) => results.ProspectSegmentResults[SelectedCriteria.Item1.Guid].CommercialOutcome.IsSuccessful
                    );
                }
            }

            // Well selected
            if (SelectedCriteria.Item1.Type == ResultsSelectionType.Well)
            {
                // Well results are looked up by the selected Guid, just as for segments.
                if (SelectedCriteria.Item2.Selection == GeologicOrCommercial.Geologic)
                {
                    TrialFilterVm.Register(
                        "Geologic | HC Equivalent EUR",
                        portfolio => portfolio.Results,
                        results => results.WellResults[SelectedCriteria.Item1.Guid].Resources.HCEquivalentEUR,
                        null,
                        false,
                        (results, n) => results.WellResults[SelectedCriteria.Item1.Guid].GeologicOutcome.IsSuccessful
                    );
                }
                else
                {
                    TrialFilterVm.Register(
                        "Commercial | HC Equivalent EUR",
                        portfolio => portfolio.Results,
                        results => results.WellResults[SelectedCriteria.Item1.Guid].CommercialResources.HCEquivalentEUR,
                        null,
                        false,
                        (results, n) => results.WellResults[SelectedCriteria.Item1.Guid].CommercialOutcome.IsSuccessful
                    );
                }
            }
        }

        /// <summary>
        /// Cuts FilteredTrialData into four inclusive percentile windows and builds rows and
        /// columns for each. With Item4 = 5 the window is 0.05, so the P90 block keeps percentiles
        /// from 0.85 to 0.95 and the P10 block keeps 0.05 to 0.15. The header mean is a plain
        /// average when the app's DistributionMean setting is AverageOfAll, and otherwise the
        /// ClippedMean from GetStatistics.
        /// </summary>
        private void SortAndFillData()
        {
            var window = SelectedCriteria.Item4 / 100;
            // Read from the app config on each call, so changing the setting takes effect on the
            // next Update.
            bool isMean = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Config.DistributionSettings.DistributionMean == DistributionMeanType.AverageOfAll;

            {
                // Both bounds are inclusive. For example, with window 0.05 a trial at percentile
                // exactly 0.95 is kept.
                var trials = TrialFilterVm.FilteredTrialData.Where(x => x.TrialInfo.Percentile <= 0.9 + window && x.TrialInfo.Percentile >= 0.9 - window);
                var prospectTrials = trials.Select(y => y.Data).ToList();
                // This mean covers only the values inside the window and appears only in the
                // column header. LINQ Average throws InvalidOperationException on an empty
                // sequence.
                var mean = isMean ? trials.Select(x => x.TrialInfo.Value).Average() : trials.Select(x => x.TrialInfo.Value).ToArray().GetStatistics().ClippedMean;
                P90_Data = GetFilteredZCTableData(prospectTrials.ToList());
                P90_TableColumns = null;
                P90_TableColumns = FillColumnList("P90 +/-" + SelectedCriteria.Item4 + "%ile", mean, P90_Data);
            }

            {
                // Same steps as the P90 block, centred on percentile 0.5.
                var trials = TrialFilterVm.FilteredTrialData.Where(x => x.TrialInfo.Percentile <= 0.5 + window && x.TrialInfo.Percentile >= 0.5 - window);
                var prospectTrials = trials.Select(y => y.Data).ToList();
                var mean = isMean ? trials.Select(x => x.TrialInfo.Value).Average() : trials.Select(x => x.TrialInfo.Value).ToArray().GetStatistics().ClippedMean;
                P50_Data = GetFilteredZCTableData(prospectTrials.ToList());
                P50_TableColumns = null;
                P50_TableColumns = FillColumnList("P50 +/-" + SelectedCriteria.Item4 + "%ile", mean, P50_Data);
            }

            {
                // The mean window needs a centre percentile first. The mean is taken over all
                // filtered trials, not a window. The trial whose value lies closest to that mean
                // supplies pMean, and the window is then built around pMean.
                double pMean = 0;
                var mean = isMean ? TrialFilterVm.FilteredTrialData.Select(x => x.TrialInfo.Value).Average() : TrialFilterVm.FilteredTrialData.Select(x => x.TrialInfo.Value).ToArray().GetStatistics().ClippedMean;
                // Starting at +Infinity makes the first trial always win the first comparison. The
                // strict < keeps the earliest trial when two trials tie on distance.
                var diff = double.PositiveInfinity;
                foreach (var x in TrialFilterVm.FilteredTrialData)
                {
                    if (Math.Abs(x.TrialInfo.Value - mean) < diff)
                    {
                        diff = Math.Abs(x.TrialInfo.Value - mean);
                        pMean = x.TrialInfo.Percentile;
                    }
                }
                // Truncates pMean to two decimals. For example, 0.4376 becomes 0.43, and with
                // window 0.05 the kept range is 0.38 to 0.48.
                pMean = Math.Truncate(100 * pMean) / 100;

                // Uses the same inclusive window test as the fixed percentiles, centred on the
                // truncated pMean.
                var trials = TrialFilterVm.FilteredTrialData.Where(x => x.TrialInfo.Percentile <= pMean + window && x.TrialInfo.Percentile >= pMean - window);
                var prospectTrials = trials.Select(y => y.Data).ToList();
                Mean_Data = GetFilteredZCTableData(prospectTrials.ToList());
                Mean_TableColumns = null;
                Mean_TableColumns = FillColumnList("Mean +/-" + SelectedCriteria.Item4 + "%ile", mean, Mean_Data);
            }

            {
                // Same steps as the P90 block, centred on percentile 0.1.
                var trials = TrialFilterVm.FilteredTrialData.Where(x => x.TrialInfo.Percentile <= 0.1 + window && x.TrialInfo.Percentile >= 0.1 - window);
                var prospectTrials = trials.Select(y => y.Data).ToList();
                var mean = isMean ? trials.Select(x => x.TrialInfo.Value).Average() : trials.Select(x => x.TrialInfo.Value).ToArray().GetStatistics().ClippedMean;
                P10_Data = GetFilteredZCTableData(prospectTrials.ToList());
                P10_TableColumns = null;
                P10_TableColumns = FillColumnList("P10 +/-" + SelectedCriteria.Item4 + "%ile", mean, P10_Data);
            }
            // Raised only after all eight lists are assigned, so anything reacting to it sees a
            // complete set of tables.
            UpdateColumns++;
        }

        /// <summary>
        /// Turns one window of trials into table rows. Each distinct outcome Notes string becomes
        /// one zone combination, and each row's resources are the mean over that combination's
        /// trials. Every layout: up to six rows by Percentage, then one merged Other row.
        /// Cumulative layout: rows collapsed by number of successful zones.
        /// </summary>
        private List<FilteredZCTableData> GetFilteredZCTableData(List<IProspectResult> prospectTrials)
        {
            var data = new List<FilteredZCTableData>();
            var zoneCombinationString = new List<string>();

            var isCumulative = SelectedCriteria.Item3 == CumulativeOrEveryCombination.Cumulative;

            // Maps each trial to the result for the selected level. The prospect result is cast
            // for the aggregate, and the dictionary entry under Item1.Guid is used otherwise.
            var aggregateResults = new List<IAggregateResult>();
            if (SelectedCriteria.Item1.Type == ResultsSelectionType.ProspectAggregate)
            { aggregateResults = prospectTrials.Cast<IAggregateResult>().ToList(); }

            if (SelectedCriteria.Item1.Type == ResultsSelectionType.StratigraphicLevel)
            { aggregateResults = prospectTrials.Select(x => x.StratigraphicLevelResults[SelectedCriteria.Item1.Guid]).Cast<IAggregateResult>().ToList(); }

            if (SelectedCriteria.Item1.Type == ResultsSelectionType.ProspectSegment)
            { aggregateResults = prospectTrials.Select(x => x.ProspectSegmentResults[SelectedCriteria.Item1.Guid]).Cast<IAggregateResult>().ToList(); }

            if (SelectedCriteria.Item1.Type == ResultsSelectionType.Well)
            { aggregateResults = prospectTrials.Select(x => x.WellResults[SelectedCriteria.Item1.Guid]).Cast<IAggregateResult>().ToList(); }

            // Geologic Notes are taken as they are. Commercial Notes that are null are dropped, so
            // those trials form no row of their own but still count in the Percentage denominator.
            if (SelectedCriteria.Item2.Selection == GeologicOrCommercial.Geologic)
            {
                zoneCombinationString = aggregateResults.Select(x => x.GeologicOutcome.Notes).Distinct().ToList();
            }
            else
            {
                zoneCombinationString = aggregateResults.Select(x => x.CommercialOutcome.Notes).Where(x => x != null).Distinct().ToList();
            }




            // Builds one row per distinct Notes string.
            foreach (var zc in zoneCombinationString)
            {
                var item = new FilteredZCTableData();
                item.ZoneCombination = zc;
                // Counts the characters of the Notes string; for example, "ABD" gives 3.
                item.NumberOfSuccessfulZones = zc.Count();

                // The PseudoTrialNumber values of trials with exactly this Notes string. They are
                // the key that later picks the matching trials out of both the level results and
                // the zone results.
                var comboTrials = Enumerable.Empty<int>().ToList();
                if (SelectedCriteria.Item2.Selection == GeologicOrCommercial.Geologic)
                {
                    comboTrials = aggregateResults.Where(x => x.GeologicOutcome.Notes == zc).Select(y => y.PseudoTrialNumber).ToList();
                }
                else
                {
                    comboTrials = aggregateResults.Where(x => x.CommercialOutcome.Notes == zc).Select(y => y.PseudoTrialNumber).ToList();
                }

                item.NumberOfTrials = comboTrials.Count();
                // The share of the window's trials that have this combination. For example, 12 of
                // 40 gives 0.3, which the P2 column shows as a percentage.
                item.Percentage = (double)item.NumberOfTrials / aggregateResults.Count();

                var resourcesOfComboTrials = new List<ResourceResults>();
                if (SelectedCriteria.Item2.Selection == GeologicOrCommercial.Geologic)
                {
                    resourcesOfComboTrials = aggregateResults.Where(x => comboTrials.Contains(x.PseudoTrialNumber)).Select(x => x.Resources).ToList();
                }
                else
                {
                    resourcesOfComboTrials = aggregateResults.Where(x => comboTrials.Contains(x.PseudoTrialNumber)).Select(x => x.CommercialResources).ToList();
                }



                var equivalentResources = 0.0;
                var totalLiquids = 0.0;
                var totalGas = 0.0;

                item.Aggregate_Name = SelectedCriteria.Item1.Name;
                // Sum over the combination's trials divided by their count. The count is at least
                // 1 because every Notes string came from some trial, so the division is never by
                // zero.
                item.Aggregate_EquivalentResources = resourcesOfComboTrials.Sum(x => x.HCEquivalentEUR) / item.NumberOfTrials;
                item.Aggregate_TotalLiquids = resourcesOfComboTrials.Sum(x => x.TotalLiquids) / item.NumberOfTrials;
                item.Aggregate_TotalGas = resourcesOfComboTrials.Sum(x => x.TotalGas) / item.NumberOfTrials;

                // Uses active zones only, in prospect order. The order of ZonesData follows this
                // list, and FillColumnList relies on that when it binds ZonesData[zoneDataIndex].
                var zones = ResultsVM.Prospect.Data.Zones.Where(z => z.IsActive).ToList();

                foreach (var zone in zones)
                {
                    // Reset for each zone, so a zone outside the combination gets zeros instead of
                    // the previous zone's values.
                    equivalentResources = 0;
                    totalLiquids = 0;
                    totalGas = 0;
                    var zoneData = new ZoneAndResourceData();

                    var zoneResults = prospectTrials.Select(x => x.ZoneResults[zone.Guid]);
                    zoneData.Name = zone.Name;
                    zoneData.Abbreviation = zone.Abbreviation;
                    zoneData.ColorHex = zone.ColorHex;

                    // This is a substring test. A zone is counted when its Abbreviation appears
                    // anywhere in the Notes string.
                    if (zc.Contains(zone.Abbreviation))
                    {
                        // Keeps only zone results whose trial number belongs to this combination,
                        // matching the level-wide averages above.
                        var zoneResultsInZC = zoneResults.Where(x => comboTrials.Contains(x.PseudoTrialNumber)).ToList();

                        var zoneResourcesOfComboTrials = new List<ResourceResults>();

                        if (SelectedCriteria.Item2.Selection == GeologicOrCommercial.Geologic)
                        {
                            zoneResourcesOfComboTrials = zoneResultsInZC.Select(x => x.Resources).ToList();
                        }
                        else
                        {
                            zoneResourcesOfComboTrials = zoneResultsInZC.Select(x => x.CommercialResources).ToList();
                        }


                        // Divides by the combination's trial count, as the level-wide values do.
                        // Zone and level columns therefore share the same per-trial basis.
                        equivalentResources = zoneResourcesOfComboTrials.Sum(x => x.HCEquivalentEUR) / item.NumberOfTrials;
                        totalLiquids = zoneResourcesOfComboTrials.Sum(x => x.TotalLiquids) / item.NumberOfTrials;
                        totalGas = zoneResourcesOfComboTrials.Sum(x => x.TotalGas) / item.NumberOfTrials;
                    }

                    zoneData.EquivalentResources = equivalentResources;
                    zoneData.TotalLiquids = totalLiquids;
                    zoneData.TotalGas = totalGas;
                    item.ZonesData.Add(zoneData);
                }

                data.Add(item);
            }

            // The number of combination rows the Every layout keeps before merging the rest into
            // Other. Rows are ranked by descending Percentage.
            var totalNumberOfZones = 6;
            var cumulativeResult = data.OrderByDescending(x => x.Percentage).ToList();
            // Adds all the combinations not included in the top six
            if (SelectedCriteria.Item3 == CumulativeOrEveryCombination.Every)
            {
                // Example: with 9 combinations, the top 6 stay and the last 3 become a row titled
                // "Other (3 Zn combos)".
                if (cumulativeResult.Count > totalNumberOfZones)
                {
                    var otherStats = new FilteredZCTableData();
                    otherStats.ZoneCombination = "Other (" + (cumulativeResult.Count() - totalNumberOfZones) + " Zn combos)";
                    // The Other row reports the largest successful-zone count among the rows it
                    // absorbs.
                    otherStats.NumberOfSuccessfulZones = cumulativeResult.Skip(totalNumberOfZones).Max(x => x.NumberOfSuccessfulZones);

                    // Walks from the last index down to index 6, so that RemoveAt(i) never shifts
                    // a row the loop still has to visit.
                    for (int i = cumulativeResult.Count() - 1; i > totalNumberOfZones - 1; i--)
                    {
                        otherStats.Percentage += cumulativeResult[i].Percentage;
                        otherStats.NumberOfTrials += cumulativeResult[i].NumberOfTrials;
                        // Every merged row carries the same selection name, so the last assignment
                        // is enough.
                        otherStats.Aggregate_Name = cumulativeResult[i].Aggregate_Name;
                        otherStats.Aggregate_EquivalentResources += cumulativeResult[i].Aggregate_EquivalentResources;
                        otherStats.Aggregate_TotalGas += cumulativeResult[i].Aggregate_TotalGas;
                        otherStats.Aggregate_TotalLiquids += cumulativeResult[i].Aggregate_TotalLiquids;
                        foreach (var zoneData in cumulativeResult[i].ZonesData)
                        {
                            // Zone values are merged by Abbreviation. The first merged row to
                            // carry a zone creates its entry, and later rows add to it.
                            if (otherStats.ZonesData.Count(x => x.Abbreviation == zoneData.Abbreviation) > 0)
                            {
                                otherStats.ZonesData.First(y => y.Abbreviation == zoneData.Abbreviation).EquivalentResources += zoneData.EquivalentResources;
                                otherStats.ZonesData.First(y => y.Abbreviation == zoneData.Abbreviation).TotalGas += zoneData.TotalGas;
                                otherStats.ZonesData.First(y => y.Abbreviation == zoneData.Abbreviation).TotalLiquids += zoneData.TotalLiquids;
                            }
                            else
                            {
                                var newData = new ZoneAndResourceData { Abbreviation = zoneData.Abbreviation, Name = zoneData.Name };
                                newData.EquivalentResources = zoneData.EquivalentResources;
                                newData.TotalLiquids = zoneData.TotalLiquids;
                                newData.TotalGas = zoneData.TotalGas;
                                otherStats.ZonesData.Add(newData);
                            }
                        }
                        cumulativeResult.RemoveAt(i);
                    }
                    // Percentage and NumberOfTrials stay summed, but resources are divided by the
                    // number of merged combinations. For example, merged equivalents of 10, 20 and
                    // 60 give 30, with no weighting by trial count.
                    otherStats.Aggregate_EquivalentResources = otherStats.Aggregate_EquivalentResources / (data.Count - totalNumberOfZones);
                    otherStats.Aggregate_TotalGas = otherStats.Aggregate_TotalGas / (data.Count - totalNumberOfZones);
                    otherStats.Aggregate_TotalLiquids = otherStats.Aggregate_TotalLiquids / (data.Count - totalNumberOfZones);
                    foreach (var zoneData in otherStats.ZonesData)
                    {
                        // Every row holds one entry per active zone, so each zone sum is divided
                        // by the same combination count.
                        zoneData.EquivalentResources = zoneData.EquivalentResources / (data.Count - totalNumberOfZones);
                        zoneData.TotalLiquids = zoneData.TotalLiquids / (data.Count - totalNumberOfZones);
                        zoneData.TotalGas = zoneData.TotalGas / (data.Count - totalNumberOfZones);
                    }
                    // The Other row is appended after the kept rows, whatever its Percentage.
                    cumulativeResult.Add(otherStats);
                }
            }
            else //Cummulative table report
            {
                // Cumulative layout: combinations with the same number of successful zones
                // collapse into one row. This layout has no per-zone columns, so these rows carry
                // no ZonesData values.
                var combineOtherCombinations = new List<FilteredZCTableData>();
                // Combines zone combinations with the same number of successful zones
                var numberOfSuccessfulZones = cumulativeResult.Select(x => x.NumberOfSuccessfulZones).Distinct().ToList();
                foreach (var noSZ in numberOfSuccessfulZones)
                {
                    var combo = new FilteredZCTableData();
                    combo.NumberOfSuccessfulZones = noSZ;
                    var zoneCombinationString1 = cumulativeResult.Where(x => x.NumberOfSuccessfulZones == noSZ).Select(y => y.ZoneCombination).ToList();
                    // Joins the member combination strings with ", " and then trims the trailing
                    // separator. For example, "AB" and "AC" become "AB, AC".
                    foreach (var zc in zoneCombinationString1) combo.ConcatenatedZonesString = combo.ConcatenatedZonesString + zc + ", ";
                    combo.ConcatenatedZonesString = (combo.ConcatenatedZonesString).TrimEnd(' ').TrimEnd(',');
                    // Left empty because the Cumulative column set shows ConcatenatedZonesString
                    // instead of ZoneCombination.
                    combo.ZoneCombination = "";
                    // Percentages and trial counts add up across the group's combinations.
                    combo.Percentage = cumulativeResult.Where(x => x.NumberOfSuccessfulZones == noSZ).Sum(y => y.Percentage);
                    combo.NumberOfTrials = cumulativeResult.Where(x => x.NumberOfSuccessfulZones == noSZ).Sum(y => y.NumberOfTrials);
                    combo.Aggregate_Name = cumulativeResult.Where(x => x.NumberOfSuccessfulZones == noSZ).First().Aggregate_Name;
                    var mean = cumulativeResult.Where(x => x.NumberOfSuccessfulZones == noSZ).Sum(y => y.Aggregate_EquivalentResources);
                    // An unweighted average of the member combinations' mean values, dividing by
                    // the number of combinations in the group.
                    combo.Aggregate_EquivalentResources = cumulativeResult.Where(x => x.NumberOfSuccessfulZones == noSZ).Sum(y => y.Aggregate_EquivalentResources) / cumulativeResult.Where(x => x.NumberOfSuccessfulZones == noSZ).Count();
                    combo.Aggregate_TotalGas = cumulativeResult.Where(x => x.NumberOfSuccessfulZones == noSZ).Sum(y => y.Aggregate_TotalGas) / cumulativeResult.Where(x => x.NumberOfSuccessfulZones == noSZ).Count();
                    combo.Aggregate_TotalLiquids = cumulativeResult.Where(x => x.NumberOfSuccessfulZones == noSZ).Sum(y => y.Aggregate_TotalLiquids) / cumulativeResult.Where(x => x.NumberOfSuccessfulZones == noSZ).Count();
                    combineOtherCombinations.Add(combo);
                }
                cumulativeResult.Clear();
                // The collapsed rows are ranked again by their summed Percentage.
                cumulativeResult = combineOtherCombinations.OrderByDescending(x => x.Percentage).ToList();
            }
            return cumulativeResult;
        }

        /// <summary>
        /// Builds the grid columns for one table under three merged headers: the percentile label
        /// with its mean, Trials, and the level name. The Every layout adds three columns per
        /// member zone. The percentile header's title shows the mean with N2 formatting and the
        /// equivalent unit; GetDataTables later uses that title as the table name.
        /// </summary>
        public List<Column> FillColumnList(string percentile, double mean, List<FilteredZCTableData> data)
        {
            // Adds item on the table
            var columns = new List<Column>();

            // HEADER
            var mergedColumnHeader = new MergedColumn
            {
                FieldName = percentile,
                Description = percentile,
                Title = percentile + " " + (SelectedCriteria.Item2.Selection == GeologicOrCommercial.Geologic ? "Geologic" : "Commercial") + Environment.NewLine + "[Mean = " + mean.ToString("N2") + EURAbbreviation + "]"
            };
            // Only the Every layout shows each combination's Notes string. Cumulative shows the
            // joined strings instead, in the column added below.
            if (SelectedCriteria.Item3 == CumulativeOrEveryCombination.Every)
            {
                columns.Add(GetBindedColumn("Successful Zones", NameOf<FilteredZCTableData>.Full(c => c.ZoneCombination),
                    c => c.ZoneCombination, "", mergedColumnHeader, ""));
            }
            columns.Add(GetBindedColumn("Number of Successful Zones", NameOf<FilteredZCTableData>.Full(c => c.NumberOfSuccessfulZones), c => c.NumberOfSuccessfulZones, "N0", mergedColumnHeader, ""));

            if (SelectedCriteria.Item3 == CumulativeOrEveryCombination.Cumulative)
            {
                columns.Add(GetBindedColumn("Zone Combination Outcomes", NameOf<FilteredZCTableData>.Full(c => c.ConcatenatedZonesString), c => c.ConcatenatedZonesString, "", mergedColumnHeader, ""));
            }
            mergedColumnHeader = new MergedColumn
            {
                FieldName = "Trials",
                Description = "Trials",
                Title = "Trials"
            };
            // P2 formats the fraction as a percentage, so 0.3 shows as 30.00 %.
            columns.Add(GetBindedColumn("Percentage", NameOf<FilteredZCTableData>.Full(c => c.Percentage), c => c.Percentage, "P2", mergedColumnHeader, ""));
            columns.Add(GetBindedColumn("Number", NameOf<FilteredZCTableData>.Full(c => c.NumberOfTrials), c => c.NumberOfTrials, "N0", mergedColumnHeader, ""));
            mergedColumnHeader = new MergedColumn
            {
                FieldName = "Aggregate",
                Description = SelectedCriteria.Item1.Name,
                Title = SelectedCriteria.Item1.Name
            };
            // These binding paths are literal strings, so they must match the FilteredZCTableData
            // property names exactly.
            columns.Add(GetBindedColumn("Liquids" + OilProductTotalString, "Aggregate_TotalLiquids", c => c.Aggregate_TotalLiquids, "N2", mergedColumnHeader, "#a6a6a6"));
            columns.Add(GetBindedColumn("Gas" + GasProductTotalString, "Aggregate_TotalGas", c => c.Aggregate_TotalGas, "N2", mergedColumnHeader, "#a6a6a6"));
            columns.Add(GetBindedColumn("Equivalent" + EURAbbreviation, "Aggregate_EquivalentResources", c => c.Aggregate_EquivalentResources, "N2", mergedColumnHeader, "#a6a6a6"));
            // The "Every Combination" is not too heavy with columns, whereas the "Cumulative" will be a lot of columns
            if (SelectedCriteria.Item3 == CumulativeOrEveryCombination.Every)
            {
                // Guids of the zones belonging to the selected level. For the prospect aggregate,
                // these are all active zones.
                List<Guid> aggregateResults = new List<Guid>();
                if (SelectedCriteria.Item1.Type == ResultsSelectionType.ProspectAggregate)
                { aggregateResults = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive).Select(y => y.Guid).ToList(); }
                if (SelectedCriteria.Item1.Type == ResultsSelectionType.StratigraphicLevel)
                { aggregateResults = ResultsVM.Prospect.Data.StratigraphicLevels.First(x => x.Guid == SelectedCriteria.Item1.Guid).ZoneMembers; }
                if (SelectedCriteria.Item1.Type == ResultsSelectionType.ProspectSegment)
                { aggregateResults = ResultsVM.Prospect.Data.ProspectSegments.First(x => x.Guid == SelectedCriteria.Item1.Guid).ZoneMembers; }
                if (SelectedCriteria.Item1.Type == ResultsSelectionType.Well)
                { aggregateResults = ResultsVM.Prospect.Data.Wells.First(x => x.Guid == SelectedCriteria.Item1.Guid).ZoneMembers; }
                // Iterates over all zones in prospect order but keeps only active members. This
                // matches the active-zone order that GetFilteredZCTableData used to build
                // ZonesData.
                foreach (var zone in ResultsVM.Prospect.Data.Zones)
                {
                    if ((aggregateResults.Contains(zone.Guid)) && (zone.IsActive))
                    {
                        int indexZone = ResultsVM.Prospect.Data.Zones.IndexOf(zone);
                        // The position among active zones, not among all zones. For example, with
                        // zones A (active), B (inactive) and C (active), zone C has indexZone 2
                        // but reads ZonesData[1].
                        int zoneDataIndex = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive).ToList().IndexOf(zone);
                        mergedColumnHeader = new MergedColumn
                        {
                            FieldName = ResultsVM.Prospect.Data.Zones[indexZone].Abbreviation,
                            Description = "Zone " + ResultsVM.Prospect.Data.Zones[indexZone].Abbreviation,
                            Title = "Zone " + ResultsVM.Prospect.Data.Zones[indexZone].Abbreviation + Environment.NewLine + ResultsVM.Prospect.Data.Zones[indexZone].Name
                        };
                        // zoneDataIndex is declared inside the loop body, so each lambda captures
                        // its own index.
                        columns.Add(GetBindedColumn("Liquids" + OilProductTotalString, "ZonesData[" + zoneDataIndex + "].TotalLiquids",
                            c => c.ZonesData[zoneDataIndex].TotalLiquids, "N2", mergedColumnHeader, ResultsVM.Prospect.Data.Zones[indexZone].ColorHex));
                        columns.Add(GetBindedColumn("Gas" + GasProductTotalString, "ZonesData[" + zoneDataIndex + "].TotalGas",
                            c => c.ZonesData[zoneDataIndex].TotalGas, "N2", mergedColumnHeader, ResultsVM.Prospect.Data.Zones[indexZone].ColorHex));
                        columns.Add(GetBindedColumn("Equivalent" + EURAbbreviation, "ZonesData[" + zoneDataIndex + "].EquivalentResources",
                            c => c.ZonesData[zoneDataIndex].EquivalentResources, "N2", mergedColumnHeader, ResultsVM.Prospect.Data.Zones[indexZone].ColorHex));
                    }
                }
            }
            return columns.ToList();
        }

        /// <summary>
        /// Builds one read-only, unsortable column. The merged header's FieldName is appended to
        /// the column's FieldName, so repeated headers such as the Liquids, Gas and Equivalent
        /// columns differ per group; "Number" under "Trials" becomes "NumberTrials". mergedColumn
        /// is read for FieldName before any null test, and every caller passes one.
        /// </summary>
        private Column GetBindedColumn(string header, string property, Func<FilteredZCTableData, object> propertyExpression, string numberFormat = "", MergedColumn mergedColumn = null, string colorHex = "")
        {
            var header1 = new Column();
            header1.FieldName = (header + mergedColumn.FieldName).Replace(" ", "");
            header1.Description = header;
            header1.TextWrapping = TextWrapping.WrapWithOverflow;
            header1.Title = header;
            header1.ReadOnly = true;
            header1.DisplayMemberBindingInfo = new DataGridBindingInfo { Path = new System.Windows.PropertyPath(property), ReadOnly = true };
            // FillDataTable reads this accessor back to fill DataTable cells.
            header1.Tag = propertyExpression;
            // An empty format leaves CellContentStringFormat null. FillDataTable takes null to
            // mean a string column; any other value makes a double column.
            if (numberFormat == "") header1.CellContentStringFormat = null;
            else header1.CellContentStringFormat = "{0:" + numberFormat + "}";
            header1.AllowSort = false;
            if (mergedColumn != null) header1.ParentMergedColumn = mergedColumn;
            // Columns given no color get the default light fill.
            if (colorHex == "") colorHex = "#F5F6F7";
            header1.CellContentTemplate = CreateCellContentTemplate(colorHex, 0.3);
            header1.TitleTemplate = CreateTitleContentTemplate(colorHex);
            if (mergedColumn != null)
            {
                if (mergedColumn != null)
                {
                    // Falls back to white when the merged column has no ParentColorHex resource.
                    // The merged header's title template is rebuilt from that color each time a
                    // child column is made.
                    header1.Resources["ParentColorHex"] = header1.ParentMergedColumn.Resources["ParentColorHex"]?.ToString() ?? "#FFFFFF";
                }
                header1.ParentMergedColumn.TitleTemplate = CreateTitleContentTemplate(header1.Resources["ParentColorHex"].ToString());
            }
            // These resources carry the color and format to FillDataTable's extended properties
            // for export.
            header1.Resources["HeaderColorHex"] = colorHex;
            header1.Resources["ColumnNumberFormat"] = numberFormat;


            return header1;
        }
        /// <summary>
        /// Builds a cell template by formatting a XAML string and parsing it with XamlReader.
        /// BrushConverter parses the color text, and the brush's ToString gives the #AARRGGBB form
        /// placed in the XAML.
        /// </summary>
        public DataTemplate CreateCellContentTemplate(string color, double opacity)
        {
            var colorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(color);
            // Uses the invariant culture so the XAML always gets a dot separator. For example, 0.3
            // stays "0.3" under cultures that use a comma.
            var opacityString = opacity.ToString("0.0", CultureInfo.InvariantCulture);

            // The doubled braces survive string.Format as {Binding}, so each cell binds to its own
            // value.
            const string dataTemplateShell =
                @"<DataTemplate 
                    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
                        <Grid> 
                            <Grid.Background> 
                                <SolidColorBrush Color= ""{0}"" Opacity=""{1}""/>
                            </Grid.Background>
                            <TextBlock Text =""{{Binding}}"" Padding=""10"" VerticalAlignment=""Center"" HorizontalAlignment=""Center""/>
                        </Grid>
                </DataTemplate>";

            var dataTemplateString = string.Format(dataTemplateShell, colorBrush.ToString(), opacityString);

            var stringReader = new StringReader(dataTemplateString);
            var xmlReader = XmlReader.Create(stringReader);
            return XamlReader.Load(xmlReader) as DataTemplate;
        }

        /// <summary>
        /// Builds a header template with an opaque background. The text colour comes from
        /// ColorHelpers.GetContrastingColor for that background.
        /// </summary>
        public DataTemplate CreateTitleContentTemplate(string color)
        {
            var colorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(color);

            var colorContrast = ColorHelpers.GetContrastingColor(colorBrush.Color);
            var colorHexContrast = colorContrast.ToString();

            const string dataTemplateShell =
                @"<DataTemplate 
                    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
                        <Grid> 
                            <Grid.Background> 
                                <SolidColorBrush Color= ""{0}"" Opacity=""1""/>
                            </Grid.Background>
                            <TextBlock Text =""{{Binding}}"" Padding=""10"" TextAlignment = ""Center"" VerticalAlignment=""Center"" HorizontalAlignment=""Center"" Foreground=""{1}""/>
                        </Grid>
                </DataTemplate>";

            var dataTemplateString = string.Format(dataTemplateShell, colorBrush.ToString(), colorHexContrast);

            var stringReader = new StringReader(dataTemplateString);
            var xmlReader = XmlReader.Create(stringReader);
            return XamlReader.Load(xmlReader) as DataTemplate;
        }
        /// <summary>
        /// Returns the mean table first, then P90, P50 and P10. Each table is named after its first
        /// column's merged header title, and First() throws while a column list is still empty.
        /// </summary>
        public List<DataTable> GetDataTables()
        {
            // Mean table comes first
            var meanTable = FillDataTable(Mean_TableColumns.First().ParentMergedColumn.Title.ToString(), Mean_TableColumns, Mean_Data);
            var p90Table = FillDataTable(P90_TableColumns.First().ParentMergedColumn.Title.ToString(), P90_TableColumns, P90_Data);
            var p50Table = FillDataTable(P50_TableColumns.First().ParentMergedColumn.Title.ToString(), P50_TableColumns, P50_Data);
            var p10Table = FillDataTable(P10_TableColumns.First().ParentMergedColumn.Title.ToString(), P10_TableColumns, P10_Data);
            return new List<DataTable>() { meanTable, p90Table, p50Table, p10Table };
        }
        /// <summary>
        /// Works in two passes. The first pass creates all DataColumns; the second fills values
        /// column by column, creating rows as the first column needs them. Each column name joins
        /// the parent and column titles with a separator character, so same-titled columns under
        /// different headers stay distinct.
        /// </summary>
        public DataTable FillDataTable(string title, List<Column> columns, List<FilteredZCTableData> data)
        {
            var dataTable = new System.Data.DataTable(title);
            // Flags the table as having two header levels, whose titles are also stored per column
            // below.
            dataTable.ExtendedProperties["HasParents"] = true;
            var columnIndex = -1;

            //extended properties here... colorHex
            foreach (var column in columns)
            {
                var newColumn = new DataColumn($"{column.ParentMergedColumn.Title.ToString()}¶{column.Title.ToString()}",
                    column.CellContentStringFormat == null ? typeof(string) : typeof(double));
                newColumn.ExtendedProperties["HeaderTitle"] = column.Title.ToString();
                newColumn.ExtendedProperties["ParentTitle"] = column.ParentMergedColumn.Title.ToString();

                var colorHex = column.Resources["ParentColorHex"]?.ToString() ?? "";
                newColumn.ExtendedProperties["ParentColorHex"] = column.Resources["ParentColorHex"]?.ToString() ?? "";
                newColumn.ExtendedProperties["HeaderColorHex"] = column.Resources["HeaderColorHex"]?.ToString() ?? "";
                // The column color copies the header color; both come from the HeaderColorHex
                // resource.
                newColumn.ExtendedProperties["ColumnColorHex"] = column.Resources["HeaderColorHex"]?.ToString() ?? "";
                newColumn.ExtendedProperties["ColumnNumberFormat"] = column.Resources["ColumnNumberFormat"]?.ToString() ?? "";
                dataTable.Columns.Add(newColumn);
            }

            foreach (var column in columns)
            {
                // Incremented before the Tag check, so the index stays aligned with
                // dataTable.Columns even when a column has no accessor.
                columnIndex++;
                if (column.Tag is Func<FilteredZCTableData, object> action)
                {
                    var rowIndex = 0;
                    var values = data.Select(action).ToList();

                    foreach (var value in values)
                    {
                        // The first filled column creates a row for each data item, and later
                        // columns write into the rows that already exist.
                        if (dataTable.Rows.Count <= rowIndex) dataTable.Rows.InsertAt(dataTable.NewRow(), rowIndex);

                        dataTable.Rows[rowIndex][columnIndex] = value;

                        rowIndex++;
                    }
                }
            }

            return dataTable;
        }
    }
}
