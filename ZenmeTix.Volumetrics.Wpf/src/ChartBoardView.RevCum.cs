/*
 * Fills the chart board's reverse cumulative probability view model from the current prospect. It
 * first derives display units from the prospect's unit settings. Then, for success-only and then
 * chance-weighted results, it adds one prospect series and one per-zone series for each measure.
 * The prospect selectors read a value from a trial's result, while the zone selectors index
 * ZoneResults by the zone's Uid. Exactly one series gets true as its last argument: geologic
 * success-only HC equivalent for prospects without CO₂, and success-only CO₂ storage capacity for
 * those with it.
 */
using System.Linq;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Views.Results;
using ZenmeTix.Wpf.Charting.DynamicCharting;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class ChartBoardView
    {
        /// <summary>
        /// Registers the reverse cumulative probability series on the given view model and returns
        /// that same instance: each resource for the prospect and per zone, geologic and
        /// commercial, success only and chance weighted. The prospect's geologic success-only HC
        /// equivalent starts selected.
        /// </summary>
        private DynamicReverseCumulativeProbabilityViewModel<IProspect, IZone> buildRevCumViewModel(DynamicReverseCumulativeProbabilityViewModel<IProspect, IZone> viewModel)
        {
            var units = this.ViewModel.Prospect.Config.ProspectUnits;
            // Each unit uses its abbreviation for both names, with factor 1 and the Resource type.
            var equivUnit = new UnitOfMeasurement(units.EquivalentUnitStringAbrv, units.EquivalentUnitStringAbrv, 1, UnitOfMeasurementType.Resource, "N0", "{0:N0} {1}");
            var oilEquivUnit = new UnitOfMeasurement(units.GetEquivalentStringAbrv(units.LiquidUnit), units.GetEquivalentStringAbrv(units.LiquidUnit), 1, UnitOfMeasurementType.Resource, "N0", "{0:N0} {1}");
            var gasEquivUnit = new UnitOfMeasurement(units.GetEquivalentStringAbrv(units.GasUnit), units.GetEquivalentStringAbrv(units.GasUnit), 1, UnitOfMeasurementType.Resource, "N0", "{0:N0} {1}");
            var co2Unit = new UnitOfMeasurement(units.CO2UnitsStringAbrv, units.CO2UnitsStringAbrv, 1, UnitOfMeasurementType.Resource, "N2", "{0:N0} {1}");
            // A single zone whose products include CO₂ makes the whole prospect count as a CO₂
            // prospect.
            bool isCO2Prospect = this.ViewModel.Prospect.Data.Zones.Any(x => x.ProductIdentification.Products.HasCO2());

            // All success-only series are added before any chance-weighted one.
            foreach (var weighting in new[] { ChanceWeightedOrSuccessOnly.SuccessOnly, ChanceWeightedOrSuccessOnly.ChanceWeighted })
            {
                // The suffix keeps titles distinct across weightings, for example "Geol HC Equiv
                // Recoverable (Chance Weighted)".
                var suffix = weighting == ChanceWeightedOrSuccessOnly.SuccessOnly ? " (Success Only)" : " (Chance Weighted)";

                // The flag is true only in the success-only pass and only for prospects without
                // CO₂.
                AddReverseCumlativeProspectResult("Geol HC Equiv Recoverable" + suffix, equivUnit, r => r.Resources.HCEquivalentEUR, viewModel, weighting, GeologicOrCommercial.Geologic, weighting == ChanceWeightedOrSuccessOnly.SuccessOnly && !isCO2Prospect);
                AddReverseCumlativeZoneResult("Geol HC Equiv Recoverable" + suffix, equivUnit, (r, zone) => r.ZoneResults[zone.Uid].Resources.HCEquivalentEUR, viewModel, weighting, GeologicOrCommercial.Geologic);
                // Commercial series read CommercialResources rather than Resources.
                AddReverseCumlativeProspectResult("Comm HC Equiv Recoverable" + suffix, equivUnit, r => r.CommercialResources.HCEquivalentEUR, viewModel, weighting, GeologicOrCommercial.Commercial);
                AddReverseCumlativeZoneResult("Comm HC Equiv Recoverable" + suffix, equivUnit, (r, zone) => r.ZoneResults[zone.Uid].CommercialResources.HCEquivalentEUR, viewModel, weighting, GeologicOrCommercial.Commercial);

                // In-place measures are added only as geologic series, using the oil and gas
                // equivalent units.
                AddReverseCumlativeProspectResult("In-Place Oil Equivalent" + suffix, oilEquivUnit, r => r.Resources.InPlaceOilEquivalent, viewModel, weighting, GeologicOrCommercial.Geologic);
                AddReverseCumlativeZoneResult("In-Place Oil Equivalent" + suffix, oilEquivUnit, (r, zone) => r.ZoneResults[zone.Uid].Resources.InPlaceOilEquivalent, viewModel, weighting, GeologicOrCommercial.Geologic);
                AddReverseCumlativeProspectResult("In-Place Gas Equivalent" + suffix, gasEquivUnit, r => r.Resources.InPlaceGasEquivalent, viewModel, weighting, GeologicOrCommercial.Geologic);
                AddReverseCumlativeZoneResult("In-Place Gas Equivalent" + suffix, gasEquivUnit, (r, zone) => r.ZoneResults[zone.Uid].Resources.InPlaceGasEquivalent, viewModel, weighting, GeologicOrCommercial.Geologic);

                // CO₂ storage has no commercial counterpart, so only the geologic chance applies.
                AddReverseCumlativeProspectResult("Total CO₂ Storage Mass Capacity" + suffix, co2Unit, r => r.Resources.CO2StorageCapacity, viewModel, weighting, GeologicOrCommercial.Geologic, weighting == ChanceWeightedOrSuccessOnly.SuccessOnly && isCO2Prospect);
                // The zone CO₂ series never gets the flag; only the prospect series can.
                AddReverseCumlativeZoneResult("Total CO₂ Storage Mass Capacity" + suffix, co2Unit, (r, zone) => r.ZoneResults[zone.Uid].Resources.CO2StorageCapacity, viewModel, weighting, GeologicOrCommercial.Geologic);
            }

            // The same instance is returned, so the caller can build and assign it in one
            // expression.
            return viewModel;
        }
    }
}
