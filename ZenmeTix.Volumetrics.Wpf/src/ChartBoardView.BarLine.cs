/*
 * Registers the series of a success-case percentile chart of volumetric results on the given view
 * model. Each resource measure gets two series: a prospect-wide one and a per-zone one. Units come
 * from the prospect's configured unit strings. Trial results are loaded once and captured by every
 * scaling lambda passed to AddProperty. Each lambda turns a percentile value x into a scaled
 * value. Geologic measures multiply by the prospect or zone geological chance, and commercial
 * measures multiply by success fractions counted over the stored trials.
 */
using System;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Threading;

using DynamicData;

using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf;
using ZenmeTix.Volumetrics.Wpf.Views;
using ZenmeTix.Volumetrics.Modernizer;
using ZenmeTix.Wpf.Charting.DynamicCharting;
using ZenmeTix;
using ZenmeTix.MonteCarlo;

using MahApps.Metro;
using MahApps.Metro.Controls;

using Microsoft.AppCenter;

using Newtonsoft.Json;

using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ChartBoardView.xaml
    /// </summary>
    public partial class ChartBoardView : ChartBoardViewBase
    {
		/// <summary>
		/// Makes sixteen AddProperty calls: eight measures, each with a prospect-wide and a
		/// per-zone form. Each call passes a title, a selector to the results, a value selector
		/// (which also takes the zone in the zone form), the scaling function, a unit factory that
		/// ignores its argument, and a flag. It returns the same instance it was given after
		/// setting the axis title.
		/// </summary>
		private DynamicValueColumnProbabilityLineViewModel buildBarLineViewModel(DynamicValueColumnProbabilityLineViewModel<IProspect, ZenmeTix.Volumetrics.Models.IZone> viewModel)
        {
            // Every unit here uses factor 1 and the "{0:N0} {1}" display pattern. The equivalent
            // unit takes both of its labels from the configured equivalent-unit abbreviation.
            UnitOfMeasurement equivUnit = new UnitOfMeasurement(this.ViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv, this.ViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv, 1, UnitOfMeasurementType.Resource, "N0", "{0:N0} {1}");

            // The oil-equivalent label is derived from the configured liquid unit through
            // GetEquivalentStringAbrv.
            UnitOfMeasurement oilEquivUnit = new UnitOfMeasurement(this.ViewModel.Prospect.Config.ProspectUnits.GetEquivalentStringAbrv(this.ViewModel.Prospect.Config.ProspectUnits.LiquidUnit), 
                this.ViewModel.Prospect.Config.ProspectUnits.GetEquivalentStringAbrv(this.ViewModel.Prospect.Config.ProspectUnits.LiquidUnit), 
                1, UnitOfMeasurementType.Resource, "N0", "{0:N0} {1}");

            // The gas-equivalent label is derived from the configured gas unit in the same way.
            UnitOfMeasurement gasEquivUnit = new UnitOfMeasurement(this.ViewModel.Prospect.Config.ProspectUnits.GetEquivalentStringAbrv(this.ViewModel.Prospect.Config.ProspectUnits.GasUnit),
                this.ViewModel.Prospect.Config.ProspectUnits.GetEquivalentStringAbrv(this.ViewModel.Prospect.Config.ProspectUnits.GasUnit),
                1, UnitOfMeasurementType.Resource, "N0", "{0:N0} {1}");

            // The CO₂ mass unit uses the configured CO₂ abbreviation and the "N2" number format.
            UnitOfMeasurement CO2Unit = new UnitOfMeasurement(this.ViewModel.Prospect.Config.ProspectUnits.CO2UnitsStringAbrv, this.ViewModel.Prospect.Config.ProspectUnits.CO2UnitsStringAbrv, 1, UnitOfMeasurementType.Resource, "N2", "{0:N0} {1}");
            // The CO₂ gas-volume unit has a fixed "BCF" label rather than a configured one.
            UnitOfMeasurement CO2UnitGas = new UnitOfMeasurement("BCF", "BCF", 1, UnitOfMeasurementType.Resource, "N0", "{0:N0} {1}");

            // Reads zones from Lookup.ActiveProspect() rather than this.ViewModel.Prospect. The
            // result is true when any zone's products include CO₂. It supplies the flag for the
            // prospect-level HC-equivalent series (negated) and for the two CO₂ series.
            bool isCO2Prospect = Lookup.ActiveProspect().Data.Zones.Any(x => x.ProductIdentification.Products.HasCO2());
            bool HasHCHolding = Lookup.ActiveProspect().Data.Zones.Any(x => x.ProductIdentification.Products.HasPrimaryOil() || x.ProductIdentification.Products.HasPrimaryGas());
           
            // Skip(1) drops the first stored trial record. ToList materialises the sequence so the
            // zone lambdas can count over the same list repeatedly.
            var trialResults = this.ViewModel.UnfilteredTrialDataStorage.GetTrialData<IProspect, IProspectResult>(this.ViewModel.Prospect, x => x.Results).Skip(1).ToList();

            // The prospect geological chance is used unchanged by every geologic prospect-level
            // series.
            var prospectGeoSuccessRate = this.ViewModel.Prospect.Data.ProspectAggregateChance;

            // Computes the fraction of trials with a successful commercial outcome, capped at 1.0,
            // times the geological chance. The lower bound double.MinValue is the most negative
            // double, so only the upper cap takes effect. Example: 400 of 1000 trials succeed with
            // chance 0.25, giving 0.4 × 0.25 = 0.1. With no trials the division is 0/0, which
            // yields NaN.
            var prospectComSuccessRate = (Convert.ToDouble(trialResults.Count(pr => pr.CommercialOutcome.IsSuccessful)) / Convert.ToDouble(trialResults.Count())).Clamp(double.MinValue, 1.0) * prospectGeoSuccessRate;
            viewModel.CategoryAxisTitle = "Success Case Percentiles";
            // Geologic, suscessful only
            #region Geol HC Equiv Recoverable
            
            viewModel.AddProperty<IProspectResult>("Geol HC Equiv Recoverable", 
                prospect => prospect.Results, results => results.Resources.HCEquivalentEUR, 
                x =>
                {
                    // When x matches 0.99 under AreEqual, the full rate is returned instead of
                    // 0.99 times it. Example with rate 0.3: x = 0.5 gives 0.15, and x = 0.99 gives
                    // 0.3 rather than 0.297. Every scaling lambda below repeats this rule with its
                    // own rate.
                    if (x.AreEqual(0.99))
                    {
                        return prospectGeoSuccessRate;
                    }
                    return x * prospectGeoSuccessRate;
                },
                _ => equivUnit, !isCO2Prospect);
            #endregion
            #region
            // The zone form indexes ZoneResults by the zone's Uid. Its scaling lambda receives the
            // zone, so each zone is scaled by its own chance.
            viewModel.AddProperty<IProspectResult>("Geol HC Equiv Recoverable",
                prospect => prospect.Results, (results, zone) => results.ZoneResults[zone.Uid].Resources.HCEquivalentEUR,
                (zone, x) =>
                {
                    // A zone with no geological chance falls back to 1, which leaves x unscaled
                    // except for the 0.99 rule.
                    var zoneGeoChance = zone.Chances.GeologicChance?.Chance ?? 1;

                    if (x.AreEqual(0.99))
                    {
                        return zoneGeoChance;
                    }

                    return x * zoneGeoChance;
                },
                _ => equivUnit, false);
            #endregion

            #region Comm HC Equiv Recoverable
            // The prospect-level commercial series scales by the trial-derived commercial rate
            // computed above, not by the geological chance.
            viewModel.AddProperty<IProspectResult>("Comm HC Equiv Recoverable",
                prospect => prospect.Results, results => results.CommercialResources.HCEquivalentEUR,
                (x) =>
                {
                    if (x.AreEqual(0.99))
                    {
                        return prospectComSuccessRate;
                    }
                    return x * prospectComSuccessRate;
                },
                _ => equivUnit, false);
            #endregion
            #region
            viewModel.AddProperty<IProspectResult>("Comm HC Equiv Recoverable",
               prospect => prospect.Results, (results, zone) => results.ZoneResults[zone.Uid].CommercialResources.HCEquivalentEUR,
               (zone, x) =>
               {
                   // Falls back to the geological success fraction when the zone has no active
                   // threshold and either the prospect does not have exactly one active zone or
                   // the prospect threshold is inactive. Example: with one active zone and an
                   // active prospect threshold, the commercial fraction is used even though the
                   // zone threshold is off. The zone count is read at call time.
                   if (!zone.ZoneThreshold.IsActive && (this.ViewModel.Prospect.Data.Zones.Count(z => z.IsActive) != 1 || !this.ViewModel.Prospect.Config.ProspectThreshold.IsActive))
                   {
                       // Counts this zone's geologically successful trials over the whole list on
                       // every call of the lambda.
                       double trialGeologicSuccessRate = (double)(trialResults.Select(z => z.ZoneResults[zone.Uid]).Count(c => c.GeologicOutcome.IsSuccessful)) / (double)trialResults.Count();
                 
                       // The multiplication is lifted to nullable: if GeologicChance is null, the
                       // product is null and ?? gives 1, discarding the trial fraction. Example:
                       // 600 of 1000 successes with chance 0.5 gives 0.6 × 0.5 = 0.3.
                       double zoneGeologicSuccessRate = (trialGeologicSuccessRate * zone.Chances.GeologicChance?.Chance) ?? 1;
                       if (x.AreEqual(0.99))
                       {
                           return zoneGeologicSuccessRate;
                       }

                       return x * zoneGeologicSuccessRate;
                   }

                   // Otherwise uses the fraction of trials in which this zone's commercial outcome
                   // succeeded.
                   double trialCommercialSuccessRate = (double)(trialResults.Select(z => z.ZoneResults[zone.Uid]).Count(c => c.CommercialOutcome.IsSuccessful)) / (double)trialResults.Count();

                   // The same null rule applies: without a geological chance the rate becomes 1
                   // regardless of the count.
                   double zoneComSuccessRate = (trialCommercialSuccessRate * zone.Chances.GeologicChance?.Chance) ?? 1;
                   if (x.AreEqual(0.99))
                   {
                       return zoneComSuccessRate;
                   }
                   return x * zoneComSuccessRate;
               },
               _ => equivUnit, false);
            #endregion

            #region In-Place Oil Equivalent

            // In-place oil equivalent at prospect level is scaled by the geological chance, like
            // the recoverable series.
            viewModel.AddProperty<IProspectResult>("In-Place Oil Equivalent",
                prospect => prospect.Results, results => results.Resources.InPlaceOilEquivalent,
                (x) =>
                {
                    if (x.AreEqual(0.99))
                    {
                        return prospectGeoSuccessRate;
                    }
                    return x * prospectGeoSuccessRate;
                },
                _ => oilEquivUnit, false);
            #endregion
            #region
            // The zone form scales by the zone geological chance, or 1 when that chance is absent.
            viewModel.AddProperty<IProspectResult>("In-Place Oil Equivalent",
                prospect => prospect.Results, (results, zone) => results.ZoneResults[zone.Uid].Resources.InPlaceOilEquivalent,
                (zone, x) =>
                {
                   var zoneGeoChance = zone.Chances.GeologicChance?.Chance ?? 1;

                   if (x.AreEqual(0.99))
                   {
                       return zoneGeoChance ;
                   }

                   return x * zoneGeoChance;
                },
                _ => oilEquivUnit, false);
            #endregion

            #region Commercial In-Place Oil Equivalent
            // The prospect-level commercial in-place series uses the commercial rate.
            viewModel.AddProperty<IProspectResult>("Commercial In-Place Oil Equivalent",
                prospect => prospect.Results, results => results.CommercialResources.InPlaceOilEquivalent,
                (x) =>
                {
                    if (x.AreEqual(0.99))
                    {
                        return prospectComSuccessRate;
                    }
                    return x * prospectComSuccessRate;
                },
                _ => oilEquivUnit, false);
            #endregion
            #region
            viewModel.AddProperty<IProspectResult>("Commercial In-Place Oil Equivalent",
                prospect => prospect.Results, (results, zone) => results.ZoneResults[zone.Uid].CommercialResources.InPlaceOilEquivalent,
               (zone, x) =>
               {
                   // Uses the same branch condition as the commercial recoverable zone series.
                   // Here, though, the trial fractions are not multiplied by the zone geological
                   // chance. Example: 600 of 1000 geologic successes gives a rate of 0.6.
                   if (!zone.ZoneThreshold.IsActive && (this.ViewModel.Prospect.Data.Zones.Count(z => z.IsActive) != 1 || !this.ViewModel.Prospect.Config.ProspectThreshold.IsActive)) { 
                       double trialGeologicSuccessRate = (double)(trialResults.Select(z => z.ZoneResults[zone.Uid]).Count(c => c.GeologicOutcome.IsSuccessful)) / (double)trialResults.Count();
                       double zoneGeologicSuccessRate = trialGeologicSuccessRate;

                       if (x.AreEqual(0.99))
                       {
                           return zoneGeologicSuccessRate;
                       }

                       return x * zoneGeologicSuccessRate;
                   }
                   // The commercial branch likewise uses the bare fraction of trials with a
                   // successful zone commercial outcome.
                   double trialCommercialSuccessRate = (double)(trialResults.Select(z => z.ZoneResults[zone.Uid]).Count(c => c.CommercialOutcome.IsSuccessful)) / (double)trialResults.Count();
                   double zoneComSuccessRate = trialCommercialSuccessRate;

                   if (x.AreEqual(0.99))
                   {
                       return zoneComSuccessRate;
                   }

                   return x * zoneComSuccessRate;

               },
               _ => oilEquivUnit, false);
            #endregion

            #region In-Place Gas Equivalent

            // The gas-equivalent pair mirrors the oil-equivalent pair but uses the gas-equivalent
            // unit.
            viewModel.AddProperty<IProspectResult>("In-Place Gas Equivalent",
                prospect => prospect.Results, results => results.Resources.InPlaceGasEquivalent,
                (x) =>
                {
                    if (x.AreEqual(0.99))
                    {
                        return prospectGeoSuccessRate;
                    }
                    return x * prospectGeoSuccessRate;
                },
                _ => gasEquivUnit, false);
            #endregion
            #region
            // The zone form scales by the zone geological chance, defaulting to 1.
            viewModel.AddProperty<IProspectResult>("In-Place Gas Equivalent",
                prospect => prospect.Results, (results, zone) => results.ZoneResults[zone.Uid].Resources.InPlaceGasEquivalent,
                (zone, x) =>
                {
                    var zoneGeoChance = zone.Chances.GeologicChance?.Chance ?? 1;

                    if (x.AreEqual(0.99))
                    {
                        return zoneGeoChance ;
                    }

                    return x * zoneGeoChance;
                },
                _ => gasEquivUnit, false);
            #endregion

            #region Commercial In-Place Gas Equivalent

            // The prospect-level commercial gas series is scaled by the commercial rate.
            viewModel.AddProperty<IProspectResult>("Commercial In-Place Gas Equivalent",
                prospect => prospect.Results, results => results.CommercialResources.InPlaceGasEquivalent,
                (x) =>
                {
                    if (x.AreEqual(0.99))
                    {
                        return prospectComSuccessRate;
                    }
                    return x * prospectComSuccessRate;
                },
                _ => gasEquivUnit, false);
            #endregion
            #region
            viewModel.AddProperty<IProspectResult>("Commercial In-Place Gas Equivalent",
                prospect => prospect.Results, (results, zone) => results.ZoneResults[zone.Uid].CommercialResources.InPlaceGasEquivalent,
                (zone, x) =>
                {
                    // Uses the same branching and unmultiplied trial fractions as the commercial
                    // in-place oil zone series.
                    if (!zone.ZoneThreshold.IsActive && (this.ViewModel.Prospect.Data.Zones.Count(z => z.IsActive) != 1 || !this.ViewModel.Prospect.Config.ProspectThreshold.IsActive))
                    {
                        double trialGeologicSuccessRate = (double)(trialResults.Select(z => z.ZoneResults[zone.Uid]).Count(c => c.GeologicOutcome.IsSuccessful)) / (double)trialResults.Count();
                        double zoneGeologicSuccessRate = trialGeologicSuccessRate;

                        if (x.AreEqual(0.99))
                        {
                            return zoneGeologicSuccessRate;
                        }

                        return x * zoneGeologicSuccessRate;
                    }
                    double trialCommercialSuccessRate = (double)(trialResults.Select(z => z.ZoneResults[zone.Uid]).Count(c => c.CommercialOutcome.IsSuccessful)) / (double)trialResults.Count();
                    double zoneComSuccessRate = trialCommercialSuccessRate;

                    if (x.AreEqual(0.99))
                    {
                        return zoneComSuccessRate;
                    }

                    return x * zoneComSuccessRate;
                },
                _ => gasEquivUnit, false);
            #endregion

            #region Total CO₂ Storage Mass Capacity

            // The CO₂ mass series is flagged with isCO2Prospect, the opposite of the prospect
            // HC-equivalent series, and is scaled geologically.
            viewModel.AddProperty<IProspectResult>("Total CO₂ Storage Mass Capacity", prospect => prospect.Results,
                results => results.Resources.CO2StorageCapacity, 
                (x) =>
                {
                    if (x.AreEqual(0.99))
                    {
                        return prospectGeoSuccessRate;
                    }
                    return x * prospectGeoSuccessRate;
                },
                _ => CO2Unit, isCO2Prospect);
            #endregion
            #region
            // The zone form of CO₂ mass capacity is scaled by the zone geological chance.
            viewModel.AddProperty<IProspectResult>("Total CO₂ Storage Mass Capacity",
                prospect => prospect.Results, (results, zone) => results.ZoneResults[zone.Uid].Resources.CO2StorageCapacity,
                (zone, x) =>
                {
                    var zoneGeoChance = zone.Chances.GeologicChance?.Chance ?? 1;

                    if (x.AreEqual(0.99))
                    {
                        return zoneGeoChance;
                    }

                    return x * zoneGeoChance;
                },
                _ => CO2Unit,false);
            #endregion

            #region Total CO₂ Gas Volume Storage Capacity

            // The CO₂ gas-volume series is flagged with isCO2Prospect and uses the fixed "BCF"
            // unit.
            viewModel.AddProperty<IProspectResult>("Total CO₂ Gas Volume Storage Capacity", prospect => prospect.Results,
                 results => results.Resources.CO2StorageCapacityGas, 
                 (x) =>
                 {
                     if (x.AreEqual(0.99))
                     {
                         return prospectGeoSuccessRate;
                     }
                     return x * prospectGeoSuccessRate;
                 },
                _ => CO2UnitGas, isCO2Prospect);
            #endregion
            #region
            // The zone form uses the same zone-chance fallback of 1.
            viewModel.AddProperty<IProspectResult>("Total CO₂ Gas Volume Storage Capacity",
                prospect => prospect.Results, (results, zone) => results.ZoneResults[zone.Uid].Resources.CO2StorageCapacityGas,
                (zone, x) =>
                {
                    var zoneGeoChance = zone.Chances.GeologicChance?.Chance ?? 1;

                    if (x.AreEqual(0.99))
                    {
                        return zoneGeoChance;
                    }

                    return x * zoneGeoChance;
                },
                _ => CO2UnitGas, false);
            #endregion

            // Returns the instance that was passed in, now holding all registered series.
            return viewModel;
        }
    }
}
