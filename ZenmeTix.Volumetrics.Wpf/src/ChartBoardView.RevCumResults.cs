/*
 * Registers result series on a reverse cumulative probability chart view model, for either a
 * single zone or the whole prospect. Each method passes AddProperty the title, a selector for
 * prospect results, the value expression, a unit and a transform applied to each plotted x value.
 * Success-only series pass x through unchanged. Chance-weighted series first load the unfiltered
 * trial results for the current prospect and scale x by a geologic or commercial success rate
 * derived from them. The zone transforms close over that trial list and count their rates from it
 * each time they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Windows;
using ZenmeTix.Volumetrics.Wpf.Views.Results;
using ReactiveUI;
using System.Reactive.Linq;
using Color = System.Windows.Media.Color;
using System.Windows.Media;
using Path = System.Windows.Shapes.Path;
using System.Data;
using System.Runtime.CompilerServices;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ChartBoardView.xaml
    /// </summary>
    public partial class ChartBoardView : ZenmeTix.Volumetrics.Wpf.Views.ChartBoardViewBase
    {
        /// <summary>
        /// Zone series are always added as not selected by default. The transform receives the zone
        /// as well as x, so each zone's rate comes from its own trial outcomes.
        /// </summary>
        private void AddReverseCumlativeZoneResult(string title, ZenmeTix.UnitOfMeasurement unit, System.Linq.Expressions.Expression<Func<ZenmeTix.Volumetrics.Models.IProspectResult, ZenmeTix.Volumetrics.Models.IZone, double>> propertyResolverFunc, ZenmeTix.Wpf.Charting.DynamicCharting.DynamicReverseCumulativeProbabilityViewModel<ZenmeTix.Volumetrics.Models.IProspect, ZenmeTix.Volumetrics.Models.IZone> viewModel, ZenmeTix.Volumetrics.Wpf.Views.Results.ChanceWeightedOrSuccessOnly chanceWeightedOrSuccessOnly, ZenmeTix.Volumetrics.Wpf.Views.Results.GeologicOrCommercial geologicOrCommercial)
        {
            if (chanceWeightedOrSuccessOnly == ZenmeTix.Volumetrics.Wpf.Views.Results.ChanceWeightedOrSuccessOnly.SuccessOnly)
            {
                viewModel.AddProperty(title, prospect => prospect.Results, propertyResolverFunc, (zone, x) => x, _ => unit, false);
            }
            else
            {
                // Skip(1) leaves out the first stored trial entry, so every rate below divides by
                // the remaining count. The list is read once here and shared by both transform
                // closures.
                List<ZenmeTix.Volumetrics.Models.IProspectResult> trialResults = ViewModel.UnfilteredTrialDataStorage.GetTrialData(ViewModel.Prospect, x => x.Results).Skip(1).ToList();
                if (geologicOrCommercial == GeologicOrCommercial.Geologic)
                {
                    viewModel.AddProperty(
                        title,
                        prospect => prospect.Results,
                        propertyResolverFunc,
                        (zone, x) => 
                        {
                            double numberOfGeologicSuccessfulTrialsForThisZone = trialResults.Select(z => z.ZoneResults[zone.Uid]).Where(c => c.GeologicOutcome.IsSuccessful).Count();

                            // The count is a double, so this is floating division: 250 geologic
                            // successes in 1000 trials gives 0.25. With no trials it is 0.0 / 0,
                            // which is NaN.
                            double scalar = numberOfGeologicSuccessfulTrialsForThisZone / trialResults.Count();
                                
                            // An x within MoreMath.Epsilon of 0.99 maps to the bare rate instead
                            // of the product. With a scalar of 0.25, x = 0.5 gives 0.125, but x =
                            // 0.99 gives 0.25 rather than 0.2475.
                            if (MoreMath.AreEqual(0.99, x, MoreMath.Epsilon))
                            {
                                return scalar;
                            }

                            return x * scalar;
                        },
                        _ => unit,
                        false);
                }
                else
                {
                    viewModel.AddProperty(
                        title,
                        prospect => prospect.Results,
                        propertyResolverFunc,
                        (zone, x) => 
                        {
                            double numberOfCommersialSuccessfulTrialsForThisZone = 0.0;
                            double scalar = 0.0;

                            // Without an active zone threshold, the commercial count falls back to
                            // geologic successes. With an active threshold, a trial counts only
                            // when its PgByPcmcfs outcome succeeded.
                            if (!zone.ZoneThreshold.IsActive)
                            {
                                numberOfCommersialSuccessfulTrialsForThisZone = trialResults.Select(z => z.ZoneResults[zone.Uid]).Where(c => c.GeologicOutcome.IsSuccessful).Count();
                            }
                            else
                            { 
                                numberOfCommersialSuccessfulTrialsForThisZone = trialResults.Select(z => z.ZoneResults[zone.Uid]).Where(c => c.PgByPcmcfsOutcome.IsSuccessful).Count();
                            }

                            scalar = numberOfCommersialSuccessfulTrialsForThisZone / trialResults.Count();

                            // The trial fraction is then weighted by the zone's geologic chance,
                            // for example 0.5 × 0.8 = 0.4. If GeologicChance is null, the lifted
                            // product is null and the scalar becomes 1.0, so the counted fraction
                            // is not used.
                            scalar = ((zone.Chances.GeologicChance?.Chance * scalar) ?? 1.0);

                            // This is the same 0.99 special case as the geologic branch, with the
                            // arguments in the other order.
                            if (MoreMath.AreEqual(x, 0.99, MoreMath.Epsilon))
                            {
                                return scalar;
                            }

                            return x * scalar;                            
                        },
                        _ => unit,
                        false);

                    
                }
            }
        }

        
        /// <summary>
        /// Unlike in the zone version, the rates here are computed once, when the series is added.
        /// isSelectedByDefault applies to the success-only and geologic series, but the commercial
        /// series is always added unselected.
        /// </summary>
        private void AddReverseCumlativeProspectResult(string title, ZenmeTix.UnitOfMeasurement unit, System.Linq.Expressions.Expression<Func<ZenmeTix.Volumetrics.Models.IProspectResult, double>> propertyResolverFunc, ZenmeTix.Wpf.Charting.DynamicCharting.DynamicReverseCumulativeProbabilityViewModel<ZenmeTix.Volumetrics.Models.IProspect, ZenmeTix.Volumetrics.Models.IZone> viewModel, ZenmeTix.Volumetrics.Wpf.Views.Results.ChanceWeightedOrSuccessOnly chanceWeightedOrSuccessOnly, ZenmeTix.Volumetrics.Wpf.Views.Results.GeologicOrCommercial geologicOrCommercial, bool isSelectedByDefault = false)
        {
            if (chanceWeightedOrSuccessOnly == ZenmeTix.Volumetrics.Wpf.Views.Results.ChanceWeightedOrSuccessOnly.SuccessOnly)
            {
                viewModel.AddProperty(title, prospect => prospect.Results, propertyResolverFunc, x => x, _ => unit, isSelectedByDefault);
            }
            else
            {
                List<ZenmeTix.Volumetrics.Models.IProspectResult> trialResults = ViewModel.UnfilteredTrialDataStorage.GetTrialData(ViewModel.Prospect, x => x.Results).Skip(1).ToList();

                // The geologic rate comes from the prospect's aggregate chance, not from the
                // trials.
                double prospectGeoSuccessRate = ViewModel.Prospect.Data.ProspectAggregateChance;

                // The commercial rate is the share of commercially successful trials, capped at
                // 1.0 and multiplied by the geologic rate. For example, 300 of 1000 trials with an
                // aggregate chance of 0.6 gives 0.3 × 0.6 = 0.18.
                double prospectComSuccessRate = MoreMath.Clamp(Convert.ToDouble(trialResults.Count(pr => pr.CommercialOutcome.IsSuccessful)) / Convert.ToDouble(trialResults.Count()), double.MinValue, 1.0) * prospectGeoSuccessRate;

                if (geologicOrCommercial == GeologicOrCommercial.Geologic)
                {
                    viewModel.AddProperty(
                        title,
                        prospect => prospect.Results,
                        propertyResolverFunc,
                        x =>
                        {
                            // As in the zone transforms, an x near 0.99 returns the rate itself
                            // instead of 0.99 times it.
                            if (MoreMath.AreEqual(0.99, x, MoreMath.Epsilon))
                            {
                                return prospectGeoSuccessRate;
                            }

                            return x * prospectGeoSuccessRate;
                        },
                        _ => unit,
                        isSelectedByDefault);
                }
                else 
                {
                    viewModel.AddProperty(
                        title,
                        prospect => prospect.Results,
                        propertyResolverFunc,
                        x =>
                        {
                            // This transform captures the commercial rate computed above, so it
                            // keeps the value taken when the series was added.
                            if (MoreMath.AreEqual(0.99, x, MoreMath.Epsilon))
                            {
                                return prospectComSuccessRate;
                            }

                            return x * prospectComSuccessRate;
                        },
                        _ => unit,
                        false);
                }
            }
        }
    }
}
