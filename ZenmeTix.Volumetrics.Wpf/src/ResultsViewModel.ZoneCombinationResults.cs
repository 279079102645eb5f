/*
 * Builds result rows for zone combinations. Each row records which member zones succeed or fail,
 * the combination's probability, that probability normalized by an aggregate chance, and per-zone
 * mean equivalent volumes weighted by both probabilities. Geologic rows come from a
 * ZoneCombination: they reuse its precomputed probabilities when it has as many zones as the
 * member set, and otherwise rebuild a product of per-zone chances. Commercial rows come from a
 * string of success abbreviations, and their probability is taken from the share of stored trials
 * whose commercial outcome notes equal that string. InsertZoneCombinationResult gathers rows with
 * a duplicate check, and SetNormalizedProbabilities rescales a finished set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Results;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class ResultsViewModel:ReactiveObject
    {
        /// <summary>
        /// Raises change notification only when the new value differs, so bound views refresh just
        /// on real changes of load state.
        /// </summary>
        public bool IsZoneComboDataLoaded
        {
            get => _IsZoneComboDataLoaded;
            set => this.RaiseAndSetIfChanged(ref _IsZoneComboDataLoaded, value);
        }

        /// <summary>
        /// Counter of finished combinations; like the flag above, it notifies only when the value
        /// actually changes.
        /// </summary>
        public long ZonesCombosCompleted
        {
            get => _ZonesCombosCompleted;
            set=>this.RaiseAndSetIfChanged(ref _ZonesCombosCompleted, value);
        }

        /// <summary>
        /// Overwrites every row's normalized probability with its raw probability divided by pg;
        /// for example 0.12 with pg 0.4 gives 0.3. A pg of zero makes double division give
        /// infinity, or NaN for a zero probability, instead of throwing.
        /// </summary>
        public void SetNormalizedProbabilities(AggregateWithZoneCombinationResults results, double pg)
        {
            foreach (var i in results.ZoneCombinationResults)
            {
                i.NormalizedZoneCombinationProbability = i.ZoneCombinationProbability / pg;
            }
        }
        
        /// <summary>
        /// An empty guid skips every check and is always appended. Other rows are dropped when they
        /// have no success zones, and are skipped when a row with the same guid and the same
        /// SuccessZones text is already in the list.
        /// </summary>
        public void InsertZoneCombinationResult(List<(Guid Uid, ZoneCombinationResult Result)> combos, Guid guid, ZoneCombinationResult result)
        {
            if (guid == Guid.Empty)
            {
                combos.Add((guid, result));
                return;
            }
            if (result.SuccessZones.Length == 0) { return; }
            // String == compares by value in C#, so two separate "AB" strings count as the same
            // success set.
            if (combos.Where(x=>x.Uid == guid && x.Result.SuccessZones == result.SuccessZones).Count()== 0)
            {
                combos.Add((guid, result));
            }
            return;
        }
        

        /// <summary>
        /// Builds a geologic row limited to memberZones; zones of zc outside the member set are
        /// ignored, and membership is tested by abbreviation looked up through Prospect.Data.Zones
        /// rather than by guid.
        /// </summary>
        private ZoneCombinationResult GetZoneCombinationResult(ZoneCombination zc, List<IZone> memberZones, List<(Guid uid, double mean)> zonesAndMeans, double AggregatePg = 0)
        {
            var result = new ZoneCombinationResult();
            
            ///Sets the success zones to a string. I.E, "ABC"
            foreach (var guid in zc.ZoneChances.Where(y => y.isSuccesful).Select(z => z.Uid))
            {
                // Success abbreviations are concatenated in ZoneChances order, so successes A then
                // B give "AB".
                if (memberZones.Select(x =>x.Abbreviation).Contains(Prospect.Data.Zones[guid].Abbreviation))
                {
                    result.SuccessZones += Prospect.Data.Zones[guid].Abbreviation;
                }
            }
            // Counts characters, so it matches the number of success zones only while each
            // abbreviation is one character long.
            result.SuccessZonesCount = result.SuccessZones.Length;
            ///Sets Fail zones to a string. I.E, "ABC"
            foreach (var guid in zc.ZoneChances.Where(y => !y.isSuccesful).Select(z => z.Uid))
            {
                if (memberZones.Select(x => x.Abbreviation).Contains(Prospect.Data.Zones[guid].Abbreviation))
                {
                    result.FailureZones += Prospect.Data.Zones[guid].Abbreviation;
                }
            }
            result.SharedChance = zc.SharedSuccessProbability;
            
            if (memberZones.Count == zc.ZoneChances.Count)
            {
                result.ZoneCombinationProbability = zc.CombinationProbability;
            }
            else
            {
                // For a member subset the probability is a product: it starts at 1 when zones are
                // fully independent, or at the component-implied shared chance otherwise, then
                // multiplies chance for each successful member and (1 - chance) for each failed
                // one. Example: independent chances 0.5 and 0.4, first succeeds, second fails: 1 ×
                // 0.5 × 0.6 = 0.3.
                var zcp = Prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.FullyIndependent ? 1 : Prospect.Data.ComponentImpliedSharedChance;
                foreach (var zone in memberZones)
                {
                    var chance = 0.0;
                    
                    if(Prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.FullyIndependent)
                    {
                        // A zone with no geologic chance is treated as certain, contributing a
                        // factor of 1.
                        chance = zone.Chances.GeologicChance?.Chance ?? 1;
                    }
                    else
                    {
                        chance = zone.Chances.ZoneVariableChanceDependence;
                    }
                    // First throws if a member zone has no entry in zc.ZoneChances, so memberZones
                    // must be drawn from the combination's zones.
                    if (zc.ZoneChances.First(x => x.Uid == zone.Uid).isSuccesful)
                    {
                        zcp *= chance;
                    }
                    else
                    {
                        zcp *= (1 - chance);
                    }
                    
                }

                result.ZoneCombinationProbability = zcp;
            }

            if (memberZones.Count == zc.ZoneChances.Count)
            {
                result.NormalizedZoneCombinationProbability = zc.NormalizedCombinationProbability;
            }
            else
            {
                // Subsets divide by AggregatePg; with its default of 0 this gives infinity or NaN.
                result.NormalizedZoneCombinationProbability =result.ZoneCombinationProbability / AggregatePg;
            }
            
            // Adds one ZonePgAndMeans per member zone, in ZoneChances order.
            foreach (var zoneChance in zc.ZoneChances)
            {
                if (memberZones.Select(x => x.Abbreviation).Contains(Prospect.Data.Zones[zoneChance.Uid].Abbreviation))
                {
                    var tmpZoneData = new ZonePgAndMeans();
                    tmpZoneData.Guid = zoneChance.Uid;
                    tmpZoneData.Abbreviation = Prospect.Data.Zones[tmpZoneData.Guid].Abbreviation;
                    tmpZoneData.Probability = zoneChance.GeologicChance;
                    
                    // The 0/1 outcome zeroes the mean for failed zones, so they add nothing to the
                    // sums. Example: mean 100, probability 0.3, normalized 0.75 gives 100, 30 and
                    // 75.
                    tmpZoneData.OutcomeBinary = zoneChance.isSuccesful? 1 : 0;
                    // First throws if the zone's guid is missing from zonesAndMeans.
                    tmpZoneData.HCEquivMean =zonesAndMeans.First(x => x.uid == tmpZoneData.Guid).mean * tmpZoneData.OutcomeBinary;
                    tmpZoneData.ChanceWeighted_HCEquivMean = tmpZoneData.HCEquivMean * result.ZoneCombinationProbability;
                    tmpZoneData.Normalized_ChanceWeighted_HCEquivMean = tmpZoneData.HCEquivMean * result.NormalizedZoneCombinationProbability;
                    
                    
                    result.ZoneData.Add(tmpZoneData);
                }
                
            }
            
            // Combination totals are plain sums over the zone rows built above.
            result.ZoneCombinationMeanEquivEURSum = result.ZoneData.Sum(x => x.HCEquivMean);
            result.ZoneCombinationChanceWeightedMeanEquivEURSum = result.ZoneData.Sum(x => x.ChanceWeighted_HCEquivMean);
            
            result.ZoneCombinationNormalizedSuccessCaseMeanEquivEURSum =
                result.ZoneData.Sum(x => x.Normalized_ChanceWeighted_HCEquivMean);

            if (zc.ZoneChances.Count == 0)
            {
                foreach (var zone in memberZones)
                { 
                    var zoneData = new ZonePgAndMeans
                    {
                        Guid = zone.Uid,
                        Abbreviation = zone.Abbreviation,
                        Probability = 0,
                        OutcomeBinary = 0,
                        HCEquivMean = 0,
                        ChanceWeighted_HCEquivMean = 0,
                        Normalized_ChanceWeighted_HCEquivMean = 0
                    };
                }
            }
            result.ZoneData.OrderBy(x => x.Abbreviation);
            return result;
        }
        
        
        
        /// <summary>
        /// Builds a commercial row from cc, whose characters are the abbreviations of the zones
        /// that succeed.
        /// </summary>
        private ZoneCombinationResult GetZoneCommercialCombinationResult(string cc, List<IZone> memberZones, List<(Guid uid, double mean)> zonesAndMeans, Results.ResultsSelectionType aggType, Guid aggGuid, List<IProspectResult> trials)
        {
            var result = new ZoneCombinationResult();
            
            var charArray = cc.ToCharArray();
            var memberZoneAbbreviations = memberZones.Select(x => x.Abbreviation).ToArray();
            var successZones = "";
            
            var failureZones = "";
            foreach (var s in memberZoneAbbreviations)
            {
                // char.Parse throws unless each member abbreviation is exactly one character;
                // members found in cc become successes and the rest failures, both in memberZones
                // order.
                if (charArray.Contains(char.Parse(s)))
                {
                    successZones += s;
                }
                else { failureZones += s; }
            }
            result.SuccessZonesCount = successZones.Length;
            result.SuccessZones = successZones;
            result.FailureZones = failureZones;
            // Fully independent prospects get a shared chance of 1; otherwise the
            // component-implied shared chance is used.
            result.SharedChance = Prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.FullyIndependent ? 1 : Prospect.Data.ComponentImpliedSharedChance;
            
            var prob = 0.0;
            var count = 0.0;
            
                
            // Probability is the count of trials whose outcome notes equal cc exactly, divided by
            // UnfilteredTrialDataStorage.TrialCount and multiplied by the chosen aggregate's
            // chance; Skip(1) leaves out the first trial. Example: 250 matches, 1000 trials,
            // chance 0.4 gives 0.1. Any other selection type leaves it 0.
            if (aggType == Results.ResultsSelectionType.ProspectAggregate)
            {
                prob = Prospect.Data.ProspectAggregateChance;
                count = trials.Skip(1)
                    .Where(x => x.CommercialOutcome.Notes == cc).Count()/(double)UnfilteredTrialDataStorage.TrialCount * prob;
            }
            else if (aggType == Results.ResultsSelectionType.StratigraphicLevel)
            {
                // First throws when no level has the guid aggGuid; segments and wells below behave
                // the same.
                prob = Prospect.Data.StratigraphicLevels.First(x=>x.Guid == aggGuid).AggregateChance;
                count = trials.Skip(1).Select(x => x.StratigraphicLevelResults[aggGuid])
                    .Where(y => y.CommercialOutcome.Notes == cc).Count() / (double)UnfilteredTrialDataStorage.TrialCount * prob;
            }
            else if (aggType == Results.ResultsSelectionType.ProspectSegment)
            {
                prob = Prospect.Data.ProspectSegments.First(x=>x.Guid == aggGuid).AggregateChance;
                count = trials.Skip(1).Select(x => x.ProspectSegmentResults[aggGuid])
                    .Where(y => y.CommercialOutcome.Notes == cc).Count() / (double)UnfilteredTrialDataStorage.TrialCount * prob;
            }
            else if (aggType == Results.ResultsSelectionType.Well)
            {
                prob = Prospect.Data.Wells.First(x=>x.Guid == aggGuid).AggregateChance;
                count = trials.Skip(1).Select(x => x.WellResults[aggGuid])
                    .Where(y => y.CommercialOutcome.Notes == cc).Count() / (double)UnfilteredTrialDataStorage.TrialCount * prob;
            }
                
            result.ZoneCombinationProbability = count;
                
            // Normalizes by the commercial chance Pc of the entity with guid aggGuid; 0.1 with Pc
            // 0.25 gives 0.4. First throws when that entity is absent.
            result.NormalizedZoneCombinationProbability = result.ZoneCombinationProbability / EntityCommercialProbabilities.First(x=>x.EntityGuid == aggGuid).Pc;
           
    
            foreach (var z in successZones)
            {
                // Matches a zone by turning the character back into a one-letter abbreviation.
                var theZone = Prospect.Data.Zones.First(x => x.Abbreviation == z.ToString());
                
                var tmpZoneData = new ZonePgAndMeans();
                tmpZoneData.Guid = theZone.Guid;
                tmpZoneData.Abbreviation = theZone.Abbreviation;
                
                // With an active threshold, the zone probability is geologic chance times the
                // zone's Pthreshold, for example 0.5 × 0.8 = 0.4; in both branches the mean is
                // weighted by the combination's raw and normalized probabilities.
                if (theZone.ZoneThreshold.IsActive)
                {
                    
                    var tempChance = theZone.Chances.GeologicChance?.Chance ?? 1;
                    var ZoneThresholdProb = EntityCommercialProbabilities.First(x => x.EntityGuid == theZone.Guid)
                        .Pthreshold;
                    
                    tmpZoneData.Probability = tempChance * ZoneThresholdProb;
                    
                    tmpZoneData.HCEquivMean = zonesAndMeans.First(x => x.uid == theZone.Guid).mean;
                    tmpZoneData.ChanceWeighted_HCEquivMean = tmpZoneData.HCEquivMean * result.ZoneCombinationProbability;
                    tmpZoneData.Normalized_ChanceWeighted_HCEquivMean =tmpZoneData.HCEquivMean * result.NormalizedZoneCombinationProbability;
                    
                    tmpZoneData.OutcomeBinary = 1;
                }
                else
                {
                    tmpZoneData.Probability = theZone.Chances.GeologicChance?.Chance ?? 1;
                    tmpZoneData.OutcomeBinary = 1;
                    tmpZoneData.HCEquivMean = zonesAndMeans.First(x => x.uid == tmpZoneData.Guid).mean *
                                              tmpZoneData.OutcomeBinary;
                    tmpZoneData.ChanceWeighted_HCEquivMean = tmpZoneData.HCEquivMean * result.ZoneCombinationProbability;
                    tmpZoneData.Normalized_ChanceWeighted_HCEquivMean = tmpZoneData.HCEquivMean * result.NormalizedZoneCombinationProbability;
                }
                
                result.ZoneData.Add(tmpZoneData);
                
                
            }
            
            // Failed zones carry zero means.
            foreach (var z in failureZones)
            {
                var theZone = Prospect.Data.Zones.First(x => x.Abbreviation == z.ToString());
                
                var tmpZoneData = new ZonePgAndMeans();
                tmpZoneData.Guid = theZone.Guid;
                tmpZoneData.Abbreviation = theZone.Abbreviation;
                
                if (theZone.ZoneThreshold.IsActive)
                {
                    
                    
                    var tempChance = theZone.Chances.GeologicChance?.Chance ?? 1;
                    
                    var ZoneThresholdProb = EntityCommercialProbabilities.First(x => x.EntityGuid == theZone.Guid)
                        .Pthreshold;
                    // Failure probability is the complement of the threshold-scaled chance, for
                    // example 1 − 0.4 = 0.6; without an active threshold, probability and outcome
                    // keep their initial values.
                    tmpZoneData.Probability = 1 - tempChance * ZoneThresholdProb;
                    
                    tmpZoneData.HCEquivMean = 0;
                    tmpZoneData.ChanceWeighted_HCEquivMean = 0;
                    tmpZoneData.Normalized_ChanceWeighted_HCEquivMean = 0;
                    
                    tmpZoneData.OutcomeBinary = 0;
                }
                
                
                result.ZoneData.Add(tmpZoneData);
                
                
            }
            
            result.ZoneData.OrderBy(x => x.Abbreviation);
            // Sums include zero-mean failure rows, so the totals come only from the success zones.
            result.ZoneCombinationMeanEquivEURSum = result.ZoneData.Sum(x => x.HCEquivMean);
            result.ZoneCombinationChanceWeightedMeanEquivEURSum = result.ZoneData.Sum(x => x.ChanceWeighted_HCEquivMean);

            result.ZoneCombinationNormalizedSuccessCaseMeanEquivEURSum =
                result.ZoneData.Sum(x => x.Normalized_ChanceWeighted_HCEquivMean);
            
            return result;
        }
        
        
    }
}
