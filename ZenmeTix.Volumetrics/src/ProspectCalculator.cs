/*
 * Computes resource volumes and success outcomes for single zones, then sums zones into group
 * results. CalculateZoneSummaryResults drives one zone through four steps. A rock-volume step,
 * picked by the evaluation method, fills net and gross volumes. Calculate_HCYield turns those
 * volumes into oil, gas, condensate and CO2 quantities, and Calculate_ZoneTotals derives
 * equivalents, pore volumes and per-area values. Calculate_ZoneChance then sets the commercial
 * outcome. CalculateProspectSummary takes the filled zone results and, through
 * CalculateAggregateResult, sums the included zones into the prospect and into each active
 * stratigraphic level, segment and well.
 */
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using static ZenmeTix.Volumetrics.Models.Options.ProductTypes;
using ZenmeTix.Volumetrics.Models.Volume;
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace ZenmeTix.Volumetrics
{
    /// <summary>
    /// Holds no fields. All state lives in the ProspectResult, ZoneResult and aggregate objects
    /// passed in; these are changed in place and, for the extension methods, also returned.
    /// </summary>
    public static class ProspectCalculator
    {
        /// <summary>
        /// Fills the prospect-level result and the per-group results from results.ZoneResults,
        /// which must already hold computed zones. The prospect total covers every active zone, and
        /// each active stratigraphic level, prospect segment and well gets its own AggregateResult
        /// over its ZoneMembers. The prospect's GeologicOutcome.IsSuccessful is read, not
        /// recomputed, so it must be set before this call. Returns the same object it was given.
        /// </summary>
        public static ProspectResult CalculateProspectSummary(this ProspectResult results, IProspect prospect)
        {
            // Marks this result as a roll-up; the zone path sets IsProspect to false on zone
            // results instead.
            results.IsAggregate = true;

            // Passing true keeps the prospect's existing GeologicOutcome.IsSuccessful, so only
            // ProspectOutcome, notes and sums are derived from the active zones. With no active
            // zones the list is empty and ProspectOutcome becomes false. If the prospect outcome
            // is still a success, the notes end as "ShSucc, LocFail" and every sum is 0.
            CalculateAggregateResult(prospect, results, results.ZoneResults, prospect.Data.Zones.Where(x => x.IsActive).Select(x => x.Guid).ToList(), true);

            // When no zone is active, all group roll-ups are skipped, so nothing is appended to
            // the stratigraphic, segment or well result lists.
            if (prospect.Data.Zones.Where(x => x.IsActive).Count() >= 1)
            {
                // One AggregateResult per active stratigraphic level; inactive levels add nothing.
                // Results are appended to the list, so running this twice on the same object adds
                // a second set.
                foreach (StratigraphicLevelModel stratLevel in prospect.Data.StratigraphicLevels.Where(x => x.IsActive))
                {
                    AggregateResult aggResult = new AggregateResult();
                    // Starts from the prospect outcome's Copy() rather than the prospect's object
                    // itself, because CalculateAggregateResult writes Notes, ZonesAndOutcomes,
                    // ZonesAndEURs and IsSuccessful on it. Passing false below recomputes
                    // IsSuccessful from this group's member zones.
                    aggResult.GeologicOutcome = results.GeologicOutcome.Copy();
                    aggResult.GroupGuid = stratLevel.Guid;
                    // Each group result is tagged with the same PseudoTrialNumber as the prospect
                    // result it belongs to.
                    aggResult.PseudoTrialNumber = results.PseudoTrialNumber;
                    // Membership is matched by ZoneResult.SourceUid against the level's
                    // ZoneMembers. No active-zone filter is applied here, so the members list
                    // alone decides which zone results count.
                    CalculateAggregateResult(prospect, aggResult, results.ZoneResults, stratLevel.ZoneMembers.ToList(), false);
                    results.StratigraphicLevelResults.Add(aggResult);
                }

                // Same roll-up for each active prospect segment, over that segment's ZoneMembers,
                // appended to ProspectSegmentResults.
                foreach (ProspectSegmentModel prospectSeg in prospect.Data.ProspectSegments.Where(x => x.IsActive))
                {
                    AggregateResult aggResult = new AggregateResult();
                    aggResult.GeologicOutcome = results.GeologicOutcome.Copy();
                    aggResult.GroupGuid = prospectSeg.Guid;
                    aggResult.PseudoTrialNumber = results.PseudoTrialNumber;
                    CalculateAggregateResult(prospect, aggResult, results.ZoneResults, prospectSeg.ZoneMembers.ToList(), false);
                    results.ProspectSegmentResults.Add(aggResult);
                }

                // Same roll-up for each active well, appended to WellResults. A zone Guid can
                // appear in a level, a segment and a well at once, and each group sums it
                // independently.
                foreach (WellModel well in prospect.Data.Wells.Where(x => x.IsActive))
                {
                    AggregateResult aggResult = new AggregateResult();
                    aggResult.GeologicOutcome = results.GeologicOutcome.Copy();
                    aggResult.GroupGuid = well.Guid;
                    aggResult.PseudoTrialNumber = results.PseudoTrialNumber;
                    CalculateAggregateResult(prospect, aggResult, results.ZoneResults, well.ZoneMembers.ToList(), false);
                    results.WellResults.Add(aggResult);
                }
            }


            // Every zone result gets the prospect's GeologicOutcome as its ProspectOutcome. This
            // runs after the roll-ups, which on the prospect path change that outcome's notes and
            // lists but not its IsSuccessful.
            foreach (ZoneResult zoneResult in results.ZoneResults)
                zoneResult.ProspectOutcome = results.GeologicOutcome;

            // The PgByPcmcfsOutcome flags are set only when the prospect threshold is active;
            // otherwise each keeps whatever it held.
            if (prospect.Config.ProspectThreshold.IsActive)
            {
                foreach (ZoneResult zoneResult in results.ZoneResults)
                {
                    // A zone is marked successful here only when its own commercial and geologic
                    // outcomes succeed and the prospect's ProspectOutcome, set in
                    // CalculateAggregateResult from the active zones, is also a success. A
                    // commercial failure alone gives false.
                    zoneResult.PgByPcmcfsOutcome.IsSuccessful = zoneResult.CommercialOutcome.IsSuccessful && zoneResult.GeologicOutcome.IsSuccessful && results.ProspectOutcome.IsSuccessful;
                }
            }
            // The returned object is the one passed in, so callers may chain or ignore it.
            return results;
        }

        /// <summary>
        /// Sums the included, geologically successful zones into one aggregate. zonesToInclude
        /// selects zones by SourceUid. isProspectAggregate true keeps the caller's
        /// GeologicOutcome.IsSuccessful; false recomputes it as "any included zone succeeded".
        /// Resources sums each geologically successful included zone, and CommercialResources only
        /// those also commercially successful; both then derive totals and the HC equivalent. An
        /// active threshold decides the aggregate's commercial outcome. The order of zoneResults
        /// sets the order of the notes and tuple lists.
        /// </summary>
        public static void CalculateAggregateResult(IProspect prospect, IAggregateResult result, IZoneResultsCollection zoneResults, List<Guid> zonesToInclude, bool isProspectAggregate)
        {
            if (!isProspectAggregate)
            {
                // For a group, the geologic outcome is a success as soon as one member zone
                // succeeds. Example: members A failed and B succeeded give true.
                result.GeologicOutcome.IsSuccessful = zoneResults.Any(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid));
            }

            // ProspectOutcome uses the same any-zone test on both paths, so on the prospect path
            // it can differ from the kept GeologicOutcome.
            result.ProspectOutcome.IsSuccessful = zoneResults.Any(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid));

            // Notes is overwritten here, not appended to. A failed aggregate keeps "ShFail", adds
            // no tuple entries and goes on to the early return below.
            if (!result.GeologicOutcome.IsSuccessful)
            {
                result.GeologicOutcome.Notes = "ShFail";
            }
            else
            {
                // Provisional note; the branch below either extends it or replaces it.
                result.GeologicOutcome.Notes = "ShSucc";

                // This branch can be reached only on the prospect path, because for groups a
                // success here already means an included zone succeeded. The resulting note is
                // "ShSucc, LocFail".
                if (!zoneResults.Any(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)))
                {
                    result.GeologicOutcome.Notes += ", LocFail";
                }
                else
                {
                    // With at least one successful included zone, the provisional note is cleared
                    // and rebuilt from the successful zones' abbreviations.
                    result.GeologicOutcome.Notes = "";
                    // Walks zoneResults in collection order and records included zones only.
                    // Example: A (success, included), B (failed, included) and C (success, not
                    // included) give Notes "A", ZonesAndOutcomes ("Zone A Geol",1),("Zone B
                    // Geol",0), and two ZonesAndEURs entries holding A's and B's HCEquivalentEUR.
                    foreach (ZoneResult zoneResult in zoneResults)
                    {
                        if (zoneResult.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(zoneResult.SourceUid))
                        {
                            // Abbreviations are joined with no separator, so zones "U" and "L"
                            // give "UL".
                            result.GeologicOutcome.Notes += zoneResult.Zone.Abbreviation;
                            result.GeologicOutcome.ZonesAndOutcomes.Add(new Tuple<string, int>("Zone " + zoneResult.Zone.Abbreviation + " Geol", 1));
                            // The EUR entry takes the zone's Resources.HCEquivalentEUR, not its
                            // CommercialResources. It is added in the same step as the outcome
                            // tuple, so the two lists stay index-aligned.
                            result.GeologicOutcome.ZonesAndEURs.Add(new Tuple<string, double>("", zoneResult.Resources.HCEquivalentEUR));
                        }
                        else if (!zoneResult.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(zoneResult.SourceUid))
                        {
                            // A failed included zone is still listed, with flag 0, and its
                            // Resources.HCEquivalentEUR is recorded even though it is left out of
                            // the sums below.
                            result.GeologicOutcome.ZonesAndOutcomes.Add(new Tuple<string, int>("Zone " + zoneResult.Zone.Abbreviation + " Geol", 0));
                            result.GeologicOutcome.ZonesAndEURs.Add(new Tuple<string, double>("", zoneResult.Resources.HCEquivalentEUR));
                        }
                    }
                }
            }

            // A failed aggregate stops here with a false commercial outcome. Resources,
            // CommercialResources and the OutcomeBinary scaling below are all skipped, so those
            // fields keep whatever the object held before.
            if (!result.GeologicOutcome.IsSuccessful)
            {
                result.CommercialOutcome.IsSuccessful = false;
                return;
            }

            // Every Resources field in this block sums the zones' Resources over included zones
            // whose geologic outcome succeeded; an empty selection sums to 0.
            result.Resources.OilEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.OilEUR);
            // The commercial counterpart adds the commercial-success test but still sums the
            // zone's Resources values, not its CommercialResources. Example: included zones with
            // OilEUR 10 (commercial) and 4 (not commercial) give Resources 14 and
            // CommercialResources 10.
            result.CommercialResources.OilEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.OilEUR);
            result.Resources.RecoverableRawGasEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.RecoverableRawGasEUR);
            result.CommercialResources.RecoverableRawGasEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.RecoverableRawGasEUR);
            result.Resources.RecoverableSalesGas = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.RecoverableSalesGas);
            result.CommercialResources.RecoverableSalesGas = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.RecoverableSalesGas);
            // In-place equivalents are summed from each zone's already computed and converted
            // values; they are not recomputed here from the summed components.
            result.Resources.InPlaceOilEquivalent = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceOilEquivalent);
            result.CommercialResources.InPlaceOilEquivalent = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceOilEquivalent);
            result.Resources.InPlaceGasEquivalent = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceGasEquivalent);
            result.CommercialResources.InPlaceGasEquivalent = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceGasEquivalent);
            result.Resources.InPlaceOilEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceOilEUR);
            result.CommercialResources.InPlaceOilEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceOilEUR);
            result.Resources.InPlaceGasRawEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceGasRawEUR);
            result.CommercialResources.InPlaceGasRawEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceGasRawEUR);
            result.Resources.InPlaceCondensateFromRawGasEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceCondensateFromRawGasEUR);
            result.CommercialResources.InPlaceCondensateFromRawGasEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceCondensateFromRawGasEUR);
            result.Resources.InPlaceCondensateFromSolutionGasEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceCondensateFromSolutionGasEUR);
            result.CommercialResources.InPlaceCondensateFromSolutionGasEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceCondensateFromSolutionGasEUR);
            result.Resources.InPlaceSolutionGasEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceSolutionGasEUR);
            result.CommercialResources.InPlaceSolutionGasEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.InPlaceSolutionGasEUR);
            // Rock volumes are summed the same way. The total and its oil and gas parts are each
            // summed on their own, and the commercial ones are scaled later with the other
            // commercial fields.
            result.Resources.NetRockVolume = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.NetRockVolume);
            result.CommercialResources.NetRockVolume = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.NetRockVolume);
            result.Resources.NetOilRockVolume = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.NetOilRockVolume);
            result.CommercialResources.NetOilRockVolume = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.NetOilRockVolume);
            result.Resources.NetGasRockVolume = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.NetGasRockVolume);
            result.CommercialResources.NetGasRockVolume = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.NetGasRockVolume);
            result.Resources.GrossRockVolume = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.GrossRockVolume);
            result.CommercialResources.GrossRockVolume = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.GrossRockVolume);
            result.Resources.GrossOilRockVolume = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.GrossOilRockVolume);
            result.CommercialResources.GrossOilRockVolume = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.GrossOilRockVolume);
            result.Resources.GrossGasRockVolume = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.GrossGasRockVolume);
            result.CommercialResources.GrossGasRockVolume = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.GrossGasRockVolume);
            // Condensate components must be summed before the totals below, which are built from
            // them.
            result.Resources.CondensateFromRawGasCalculated = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.CondensateFromRawGasCalculated);
            result.CommercialResources.CondensateFromRawGasCalculated = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.CondensateFromRawGasCalculated);
            result.Resources.CondensateFromSolutionGasCalculated = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.CondensateFromSolutionGasCalculated);
            result.CommercialResources.CondensateFromSolutionGasCalculated = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.CondensateFromSolutionGasCalculated);
            result.Resources.RecoverableRawSolutionGas = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.RecoverableRawSolutionGas);
            result.CommercialResources.RecoverableRawSolutionGas = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.RecoverableRawSolutionGas);
            result.Resources.SolutionGasSalesCalculated = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.SolutionGasSalesCalculated);
            result.CommercialResources.SolutionGasSalesCalculated = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.SolutionGasSalesCalculated);

            // Totals are rebuilt from the summed components rather than summed from zone totals.
            // Each side uses only its own components, so commercial totals come from commercial
            // sums.
            result.Resources.TotalCondensate = result.Resources.CondensateFromSolutionGasCalculated + result.Resources.CondensateFromRawGasCalculated;
            result.CommercialResources.TotalCondensate = result.CommercialResources.CondensateFromSolutionGasCalculated + result.CommercialResources.CondensateFromRawGasCalculated;
            // Example: summed OilEUR 10 and TotalCondensate 3 give TotalLiquids 13.
            result.Resources.TotalLiquids = result.Resources.OilEUR + result.Resources.TotalCondensate;
            result.CommercialResources.TotalLiquids = result.CommercialResources.OilEUR + result.CommercialResources.TotalCondensate;
            // Gas total is sales gas plus solution-gas sales, the same formula
            // Calculate_ZoneTotals uses per zone.
            result.Resources.TotalGas = result.Resources.RecoverableSalesGas + result.Resources.SolutionGasSalesCalculated;
            result.CommercialResources.TotalGas = result.CommercialResources.RecoverableSalesGas + result.CommercialResources.SolutionGasSalesCalculated;

            // Per-area values are summed, not recomputed from a combined area, and each sum first
            // drops zones whose value tested in the Where clause is infinite. Calculate_ZoneTotals
            // zeroes most per-area values when the area is 0, but it divides the CO2 ones without
            // that branch, so an infinite value can come from there.
            result.Resources.OilEquivalentByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.OilEquivalentByArea)).Sum(x => x.Resources.OilEquivalentByArea);
            result.CommercialResources.OilEquivalentByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.OilEquivalentByArea)).Sum(x => x.Resources.OilEquivalentByArea);
            result.Resources.GasEquivalentByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.OilEquivalentByArea)).Sum(x => x.Resources.GasEquivalentByArea);
            result.CommercialResources.GasEquivalentByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.OilEquivalentByArea)).Sum(x => x.Resources.GasEquivalentByArea);
            result.Resources.TotalLiquidsByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.OilEquivalentByArea)).Sum(x => x.Resources.TotalLiquidsByArea);
            result.CommercialResources.TotalLiquidsByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.TotalLiquidsByArea)).Sum(x => x.Resources.TotalLiquidsByArea);
            result.Resources.TotalGasByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.OilEquivalentByArea)).Sum(x => x.Resources.TotalGasByArea);
            result.CommercialResources.TotalGasByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.TotalGasByArea)).Sum(x => x.Resources.TotalGasByArea);
            result.Resources.InPlaceGasEURByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.OilEquivalentByArea)).Sum(x => x.Resources.InPlaceGasEURByArea);
            result.CommercialResources.InPlaceGasEURByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.InPlaceGasEURByArea)).Sum(x => x.Resources.InPlaceGasEURByArea);
            result.Resources.InPlaceOilEURByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.OilEquivalentByArea)).Sum(x => x.Resources.InPlaceOilEURByArea);
            result.CommercialResources.InPlaceOilEURByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.InPlaceOilEURByArea)).Sum(x => x.Resources.InPlaceOilEURByArea);
            // CO2 storage capacity and its gas and per-area forms are summed the same way, each
            // filtered on its own value.
            result.Resources.CO2StorageCapacity = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.CO2StorageCapacity)).Sum(x => x.Resources.CO2StorageCapacity);
            result.CommercialResources.CO2StorageCapacity = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.CO2StorageCapacity)).Sum(x => x.Resources.CO2StorageCapacity);
            result.Resources.CO2StorageCapacityGas = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.CO2StorageCapacityGas)).Sum(x => x.Resources.CO2StorageCapacityGas);
            result.CommercialResources.CO2StorageCapacityGas = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.CO2StorageCapacityGas)).Sum(x => x.Resources.CO2StorageCapacityGas);
            result.Resources.CO2StorageCapacityByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.CO2StorageCapacityByArea)).Sum(x => x.Resources.CO2StorageCapacityByArea);
            result.CommercialResources.CO2StorageCapacityByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.CO2StorageCapacityByArea)).Sum(x => x.Resources.CO2StorageCapacityByArea);
            result.Resources.CO2StorageCapacityGasByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.CO2StorageCapacityGasByArea)).Sum(x => x.Resources.CO2StorageCapacityGasByArea);
            result.CommercialResources.CO2StorageCapacityGasByArea = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Where(x => !double.IsInfinity(x.Resources.CO2StorageCapacityGasByArea)).Sum(x => x.Resources.CO2StorageCapacityGasByArea);
            // Oil and gas equivalents on the Resources side sum the zones' Resources. The
            // commercial side sums the zones' CommercialResources, unlike every field above.
            result.Resources.OilEquivalentEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.OilEquivalentEUR);
            result.CommercialResources.OilEquivalentEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.CommercialResources.OilEquivalentEUR);
            result.Resources.GasEquivalentEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.Resources.GasEquivalentEUR);
            result.CommercialResources.GasEquivalentEUR = zoneResults.Where(x => x.GeologicOutcome.IsSuccessful && x.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(x.SourceUid)).Sum(x => x.CommercialResources.GasEquivalentEUR);
            // HCEquivalentEUR follows the prospect's configured unit: the oil equivalent when
            // EquivalentResource is Oil, the gas equivalent for any other value.
            if (prospect.Config.ProspectUnits.EquivalentResource == ProspectUnitsTypes.EquivalentResource.Oil)
            {
                result.Resources.HCEquivalentEUR = result.Resources.OilEquivalentEUR;
                result.CommercialResources.HCEquivalentEUR = result.CommercialResources.OilEquivalentEUR;
            }
            else
            {
                result.Resources.HCEquivalentEUR = result.Resources.GasEquivalentEUR;
                result.CommercialResources.HCEquivalentEUR = result.CommercialResources.GasEquivalentEUR;
            }

            // With the prospect threshold active, the aggregate's commercial outcome comes from
            // the summed commercial HC equivalent. Zone-level commercial flags only choose which
            // zones enter the sums and the notes.
            if (prospect.Config.ProspectThreshold.IsActive)
            {
                double mmBoeLimit = 0.0;
                // The limit is compared directly with the commercial HCEquivalentEUR, with no
                // conversion between them. The test is strict: with a limit of 5, exactly 5 fails
                // and 5.01 passes.
                mmBoeLimit = prospect.Config.ProspectThreshold.MMBOE_Limit;
                //binary decision
                if (result.CommercialResources.HCEquivalentEUR > mmBoeLimit)
                {
                    // On success, notes and per-zone EURs are appended to CommercialOutcome. It is
                    // not cleared first, so the new entries follow whatever it already holds.
                    result.CommercialOutcome.IsSuccessful = true;
                    foreach (ZoneResult zoneResult in zoneResults)
                    {
                        if (zoneResult.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(zoneResult.SourceUid))
                        {
                            // Abbreviations of commercially successful included zones are joined
                            // with no separator.
                            result.CommercialOutcome.Notes += zoneResult.Zone.Abbreviation;
                            result.CommercialOutcome.ZonesAndEURs.Add(new Tuple<string, double>("", zoneResult.CommercialResources.HCEquivalentEUR));
                        }
                        else if (!zoneResult.CommercialOutcome.IsSuccessful && zonesToInclude.Contains(zoneResult.SourceUid))
                        {
                            // Included zones that failed commercially are still listed with their
                            // commercial HCEquivalentEUR, keeping one entry per included zone.
                            result.CommercialOutcome.ZonesAndEURs.Add(new Tuple<string, double>("", zoneResult.CommercialResources.HCEquivalentEUR));
                        }
                    }
                }
                else
                {
                    // Below the threshold, a zero entry is added for every zone in zoneResults,
                    // included or not. The list length here can therefore differ from the success
                    // branch, which lists included zones only.
                    foreach (IZoneResult zoneResult in zoneResults)
                    {
                        result.CommercialOutcome.ZonesAndEURs.Add(new Tuple<string, double>("", 0));
                    }
                    result.CommercialOutcome.IsSuccessful = false;
                }
            }
            else
            {
                // With no threshold, any geologically successful aggregate is commercially
                // successful; geologic failures have already returned above.
                result.CommercialOutcome.IsSuccessful = true;
            }

            // Each commercial total is multiplied by CommercialOutcome.OutcomeBinary after
            // IsSuccessful has been set above, so the threshold decision is in place before
            // scaling. The Resources side is not scaled. A field added to CommercialResources
            // needs its own line here to be scaled the same way.
            result.CommercialResources.HCEquivalentEUR *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.TotalGas *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.TotalLiquids *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.TotalCondensate *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.GasEquivalentEUR *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.OilEquivalentEUR *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.OilEUR *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.SolutionGasSalesCalculated *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.RecoverableRawSolutionGas *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.CondensateFromSolutionGasCalculated *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.RecoverableRawGasEUR *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.RecoverableSalesGas *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.CondensateFromRawGasCalculated *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.InPlaceOilEUR *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.InPlaceSolutionGasEUR *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.InPlaceCondensateFromSolutionGasEUR *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.InPlaceGasRawEUR *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.InPlaceCondensateFromRawGasEUR *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.GrossRockVolume *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.GrossOilRockVolume *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.GrossGasRockVolume *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.NetRockVolume *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.NetOilRockVolume *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.NetGasRockVolume *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.CO2StorageCapacity *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.CO2StorageCapacityGas *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.CO2StorageCapacityByArea *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.CO2StorageCapacityGasByArea *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.InPlaceOilEquivalent *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.InPlaceGasEquivalent *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.OilEquivalentByArea *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.GasEquivalentByArea *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.TotalLiquidsByArea *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.TotalGasByArea *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.InPlaceGasEURByArea *= result.CommercialOutcome.OutcomeBinary;
            result.CommercialResources.InPlaceOilEURByArea *= result.CommercialOutcome.OutcomeBinary;
        }

        /// <summary>
        /// Computes one zone's resources and outcomes in place and returns the zone. The volume
        /// step is chosen from the zone's RockVolumeEvaluationMethod. Yield, totals and chance then
        /// run in that order, each reading what the previous step wrote.
        /// GeologicOutcome.IsSuccessful must already be set, because Calculate_ZoneChance reads it.
        /// </summary>
        public static ZoneResult CalculateZoneSummaryResults(this ZoneResult results, IProspectConfig config)
        {
            // Checks that results.Zone is set, since every step below dereferences it.
            Ensure.ArgumentNotNull(results.Zone, "Zone");
            results.IsProspect = false;
            // All three AvD methods go through the same Calculate_AvD step.
            if (results.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth ||
                results.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth ||
                results.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDGRV
                )
            {
                Calculate_AvD(results, config);
            }
            else if (results.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.NetRockVolume)
            {
                Calculate_NetRockvolume(results, config);
            }
            else if (results.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AreaXNet)
            {
                Calculate_AreaByNetPay(results, config);
            }
            else
            {
                // Any other method returns here with only IsProspect changed: no yield, totals or
                // outcomes are computed, so the zone's resources keep their prior values.
                return results;
            }

            // Must follow the volume step, because the EURs are yields multiplied by the net oil
            // and gas rock volumes set there.
            Calculate_HCYield(results, config.ProspectUnits);

            // Reads the converted EURs from Calculate_HCYield, and ProductiveArea from the volume
            // step for the per-area values.
            Calculate_ZoneTotals(results, config);

            // Runs last because it tests the HCEquivalentEUR set by Calculate_ZoneTotals and then
            // copies the finished Resources.
            Calculate_ZoneChance(results, config);
            return results;
        }

        /// <summary>
        /// Turns the zone's sampled yield factors and net rock volumes into oil, solution-gas,
        /// free-gas, condensate and CO2 quantities. The products in ProductIdentification decide
        /// which blocks run and which optional factors are zero. Quantities are first computed in
        /// default units, then each is divided by the EUR conversion factor for its product type. A
        /// zone with both primary oil and primary gas runs both blocks.
        /// </summary>
        private static void Calculate_HCYield(ZoneResult results, ProspectUnitsModel prospectUnits)
        {
            // CO2Yield.Calculate() runs for every zone that reaches this method, before any
            // product check, so its derived values are ready for the CO2 block below.
            results.Zone.Yield.CO2Yield.Calculate();
            
            // An absent optional product or loss sets its factor to 0 further down, which removes
            // it from every formula without extra branches.
            bool includeSolutionGas = results.Zone.ProductIdentification.Products.Contains(Products.SolutionGas);
            bool includeCondensateFromSolutionGas = results.Zone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas);
            bool includeCondensateFromFreeGas = results.Zone.ProductIdentification.Products.Contains(Products.CondensateFromFreeGas);
            bool includeCondensateShrinkage = results.Zone.ProductIdentification.CondensateShrinkage;
            bool includeSurfaceLossInerts = results.Zone.ProductIdentification.SurfaceLossInerts;
            bool includeSurfaceLossFuelFlared = results.Zone.ProductIdentification.SurfaceLossFuelFlared;
            // The oil, gas and CO2 flags are independent: a zone may have any mix of them, and
            // each true flag runs its own block.
            bool isOil = Products.HasPrimaryOil(results.Zone.ProductIdentification.Products);
            bool isGas = Products.HasPrimaryGas(results.Zone.ProductIdentification.Products);
            bool isCO2 = Products.HasCO2(results.Zone.ProductIdentification.Products);

            // Porosity and saturations are stored for every zone; Calculate_ZoneTotals uses them
            // for non-CO2 pore volumes.
            results.ReservoirPorosity = results.Zone.Yield.PorositySample;
            results.ReservoirHCSaturation = results.Zone.Yield.SaturationSample;
            results.ReservoirWaterSaturation = results.Zone.Yield.WaterSaturation;

            // Free-gas factors are written to the result only for gas zones; for other zones these
            // fields are not touched here.
            if (isGas)
            {
                results.GasRecoverable = results.Zone.Yield.GasYield.Recoverable;
                results.GasInPlace = results.Zone.Yield.GasYield.InPlace;
                results.ReservoirPorosity = results.Zone.Yield.PorositySample;
                results.GasExpansionFactor = results.Zone.Yield.GasYield.GasExpansionFactorSample;
                results.GasRecoveryEfficiency = results.Zone.Yield.GasYield.RecoveryEfficiencySample;
                // Condensate yield and its recovery efficiency are 0 unless CondensateFromFreeGas
                // is among the products, which makes condensate from raw gas 0.
                results.CondensateYield = includeCondensateFromFreeGas ? results.Zone.Yield.GasYield.CondensateSample : 0.0;
                results.CondensateRecoveryEfficiency = includeCondensateFromFreeGas ? results.Zone.Yield.GasYield.CondensateRecoveryEfficiencySample : 0.0;
                // Free-gas shrinkage applies only when CondensateShrinkage is enabled.
                results.FreeGasShrinkage = includeCondensateShrinkage ? results.Zone.Yield.GasYield.FreeGasShrinkageSample : 0.0;
            }

            // Oil factors are written to the result only for zones with primary oil.
            if (isOil)
            {
                results.OilRecoverable = results.Zone.Yield.OilYield.Recoverable;
                results.OilInPlace = results.Zone.Yield.OilYield.InPlace;
                results.ReservoirPorosity = results.Zone.Yield.PorositySample;
                results.FormationVolumeFactor = results.Zone.Yield.OilYield.FormationVolumeFactorSample;
                results.OilRecoveryEfficiency = results.Zone.Yield.OilYield.RecoveryEfficiencySample;
                // Without SolutionGas, the GOR and its recovery efficiency are 0, so every
                // solution-gas and solution-gas-condensate volume below becomes 0.
                results.SolutionGasGOR = includeSolutionGas ? results.Zone.Yield.OilYield.SolutionGasGORSample : 0.0;
                results.SolutionGasRecoveryEfficiency = includeSolutionGas ? results.Zone.Yield.OilYield.SolutionGasRecoveryEfficiencySample : 0.0;
                results.CondensateFromSolutionGas = includeCondensateFromSolutionGas ? results.Zone.Yield.OilYield.CondensateSample : 0.0;
                results.SolutionGasShrinkage = includeCondensateShrinkage ? results.Zone.Yield.OilYield.SolutionGasShrinkageSample : 0.0;
            }

            // Surface losses are read from GasYield for oil and gas zones alike, and they feed
            // both shrinkage factors.
            results.SurfaceLossFuelFlared = includeSurfaceLossFuelFlared ? results.Zone.Yield.GasYield.SurfaceLossFlaredSample : 0.0;
            results.SurfaceLossInerts = includeSurfaceLossInerts ? results.Zone.Yield.GasYield.SurfaceLossNonHCSample : 0.0;

            // Fraction of gas left after shrinkage and surface losses. Example: shrinkage 0.10,
            // flared 0.05 and inerts 0.02 give 1 - 0.17 = 0.83.
            double freeGasShrinkageFactor = (1 - (results.FreeGasShrinkage + results.SurfaceLossFuelFlared + results.SurfaceLossInerts));
            double solutionGasShrinkageFactor = (1 - (results.SolutionGasShrinkage + results.SurfaceLossFuelFlared + results.SurfaceLossInerts));

            // Losses summing above 1 would give a negative factor, so it is floored at 0. Example:
            // 0.6 + 0.3 + 0.2 gives -0.1, stored as 0, making sales gas zero rather than negative.
            if (freeGasShrinkageFactor < 0)
            {
                freeGasShrinkageFactor = 0;
            }

            if (solutionGasShrinkageFactor < 0)
            {
                solutionGasShrinkageFactor = 0;
            }

            // Oil EURs scale the recoverable and in-place oil yields by the net oil rock volume.
            if (isOil)
            {
                //EURs
                results.Resources.OilEUR = (results.Zone.Yield.OilYield.Recoverable * results.Resources.NetOilRockVolume);
                results.Resources.InPlaceOilEUR = results.Zone.Yield.OilYield.InPlace * results.Resources.NetOilRockVolume;

                // Sampled GOR, or 0 when solution gas is not a product.
                double gasYieldFactor = results.SolutionGasGOR;

                //Sales Gas byproduct
                if (results.Zone.Yield.OilYield.SolutionGasRecoveryType == SolutionGasRecoveryType.PressureSupport)
                {
                    // Pressure support uses the oil recovery efficiency; pressure depletion uses
                    // the separate solution-gas efficiency. Example: in-place oil 100, GOR 800,
                    // efficiency 0.3 and shrinkage factor 0.83 give 100 × 800 × 0.3 × 0.83 / 1000
                    // = 19.92.
                    results.Resources.SolutionGasSalesCalculated = results.Resources.InPlaceOilEUR * (gasYieldFactor) * results.OilRecoveryEfficiency * solutionGasShrinkageFactor / 1000;
                }
                if (results.Zone.Yield.OilYield.SolutionGasRecoveryType == SolutionGasRecoveryType.PressureDepletion)
                {
                    // Same formula with SolutionGasRecoveryEfficiency; efficiency 0.5 with the
                    // values above gives 33.2.
                    results.Resources.SolutionGasSalesCalculated = results.Resources.InPlaceOilEUR * (gasYieldFactor) * results.SolutionGasRecoveryEfficiency * solutionGasShrinkageFactor / 1000;
                }

                // Reset first, so a recovery type other than the two tested leaves raw solution
                // gas at 0.
                results.Resources.RecoverableRawSolutionGas = 0.0;
                if (results.Zone.Yield.OilYield.SolutionGasRecoveryType == SolutionGasRecoveryType.PressureSupport)
                {
                    results.Resources.RecoverableRawSolutionGas = results.Resources.InPlaceOilEUR * (gasYieldFactor) * results.OilRecoveryEfficiency / 1000;
                }
                if (results.Zone.Yield.OilYield.SolutionGasRecoveryType == SolutionGasRecoveryType.PressureDepletion)
                {
                    results.Resources.RecoverableRawSolutionGas = results.Resources.InPlaceOilEUR * (gasYieldFactor) * results.SolutionGasRecoveryEfficiency / 1000;
                }

                // Condensate comes from the raw, unshrunk solution gas. Example: raw 24 (100 × 800
                // × 0.3 / 1000) and yield 50 give 24 × 50 / 1000 = 1.2.
                results.Resources.CondensateFromSolutionGasCalculated = results.Resources.RecoverableRawSolutionGas * results.CondensateFromSolutionGas / 1000; // stb/mmbbl stb/mmscf

                // In-place solution gas ignores recovery and shrinkage: in-place oil 100 and GOR
                // 800 give 80. In-place condensate then follows from it with the same /1000 yield
                // scaling.
                results.Resources.InPlaceSolutionGasEUR = results.Resources.InPlaceOilEUR * (gasYieldFactor) / 1000; ;
                results.Resources.InPlaceCondensateFromSolutionGasEUR = results.Resources.InPlaceSolutionGasEUR * results.CondensateFromSolutionGas / 1000;

                //conversions from default units to eur units defined in prospectconfig.cs
                results.Resources.OilEUR /= prospectUnits.GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource.Oil);
                // The conversions come after every derived quantity, so all formulas above work in
                // default units. Moving a division earlier would change every later product that
                // uses it.
                results.Resources.InPlaceOilEUR /= prospectUnits.GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource.Oil);

                results.Resources.SolutionGasSalesCalculated /= prospectUnits.GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource.Gas);
                results.Resources.RecoverableRawSolutionGas /= prospectUnits.GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource.Gas);
                // Condensate volumes are liquids, so they are divided by the oil factor even
                // though they come from gas.
                results.Resources.CondensateFromSolutionGasCalculated /= prospectUnits.GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource.Oil);
                results.Resources.InPlaceSolutionGasEUR /= prospectUnits.GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource.Gas);
                results.Resources.InPlaceCondensateFromSolutionGasEUR /= prospectUnits.GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource.Oil);
            }

            // Free-gas chain: in-place raw gas, then recovered raw gas, then sales gas after
            // shrinkage and losses.
            if (isGas)
            {
                results.Resources.InPlaceGasRawEUR = results.Zone.Yield.GasYield.InPlace * results.Resources.NetGasRockVolume;
                // Example: in-place raw gas 1000 with recovery efficiency 0.7 gives 700 of
                // recovered raw gas.
                results.Resources.RecoverableRawGasEUR = results.Resources.InPlaceGasRawEUR * results.GasRecoveryEfficiency;
                // Continuing the example with factor 0.83: 700 × 0.83 = 581 of sales gas.
                results.Resources.RecoverableSalesGas = results.Resources.RecoverableRawGasEUR * freeGasShrinkageFactor;
                // In-place condensate uses the in-place raw gas, so it does not depend on gas
                // recovery efficiency.
                results.Resources.InPlaceCondensateFromRawGasEUR = results.Resources.InPlaceGasRawEUR * results.CondensateYield / 1000;

                // Non-retrograde condensate is recovered with the raw gas: 700 × yield 20 / 1000 =
                // 14.
                if (results.Zone.Yield.GasYield.CondensateRecoveryType == CondensateRecoveryType.NonRetrograde)
                {
                    results.Resources.CondensateFromRawGasCalculated = results.Resources.RecoverableRawGasEUR * results.CondensateYield / 1000; // stb/mmbbl = stb/mmscf
                }
                if (results.Zone.Yield.GasYield.CondensateRecoveryType == CondensateRecoveryType.Retrograde)
                {
                    // Retrograde condensate also applies the condensate recovery efficiency: 700 ×
                    // 20 × 0.5 / 1000 = 7. The null-conditional makes the product nullable, and
                    // GetValueOrDefault turns a null into 0. A recovery type matching neither case
                    // leaves this field as it was.
                    results.Resources.CondensateFromRawGasCalculated = ((results.Resources.RecoverableRawGasEUR * results.CondensateYield * results.Zone.Yield.GasYield?.CondensateRecoveryEfficiencySample) / 1000).GetValueOrDefault(); // stb/mmbbl = b/mmscf
                }

                //conversions from default units to eur units defined in prospectconfig.cs        
                results.Resources.InPlaceGasRawEUR /= prospectUnits.GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource.Gas);
                // Gas quantities are divided by the gas factor and condensate by the oil factor,
                // again only after all the formulas above.
                results.Resources.RecoverableRawGasEUR /= prospectUnits.GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource.Gas);
                results.Resources.RecoverableSalesGas /= prospectUnits.GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource.Gas);
                results.Resources.CondensateFromRawGasCalculated /= prospectUnits.GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource.Oil);
                results.Resources.InPlaceCondensateFromRawGasEUR /= prospectUnits.GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource.Oil);
            }
            // CO2 zones copy the sampled and derived CO2Yield values onto the result. Capacity
            // itself is computed later in Calculate_ZoneTotals from CO2StorageYield and net rock
            // volume.
            if (isCO2)
            {
                //CO2GIP
                results.CO2Density = results.Zone.Yield.CO2Yield.CO2DensitySample;
                results.CO2Porosity = results.Zone.Yield.CO2Yield.PorositySample;
                // StorageEfficiency, together with FinalCO2Saturation below, supplies the fill
                // fractions that Calculate_ZoneTotals chooses between for saturated pore volume,
                // depending on the storage method.
                results.StorageEfficiency = results.Zone.Yield.CO2Yield.StorageEfficiency;
                results.VolumetricAndDisplacementEfficiency = results.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiency;
                results.VerticalDisplacementEfficiency = results.Zone.Yield.CO2Yield.VerticalDisplacementEfficiencySample;
                results.HorizontalDisplacementEfficiency = results.Zone.Yield.CO2Yield.HorizontalDisplacementEfficiencySample;
                results.Accessibility = results.Zone.Yield.CO2Yield.AccessibilitySample;
                results.MicroscopicDisplacementEfficiency = results.Zone.Yield.CO2Yield.MicroscopicDisplacementEfficiencySample;
                results.FinalWaterSaturation = results.Zone.Yield.CO2Yield.FinalWaterSaturation;
                results.InitialOilSaturation = results.Zone.Yield.CO2Yield.InitialOilSaturationSample;
                results.OilSwellingFactor = results.Zone.Yield.CO2Yield.OilSwellingFactorSample;
                results.IncrementalOilRecoveryEfficiency = results.Zone.Yield.CO2Yield.IncrementalOilRecoveryEfficiencySample;
                results.FinalBrineCO2Concentration = results.Zone.Yield.CO2Yield.FinalBrineCO2ConcentrationSample;
                results.FinalOilCO2Concentration = results.Zone.Yield.CO2Yield.FinalOilCO2ConcentrationSample;
                results.FinalCO2Saturation = results.Zone.Yield.CO2Yield.FinalCO2SaturationSample;
                results.FinalOilSaturation = results.Zone.Yield.CO2Yield.FinalOilSaturation;
                results.CO2TrappedInPores = results.Zone.Yield.CO2Yield.CO2TrappedInPores;
                results.CO2DissolvedInOil = results.Zone.Yield.CO2Yield.CO2DissolvedInOil;
                results.CO2DissolvedInBrine = results.Zone.Yield.CO2Yield.CO2DissolvedInBrine;
                results.TotalTrappedAndDissolvedCO2 = results.Zone.Yield.CO2Yield.TotalTrappedAndDissolvedCO2;
                results.WaterCompressibility = results.Zone.Yield.CO2Yield.WaterCompressibilitySample;
                results.BulkRockCompressibility = results.Zone.Yield.CO2Yield.BulkRockCompressibilitySample;
                results.FinalGasSaturation = results.Zone.Yield.CO2Yield.FinalGasSaturationSample;
                results.InitialReservoirPressure = results.Zone.Yield.CO2Yield.InitialReservoirPressureSample;
                results.FinalReservoirPressure = results.Zone.Yield.CO2Yield.FinalReservoirPressureSample;
                results.FinalWaterSaturation = results.Zone.Yield.CO2Yield.FinalWaterSaturation;
                results.PoreCompressibility = results.Zone.Yield.CO2Yield.PoreCompressibility;
                results.CO2CompressibilityFactor = results.Zone.Yield.CO2Yield.CO2CompressibilityFactorSample;
                results.OriginalGasCompressibilityFactor = results.Zone.Yield.CO2Yield.OriginalGasCompressibilityFactorSample;
                results.CO2StorageYield = results.Zone.Yield.CO2Yield.CO2StorageYield;
                
            }
        }

        /// <summary>
        /// Runs the area-times-net-pay volume model and copies its per-iteration sample arrays and
        /// scalar results onto the zone result. Calculate() must run first so the source arrays and
        /// values are filled. Array.Copy writes the elements into the result's own arrays, so later
        /// changes to the model's arrays do not reach the result.
        /// </summary>
        private static void Calculate_AreaByNetPay(ZoneResult results, IProspectConfig config)
        {
            results.Zone.Volume.AreaXNetPayRockVolume.Calculate();

            //sampleArrays (arrays of size iterations)
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.ProductiveAreaArray, 0, results.ProductiveAreaArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.ProductiveAreaArray.Length);
            // Array.Copy copies the full source length, so each destination array on the result
            // must be at least as long as its source, or the copy throws.
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.ClosedAreaSampleArray, 0, results.ClosedAreaArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.ClosedAreaSampleArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.PercentFillSampleArray, 0, results.PercentFillArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.PercentFillSampleArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.AverageNetThicknessSampleArray, 0, results.AverageNetThicknessArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.AverageNetThicknessSampleArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.HCColumnHeightArray, 0, results.ColumnHeightArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.HCColumnHeightArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.GrossIntervalSampleArray, 0, results.GrossIntervalArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.GrossIntervalSampleArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.NetPaySampleArray, 0, results.NetPayArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.NetPaySampleArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.NetPayArray, 0, results.NetPayArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.NetPayArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.CrestalDepthSampleArray, 0, results.CrestalDepthArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.CrestalDepthSampleArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.MaximumSpillPointSampleArray, 0, results.MaximumSpillPointArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.MaximumSpillPointSampleArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSampleArray, 0, results.GeometricCorrectionFactorArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSampleArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.GrossPayArray, 0, results.GrossPayArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.GrossPayArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.AvgGrossPayArray, 0, results.AvgGrossPayArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.AvgGrossPayArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.GrossReservoirArray, 0, results.GrossReservoirArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.GrossReservoirArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.GasOilContactArray, 0, results.GasOilContactArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.GasOilContactArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.OilWaterContactArray, 0, results.OilWaterContactArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.OilWaterContactArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.GasWaterContactArray, 0, results.GasWaterContactArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.GasWaterContactArray.Length);
            Array.Copy(results.Zone.Volume.AreaXNetPayRockVolume.NetToGrossRatioArray, 0, results.NetToGrossArray, 0, results.Zone.Volume.AreaXNetPayRockVolume.NetToGrossRatioArray.Length);
            //ResourceResults
            results.Resources.GrossRockVolume = results.Zone.Volume.AreaXNetPayRockVolume.GrossRockVolume;
            // Gross and net rock volumes, with their oil and gas splits, feed the EUR formulas in
            // Calculate_HCYield.
            results.Resources.GrossOilRockVolume = results.Zone.Volume.AreaXNetPayRockVolume.GrossOilRockVolume;
            results.Resources.GrossGasRockVolume = results.Zone.Volume.AreaXNetPayRockVolume.GrossGasRockVolume;
            results.Resources.NetRockVolume = results.Zone.Volume.AreaXNetPayRockVolume.NetRockVolume;
            results.Resources.NetOilRockVolume = results.Zone.Volume.AreaXNetPayRockVolume.NetOilRockVolume;
            results.Resources.NetGasRockVolume = results.Zone.Volume.AreaXNetPayRockVolume.NetGasRockVolume;
            results.Resources.OilYield = results.Zone.Yield.OilYield.Recoverable;
            results.Resources.GasYield = results.Zone.Yield.GasYield.Recoverable;

            //doubles
            results.ProductiveArea = results.Zone.Volume.AreaXNetPayRockVolume.ProductiveArea;
            // Scalar outputs for display and later steps. ProductiveArea, set just above, is the
            // divisor for the per-area values in Calculate_ZoneTotals.
            results.ProductiveAreaAverage = results.Zone.Volume.AreaXNetPayRockVolume.ProductiveAreaAverage;
            results.ClosedArea = results.Zone.Volume.AreaXNetPayRockVolume.ClosedArea;
            results.GrossInterval = results.Zone.Volume.AreaXNetPayRockVolume.GrossIntervalSample;
            results.GrossIntervalAggregate = results.Zone.Volume.AreaXNetPayRockVolume.GrossIntervalAggregate;
            results.GrossReservoirAggregate = results.Zone.Volume.AreaXNetPayRockVolume.GrossReservoirAggregate;
            results.NetToGross = results.Zone.Volume.AreaXNetPayRockVolume.NetToGrossRatio;
            results.CrestalDepth = results.Zone.Volume.AreaXNetPayRockVolume.CrestalDepthSample;
            results.ColumnHeight = results.Zone.Volume.AreaXNetPayRockVolume.HCColumnHeight;
            // Column height is also stored negated.
            results.NegativeColumnHeight = results.Zone.Volume.AreaXNetPayRockVolume.HCColumnHeight * -1.0;
            results.AvgNetPay = results.Zone.Volume.AreaXNetPayRockVolume.NetPay;
            results.NetToGrossAverage = results.Zone.Volume.AreaXNetPayRockVolume.NetToGrossRatioAverage;
            // GrossPay, AvgGrossPay and GrossReservoir take the first array element. First()
            // throws on an empty array, so these arrays need at least one entry.
            results.GrossPay = results.Zone.Volume.AreaXNetPayRockVolume.GrossPayArray.First();
            results.AvgGrossPay = results.Zone.Volume.AreaXNetPayRockVolume.AvgGrossPayArray.First();
            results.GrossPayAggregate = results.Zone.Volume.AreaXNetPayRockVolume.GrossPayAggregate;
            results.AvgGrossPayAggregate = results.Zone.Volume.AreaXNetPayRockVolume.AvgGrossPayAggregate;
            results.PercentFill = results.Zone.Volume.AreaXNetPayRockVolume.PercentFill;
            results.MaximumSpillPoint = results.Zone.Volume.AreaXNetPayRockVolume.MaximumSpillPointSample;
            results.ColumnHeightAggregate = results.Zone.Volume.AreaXNetPayRockVolume.HCColumnHeightAggregate;
            results.OilProportion = results.Zone.Volume.AreaXNetPayRockVolume.OilProportion;
            results.GeometricCorrectionFactor = results.Zone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactor;
            results.GrossReservoir = results.Zone.Volume.AreaXNetPayRockVolume.GrossReservoirArray.First();
            results.NetReservoirThickness = results.Zone.Volume.AreaXNetPayRockVolume.NetReservoirThickness;
            results.AverageNetThickness = results.Zone.Volume.AreaXNetPayRockVolume.AverageNetThicknessSample;
            results.AverageNetThicknessAggregate = results.Zone.Volume.AreaXNetPayRockVolume.AverageNetThicknessAggregate;
            results.NumberOfPayZones = results.Zone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample;
            results.NetPayAggregate = results.Zone.Volume.AreaXNetPayRockVolume.NetPayAggregate;
            results.OilProportionSample = results.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample;
            results.NetToGrossSample = results.Zone.Volume.AreaXNetPayRockVolume.NetToGrossSample;
            results.OilWaterContact = results.Zone.Volume.AreaXNetPayRockVolume.OilWaterContact;
            results.GasWaterContact = results.Zone.Volume.AreaXNetPayRockVolume.GasWaterContact;
            results.GasOilContact = results.Zone.Volume.AreaXNetPayRockVolume.GasOilContact;
        }

        /// <summary>
        /// Net-rock-volume path: runs that model and copies its volumes, fill, oil proportion and
        /// net-to-gross. It sets no ProductiveArea, so the per-area values in Calculate_ZoneTotals
        /// use whatever ProductiveArea already holds, and they are zero when it is 0.
        /// </summary>
        private static void Calculate_NetRockvolume(ZoneResult results, IProspectConfig config)
        {
            results.Zone.Volume.NetRockVolume.Calculate();

            results.Resources.NetRockVolume = results.Zone.Volume.NetRockVolume.NetRockVolume;
            results.Resources.NetOilRockVolume = results.Zone.Volume.NetRockVolume.NetOilRockVolume;
            results.Resources.NetGasRockVolume = results.Zone.Volume.NetRockVolume.NetGasRockVolume;
            results.Resources.OilYield = results.Zone.Yield.OilYield.Recoverable;
            results.Resources.GasYield = results.Zone.Yield.GasYield.Recoverable;
            results.Resources.GrossRockVolume = results.Zone.Volume.NetRockVolume.GrossRockVolume;
            results.Resources.GrossOilRockVolume = results.Zone.Volume.NetRockVolume.GrossOilRockVolume;
            results.Resources.GrossGasRockVolume = results.Zone.Volume.NetRockVolume.GrossGasRockVolume;
            results.PercentFill = results.Zone.Volume.NetRockVolume.PercentFill;
            results.OilProportion = results.Zone.Volume.NetRockVolume.OilProportion;
            results.NetToGross = results.Zone.Volume.NetRockVolume.NetToGrossRatio;
            // Net pay from this model is stored as CrossCheckNetPay, not as AvgNetPay.
            results.CrossCheckNetPay = results.Zone.Volume.NetRockVolume.NetPay;
            results.Resources.OilYield = results.Zone.Yield.OilYield.Recoverable;
            results.Resources.GasYield = results.Zone.Yield.GasYield.Recoverable;
            results.OilProportionSample = results.Zone.Volume.NetRockVolume.OilProportionPercentSample;
        }

        /// <summary>
        /// Area-versus-depth path shared by the three AvD methods: hands the model the zone's
        /// products, runs it, then copies volumes, contacts and thickness figures to the result.
        /// </summary>
        private static void Calculate_AvD(ZoneResult results, IProspectConfig config)
        {
            // The product list is assigned before Calculate(), so it is in place when the model
            // runs. The model gets Products.Copy of the zone's list, not the list itself.
            results.Zone.Volume.AvDRockVolume.Products = Products.Copy(results.Zone.ProductIdentification.Products);
            results.Zone.Volume.AvDRockVolume.Calculate();

            results.Resources.GrossRockVolume = results.Zone.Volume.AvDRockVolume.GrossRockVolume;
            results.Resources.GrossOilRockVolume = results.Zone.Volume.AvDRockVolume.GrossOilRockVolume;
            results.Resources.GrossGasRockVolume = results.Zone.Volume.AvDRockVolume.GrossGasRockVolume;
            results.Resources.NetRockVolume = results.Zone.Volume.AvDRockVolume.NetRockVolume;
            results.Resources.NetOilRockVolume = results.Zone.Volume.AvDRockVolume.NetOilRockVolume;
            results.Resources.NetGasRockVolume = results.Zone.Volume.AvDRockVolume.NetGasRockVolume;
            results.Resources.OilYield = results.Zone.Yield.OilYield.Recoverable;
            results.Resources.GasYield = results.Zone.Yield.GasYield.Recoverable;
            results.ProductiveArea = results.Zone.Volume.AvDRockVolume.ProductiveArea;
            results.GrossInterval = results.Zone.Volume.AvDRockVolume.GrossIntervalSample;
            results.NetToGross = results.Zone.Volume.AvDRockVolume.NetToGrossRatio;
            results.ColumnHeight = results.Zone.Volume.AvDRockVolume.HCColumnHeight;
            // Column height is also stored negated, as on the area-times-net-pay path.
            results.NegativeColumnHeight = results.Zone.Volume.AvDRockVolume.HCColumnHeight * -1.0;
            results.AvgNetPay = results.Zone.Volume.AvDRockVolume.NetPay;
            results.PercentFill = results.Zone.Volume.AvDRockVolume.PercentFill;
            results.NetReservoir = results.Zone.Volume.AvDRockVolume.NetReservoir;
            results.OilProportion = results.Zone.Volume.AvDRockVolume.OilProportion;
            results.GeometricCorrectionFactor = results.Zone.Volume.AvDRockVolume.GeometricCorrectionFactor;
            results.GasOilContact = results.Zone.Volume.AvDRockVolume.GasOilContact;
            results.GasWaterContact = results.Zone.Volume.AvDRockVolume.GasWaterContact;
            results.OilWaterContact = results.Zone.Volume.AvDRockVolume.OilWaterContact;
            results.OilProportionSample = results.Zone.Volume.AvDRockVolume.OilProportionPercentSample;
            results.NetToGrossSample = results.Zone.Volume.AvDRockVolume.NetToGrossSample;
            results.GrossPay = results.Zone.Volume.AvDRockVolume.GrossPay;
            results.AvgGrossPay = results.Zone.Volume.AvDRockVolume.AvgGrossPay;
        }

        /// <summary>
        /// Derives zone totals from the converted EURs: condensate, liquids and gas totals, oil and
        /// gas equivalents, the HC equivalent, pore volumes, per-area values and CO2 capacity. Oil
        /// equivalents scale gas by a gas-to-liquid factor, and gas equivalents scale liquids by a
        /// liquid-to-gas factor. Both factors come from the zone's GasConversionFactor through the
        /// prospect units.
        /// </summary>
        private static void Calculate_ZoneTotals(ZoneResult results, IProspectConfig config)
        {
            //CALCULATE TOTALS   
            results.Resources.TotalCondensate = (results.Resources.CondensateFromSolutionGasCalculated + results.Resources.CondensateFromRawGasCalculated);
            // Example: OilEUR 10, solution-gas condensate 1.2 and raw-gas condensate 14 give
            // TotalCondensate 15.2 and TotalLiquids 25.2.
            results.Resources.TotalLiquids = results.Resources.OilEUR + results.Resources.CondensateFromSolutionGasCalculated + results.Resources.CondensateFromRawGasCalculated;
            // The gas total uses sales volumes: the shrunk SolutionGasSalesCalculated is added,
            // not RecoverableRawSolutionGas.
            results.Resources.TotalGas = results.Resources.RecoverableSalesGas + results.Resources.SolutionGasSalesCalculated;

            double CondensateConversion;
            // For the oil equivalent, liquids count at 1 and gas is converted. Example with a
            // hypothetical factor of 0.2: liquids 25.2 and gas 100 give 25.2 + 20 = 45.2.
            double GasConversion = config.ProspectUnits.GasToLiquidConversionFactor(results.Zone.GasConversionFactor);
            CondensateConversion = 1;

            //stb/stb + stb/mmscf
            results.Resources.OilEquivalentEUR = results.Resources.TotalLiquids * CondensateConversion + results.Resources.TotalGas * GasConversion;
            // In-place oil equivalent adds in-place oil and both in-place condensates, plus
            // in-place raw and solution gas times the same gas factor.
            results.Resources.InPlaceOilEquivalent = results.Resources.InPlaceOilEUR +
                                                results.Resources.InPlaceCondensateFromSolutionGasEUR +
                                                results.Resources.InPlaceCondensateFromRawGasEUR +
                                                (results.Resources.InPlaceGasRawEUR + results.Resources.InPlaceSolutionGasEUR) * GasConversion;

            // The factors swap for the gas equivalent: gas counts at 1 and liquids are multiplied
            // by the liquid-to-gas factor.
            GasConversion = 1;
            CondensateConversion = config.ProspectUnits.LiquidToGasConversionFactor(results.Zone.GasConversionFactor);
            //boe/boe + boe/mmscf
            results.Resources.GasEquivalentEUR = results.Resources.TotalLiquids * CondensateConversion + results.Resources.TotalGas * GasConversion;
            // In-place gas equivalent mirrors the in-place oil form with the roles reversed.
            results.Resources.InPlaceGasEquivalent = (results.Resources.InPlaceOilEUR + results.Resources.InPlaceCondensateFromSolutionGasEUR + results.Resources.InPlaceCondensateFromRawGasEUR)
                                                   * CondensateConversion +
                                                   (results.Resources.InPlaceGasRawEUR + results.Resources.InPlaceSolutionGasEUR);

            // HCEquivalentEUR is the figure tested against thresholds in Calculate_ZoneChance and
            // summed by CalculateAggregateResult. Any EquivalentResource other than Oil selects
            // the gas equivalent.
            if (config.ProspectUnits.EquivalentResource == ProspectUnitsTypes.EquivalentResource.Oil)
            {
                results.Resources.HCEquivalentEUR = results.Resources.OilEquivalentEUR;
            }
            else
            {
                results.Resources.HCEquivalentEUR = results.Resources.GasEquivalentEUR;
            }

            // CO2 zones use CO2Porosity and a fill fraction chosen by storage method; other zones
            // use reservoir porosity and hydrocarbon saturation.
            if (Products.HasCO2(results.Zone.ProductIdentification.Products))
            {
                
                CO2InjectionStorageMethod method = results.Zone.Yield.CO2Yield.CO2_Method;
                // Open saline aquifer: saturated pore volume is pore volume times
                // StorageEfficiency.
                if (method == CO2InjectionStorageMethod.SalineAquiferOpenSystem)
                {
                    results.TotalPoreVolume = results.Resources.NetRockVolume * results.CO2Porosity;
                    results.OilPoreVolume = results.Resources.NetOilRockVolume * results.CO2Porosity;
                    results.GasPoreVolume = results.Resources.NetGasRockVolume * results.CO2Porosity;
                    results.TotalSaturatedPoreVolume = results.Resources.NetRockVolume * results.CO2Porosity * results.StorageEfficiency;
                    results.OilSaturatedPoreVolume = results.Resources.NetOilRockVolume * results.CO2Porosity * results.StorageEfficiency;
                    results.GasSaturatedPoreVolume = results.Resources.NetGasRockVolume * results.CO2Porosity * results.StorageEfficiency;
                }
                // Depleted oil or residual oil zone, CO2 EOR, and depleted gas or residual gas
                // zone all use FinalCO2Saturation as the fill fraction.
                if (method == CO2InjectionStorageMethod.DepletedOilReservoirResidualOilZone
                    || method == CO2InjectionStorageMethod.CO2EnhancedOilRecovery
                    || method == CO2InjectionStorageMethod.DepletedGasReservoirResidualGasZone)
                {
                    results.TotalPoreVolume = results.Resources.NetRockVolume * results.CO2Porosity;
                    results.OilPoreVolume = results.Resources.NetOilRockVolume * results.CO2Porosity;
                    results.GasPoreVolume = results.Resources.NetGasRockVolume * results.CO2Porosity;
                    results.TotalSaturatedPoreVolume = results.Resources.NetRockVolume * results.CO2Porosity * results.FinalCO2Saturation;
                    results.OilSaturatedPoreVolume = results.Resources.NetOilRockVolume * results.CO2Porosity * results.FinalCO2Saturation;
                    results.GasSaturatedPoreVolume = results.Resources.NetGasRockVolume * results.CO2Porosity * results.FinalCO2Saturation;
                }
                // Closed saline aquifer sets only the pore volumes; the saturated pore volumes are
                // not written for this method.
                if (method == CO2InjectionStorageMethod.SalineAquiferClosedSystem)
                {
                    results.TotalPoreVolume = results.Resources.NetRockVolume * results.CO2Porosity;
                    results.OilPoreVolume = results.Resources.NetOilRockVolume * results.CO2Porosity;
                    results.GasPoreVolume = results.Resources.NetGasRockVolume * results.CO2Porosity;
                }
                // Brine-filled trap uses StorageEfficiency, as the open aquifer does.
                if(method == CO2InjectionStorageMethod.BrineFilledTrap)
                {
                    results.TotalPoreVolume = results.Resources.NetRockVolume * results.CO2Porosity;
                    results.OilPoreVolume = results.Resources.NetOilRockVolume * results.CO2Porosity;
                    results.GasPoreVolume = results.Resources.NetGasRockVolume * results.CO2Porosity;
                    results.TotalSaturatedPoreVolume = results.Resources.NetRockVolume * results.CO2Porosity * results.StorageEfficiency;
                    results.OilSaturatedPoreVolume = results.Resources.NetOilRockVolume * results.CO2Porosity * results.StorageEfficiency;
                    results.GasSaturatedPoreVolume = results.Resources.NetGasRockVolume * results.CO2Porosity * results.StorageEfficiency;
                }

            }
            else
            {
                // Example: net rock volume 1000, porosity 0.2 and HC saturation 0.7 give pore
                // volume 200 and saturated pore volume 140. The oil and gas parts use their own
                // net volumes.
                results.TotalPoreVolume = results.Resources.NetRockVolume * results.ReservoirPorosity;
                results.OilPoreVolume = results.Resources.NetOilRockVolume * results.ReservoirPorosity;
                results.GasPoreVolume = results.Resources.NetGasRockVolume * results.ReservoirPorosity;
                results.TotalSaturatedPoreVolume = results.Resources.NetRockVolume * results.ReservoirPorosity * results.ReservoirHCSaturation;
                results.OilSaturatedPoreVolume = results.Resources.NetOilRockVolume * results.ReservoirPorosity * results.ReservoirHCSaturation;
                results.GasSaturatedPoreVolume = results.Resources.NetGasRockVolume * results.ReservoirPorosity * results.ReservoirHCSaturation;
            }

            // Magnitude factors rescale EURs before the division by area; they are looked up by
            // the Oil and Gas entries of DefaultProductList.
            double oilMagFactor = config.ProspectUnits.GetResourceMagnitudeFactor(Products.DefaultProductList["Oil"]);
            double gasMagFactor = config.ProspectUnits.GetResourceMagnitudeFactor(Products.DefaultProductList["Gas"]);

            // Zero productive area sets all six per-area values to 0 instead of dividing, which
            // would give infinity or NaN.
            if (results.ProductiveArea == 0)
            {
                results.Resources.OilEquivalentByArea = 0;
                results.Resources.GasEquivalentByArea = 0;
                results.Resources.TotalLiquidsByArea = 0;
                results.Resources.TotalGasByArea = 0;
                results.Resources.InPlaceOilEURByArea = 0;
                results.Resources.InPlaceGasEURByArea = 0;
            }
            else
            {
                // Example with a hypothetical magnitude factor of 1000: OilEquivalentEUR 45.2 and
                // area 200 give 45.2 × 1000 / 200 = 226.
                results.Resources.OilEquivalentByArea = results.Resources.OilEquivalentEUR * oilMagFactor / results.ProductiveArea;
                results.Resources.GasEquivalentByArea = results.Resources.GasEquivalentEUR * gasMagFactor / results.ProductiveArea;
                results.Resources.TotalLiquidsByArea = results.Resources.TotalLiquids * oilMagFactor / results.ProductiveArea;
                results.Resources.TotalGasByArea = results.Resources.TotalGas * gasMagFactor / results.ProductiveArea;
                results.Resources.InPlaceOilEURByArea = results.Resources.InPlaceOilEUR * oilMagFactor / results.ProductiveArea;
                results.Resources.InPlaceGasEURByArea = results.Resources.InPlaceGasRawEUR * gasMagFactor / results.ProductiveArea;
            }

            // CO2 capacity is net rock volume times the CO2StorageYield copied in
            // Calculate_HCYield, divided by a mass conversion factor.
            if (Products.HasCO2(results.Zone.ProductIdentification.Products))
            {
                // The mass conversion factor comes from the units of App.Current.Prospects.Active,
                // not from the config passed in, so the active prospect supplies it.
                ProspectUnitsModel units = App.Current.Prospects.Active.Config.ProspectUnits;
                results.Resources.CO2StorageCapacity = results.Resources.NetRockVolume * results.CO2StorageYield;
                results.Resources.CO2StorageCapacity /= units.CO2_Mass_Conversion_Factor;
                // This division has no zero-area branch, so a zero ProductiveArea gives an
                // infinite or NaN value. CalculateAggregateResult drops infinite per-area values
                // when summing.
                results.Resources.CO2StorageCapacityByArea = results.Resources.CO2StorageCapacity / results.ProductiveArea;
                // ConvertCO2toGas of the same capacity gives the gas form; its per-area form
                // divides that result by ProductiveArea, again with no zero check.
                results.Resources.CO2StorageCapacityGas = config.ProspectUnits.ConvertCO2toGas(results.Resources.CO2StorageCapacity);
                results.Resources.CO2StorageCapacityGasByArea = config.ProspectUnits.ConvertCO2toGas(results.Resources.CO2StorageCapacity) / results.ProductiveArea;
            }
        }

        /// <summary>
        /// Sets the zone's commercial outcome from its geologic outcome and an EUR threshold, then
        /// fills CommercialResources and ChanceWeightedResources. GeologicOutcome.IsSuccessful is
        /// read, not set, so it must be decided before this runs.
        /// </summary>
        private static void Calculate_ZoneChance(ZoneResult results, IProspectConfig config)
        {
            bool isThresholdActive = false;
            double mmBoeLimit = 0.0;
            // A prospect with exactly one active zone uses the prospect threshold when that
            // threshold is active. In every other case the zone's own threshold applies, including
            // a single zone whose prospect threshold is off.
            if (results.Zone.Prospect.Data.Zones.Count(x => x.IsActive) == 1 && results.Zone.Prospect.Config.ProspectThreshold.IsActive)
            {
                isThresholdActive = true;
                mmBoeLimit = results.Zone.Prospect.Config.ProspectThreshold.MMBOE_Limit;
            }
            else
            {
                isThresholdActive = results.Zone.ZoneThreshold.IsActive;
                mmBoeLimit = results.Zone.ZoneThreshold.MMBOE_Limit;
            }

            if (isThresholdActive)
            {
                if (results.GeologicOutcome.IsSuccessful)
                {
                    // Strict comparison on the configured HC equivalent: a limit of 5 and an
                    // HCEquivalentEUR of 5 give failure.
                    results.CommercialOutcome.IsSuccessful = results.Resources.HCEquivalentEUR > mmBoeLimit;
                }
                else
                {
                    // A geologic failure is a commercial failure whatever the volume.
                    results.CommercialOutcome.IsSuccessful = false;
                }
            }
            else
            {
                // Without a threshold, the commercial outcome equals the geologic one.
                results.CommercialOutcome.IsSuccessful = results.GeologicOutcome.IsSuccessful;
            }

            if (results.CommercialOutcome.IsSuccessful)
            {
                // CommercialResources becomes a Copy() of Resources only on commercial success;
                // otherwise it is left as it was. CalculateAggregateResult keeps such zones out of
                // commercial sums through the outcome flag.
                results.CommercialResources = results.Resources.Copy();
            }

            if (results.GeologicOutcome.IsSuccessful)
            {
                // On geologic success, ChanceWeightedResources is assigned Resources itself rather
                // than a Copy(). When geology fails, it is not written here.
                results.ChanceWeightedResources = results.Resources;
            }
        }
    }
}
