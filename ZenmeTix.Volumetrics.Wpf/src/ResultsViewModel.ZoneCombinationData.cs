/*
 * Builds the zone-combination tables for a prospect: first technical results for each zone
 * combination, then, when the prospect threshold is active, commercial results for each distinct
 * outcome note. Stored trials are first reduced to one mean volume per active zone. Those means
 * feed every combination result. Each result is tagged with the Guid of the prospect aggregate
 * (Guid.Empty), a stratigraphic level, a prospect segment or a well. The tagged lists are then
 * split into one AggregateWithZoneCombinationResults per group and appended to the two result
 * collections, while progress goes to the optional observer as a count that restarts at zero for
 * each stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Results;
using ZenmeTix.Volumetrics.Wpf.Views.Results;
using ZenmeTix.Wpf;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views;

public partial class ResultsViewModel : ReactiveObject
{
    /// <summary>
    /// Runs entirely on the calling thread and rebuilds both collections from scratch, so calling
    /// it twice leaves only the second run's entries. The observer o may be null and is passed
    /// straight to MutateStateAndNotify with each progress count.
    /// </summary>
    public IDisposable fillZoneCombinationData(IObserver<long> o = null)
    {
        // Both collections are cleared here but filled only at the end, so an exception in any
        // earlier step leaves both of them empty.
        IsZoneComboDataLoaded = false;
        ZonesCombosCompleted  = 0;
        ZoneCombinationResults.Clear();
        ZoneCommercialCombinationResults.Clear();
        ChanceCalculator calculator = ZenmeTixApp.GetCurrent<Volumetrics.App>().Calculator.ChanceCalculator;
        // Only active zones take part; inactive zones appear in no average and in no group's zone
        // subset below.
        List<IZone> activeZones = Prospect.Data
           .Zones.Where(z => z.IsActive)
           .ToList();
        // Every trial needs an entry for each active zone, and later for each active group,
        // because results are looked up by Guid with no check for a missing entry.
        List<IProspectResult> trials = UnfilteredTrialDataStorage
           .GetTrialData<IProspect, IProspectResult>(Prospect, x => x.Results)
           .ToList();
        List<(Guid id, ZoneCombinationResult)> results       = [];
        List<(Guid id, ZoneCombinationResult)> commResults   = [];
        // meanScopeData holds one (zone Guid, mean volume) pair per active zone over all trials.
        // coverageData holds the same over only the trials where that zone was commercially
        // successful, using its commercial resources.
        List<(Guid, double)>                   meanScopeData = [], coverageData = [];
        // AverageOfAll selects a plain arithmetic mean; any other setting uses the ClippedMean
        // from GetStatistics.
        bool mean = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionMean 
                 == DistributionMeanType.AverageOfAll;

        foreach (IZone z in activeZones)
        {
            if (mean)
            {
                // Skip(1) leaves the first stored trial out, and only positive HC-equivalent
                // values count, so zero-volume trials don't pull the mean down. For example,
                // values 0, 4 and 6 in trials two to four give 5, not 3.33. Enumerable.Average
                // throws InvalidOperationException when no positive value remains.
                meanScopeData.Add((z.Guid, 
                    trials.Skip(1)
                       .Select(x => x.ZoneResults[z.Guid].Resources.HCEquivalentEUR)
                       .Where(x => x > 0)
                       .Average()));
                // Two filters apply here: the zone's commercial outcome must be successful, and
                // its commercial HC-equivalent must be positive.
                coverageData.Add((z.Guid, 
                    trials.Skip(1)
                       .Select(x => x.ZoneResults[z.Guid])
                       .Where(x => x.CommercialOutcome.IsSuccessful)
                       .Select(x => x.CommercialResources.HCEquivalentEUR)
                       .Where(x => x > 0)
                       .Average()));
            }
            else
            {
                // Same selection as the branch above, materialised to an array for GetStatistics,
                // with the clipped mean in place of the plain average.
                meanScopeData.Add((z.Guid, trials.Skip(1)
                   .Select(x => x.ZoneResults[z.Guid].Resources.HCEquivalentEUR)
                   .Where(x => x > 0).ToArray().GetStatistics().ClippedMean));
                coverageData.Add((z.Guid, trials.Skip(1)
                   .Select(x => x.ZoneResults[z.Guid])
                   .Where(x => x.CommercialOutcome.IsSuccessful)
                   .Select(x => x.CommercialResources.HCEquivalentEUR)
                   .Where(x => x > 0).ToArray().GetStatistics().ClippedMean));
            }
        }

        // Combinations flagged IsGamblersRuin are skipped entirely and get no row at any group
        // level.
        foreach (ZoneCombination zc in calculator.ZoneCombinationProbabilities
           .Where(x => !x.IsGamblersRuin))
        {
            // Guid.Empty tags the whole-prospect row, which uses every active zone. The group rows
            // below pass only that group's zones plus the group's AggregateChance. For example, 3
            // combinations with 2 active levels, 1 segment and 2 wells insert 3 × 6 = 18 tagged
            // results.
            InsertZoneCombinationResult(results, Guid.Empty,
                GetZoneCombinationResult(zc, activeZones, meanScopeData));
            foreach (StratigraphicLevelModel stratLevel in Prospect.Data
               .StratigraphicLevels
               .Where(x => x.IsActive))
            {
                InsertZoneCombinationResult(results, stratLevel.Guid,
                    GetZoneCombinationResult(zc, activeZones
                       .Where(z => z.GroupMemberships.StratigraphicLevelGuid
                         == stratLevel.Guid).ToList(), meanScopeData,
                        stratLevel.AggregateChance));
            }

            foreach (ProspectSegmentModel prospectSegment in Prospect.Data
               .ProspectSegments.Where(x => x.IsActive))
            {
                InsertZoneCombinationResult(results, prospectSegment.Guid,
                    GetZoneCombinationResult(zc, activeZones
                       .Where(z => z.GroupMemberships.ProspectSegmentGuid
                         == prospectSegment.Guid).ToList(), meanScopeData, 
                        prospectSegment.AggregateChance));
            }

            foreach (WellModel well in Prospect.Data.Wells.Where(x => x.IsActive))
            {
                // WellGuids is a collection, so one zone can belong to several wells and appear in
                // more than one well's subset.
                InsertZoneCombinationResult(results, well.Guid,
                    GetZoneCombinationResult(zc, activeZones
                       .Where(z => z.GroupMemberships.WellGuids
                         .Contains(well.Guid)).ToList(), meanScopeData,
                        well.AggregateChance));
            }
            // The counter advances once per combination, after all of its group rows are inserted,
            // and the new count is pushed to the observer.
            ZonesCombosCompleted = ZonesCombosCompleted + 1;
            MutateStateAndNotify(o, ZonesCombosCompleted);
        }

        // Commercial rows are built only when the prospect threshold is active. Otherwise
        // commResults stays empty, and every commercial aggregate below holds an empty list.
        if (Prospect.Config.ProspectThreshold.IsActive)
        {
            // The trial data is fetched again with the same arguments; commercialTrials feeds both
            // the note lists and every commercial result.
            List<IProspectResult> commercialTrials = UnfilteredTrialDataStorage
               .GetTrialData<IProspect, IProspectResult>(Prospect, r => r.Results)
               .ToList();
            // Progress restarts at zero for each stage, so the observer sees a count of notes
            // handled within the current group kind rather than a running total.
            ZonesCombosCompleted = 0;
            MutateStateAndNotify(o, ZonesCombosCompleted);
            
            // Each distinct, non-empty prospect-level note becomes one row, so ten trials that
            // share two notes give two rows. Null and empty notes produce no row.
            List<string> commercialNotes = commercialTrials
               .Skip(1)
               .Select(x => x.CommercialOutcome.Notes)
               .Where(x => (x != null) && (x != ""))
               .Distinct()
               .ToList();
            foreach (string note in commercialNotes)
            {
                InsertZoneCombinationResult(commResults, Guid.Empty,
                    GetZoneCommercialCombinationResult(note, activeZones,
                        coverageData, ResultsSelectionType.ProspectAggregate, Guid.Empty, 
                        commercialTrials));
                ZonesCombosCompleted = ZonesCombosCompleted + 1;
                MutateStateAndNotify(o, ZonesCombosCompleted);
            }
            ZonesCombosCompleted = 0;
            MutateStateAndNotify(o, ZonesCombosCompleted);

            // Notes are gathered per level from that level's own commercial outcome. The counter
            // is not reset between levels, so it counts notes across all levels of this kind.
            foreach (StratigraphicLevelModel sl in Prospect.Data
               .StratigraphicLevels.Where(x => x.IsActive))
            {
                List<string> slNotes = commercialTrials
                   .Skip(1)
                   .Select(x => x.StratigraphicLevelResults[sl.Guid])
                   .Select(y => y.CommercialOutcome.Notes)
                   .Where(z => (z != null) && (z != ""))
                   .Distinct()
                   .ToList();
                foreach (string note in slNotes)
                {
                    // Each note row uses only the level's zones but is scored against all
                    // commercialTrials. The selection type and Guid identify which group the row
                    // belongs to.
                    InsertZoneCombinationResult(commResults, sl.Guid,
                        GetZoneCommercialCombinationResult(note, activeZones
                           .Where(z => z.GroupMemberships.StratigraphicLevelGuid
                             == sl.Guid).ToList(), coverageData,
                            ResultsSelectionType.StratigraphicLevel, sl.Guid,
                            commercialTrials));
                    ZonesCombosCompleted = ZonesCombosCompleted + 1;
                    MutateStateAndNotify(o, ZonesCombosCompleted);
                }
            }
            ZonesCombosCompleted = 0;
            MutateStateAndNotify(o, ZonesCombosCompleted);

            foreach (ProspectSegmentModel ps in Prospect.Data
               .ProspectSegments.Where(x => x.IsActive))
            {
                List<string> psNotes = commercialTrials
                   .Skip(1)
                   .Select(x => x.ProspectSegmentResults[ps.Guid])
                   .Select(y => y.CommercialOutcome.Notes)
                   .Where(z => (z != null) && (z != ""))
                   .Distinct()
                   .ToList();
                foreach (string note in psNotes)
                {
                    InsertZoneCombinationResult(commResults, ps.Guid, 
                        GetZoneCommercialCombinationResult(note, activeZones
                           .Where(z => z.GroupMemberships.ProspectSegmentGuid
                             == ps.Guid).ToList(), coverageData, 
                            ResultsSelectionType.ProspectSegment, ps.Guid,
                            commercialTrials));
                    ZonesCombosCompleted = ZonesCombosCompleted + 1;
                    MutateStateAndNotify(o, ZonesCombosCompleted);
                }
            }
            ZonesCombosCompleted = 0;
            MutateStateAndNotify(o, ZonesCombosCompleted);

            foreach (WellModel w in Prospect.Data.Wells.Where(x => x.IsActive))
            {
                // Same pattern as for levels and segments, reading each trial's result for this
                // well; the same zone-membership rule as in the technical loop applies.
                List<string> wellNotes = commercialTrials
                   .Skip(1)
                   .Select(x => x.WellResults[w.Guid])
                   .Select(y => y.CommercialOutcome.Notes)
                   .Where(z => (z != null) && (z != ""))
                   .Distinct()
                   .ToList();
                foreach (string note in wellNotes)
                {
                    InsertZoneCombinationResult(commResults, w.Guid,
                        GetZoneCommercialCombinationResult(note, activeZones
                           .Where(z => z.GroupMemberships.WellGuids.Contains(w.Guid))
                           .ToList(), coverageData, ResultsSelectionType.Well, 
                            w.Guid, commercialTrials));
                    ZonesCombosCompleted = ZonesCombosCompleted + 1;
                    MutateStateAndNotify(o, ZonesCombosCompleted);
                }
            }
        }
        // Technical rows keep insertion order, which is the calculator's combination order. The
        // prospect aggregate entry is added first, then levels, segments and wells in model order.
        ZoneCombinationResults.Add(new AggregateWithZoneCombinationResults(Guid.Empty,
            results.Where(y => y.id == Guid.Empty).Select(x => x.Item2).ToList()));
        // Commercial rows are sorted by ZoneCombinationProbability, highest first.
        ZoneCommercialCombinationResults.Add(new AggregateWithZoneCombinationResults
        (
            Guid.Empty, commResults.Where(y => y.id == Guid.Empty).Select(x => x.Item2)
               .OrderByDescending(x => x.ZoneCombinationProbability).ToList()
        ));
        // Every active group gets an entry in both collections even when it produced no rows, so
        // the two collections stay the same length and in the same group order.
        foreach (StratigraphicLevelModel stratLevel in Prospect.Data
           .StratigraphicLevels.Where(x => x.IsActive))
        {
            var slResult = new AggregateWithZoneCombinationResults(stratLevel.Guid,
                results.Where(y => y.id == stratLevel.Guid).Select(x => x.Item2)
                   .ToList());
            ZoneCombinationResults.Add(slResult);
            ZoneCommercialCombinationResults.Add(new AggregateWithZoneCombinationResults
            (
                stratLevel.Guid, commResults.Where(y => y.id == stratLevel.Guid)
                   .Select(x => x.Item2).OrderByDescending(x => x.ZoneCombinationProbability)
                   .ToList()
            ));
        }

        foreach (ProspectSegmentModel prospectSegment in Prospect.Data
           .ProspectSegments.Where(x => x.IsActive))
        {
            var psResult = new AggregateWithZoneCombinationResults(prospectSegment.Guid,
                results.Where(y => y.id == prospectSegment.Guid)
                   .Select(x => x.Item2).ToList());
            ZoneCombinationResults.Add(psResult);
            ZoneCommercialCombinationResults.Add(new AggregateWithZoneCombinationResults
            (
                prospectSegment.Guid, commResults
                   .Where(y => y.id == prospectSegment.Guid).Select(x => x.Item2)
                   .OrderByDescending(x => x.ZoneCombinationProbability).ToList()
            ));
        }

        foreach (WellModel well in Prospect.Data.Wells.Where(x => x.IsActive))
        {
            var wellResult = new AggregateWithZoneCombinationResults(well.Guid, 
                results.Where(y => y.id == well.Guid).Select(x => x.Item2).ToList());
            ZoneCombinationResults.Add(wellResult);
            ZoneCommercialCombinationResults.Add(new AggregateWithZoneCombinationResults
            (
                well.Guid, commResults.Where(y => y.id == well.Guid)
                   .Select(x => x.Item2).OrderByDescending(x => x.ZoneCombinationProbability)
                   .ToList()
            ));
        }        
        // All work is finished before this point, so the returned disposable has nothing to
        // cancel.
        return Disposable.Empty;
    }
}
