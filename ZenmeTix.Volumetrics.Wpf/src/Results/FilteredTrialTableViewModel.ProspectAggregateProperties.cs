/*
 * Registers the quantities a user can filter the trial table by, all read from IProspectResult
 * through the same Results member. Twenty geologic quantities come from each trial's Resources.
 * Four CO₂ storage quantities are added only when the active prospect has a CO₂ product in some
 * zone. Twenty commercial quantities come from CommercialResources. Each call hands TrialFilterVm
 * a label of the form "Group | Name", a selector for the trial results and a selector for one
 * value, and the commercial calls also pass a predicate. The method keeps no state of its own, and
 * the CO₂ check reads the active prospect at the moment the method runs.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using ZenmeTix;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using Serilog;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    /// <summary>
    /// ViewModel for showing data and analysis for the filtered trial result table
    /// </summary>
    public partial class FilteredTrialTableViewModel : ReactiveObject
    {
        /// <summary>
        /// Register the filter properties for the portfolio aggregate
        /// </summary>
        private void RegisterProspectAggregateProperties()
        {
            // The geologic registrations pass no predicate, so whatever default Register applies
            // governs them. The value is taken straight from Resources, with no check on the
            // commercial outcome.
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | HC Equivalent EUR",
                portfolio => portfolio.Results,
                results => results.Resources.HCEquivalentEUR);
            // Total liquids and total gas are separate Resources members, read as stored rather
            // than summed here.
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Total Liquid Resources",
                portfolio => portfolio.Results,
                results => results.Resources.TotalLiquids);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Total Gas Resources",
                portfolio => portfolio.Results,
                results => results.Resources.TotalGas);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Oil",
                portfolio => portfolio.Results,
                results => results.Resources.OilEUR);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Solution Gas from Oil",
                portfolio => portfolio.Results,
                results => results.Resources.SolutionGasSalesCalculated);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Condensate from Solution Gas",
                portfolio => portfolio.Results,
                results => results.Resources.CondensateFromSolutionGasCalculated);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Raw Gas",
                portfolio => portfolio.Results,
                results => results.Resources.RecoverableRawGasEUR);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Sales Gas",
                portfolio => portfolio.Results,
                results => results.Resources.RecoverableSalesGas);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Condensate from Raw Gas",
                portfolio => portfolio.Results,
                results => results.Resources.CondensateFromRawGasCalculated);
            // From here the geologic list moves from recoverable quantities to in-place ones,
            // still one Resources member per label.
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | In-Place Oil",
                portfolio => portfolio.Results,
                results => results.Resources.InPlaceOilEUR);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | In-Place Solution Gas",
                portfolio => portfolio.Results,
                results => results.Resources.InPlaceSolutionGasEUR);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | In-Place Condensate from Solution Gas",
                portfolio => portfolio.Results,
                results => results.Resources.InPlaceCondensateFromSolutionGasEUR);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | In-Place Gas",
                portfolio => portfolio.Results,
                results => results.Resources.InPlaceGasRawEUR);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | In-Place Condensate from Raw Gas",
                portfolio => portfolio.Results,
                results => results.Resources.InPlaceCondensateFromRawGasEUR);
            // The rock volume entries close the geologic group, split into gross and net, each
            // with total, oil and gas variants.
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Gross Rock Volume",
                portfolio => portfolio.Results,
                results => results.Resources.GrossRockVolume);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Gross Oil Rock Volume",
                portfolio => portfolio.Results,
                results => results.Resources.GrossOilRockVolume);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Gross Gas Rock Volume",
                portfolio => portfolio.Results,
                results => results.Resources.GrossGasRockVolume);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Net Rock Volume",
                portfolio => portfolio.Results,
                results => results.Resources.NetRockVolume);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Net Oil Rock Volume",
                portfolio => portfolio.Results,
                results => results.Resources.NetOilRockVolume);
            TrialFilterVm.Register<IProspectResult>(
                "Geologic | Net Gas Rock Volume",
                portfolio => portfolio.Results,
                results => results.Resources.NetGasRockVolume);

            // The CO₂ registrations are added if at least one product in any zone's product
            // identification reports CO₂, and are skipped entirely otherwise. A prospect with no
            // CO₂ zones therefore offers four fewer filter entries. The test is made once per
            // call, against whichever prospect Lookup reports as active.
            if (Lookup.ActiveProspect().Data.Zones.Any(x => x.ProductIdentification.Products.HasCO2()))
            {
                // Config supplies the unit abbreviations that go into the CO₂ labels below.
                var cfg = Lookup.ActiveProspect().Config;
                // Wraps the configured CO₂ unit abbreviation in parentheses, e.g. an abbreviation
                // "X" gives "(X)".
                var massVolumeUnitStringAbrv = $"({cfg.ProspectUnits.CO2UnitsStringAbrv})";
                // Unlike its neighbour, this text is fixed and does not follow the configured
                // units, since the interpolated string has no placeholders.
                var massVolumeUnitString = $"(BCF)";
                // Builds a per-area unit from the configured CO₂ and area abbreviations, e.g. "X"
                // and "Y" give "(X/Y)".
                var gasVolumeUnitStringAbrv = $"({cfg.ProspectUnits.CO2UnitsStringAbrv}/{cfg.ProspectUnits.AreaUnitsStringAbrv})";
                // Builds a per-area unit from the fixed BCF text and the configured area
                // abbreviation, e.g. area "Y" gives "(BCF/Y)".
                var gasVolumeUnitStringAbrv2 = $"(BCF/{cfg.ProspectUnits.AreaUnitsStringAbrv})";

                //CO2 check if at least one product is CO2 in at least one zone.
                TrialFilterVm.Register<IProspectResult>(
                    $"Geologic | Total CO₂ Storage Capacity Mass {massVolumeUnitStringAbrv}",
                    portfolio => portfolio.Results,
                    results => results.Resources.CO2StorageCapacity);
                // The fixed "(BCF)" suffix follows "Mass" directly, and the value comes from
                // CO2StorageCapacityGas rather than CO2StorageCapacity. The two mass labels differ
                // only in their unit text.
                TrialFilterVm.Register<IProspectResult>(
                    $"Geologic | Total CO₂ Storage Capacity Mass{massVolumeUnitString}",
                    portfolio => portfolio.Results,
                    results => results.Resources.CO2StorageCapacityGas);
                // Two interpolated strings are joined with +, giving "Geologic | Total CO₂ Storage
                // Capacity Gas Volume(X/Y)" for CO₂ unit X and area unit Y. The value read is the
                // per-area capacity.
                TrialFilterVm.Register<IProspectResult>(
                    $"Geologic | Total CO₂ Storage Capacity Gas Volume" + $"{gasVolumeUnitStringAbrv}",
                    portfolio => portfolio.Results,
                    results => results.Resources.CO2StorageCapacityByArea);
                // Shares the previous entry's label stem and is told apart only by the BCF-based
                // per-area unit. It reads CO2StorageCapacityGasByArea.
                TrialFilterVm.Register<IProspectResult>(
                    $"Geologic | Total CO₂ Storage Capacity Gas Volume" + $"{gasVolumeUnitStringAbrv2}",
                    portfolio => portfolio.Results,
                    results => results.Resources.CO2StorageCapacityGasByArea);
            }

            // The commercial entries mirror the geologic list name for name but read
            // CommercialResources, and each passes the same predicate. The predicate is true only
            // when the trial's CommercialOutcome is successful and the number n that Register
            // supplies is above zero. A successful trial with n = 5 gives true, a successful trial
            // with n = 0 gives false, and an unsuccessful trial gives false for any n. How that
            // answer is used is decided inside Register.
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | HC Equivalent EUR",
                portfolio => portfolio.Results,
                results => results.CommercialResources.HCEquivalentEUR,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            // The predicate is written out again in every commercial call rather than shared. A
            // change to the success rule has to be made in all twenty copies to keep the
            // commercial entries consistent.
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Total Liquid Resources",
                portfolio => portfolio.Results,
                results => results.CommercialResources.TotalLiquids,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Total Gas Resources",
                portfolio => portfolio.Results,
                results => results.CommercialResources.TotalGas,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Oil",
                portfolio => portfolio.Results,
                results => results.CommercialResources.OilEUR,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Solution Gas from Oil",
                portfolio => portfolio.Results,
                results => results.CommercialResources.SolutionGasSalesCalculated,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Condensate from Solution Gas",
                portfolio => portfolio.Results,
                results => results.CommercialResources.CondensateFromSolutionGasCalculated,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Raw Gas",
                portfolio => portfolio.Results,
                results => results.CommercialResources.RecoverableRawGasEUR,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Sales Gas",
                portfolio => portfolio.Results,
                results => results.CommercialResources.RecoverableSalesGas,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Condensate from Raw Gas",
                portfolio => portfolio.Results,
                results => results.CommercialResources.CondensateFromRawGasCalculated,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            // The in-place commercial quantities use the same success-and-positive predicate as
            // the recoverable ones, so an unsuccessful trial is treated alike whether the value is
            // in-place or recoverable.
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | In-Place Oil",
                portfolio => portfolio.Results,
                results => results.CommercialResources.InPlaceOilEUR,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | In-Place Solution Gas",
                portfolio => portfolio.Results,
                results => results.CommercialResources.InPlaceSolutionGasEUR,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | In-Place Condensate from Solution Gas",
                portfolio => portfolio.Results,
                results => results.CommercialResources.InPlaceCondensateFromSolutionGasEUR,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | In-Place Gas",
                portfolio => portfolio.Results,
                results => results.CommercialResources.InPlaceGasRawEUR,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | In-Place Condensate from Raw Gas",
                portfolio => portfolio.Results,
                results => results.CommercialResources.InPlaceCondensateFromRawGasEUR,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            // The commercial rock volume entries repeat the geologic split into gross and net,
            // each with total, oil and gas, now read from CommercialResources.
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Gross Rock Volume",
                portfolio => portfolio.Results,
                results => results.CommercialResources.GrossRockVolume,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Gross Oil Rock Volume",
                portfolio => portfolio.Results,
                results => results.CommercialResources.GrossOilRockVolume,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Gross Gas Rock Volume",
                portfolio => portfolio.Results,
                results => results.CommercialResources.GrossGasRockVolume,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Net Rock Volume",
                portfolio => portfolio.Results,
                results => results.CommercialResources.NetRockVolume,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Net Oil Rock Volume",
                portfolio => portfolio.Results,
                results => results.CommercialResources.NetOilRockVolume,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
            // This is the last registration. The entries reach TrialFilterVm in call order:
            // geologic first, then any CO₂ entries, then commercial.
            TrialFilterVm.Register<IProspectResult>(
                "Commercial | Net Gas Rock Volume",
                portfolio => portfolio.Results,
                results => results.CommercialResources.NetGasRockVolume,
                predicate: (results, n) => { return results.CommercialOutcome.IsSuccessful && n > 0; });
        }
    }
}
