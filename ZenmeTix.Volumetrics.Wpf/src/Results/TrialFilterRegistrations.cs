/*
 * Registers the resource measures that the trial filter can test, for the prospect aggregate and
 * for a single stratigraphic level, prospect segment, well or zone. RegisterResourceProperties
 * takes an expression leading from a prospect to one entity's resource results. For each measure,
 * it passes that expression together with a label and a measure expression to the filter view
 * model's Register. The partial view model classes each copy the entity's Guid into a local and
 * build the entity expression around it, so every registered expression looks up that entity's
 * results by key.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    /// <summary>
    /// Registers the geologic and commercial resource measures of one result entity (the prospect
    /// aggregate, a stratigraphic level, prospect segment, well or zone) as filter properties,
    /// in the order and with the labels the prospect aggregate filter uses.
    /// </summary>
    public static class TrialFilterRegistrations
    {
        /// <summary>
        /// Measures are registered under entityName with labels prefixed "Geologic | " or
        /// "Commercial | ", for example "Commercial | Oil"; calling this twice for the same entity
        /// repeats every registration.
        /// </summary>
        public static void RegisterResourceProperties(
            TrialDataFilterViewModel<IProspect, IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult> trialFilterVm,
            string entityName,
            Expression<Func<IProspect, IResourceResults>> entityResults)
        {
            // The local functions capture trialFilterVm, entityName and entityResults, so each
            // measure below needs only a label and a selector.
            void geologic(string label, Expression<Func<IResourceResults, double>> value) =>
                trialFilterVm.Register(entityName, "Geologic | " + label, entityResults, value);
            // Commercial measures keep only commercially successful trials, as the aggregate does.
            void commercial(string label, Expression<Func<IResourceResults, double>> value) =>
                trialFilterVm.Register(entityName, "Commercial | " + label, entityResults, value,
                    predicate: (results, n) => results.CommercialOutcome.IsSuccessful && n > 0);

            // Geologic measures read Resources, twenty in all, with no success predicate.
            geologic("HC Equivalent EUR", r => r.Resources.HCEquivalentEUR);
            geologic("Total Liquid Resources", r => r.Resources.TotalLiquids);
            geologic("Total Gas Resources", r => r.Resources.TotalGas);
            geologic("Oil", r => r.Resources.OilEUR);
            geologic("Solution Gas from Oil", r => r.Resources.SolutionGasSalesCalculated);
            geologic("Condensate from Solution Gas", r => r.Resources.CondensateFromSolutionGasCalculated);
            geologic("Raw Gas", r => r.Resources.RecoverableRawGasEUR);
            geologic("Sales Gas", r => r.Resources.RecoverableSalesGas);
            geologic("Condensate from Raw Gas", r => r.Resources.CondensateFromRawGasCalculated);
            geologic("In-Place Oil", r => r.Resources.InPlaceOilEUR);
            geologic("In-Place Solution Gas", r => r.Resources.InPlaceSolutionGasEUR);
            geologic("In-Place Condensate from Solution Gas", r => r.Resources.InPlaceCondensateFromSolutionGasEUR);
            geologic("In-Place Gas", r => r.Resources.InPlaceGasRawEUR);
            geologic("In-Place Condensate from Raw Gas", r => r.Resources.InPlaceCondensateFromRawGasEUR);
            geologic("Gross Rock Volume", r => r.Resources.GrossRockVolume);
            geologic("Gross Oil Rock Volume", r => r.Resources.GrossOilRockVolume);
            geologic("Gross Gas Rock Volume", r => r.Resources.GrossGasRockVolume);
            geologic("Net Rock Volume", r => r.Resources.NetRockVolume);
            geologic("Net Oil Rock Volume", r => r.Resources.NetOilRockVolume);
            geologic("Net Gas Rock Volume", r => r.Resources.NetGasRockVolume);

            // The CO₂ check uses the active prospect from Lookup rather than entityResults, and
            // runs once per call, so the four extra measures depend on that prospect at
            // registration time.
            if (Lookup.ActiveProspect().Data.Zones.Any(x => x.ProductIdentification.Products.HasCO2()))
            {
                // These labels embed the prospect's CO₂ and area unit abbreviations as they stand
                // when registered.
                var units = Lookup.ActiveProspect().Config.ProspectUnits;
                // The CO₂ measures are geologic only; no commercial counterparts are registered.
                geologic($"Total CO₂ Storage Capacity Mass ({units.CO2UnitsStringAbrv})", r => r.Resources.CO2StorageCapacity);
                geologic("Total CO₂ Storage Capacity Mass(BCF)", r => r.Resources.CO2StorageCapacityGas);
                geologic($"Total CO₂ Storage Capacity Gas Volume({units.CO2UnitsStringAbrv}/{units.AreaUnitsStringAbrv})", r => r.Resources.CO2StorageCapacityByArea);
                geologic($"Total CO₂ Storage Capacity Gas Volume(BCF/{units.AreaUnitsStringAbrv})", r => r.Resources.CO2StorageCapacityGasByArea);
            }

            // The same twenty measures in the same order, read from CommercialResources and
            // limited by the commercial success predicate.
            commercial("HC Equivalent EUR", r => r.CommercialResources.HCEquivalentEUR);
            commercial("Total Liquid Resources", r => r.CommercialResources.TotalLiquids);
            commercial("Total Gas Resources", r => r.CommercialResources.TotalGas);
            commercial("Oil", r => r.CommercialResources.OilEUR);
            commercial("Solution Gas from Oil", r => r.CommercialResources.SolutionGasSalesCalculated);
            commercial("Condensate from Solution Gas", r => r.CommercialResources.CondensateFromSolutionGasCalculated);
            commercial("Raw Gas", r => r.CommercialResources.RecoverableRawGasEUR);
            commercial("Sales Gas", r => r.CommercialResources.RecoverableSalesGas);
            commercial("Condensate from Raw Gas", r => r.CommercialResources.CondensateFromRawGasCalculated);
            commercial("In-Place Oil", r => r.CommercialResources.InPlaceOilEUR);
            commercial("In-Place Solution Gas", r => r.CommercialResources.InPlaceSolutionGasEUR);
            commercial("In-Place Condensate from Solution Gas", r => r.CommercialResources.InPlaceCondensateFromSolutionGasEUR);
            commercial("In-Place Gas", r => r.CommercialResources.InPlaceGasRawEUR);
            commercial("In-Place Condensate from Raw Gas", r => r.CommercialResources.InPlaceCondensateFromRawGasEUR);
            commercial("Gross Rock Volume", r => r.CommercialResources.GrossRockVolume);
            commercial("Gross Oil Rock Volume", r => r.CommercialResources.GrossOilRockVolume);
            commercial("Gross Gas Rock Volume", r => r.CommercialResources.GrossGasRockVolume);
            commercial("Net Rock Volume", r => r.CommercialResources.NetRockVolume);
            commercial("Net Oil Rock Volume", r => r.CommercialResources.NetOilRockVolume);
            commercial("Net Gas Rock Volume", r => r.CommercialResources.NetGasRockVolume);
        }
    }

    public partial class FilteredTrialTableViewModel
    {
        private void RegisterStratLevelProperties()
        {
            // The Guid is copied to a local so the expression holds the key chosen now, rather
            // than reading SelectedResult again whenever the filter is evaluated.
            var guid = SelectedResult.Guid;
            // Stratigraphic level results are indexed by that key.
            TrialFilterRegistrations.RegisterResourceProperties(TrialFilterVm, SelectedResult.Name, p => p.Results.StratigraphicLevelResults[guid]);
        }

        private void RegisterProspectSegmentProperties()
        {
            var guid = SelectedResult.Guid;
            // Prospect segment results are indexed by that key.
            TrialFilterRegistrations.RegisterResourceProperties(TrialFilterVm, SelectedResult.Name, p => p.Results.ProspectSegmentResults[guid]);
        }

        private void RegisterWellProperties()
        {
            var guid = SelectedResult.Guid;
            // Well results are indexed by that key.
            TrialFilterRegistrations.RegisterResourceProperties(TrialFilterVm, SelectedResult.Name, p => p.Results.WellResults[guid]);
        }

        private void RegisterZoneProperties()
        {
            var guid = SelectedResult.Guid;
            // Zone results are indexed by that key.
            TrialFilterRegistrations.RegisterResourceProperties(TrialFilterVm, SelectedResult.Name, p => p.Results.ZoneResults[guid]);
        }
    }

    public partial class FilteredChartBoardViewModel
    {
        /// <summary>
        /// The filter offers the prospect's measures and those of each active zone.
        /// </summary>
        private void SetupProperties()
        {
            // For the aggregate, the prospect's own Results are the entity, named after the
            // prospect's metadata name.
            TrialFilterRegistrations.RegisterResourceProperties(TrialFilterVm, ResultsVM.Prospect.Data.Metadata.Name, p => p.Results);
            // Inactive zones get no measures in the filter.
            foreach (var zone in ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive))
            {
                // Only the zone's Uid is captured, so the expression does not hold the zone
                // object.
                var guid = zone.Uid;
                TrialFilterRegistrations.RegisterResourceProperties(TrialFilterVm, zone.Name, p => p.Results.ZoneResults[guid]);
            }
        }
    }
}
