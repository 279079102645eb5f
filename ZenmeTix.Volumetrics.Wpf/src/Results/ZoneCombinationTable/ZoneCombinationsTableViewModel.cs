/*
 * Builds the zone-combination results table for one selected result group (prospect, stratigraphic
 * level, segment or well) and one mode (geologic or commercial). When either selection changes,
 * the constructor's subscriptions run SetZoneCombinations, BuildColumns and SetSummaryStats in
 * that order. They then bump UpdateColumns. The order matters because SetSummaryStats reads the
 * rows that SetZoneCombinations has just picked. BuildColumns clears and refills the shared
 * TableColumns list, storing each column's value selector in its Tag. GetDataTable later reads
 * those Tags and style resources to produce an exportable DataTable with one row per zone
 * combination.
 */
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Helpers;
using ReactiveUI;
using Serilog;
using System.Windows.Controls;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts;
using ZenmeTix.MonteCarlo;
using Xceed.Wpf.DataGrid;
using ZenmeTix.Volumetrics.Wpf.Helpers;
using System.Data;
using Xceed.Wpf.DataGrid.Views;
using System.Windows.Data;
using System.Xml;
using System.IO;
using System.Windows.Markup;
using System.Windows.Media;
using ZenmeTix.Volumetrics.Models.Options;
using static ZenmeTix.Volumetrics.Helpers;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationTable
{
    /// <summary>
    /// Class that represents the view model for a Results tab on the propsect window  This model 
    /// holds the data for the table and defines the columns for the datatable control
    /// </summary>
    public class ZoneCombinationsTableViewModel : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// The same list instance is cleared and refilled by BuildColumns instead of being
        /// replaced. A plain List raises no change events, so views learn of a rebuild through the
        /// UpdateColumns counter.
        /// </summary>
        public List<Column> TableColumns { get; set; } = new List<Column>();

        public ZoneCombinationsTableViewModel(
            ResultsViewModel resultsViewModel,
            ResultsSelectionItem selectedResult,
            GeologicOrCommercialSelectionItem selectedCommerciality)
        {
            // ResultsVM is assigned before the subscriptions are made because WhenAnyValue emits
            // the current value immediately on subscription. Both handlers therefore run here in
            // the constructor and read ResultsVM at once.
            ResultsVM = resultsViewModel;

            SelectedResult = selectedResult;
            SelectedCommerciality = selectedCommerciality;
            
            // This fires once at construction with the initial selection and again on every later
            // change. Each run rebuilds rows, columns and summary figures from scratch.
            this.WhenAnyValue(x => x.SelectedResult).Subscribe(_ =>
            {
                SetZoneCombinations();
                BuildColumns();
                SetSummaryStats();
                // The counter changes on every rebuild, so bindings watching it are notified even
                // though TableColumns keeps the same instance.
                UpdateColumns++;
            });

            // Same rebuild pipeline as above. With the initial emission of both subscriptions,
            // construction performs the full rebuild twice.
            this.WhenAnyValue(x => x.SelectedCommerciality).Subscribe(_ =>
            {
                SetZoneCombinations();
                BuildColumns();
                SetSummaryStats();
                UpdateColumns++;
            });
        }

        private ResultsViewModel _ResultsVM;
        public ResultsViewModel ResultsVM { get { return _ResultsVM; } set { this.RaiseAndSetIfChanged(ref _ResultsVM, value); } }

        private ResultsSelectionItem _SelectedResult;
        public ResultsSelectionItem SelectedResult { get { return _SelectedResult; } set { this.RaiseAndSetIfChanged(ref _SelectedResult, value); } }

        private GeologicOrCommercialSelectionItem _SelectedCommerciality;
        public GeologicOrCommercialSelectionItem SelectedCommerciality { get { return _SelectedCommerciality; } set { this.RaiseAndSetIfChanged(ref _SelectedCommerciality, value); } }
        
        private List<ZoneCombinationResult> _SelectedResultZoneCombinations;
        /// <summary>
        /// These are the table rows. After SetZoneCombinations runs, this is never null, because a
        /// failed lookup falls back to an empty list.
        /// </summary>
        public List<ZoneCombinationResult> SelectedResultZoneCombinations { get { return _SelectedResultZoneCombinations; } set { this.RaiseAndSetIfChanged(ref _SelectedResultZoneCombinations, value); } }

        private int _UpdateColumns;
        /// <summary>
        /// Its value means nothing. Only its change notification is used, as a signal that
        /// TableColumns was rebuilt.
        /// </summary>
        public int UpdateColumns { get { return _UpdateColumns; } set { this.RaiseAndSetIfChanged(ref _UpdateColumns, value); } }

        // Summary Stats
        private int _NumberOfModeledZones;
        public int NumberOfModeledZones { get { return _NumberOfModeledZones; } set { this.RaiseAndSetIfChanged(ref _NumberOfModeledZones, value); } }
        private int _NumberOfPureSuccessZones;
        public int NumberOfPureSuccessZones { get { return _NumberOfPureSuccessZones; } set { this.RaiseAndSetIfChanged(ref _NumberOfPureSuccessZones, value); } }
        private int _NumberOfDiceyZones;
        public int NumberOfDiceyZones { get { return _NumberOfDiceyZones; } set { this.RaiseAndSetIfChanged(ref _NumberOfDiceyZones, value); } }
        /// <summary>
        /// These are long because the geologic count grows as a power of two in the number of
        /// uncertain zones.
        /// </summary>
        private long _NumberOfZoneCombinations;
        public long NumberOfZoneCombinations { get { return _NumberOfZoneCombinations; } set { this.RaiseAndSetIfChanged(ref _NumberOfZoneCombinations, value); } }
        private long _NumberOfSuccessCaseZoneCombinations;
        public long NumberOfSuccessCaseZoneCombinations { get { return _NumberOfSuccessCaseZoneCombinations; } set { this.RaiseAndSetIfChanged(ref _NumberOfSuccessCaseZoneCombinations, value); } }
        private double _AggregatePg;
        public double AggregatePg { get { return _AggregatePg; } set { this.RaiseAndSetIfChanged(ref _AggregatePg, value); } }
        private double _AggregatePthreshold;
        public double AggregatePthreshold { get { return _AggregatePthreshold; } set { this.RaiseAndSetIfChanged(ref _AggregatePthreshold, value); } }
        private double _AggregatePc;
        public double AggregatePc { get { return _AggregatePc; } set { this.RaiseAndSetIfChanged(ref _AggregatePc, value); } }
        private double _SumOfChanceWeightedMeanEUR;
        public double SumOfChanceWeightedMeanEUR { get { return _SumOfChanceWeightedMeanEUR; } set { this.RaiseAndSetIfChanged(ref _SumOfChanceWeightedMeanEUR, value); } }
        private double _SumOfNormalizedChanceWeightedMeanEUR;
        public double SumOfNormalizedChanceWeightedMeanEUR { get { return _SumOfNormalizedChanceWeightedMeanEUR; } set { this.RaiseAndSetIfChanged(ref _SumOfNormalizedChanceWeightedMeanEUR, value); } }
        private double _PercentSharedSuccessLocalFailure;
        public double PercentSharedSuccessLocalFailure { get { return _PercentSharedSuccessLocalFailure; } set { this.RaiseAndSetIfChanged(ref _PercentSharedSuccessLocalFailure, value); } }
        private double _PercentSharedFailureLocalSuccess;
        public double PercentSharedFailureLocalSuccess { get { return _PercentSharedFailureLocalSuccess; } set { this.RaiseAndSetIfChanged(ref _PercentSharedFailureLocalSuccess, value); } }
        private double _CommercialFailuresPct;
        public double CommercialFailuresPct { get { return _CommercialFailuresPct; } set { this.RaiseAndSetIfChanged(ref _CommercialFailuresPct, value); } }

        /// <summary>
        /// Get additional string for headers
        /// </summary>
        private string GasProductStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.GasBaseUnitString + ")";
        private string OilProductStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.OilBaseUnitString + ")";
        private string EURAbbreviation => " (" + ResultsVM.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv + ")";
        private string OilProductTotalString => " (" + ResultsVM.Prospect.Config.ProspectUnits.LiquidUnitStringAbrv + ")";
        private string GasProductTotalString => " (" + ResultsVM.Prospect.Config.ProspectUnits.GasUnitStringAbrv + ")";
        private string PercentStr => " (%)";
        private string AreaStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.AreaUnitsString + ")";
        private string DepthStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.DepthAndThicknessUnitsString + ")";
        private string VolumeStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.RockVolumeUnitsString + ")";
        private string GasYieldStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_Gas + ")";
        private string OilYieldStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_Oil + ")";
        private string SolGasStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_SolutionGas + ")";
        private string CondStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_Cond + ")";
        private string FVFStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_FVF + ")";
        private string GEFStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_GEF + ")";

        /// <summary>
        /// Fills every summary property for the current selection and mode. It requires
        /// SelectedResultZoneCombinations to be set already. It filters active zones by selection
        /// type, counts sure and uncertain zones, and looks up the group's aggregate Pg. It takes
        /// Pthreshold as the fraction of trials with a commercial success, and sets Pc to Pg times
        /// Pthreshold. It also sums chance-weighted EURs over all rows and zones and derives the
        /// shared/local success and failure percentages.
        /// </summary>
        private void SetSummaryStats()
        {
            // Sum these arbitrarily to find the sum weighted EUR
            SumOfChanceWeightedMeanEUR = 0;
            SumOfNormalizedChanceWeightedMeanEUR = 0;

            // If the selection type matches none of the branches below, the list stays empty, and
            // the zone counts and EUR sums come out as zero.
            List<IZone> aggZones = new List<IZone>();
            
            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                aggZones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive).ToList();
            }
            else if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                aggZones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive)
                 .Where(y => y.GroupMemberships.StratigraphicLevelGuid == SelectedResult.Guid).ToList();
            }
            else if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                aggZones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive)
                 .Where(y => y.GroupMemberships.ProspectSegmentGuid == SelectedResult.Guid).ToList();
            }
            else if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                aggZones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive)
                 .Where(y => y.GroupMemberships.WellGuids.Contains(SelectedResult.Guid)).ToList();
            }

            // Summary Stats
            NumberOfModeledZones = aggZones.Count;
            // A zone counts as a pure success only when its geologic chance is exactly 1. Zones
            // below 1 are counted as uncertain on the next line.
            NumberOfPureSuccessZones = aggZones.Where(x => x.Chances.GeologicChance.Chance == 1).Count();
            NumberOfDiceyZones = aggZones.Where(x => x.Chances.GeologicChance.Chance < 1).Count();
            if(SelectedCommerciality.Selection == GeologicOrCommercial.Geologic)
            {
                // Each uncertain zone can succeed or fail, giving 2^n patterns. The all-fail
                // pattern is a success only if some sure zone exists. For example, 3 uncertain
                // zones and 1 sure zone give 8 - 1 + 1 = 8. Three uncertain zones and no sure zone
                // give 7.
                NumberOfSuccessCaseZoneCombinations = (long)(Math.Pow(2, NumberOfDiceyZones) - 1 + (NumberOfPureSuccessZones == 0 ? 0 : 1));
            }
            else
            {
                // In commercial mode the count is simply the number of listed rows.
                NumberOfSuccessCaseZoneCombinations = (long)SelectedResultZoneCombinations.Count();
            }
            
            // The rows list only success combinations. When there is no sure zone, the all-fail
            // combination is added back, so 7 rows become 8 total combinations.
            NumberOfZoneCombinations = (long)SelectedResultZoneCombinations.Count();
            // When at least one zone is sure, the all-fail combination cannot occur, so nothing is
            // added.
            if(NumberOfPureSuccessZones <= 0)
            {
                NumberOfZoneCombinations++;
            }

            // Aggregate Pg
            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                // Prospect-level Pg comes straight from the prospect. The other branches take
                // AggregateChance from the group whose Guid matches the selection.
                AggregatePg = ResultsVM.Prospect.Data.ProspectAggregateChance;
            }
            else if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                AggregatePg = ResultsVM.Prospect.Data.StratigraphicLevels.Where(x => x.Guid == SelectedResult.Guid).FirstOrDefault().AggregateChance;
            }
            else if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                AggregatePg = ResultsVM.Prospect.Data.ProspectSegments.Where(x => x.Guid == SelectedResult.Guid).FirstOrDefault().AggregateChance;
            }
            else if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                AggregatePg = ResultsVM.Prospect.Data.Wells.Where(x => x.Guid == SelectedResult.Guid).FirstOrDefault().AggregateChance;
            }
            
            double aggPthreshold = 0;

            // Aggregate Pc
            var prospectResults = ResultsVM.UnfilteredTrialDataStorage.GetTrialData(ResultsVM.Prospect, r => r.Results).ToList();
            var aggGuid = SelectedResult.Guid;

            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                // The first element is excluded from the count, while the divisor is the full
                // TrialCount. For example, 600 successes out of TrialCount 1000 gives 0.6. With
                // AggregatePg 0.4, this makes AggregatePc 0.24.
                aggPthreshold = prospectResults.
                    Skip(1).
                    Where(x => x.CommercialOutcome.IsSuccessful).Count() / (double)ResultsVM.UnfilteredTrialDataStorage.TrialCount;
                AggregatePc = AggregatePg * aggPthreshold;
            }
            else if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                // Per-trial results for a stratigraphic level, segment or well are looked up in
                // dictionaries keyed by the selected group's Guid.
                aggPthreshold = prospectResults.
                    Skip(1).
                    Select(x => x.StratigraphicLevelResults[aggGuid]).
                    Where(x => x.CommercialOutcome.IsSuccessful).Count() / (double)ResultsVM.UnfilteredTrialDataStorage.TrialCount;
                AggregatePc = AggregatePg * aggPthreshold;
            }
            else if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                aggPthreshold = prospectResults.
                    Skip(1).
                    Select(x => x.ProspectSegmentResults[aggGuid]).
                    Where(x => x.CommercialOutcome.IsSuccessful).Count() / (double)ResultsVM.UnfilteredTrialDataStorage.TrialCount;
                AggregatePc = AggregatePg * aggPthreshold;
            }
            else if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                aggPthreshold = prospectResults.
                    Skip(1).
                    Select(x => x.WellResults[aggGuid]).
                    Where(x => x.CommercialOutcome.IsSuccessful).Count() / (double)ResultsVM.UnfilteredTrialDataStorage.TrialCount;
                AggregatePc = AggregatePg * aggPthreshold;
            }

            // The value is kept in a local and assigned once, so the property is left at 0 when no
            // branch matches.
            AggregatePthreshold = aggPthreshold;

            // Sum of Chance Weighted Mean EURs
            foreach (ZoneCombinationResult combinationResult in SelectedResultZoneCombinations)
            {
                foreach (IZone z in aggZones)
                {
                    SumOfChanceWeightedMeanEUR += combinationResult.ZoneData[z.Uid].ChanceWeighted_HCEquivMean;
                    SumOfNormalizedChanceWeightedMeanEUR += combinationResult.ZoneData[z.Uid].Normalized_ChanceWeighted_HCEquivMean;
                }
            }

            // Under full independence there is no shared risk, so the shared chance is taken as 1,
            // and PercentSharedFailureLocalSuccess becomes 0.
            double componentImpliedSharedChance = ResultsVM.Prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.FullyIndependent ? 1 : ResultsVM.Prospect.Data.ComponentImpliedSharedChance;
            // This is one minus the summed probability of the listed success combinations. For
            // example, rows summing to 0.35 give 0.65.
            double sumZoneCombinationProbabilities = 1 - SelectedResultZoneCombinations.Sum(x => x.ZoneCombinationProbability);
            PercentSharedFailureLocalSuccess = 1 - componentImpliedSharedChance;
            // Worked example: with a shared chance of 0.8, PercentSharedFailureLocalSuccess is
            // 0.2, so this gives 0.65 - 0.2 = 0.45.
            PercentSharedSuccessLocalFailure = sumZoneCombinationProbabilities - PercentSharedFailureLocalSuccess;
            // commercial failures are % of shared failures local success and % of shared success local failures and local failures
            CommercialFailuresPct = (PercentSharedSuccessLocalFailure) - ((1 - AggregatePg) - PercentSharedFailureLocalSuccess);
            // account for commercial failures
            PercentSharedSuccessLocalFailure = PercentSharedSuccessLocalFailure - CommercialFailuresPct;
        }

        /// <summary>
        /// Rebuilds TableColumns in place for the current selection and mode. The groups, in order,
        /// are: Aggregate (3 columns); in geologic mode only, local chances (shared chance plus one
        /// column per zone); Probabilities (2); one success/failure flag per zone; and three EUR
        /// groups, each with one column per zone plus a Sum. With n zones that gives 5n + 9 columns
        /// in geologic mode and 4n + 8 in commercial mode, e.g. 19 or 16 for two zones.
        /// </summary>
        private void BuildColumns()
        {
            TableColumns.Clear();
            bool IsCommercial = SelectedCommerciality.Selection == GeologicOrCommercial.Commercial;
            var geologicOrCommercialStr = IsCommercial ? "Commercial" : "Geologic";

            // The mc variable is reused. It holds the Aggregate group for the first three columns
            // and is replaced by the local-chance group in geologic mode.
            MergedColumn mc = new MergedColumn() { FieldName = "Aggregate", Description = "Aggregate", Title = "Aggregate" };
            mc.Resources["ParentColorHex"] = "#a6a6a6";

            List<IZone> Zones = new List<IZone>();

            // The zone filter repeats the one in SetSummaryStats. Both must select the same zones
            // so the columns match the summed figures.
            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                Zones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive).ToList();
            }
            if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                Zones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive)
                 .Where(y => y.GroupMemberships.StratigraphicLevelGuid == SelectedResult.Guid).ToList();
            }
            if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                Zones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive)
                 .Where(y => y.GroupMemberships.ProspectSegmentGuid == SelectedResult.Guid).ToList();
            }
            if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                Zones = ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive)
                 .Where(y => y.GroupMemberships.WellGuids.Contains(SelectedResult.Guid)).ToList();
            }

            // Successful Zone Combinations
            TableColumns.Add(GetBindedColumn("Successful Zones", 
                NameOf<ZoneCombinationResult>.Full(c => c.SuccessZones), 
                x => x.SuccessZones, "", mc,"#a6a6a6"));
            // Failure Zone Combinations
            TableColumns.Add(GetBindedColumn("Failure Zones", 
                NameOf<ZoneCombinationResult>.Full(c => c.FailureZones), 
                x => x.FailureZones, "", mc,"#a6a6a6"));
            // Successful Zone Combinations Counts
            TableColumns.Add(GetBindedColumn("Number Successful Zones", 
                NameOf<ZoneCombinationResult>.Full(c => c.SuccessZonesCount), 
                x => x.SuccessZonesCount, "N0", mc,"#a6a6a6"));

            // Shared Chance 
            if (!IsCommercial)
            {
                // The local-chance group exists only in geologic mode. Commercial rows get no
                // per-zone chance columns.
                string mcHeader = "Zone Geologic Pg or Pf";
                mc = new MergedColumn() { FieldName = mcHeader, Description = mcHeader, Title = mcHeader };
                mc.Resources["ParentColorHex"] = "#487da0";
                TableColumns.Add(GetBindedColumn("Shared Chance", 
                    NameOf<ZoneCombinationResult>.Full(c => c.SharedChance),
                    x => x.SharedChance, "P1", mc,"#487da0"));
                // Individual Zone Probabilities
                foreach (var z in Zones)
                {
                    // Only the Guid is captured, so each column's Tag delegate reads its own
                    // zone's entry. The binding path and the delegate use the same key, so the
                    // grid and the export show the same value.
                    var _zUid = z.Guid;
                    var col = GetBindedColumn("Zone " + z.Abbreviation + " Local Chance",
                        BuildZoneBindingString(_zUid, c => c.Probability), x => x.ZoneData[_zUid].Probability, "P1",
                        mc,
                        z.ColorHex);
                    col.Description = z.Name;
                    TableColumns.Add(col);
                }
            }

            // All Zone Combination Probabilities
            MergedColumn mc2 = new MergedColumn() { FieldName = "CombinationProbabilities", Description = "Probabilities", Title = "Probabilities" };
            mc2.Resources["ParentColorHex"] = "#a6a6a6";
            // Chance-weighted Probability (includes dry holes)
            TableColumns.Add(GetBindedColumn("Chance-weighted (includes dry holes)",
                NameOf<ZoneCombinationResult>.Full(c => c.ZoneCombinationProbability),
                x => x.ZoneCombinationProbability, "P4", mc2,""));
            // The description is set on the column that was just added, which Last() returns.
            TableColumns.Last().Description = 
                "The displayed Chance-weighted Probabilities include the Failure Case(s) outcome." + Environment.NewLine + 
                "Only the Success Zone Combinations are reported in this table." + Environment.NewLine + 
                "The sum of the table's Chance-weighted Probabilities equates to the Aggregate Pg reported in the Summary list.";
            // % Success Cases (excludes dry holes)
            TableColumns.Add(GetBindedColumn("% Success Cases (excludes dry holes)",
                NameOf<ZoneCombinationResult>.Full(c => c.NormalizedZoneCombinationProbability),
                x => x.NormalizedZoneCombinationProbability, "P4", mc2, ""));
            TableColumns.Last().Description = "The displayed % Success Cases Probabilities excludes the Failure Case(s)." + Environment.NewLine +
                "Each is calculated as the Zone Combination's (Chance-weighted Probability / Aggregate Pg)." + Environment.NewLine +
                "The sum of the Success Cases Probabilities equals 100%.";


            // Individual Zone Outcomes
            MergedColumn mc3 = new MergedColumn() { FieldName = "S/F", Description = @"Success = 1 / Failure = 0", 
                Title = @"Success = 1 / Failure = 0" };
            mc3.Resources["ParentColorHex"] = "#487da0";
            // One 0/1 outcome column is added per zone, formatted N0. Its header is "Zone" plus
            // the zone abbreviation, and its Description holds the full zone name.
            foreach (var z in Zones)
            {
                var _zUid = z.Guid;
                var col = GetBindedColumn("Zone " + z.Abbreviation,
                    BuildZoneBindingString(_zUid, c => c.OutcomeBinary), x => x.ZoneData[_zUid].OutcomeBinary, "N0", 
                    mc3,z.ColorHex);
                col.Description = z.Name;
                TableColumns.Add(col);
            }

            // Equiv EUR Successful Case Means
            MergedColumn mc4 = new MergedColumn() { FieldName = $"{geologicOrCommercialStr} Success Case Mean Equiv EUR", 
                Title = $"{geologicOrCommercialStr} Success Case Mean Equiv EUR" };
            // The group is created without a Description in its initializer, so it is set here.
            mc4.Description = "Non-zero Mean EUR values are displayed for the Pg Successes" + Environment.NewLine + "with zeroes shown for Failure Zones.";
            mc4.Resources["ParentColorHex"] = "#487da0";

            foreach (var z in Zones)
            {
                var _zUid = z.Guid;
                var col = GetBindedColumn("Zone " + z.Abbreviation,
                    BuildZoneBindingString(_zUid, c => c.HCEquivMean), x => x.ZoneData[_zUid].HCEquivMean, "N2", mc4, 
                    z.ColorHex);
                col.Description = z.Name;
                TableColumns.Add(col);
            }
            // The Sum column binds to a row-level total property rather than adding up the zone
            // columns in the view.
            TableColumns.Add(GetBindedColumn("Sum", 
                NameOf<ZoneCombinationResult>.Full(c => c.ZoneCombinationMeanEquivEURSum),
                x => x.ZoneCombinationMeanEquivEURSum, "N2", mc4, "#487da0"));

            // Chance-weighted Mean EUR (includes dry holes)
            MergedColumn mc5 = new MergedColumn() { FieldName = $"{geologicOrCommercialStr} " +
                "Chance-weighted Mean Equiv EUR" +Environment.NewLine+"(includes dry hole trials)",
                Title = $"{geologicOrCommercialStr} Chance-weighted Mean Equiv EUR" + Environment.NewLine + "(includes dry hole trials)" };
            
            mc5.Description = "Product of each Zone Combination's Chance-weighted Probability"+ Environment.NewLine+
                "(includes dry holes) X the Zone's Geologic Success Case Mean EUR";
            mc5.Resources["ParentColorHex"] = "#487da0";

            // These per-zone columns show each row's chance-weighted mean EUR. SetSummaryStats
            // adds the same values across all rows into SumOfChanceWeightedMeanEUR.
            foreach (var z in Zones)
            {
                var _zUid = z.Guid;
                    var col = GetBindedColumn("Zone " + z.Abbreviation,
                    BuildZoneBindingString(_zUid, c => c.ChanceWeighted_HCEquivMean), x => x.ZoneData[_zUid].ChanceWeighted_HCEquivMean, "N2", mc5,
                    z.ColorHex);
                col.Description = z.Name;
                TableColumns.Add(col);
            }
            TableColumns.Add(GetBindedColumn("Sum", 
                NameOf<ZoneCombinationResult>.Full(c => c.ZoneCombinationChanceWeightedMeanEquivEURSum),
                x => x.ZoneCombinationChanceWeightedMeanEquivEURSum, "N2", mc5, "#487da0"));
            TableColumns.Last().Description =
                $"The sum of these Chance-weighted " + Environment.NewLine +
                "(includes dry holes) Mean EUR represents the \"risked Mean EUR\" " + Environment.NewLine +
                "which is useful for comparing prospects in the portfolio.";

            // Chance-weighted Mean EUR (excludes dry holes)
            MergedColumn mc6 = new MergedColumn() { FieldName = $"{geologicOrCommercialStr} " +
                "Chance-weighted Mean Equiv EUR" + Environment.NewLine+"(excludes dry hole trials)",
                Title = $"{geologicOrCommercialStr} " +
                "Chance-weighted Mean Equiv EUR" + Environment.NewLine+"(excludes dry hole trials)" };
            mc6.Description = $"Product of each Zone Combination's % Success Case {Environment.NewLine}" +
                $"Probability (excludes dry holes) X {Environment.NewLine}" +
                $"the Zone's Geologic Success Case Mean EUR";
            mc6.Resources["ParentColorHex"] = "#487da0";

            // These are the normalized counterparts, which feed
            // SumOfNormalizedChanceWeightedMeanEUR in SetSummaryStats.
            foreach (var z in Zones)
            {
                var _zUid = z.Guid;
                var col = GetBindedColumn("Zone " + z.Abbreviation,
                    BuildZoneBindingString(_zUid, c => c.Normalized_ChanceWeighted_HCEquivMean), 
                    x => x.ZoneData[_zUid].Normalized_ChanceWeighted_HCEquivMean, "N2", mc6,
                    z.ColorHex);
                col.Description = z.Name;
                TableColumns.Add(col);
            }
            TableColumns.Add(GetBindedColumn("Sum", 
                NameOf<ZoneCombinationResult>.Full(c => c.ZoneCombinationNormalizedSuccessCaseMeanEquivEURSum),
                x => x.ZoneCombinationNormalizedSuccessCaseMeanEquivEURSum, "N2", mc6, "#487da0"));
            TableColumns.Last().Description = 
                $"The sum of these Chance-weighted (excludes dry holes)" + System.Environment.NewLine + 
                $" Mean EUR represents the \"expected Mean EUR\" given a successful " + System.Environment.NewLine + 
                $"prospect with 1 or more successful zones.  " + System.Environment.NewLine +
                "Economic analyses could be run on this Mean EUR.";
        }

        /// <summary>
        /// Builds one read-only, unsortable grid column. It binds to the given property path, and
        /// it keeps the value delegate in Tag and the colors and format in Resources for
        /// GetDataTable.
        /// </summary>
        private Column GetBindedColumn(string header, string property, Func<ZoneCombinationResult, object> propertyExpression,
            string numberFormat = "", MergedColumn mergedColumn = null, string colorHex = "")
        {
            Column c = new Column();
            c.TextWrapping = TextWrapping.WrapWithOverflow;
            // The parent's FieldName is appended so that the repeated "Zone X" and "Sum" headers
            // in different groups get distinct names. For example, "Zone A" under "S/F" becomes
            // "ZoneAS/F".
            c.FieldName = (header + mergedColumn.FieldName).Replace(" ", "");
            c.Title = VolumetricsUiHelpers.Wrap(header, 20);
            c.ReadOnly = true;
            c.DisplayMemberBindingInfo = new DataGridBindingInfo()
            {
                Path = new System.Windows.PropertyPath(property),
                ReadOnly = true
            };
            
            // GetDataTable casts Tag back to this delegate type to pull export values. A column
            // without a Tag gets no values in the export.
            c.Tag = propertyExpression;
            if (numberFormat != "")
            {
                // The format becomes a composite string, for example "P1" turns into "{0:P1}". An
                // empty format leaves the property unset, which GetDataTable treats as a string
                // column.
                c.CellContentStringFormat = "{0:" + numberFormat + "}";
            }
            c.AllowSort = false;

            if(mergedColumn != null)
            {
                c.ParentMergedColumn = mergedColumn;
            }

            string whiteHex = "#F5F6F7";
            // An empty color falls back to a near-white, so every column gets a template.
            if(colorHex == "")
            {
                colorHex = whiteHex;
            }
            // Cells use the header color at 0.3 opacity, so zone columns are tinted lightly in
            // their zone color.
            c.CellContentTemplate = CreateCellContentTemplate(colorHex, .3);
            c.TitleTemplate = CreateTitleContentTemplate(colorHex);
            if(mergedColumn != null)
            {
                // The parent group's color is copied to the column, and the parent's title
                // template is rebuilt from it. The parent gets a new template for each child
                // added, always from the same color.
                c.Resources["ParentColorHex"] = c.ParentMergedColumn.Resources["ParentColorHex"]?.ToString() ?? "#FFFFFF";
                c.ParentMergedColumn.TitleTemplate = CreateTitleContentTemplate(c.Resources["ParentColorHex"].ToString());
                
            }
            // GetDataTable reads these two resources back as styling metadata for the export.
            c.Resources["HeaderColorHex"] = colorHex;
            c.Resources["ColumnNumberFormat"] = numberFormat;
            return c;
        }

        /// <summary>
        /// Produces a cell template whose Grid background is the given color at the given opacity,
        /// around a centered TextBlock bound to the cell value. The XAML is built as a string and
        /// parsed with XamlReader.
        /// </summary>
        public DataTemplate CreateCellContentTemplate(string color, double opacity)
        {
            // BrushConverter parses the input into a brush. Its string form is inserted as the
            // XAML Color attribute.
            var sColor = new BrushConverter().ConvertFrom(color).ToString();
            // The invariant culture keeps the decimal point in the XAML, for example "0.3" rather
            // than "0,3".
            var sOpacity = opacity.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
            StringReader stringReader = new StringReader(@"<DataTemplate 
                    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
                        <Grid> 
                            <Grid.Background> 
                                <SolidColorBrush Color= """ + sColor + @""" Opacity=""" + sOpacity + 
                                    @"""/>
                            </Grid.Background>
                            <TextBlock Text =""{Binding}"" Padding=""10"" VerticalAlignment=""Center"" HorizontalAlignment=""Center""/>
                        </Grid>
                    </DataTemplate>");
            XmlReader xmlReader = XmlReader.Create(stringReader);
            return XamlReader.Load(xmlReader) as DataTemplate;            
        }
        /// <summary>
        /// Produces a title template with a solid background of the given color. The text color is
        /// chosen by ColorHelpers.GetContrastingColor against that background.
        /// </summary>
        public DataTemplate CreateTitleContentTemplate(string color)
        {
            var sColor = new BrushConverter().ConvertFrom(color).ToString();
            var textColor = ColorHelpers.GetContrastingColor(((SolidColorBrush)new BrushConverter().ConvertFrom(sColor)).Color);
            string sTextColor = textColor.ToString();
            StringReader stringReader = new StringReader(@"<DataTemplate 
                    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
                        <Grid> 
                            <Grid.Background> 
                                <SolidColorBrush Color= """ + sColor + @""" Opacity=""1""/>
                            </Grid.Background>
                            <TextBlock Text =""{Binding}"" Padding=""10"" TextAlignment = ""Center"" VerticalAlignment=""Center"" HorizontalAlignment=""Center"" Foreground=""" + sTextColor + @"""/>
                        </Grid>
                    </DataTemplate>");
            XmlReader xmlReader = XmlReader.Create(stringReader);
            return XamlReader.Load(xmlReader) as DataTemplate;
        }

        /// <summary>
        /// Builds the binding path "ZoneData[&lt;guid&gt;]." followed by the member path that
        /// NameOf produces for the expression. It must use the same Guid as the matching Tag
        /// delegate.
        /// </summary>
        private string BuildZoneBindingString(Guid guid, 
            System.Linq.Expressions.Expression<Func<ZonePgAndMeans, object>> expression)
        {
            string zString = "ZoneData[" + guid.ToString() + "].";
            string resultString = NameOf<ZonePgAndMeans>.Full(expression);
            return zString + resultString;
        }


        /// <summary>
        /// Picks the row list whose ParentGuid equals the selected result's Guid. It uses the
        /// geologic results or the commercial results, depending on the mode.
        /// </summary>
        public void SetZoneCombinations()
        {
            try
            {
                // First() throws when no entry matches. That, or any other exception here, is
                // caught below.
                if (SelectedCommerciality.Selection == GeologicOrCommercial.Geologic)
                {
                    SelectedResultZoneCombinations = ResultsVM.ZoneCombinationResults
                        .Where(x => x.ParentGuid == SelectedResult.Guid).First().ZoneCombinationResults;
                }
                else
                {
                    SelectedResultZoneCombinations = ResultsVM.ZoneCommercialCombinationResults
                        .Where(x => x.ParentGuid == SelectedResult.Guid).First().ZoneCombinationResults;
                }
            }
            catch
            {
                // Any failure leaves an empty table, so the summary figures are computed over zero
                // rows rather than stale ones.
                SelectedResultZoneCombinations = new List<ZoneCombinationResult>();
            }
        }


        /// <summary>
        /// Creates a data table to export and dynamically sets the columns
        /// </summary>
        public DataTable GetDataTable()
        {
            // Builds an export table with one DataColumn per TableColumns entry, in the same
            // order, and one row per zone combination. The table is named after the selected
            // result's abbreviated name.
            DataTable dt = new DataTable(SelectedResult.AbbreviatedName);
            // This flag, together with the ParentTitle metadata, marks the table as having grouped
            // parent headers.
            dt.ExtendedProperties["HasParents"] = true;
            // Columns
            int colCount = -1;
            // Setup DataColumns
            foreach (Column c in TableColumns)
            {
                // A fresh Guid names each column, so repeated titles such as "Sum" cannot collide.
                // Formatted columns are typed double, and unformatted ones string.
                var column = new DataColumn(Guid.NewGuid().ToString(), 
                    c.CellContentStringFormat == null ? typeof(string) : typeof(double));

                // Metadata for styling export 
                column.ExtendedProperties["HeaderTitle"] = (c.Title).ToString();
                // Every column from GetBindedColumn is given a parent group, so ParentMergedColumn
                // is set for each entry.
                column.ExtendedProperties["ParentTitle"] = (c.ParentMergedColumn.Title).ToString();
                column.ExtendedProperties["ParentColorHex"] = c.Resources["ParentColorHex"]?.ToString() ?? "";
                column.ExtendedProperties["HeaderColorHex"] = c.Resources["HeaderColorHex"]?.ToString() ?? "";
                column.ExtendedProperties["ColumnColorHex"] = c.Resources["HeaderColorHex"]?.ToString() ?? "";
                column.ExtendedProperties["ColumnNumberFormat"] = c.Resources["ColumnNumberFormat"]?.ToString() ?? "";
                dt.Columns.Add(column);
            }
            // Add values for columns
            foreach (Column c in TableColumns)
            {
                // The index advances for every column, including ones without a delegate, so it
                // stays aligned with dt.Columns.
                colCount++;
                Func<ZoneCombinationResult, object> p = (Func<ZoneCombinationResult, object>)c.Tag;
                if (p != null)
                {
                    int rowCount = 0;
                    // The delegate is evaluated on each row in list order, so value i always lands
                    // in row i.
                    List<object> values = (from r in SelectedResultZoneCombinations
                                           select (object)p(r)).ToList();
                    foreach (var r in values)
                    {
                        // for some reason the values don't have rows until you set the column...
                        if(dt.Rows.Count <= rowCount)
                        {
                            dt.Rows.Add();
                        }
                        // Rows are added lazily by the first filled column. Later columns then
                        // write into existing rows by index.
                        dt.Rows[rowCount][colCount] = r;
                        rowCount++;
                    }
                }
            }
            return dt;
        }
    }
}
