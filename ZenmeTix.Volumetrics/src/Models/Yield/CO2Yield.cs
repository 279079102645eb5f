/*
 * Computes a CO₂ storage yield per unit of rock volume for one of several storage settings, such
 * as saline aquifers, depleted gas or oil reservoirs and CO₂ enhanced oil recovery, from sampled
 * reservoir inputs. Callers set the Sample properties and the method selectors, then call
 * Calculate. Calculate first derives the efficiency factors, then runs the formula for the chosen
 * setting and scales the result by a rock-volume unit factor read from the active prospect. The
 * intermediate values it derives are written to public properties, so they stay readable after the
 * call. CO2_Method also drives the display label and the LaTeX equation text, and Copy duplicates
 * every input and derived value.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;

using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenmeTix.Volumetrics.Models.Yield
{
    /// <summary>
    /// Holds one set of sampled inputs and the results derived from them. Calculate overwrites the
    /// derived properties in place, so an instance reflects only its most recent calculation.
    /// </summary>
    public class CO2Yield : ObservableObject, ICopiesByValue<CO2Yield>
    {
        /// <summary>
        /// Selects which branch of Calculate runs. None makes Calculate return at once.
        /// </summary>
        private ProductTypes.CO2InjectionStorageMethod _CO2_Method;
        private StorageEfficiencyType _StorageEfficiencyMethod;
        private VolumetricAndDisplacementEfficiencyType _VolumetricAndDisplacementEfficiencyMethod;
        /// <summary>
        /// Several backing fields drop the Sample suffix of the property they serve, for example
        /// _CO2Porosity backs PorositySample. Check the getter before renaming a field.
        /// </summary>
        private double _MicroscopicDisplacementEfficiency;
        private double _CO2Porosity;
        private double _CO2Density;
        private double _StorageEfficiencySample;
        private double _HorizontalDisplacementEfficiency;
        private double _VerticalDisplacementEfficiency;
        private double _Accessibility;
        private double _VolumetricAndDisplacementEfficiencySample;
        private double _Gravity;
        private double _FinalAverageResidualOilSaturation;
        private double _InitialOilSaturation;
        private double _FinalCO2SaturationSample;
        private double _FinalOilCO2Concentration;
        private double _FinalBrineCO2Concentration;
        private double _OilSwellingFactor;
        private double _IncrementalOilRecoveryEfficiency;
        private double _WaterCompressibilitySample;
        private double _BulkRockCompressibilitySample;
        private double _InitialReservoirPressureSample;
        private double _FinalReservoirPressureSample;
        private double _OriginalGasCompressibilityFactorSample;
        private double _CO2CompressibilityFactorSample;
        private double _FinalGasSaturationSample;
        /// <summary>
        /// From here down the fields hold values written by Calculate rather than sampled inputs.
        /// The exception is PoreCompressibility, which only the confined saline branch writes.
        /// </summary>
        private double _CO2StorageYield;
        private double _StorageEfficiency;
        private double _VolumetricAndDisplacementEfficiency;
        private double _FinalWaterSaturation;
        private double _FinalOilSaturation;
        private double _CO2TrappedInPores;
        private double _CO2DissolvedInOil;
        private double _CO2DissolvedInBrine;
        private double _TotalTrappedAndDissolvedCO2;
        private double _PoreCompressibility;

        /// <summary>
        /// Outputs are written through their property setters, so every intermediate value is
        /// readable afterwards. The efficiency block must run before the per-method branches,
        /// because the gas and oil branches read VolumetricAndDisplacementEfficiency and the brine
        /// branches read StorageEfficiency. A branch reads only values computed earlier in the same
        /// call or left over from a previous call.
        /// </summary>
        public void Calculate()
        {
            // Returning here leaves every derived property, including CO2StorageYield, at whatever
            // the last calculation produced.
            if (this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.None) { return; }

            // Any rock-volume unit not matched below keeps a factor of 1.0, so the yield is left
            // unscaled.
            double UnitsMultiplier = 1.0;
            // Having no active prospect throws.
            var ProspectUnits = App.Current.Prospects.Active.Config.ProspectUnits.RockVolumeUnits;
            // One acre-foot is 1233.48 cubic metres, and the thousands-of-acre-feet factor is that
            // value times 1000. The metric cases are plain powers of ten. For example, a yield of
            // 0.1 per cubic metre becomes about 123.3 per acre-foot.
            if (ProspectUnits == ProspectUnitsTypes.RockVolumeUnits.AcreFeet) { UnitsMultiplier = 1233.4818553199934; }
            if (ProspectUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet) { UnitsMultiplier = 1233481.8553199933; }
            if (ProspectUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres) { UnitsMultiplier = 1000; }
            if (ProspectUnits == ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres) { UnitsMultiplier = 1000000; }
            if (ProspectUnits == ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres) { UnitsMultiplier = 1000000000; }

            // For the two brine settings, StorageEfficiency comes from the chosen
            // StorageEfficiencyMethod. If the method matches none of the three cases,
            // StorageEfficiency keeps its previous value.
            if ((this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.BrineFilledTrap) || (this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.SalineAquiferOpenSystem))
            {
                if (this.StorageEfficiencyMethod == StorageEfficiencyType.oneParameter) { this.StorageEfficiency = this.StorageEfficiencySample; }
                // The two-parameter path also stores VolumetricAndDisplacementEfficiency. It then
                // multiplies that value by the microscopic sample, for example 0.4 × 0.5 = 0.2.
                if (this.StorageEfficiencyMethod == StorageEfficiencyType.twoParameters) 
                { this.VolumetricAndDisplacementEfficiency = this.VolumetricAndDisplacementEfficiencySample;
                    this.StorageEfficiency = _VolumetricAndDisplacementEfficiency * this.MicroscopicDisplacementEfficiencySample; }
                // The four-parameter path multiplies vertical, horizontal, accessibility and
                // microscopic samples directly. For example, 0.8 × 0.7 × 0.9 × 0.5 = 0.252.
                // VolumetricAndDisplacementEfficiency is not updated here.
                if (this.StorageEfficiencyMethod == StorageEfficiencyType.fourParameters) 
                {this.StorageEfficiency = this.VerticalDisplacementEfficiencySample * this.HorizontalDisplacementEfficiencySample * this.AccessibilitySample * this.MicroscopicDisplacementEfficiencySample; }
            }
            // For the gas and oil settings, VolumetricAndDisplacementEfficiency is set from a
            // single sample or from the product of three samples. For example, 0.8 × 0.7 × 0.9 =
            // 0.504. Any other method value leaves the previous figure in place.
            if ((this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.DepletedOilReservoirResidualOilZone) || this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.CO2EnhancedOilRecovery || this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.DepletedGasReservoirResidualGasZone)
            {
                if (this.VolumetricAndDisplacementEfficiencyMethod == VolumetricAndDisplacementEfficiencyType.oneParameter) { this.VolumetricAndDisplacementEfficiency = this.VolumetricAndDisplacementEfficiencySample; }
                if (this.VolumetricAndDisplacementEfficiencyMethod == VolumetricAndDisplacementEfficiencyType.threeParameters)
                { this.VolumetricAndDisplacementEfficiency = this.VerticalDisplacementEfficiencySample * this.HorizontalDisplacementEfficiencySample * this.AccessibilitySample; }
            }

            // The same sample is used at two scales. The brine and confined saline branches use
            // the value divided by 1000, while the gas and oil branches use the raw value and
            // divide their whole sum by 1000 instead. As a result, every branch applies the
            // density at the same scale.
            var CO2Density_kg_m3 = this.CO2DensitySample;
            var CO2Density_g_cm3 = this.CO2DensitySample / 1000;
            
            // Saline Aquifer Open System
            if ((this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.SalineAquiferOpenSystem))
            {
                // Example: porosity 0.2, density 700 giving 0.7, and efficiency 0.1 give 0.2 × 0.7
                // × 0.1 = 0.014 before the unit factor.
                this.CO2StorageYield = this.PorositySample * CO2Density_g_cm3 * this.StorageEfficiency * UnitsMultiplier;
            }

            // Brine-Filled Trap
            else if ((this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.BrineFilledTrap))
            {
                // Uses the same formula as the open saline branch. Only the efficiency choice
                // upstream distinguishes the two settings.
                this.CO2StorageYield = this.PorositySample * CO2Density_g_cm3 * this.StorageEfficiency * UnitsMultiplier;
            }

            // Depleted Gas Reservoir/ Residual Gas Zone
            else if ((this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.DepletedGasReservoirResidualGasZone))
            {
                // Overwrites any StorageEfficiency from an earlier call with a gas-specific value.
                // The compressibility-factor ratio and the final-to-initial pressure ratio scale
                // it. Example: 0.5 × (0.9 / 0.45) × (10 / 20) = 0.5. A zero CO₂ compressibility
                // factor or a zero initial pressure divides by zero and yields infinity or NaN.
                this.StorageEfficiency = this.VolumetricAndDisplacementEfficiency * (this.OriginalGasCompressibilityFactorSample / this.CO2CompressibilityFactorSample) * (this.FinalReservoirPressureSample / this.InitialReservoirPressureSample);
                // Water takes whatever pore space CO₂ and gas do not fill. Example: 1 − 0.4 − 0.1
                // = 0.5. There is no clamping, so saturations summing above 1 give a negative
                // value.
                this.FinalWaterSaturation = 1.0 - this.FinalCO2SaturationSample - this.FinalGasSaturationSample;
                // Unlike the oil branches, this reads CO2DensitySample directly, but it is the
                // same raw value as CO2Density_kg_m3.
                this.CO2TrappedInPores = this.FinalCO2SaturationSample * this.CO2DensitySample;
                this.CO2DissolvedInBrine = this.FinalWaterSaturation * this.FinalBrineCO2ConcentrationSample;
                // Example: porosity 0.2, efficiency 0.5, trapped 0.4 × 700 = 280 and dissolved 0.5
                // × 20 = 10 give 0.2 × 0.5 × 290 / 1000 = 0.029 before the unit factor.
                this.CO2StorageYield = this.PorositySample * this.StorageEfficiency * (this.CO2TrappedInPores + this.CO2DissolvedInBrine) / 1000;
                this.CO2StorageYield *= UnitsMultiplier; // multiply answer by proper units multiplier
            }

            // Depleted Oil Reservoir / Residual Oil Zone
            else if ((this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.DepletedOilReservoirResidualOilZone))
            {
                // Residual oil grows by the swelling factor. Example: 0.3 × 1.1 = 0.33.
                this.FinalOilSaturation = this.InitialOilSaturationSample * this.OilSwellingFactorSample;
                // Example: with oil at 0.33 and CO₂ at 0.4, water is 0.27. There is no clamping if
                // oil and CO₂ together exceed 1.
                this.FinalWaterSaturation = 1.0 - this.FinalOilSaturation - this.FinalCO2SaturationSample;
                this.CO2TrappedInPores = this.FinalCO2SaturationSample * CO2Density_kg_m3;
                this.CO2DissolvedInOil = this.FinalOilSaturation * this.FinalOilCO2ConcentrationSample;
                this.CO2DissolvedInBrine = this.FinalWaterSaturation * this.FinalBrineCO2ConcentrationSample;
                // The total is stored for display, but the next line adds the three terms again
                // rather than reading this property.
                this.TotalTrappedAndDissolvedCO2 = this.CO2TrappedInPores + this.CO2DissolvedInOil + this.CO2DissolvedInBrine;
                // The oil branches use VolumetricAndDisplacementEfficiency rather than
                // StorageEfficiency. Changing which efficiency the upstream block sets therefore
                // changes these results.
                this.CO2StorageYield = this.PorositySample * this.VolumetricAndDisplacementEfficiency * (this.CO2TrappedInPores + this.CO2DissolvedInOil + this.CO2DissolvedInBrine) / 1000;
                this.CO2StorageYield *= UnitsMultiplier; // multiply answer by proper units multiplier
            }

            // CO₂ Enhanced Oil Recovery
            else if ((this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.CO2EnhancedOilRecovery))
            {
                // Residual oil is further reduced by the incremental recovery fraction. Example:
                // 0.3 × 1.1 × (1 − 0.2) = 0.264. A fraction of 1 removes oil entirely, leaving the
                // pore space to water and CO₂.
                this.FinalOilSaturation = this.InitialOilSaturationSample * this.OilSwellingFactorSample * (1 - this.IncrementalOilRecoveryEfficiencySample);
                this.FinalWaterSaturation = 1.0 - this.FinalOilSaturation - this.FinalCO2SaturationSample;
                this.CO2TrappedInPores = this.FinalCO2SaturationSample * CO2Density_kg_m3;
                this.CO2DissolvedInOil = this.FinalOilSaturation * this.FinalOilCO2ConcentrationSample;
                this.CO2DissolvedInBrine = this.FinalWaterSaturation * this.FinalBrineCO2ConcentrationSample;
                this.TotalTrappedAndDissolvedCO2 = this.CO2TrappedInPores + this.CO2DissolvedInOil + this.CO2DissolvedInBrine;
                this.CO2StorageYield = this.PorositySample * this.VolumetricAndDisplacementEfficiency * (this.CO2TrappedInPores + this.CO2DissolvedInOil + this.CO2DissolvedInBrine) / 1000;
                this.CO2StorageYield *= UnitsMultiplier; // multiply answer by proper units multiplier
            }

            // Unmineable Coal Seams with CBM
            else if ((this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.UnmineableCoalSeamsWithCBM))
            {
                // This setting always yields zero. The other derived properties keep their earlier
                // values.
                this.CO2StorageYield = 0.0;
            }

            // Saline Aquifer Closed System
            else if ((this.CO2_Method == ProductTypes.CO2InjectionStorageMethod.SalineAquiferClosedSystem))
            {
                // These fixed powers of ten are applied to the compressibility sum and the
                // pressure difference respectively.
                double PressureMultiplier = System.Math.Pow(10, -10);
                double PressureMultiplier2 = System.Math.Pow(10, 6);
                // Divides by porosity, so zero porosity makes PoreCompressibility infinite. The
                // final yield then becomes 0 × infinity, which is NaN.
                this.PoreCompressibility = this.BulkRockCompressibilitySample / this.PorositySample;
                double CO2Compressibility = (this.WaterCompressibilitySample + this.PoreCompressibility) * PressureMultiplier;
                // A final pressure below the initial one gives a negative difference and so a
                // negative yield.
                double PressureDifference = (this.FinalReservoirPressureSample - this.InitialReservoirPressureSample) * PressureMultiplier2;
                // Example: porosity 0.2, density 0.7, compressibilities 4 + 5 = 9 giving 9e-10,
                // and pressures 30 − 20 = 10 giving 1e7. The result is 0.2 × 0.7 × 9e-10 × 1e7 =
                // 0.00126 before the unit factor.
                this.CO2StorageYield = this.PorositySample * CO2Density_g_cm3 * CO2Compressibility * PressureDifference;
                this.CO2StorageYield *= UnitsMultiplier; // multiply answer by proper units multiplier
            }
        }

        /// <summary>
        /// Kept out of JSON, so a deserialized instance has no parent until one is assigned.
        /// </summary>
        [JsonIgnore]
        public YieldModel YieldParent { get; set; }

        /// <summary>
        /// StringEnumConverter stores the enum member name rather than its number. Renaming a
        /// member therefore breaks reading JSON written with the old name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ProductTypes.CO2InjectionStorageMethod CO2_Method
        {
            get { return _CO2_Method; }
            set { this.RaiseAndSetIfChanged(ref _CO2_Method, value, nameof(CO2_Method)); }
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public StorageEfficiencyType StorageEfficiencyMethod
        {
            get { return _StorageEfficiencyMethod; }
            set { this.RaiseAndSetIfChanged(ref _StorageEfficiencyMethod, value, nameof(StorageEfficiencyMethod)); }
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public VolumetricAndDisplacementEfficiencyType VolumetricAndDisplacementEfficiencyMethod
        {
            get { return _VolumetricAndDisplacementEfficiencyMethod; }
            set { this.RaiseAndSetIfChanged(ref _VolumetricAndDisplacementEfficiencyMethod, value, nameof(VolumetricAndDisplacementEfficiencyMethod)); }
        }

        /// <summary>
        /// Display label for the selected setting. An enum value without a case returns
        /// "Undefined".
        /// </summary>
        public string CO2_Method_String
        {
            get
            {
                switch (_CO2_Method)
                {
                    case ProductTypes.CO2InjectionStorageMethod.None: return "None";
                    case ProductTypes.CO2InjectionStorageMethod.UnmineableCoalSeamsWithCBM: return "Unmineable Coal Seams With CBM";
                    case ProductTypes.CO2InjectionStorageMethod.SalineAquiferOpenSystem: return "Saline Aquifer, Unconfined";
                    case ProductTypes.CO2InjectionStorageMethod.SalineAquiferClosedSystem: return "Saline Aquifer, Confined";
                    case ProductTypes.CO2InjectionStorageMethod.DepletedGasReservoirResidualGasZone: return "Depleted Gas Reservoir / Residual Gas Zone";
                    case ProductTypes.CO2InjectionStorageMethod.DepletedOilReservoirResidualOilZone: return "Depleted Oil Reservoir / Residual Oil Zone";
                    case ProductTypes.CO2InjectionStorageMethod.CO2EnhancedOilRecovery: return "CO₂ Enhanced Oil Recovery";
                    case ProductTypes.CO2InjectionStorageMethod.BrineFilledTrap: return "Brine-Filled Trap";
                    case ProductTypes.CO2InjectionStorageMethod.NaturalGasInjection: return "Natural Gas Injection";
                    default: return "Undefined";
                }
            }
        }

        /// <summary>
        /// Returns LaTeX source; the doubled backslashes in the C# literals become single
        /// backslashes. In the string, \\ breaks a line and \; adds spacing. Coal seams and natural
        /// gas injection return an empty string, while unlisted values return "Undefined".
        /// </summary>
        public string CO2_Method_Equation_LaTeX
        {
            get
            {
                switch (_CO2_Method)
                {
                    case ProductTypes.CO2InjectionStorageMethod.None:
                        return "None";
                    case ProductTypes.CO2InjectionStorageMethod.UnmineableCoalSeamsWithCBM:
                        return "";
                    case ProductTypes.CO2InjectionStorageMethod.SalineAquiferOpenSystem:
                        return "CO_{2}\\; Storage Yield  = \\phi\\times E_{S} \\times \\rho_{CO_{2}f} \\; where \\\\ \\;\\;\\;\\;\\;\\;\\;\\; E_{S}=E_{V}\\times E_{d} \\\\ \\;\\;\\;\\;\\;\\;\\;\\; E_{V}=E_{v}\\times E_{h} \\times E_{a} \\\\ \\;\\;\\;\\;\\;\\;\\;\\; E_{d}=S_{CO_{2}f}";
                    case ProductTypes.CO2InjectionStorageMethod.SalineAquiferClosedSystem:
                        return "CO_{2}\\; Storage Yield  = \\phi \\times \\rho_{CO_{2}} \\times (C_{w} + C_{\\phi}) \\times (P_{CO_{2}f} - P_{CO_{2}i})\\; where \\\\ \\;\\;\\;\\;\\;\\;\\;\\; C_{\\phi}=\\frac{C_{B}}{\\phi}";
                    case ProductTypes.CO2InjectionStorageMethod.DepletedGasReservoirResidualGasZone:
                        return "CO_{2}\\; Storage\\; Yield=\\phi \\times E_{Vg} \\times [(S_{CO_{2}f} \\times \\rho_{CO_{2}f}) + (S_{wf} \\times R_{CWf})]\\; where \\\\ \\;\\;\\;\\;\\;\\;\\;\\; E_{Vg} = E_{v} \\times E_{h} \\times E_{a} \\times \\frac{Z_{gas_or}}{Z_{CO_{2}f}} \\times \\frac{P_{f}}{P_{or}}  \\\\ \\;\\;\\;\\;\\;\\;\\;\\;  S_{wf}=(1-S_{gf}-S_{CO_{2}f})";
                    case ProductTypes.CO2InjectionStorageMethod.DepletedOilReservoirResidualOilZone:
                        return "CO_{2}\\; Storage\\; Yield=\\phi \\times E_{V} \\times [(S_{CO_{2}f} \\times \\rho_{CO_{2}f}) + (S_{of} \\times R_{Cof}) + (S_{wf}\\times R_{Cwf})]\\; where \\\\ \\;\\;\\;\\;\\;\\;\\;\\; E_{V} = E_{v} \\times E_{h} \\times E_{a} \\\\ \\;\\;\\;\\;\\;\\;\\;\\; S_{of}=(S_{oi} \\times SF)\\\\ \\;\\;\\;\\;\\;\\;\\;\\; S_{wf}=(1-S_{of}-S_{CO_{2}f})";
                    case ProductTypes.CO2InjectionStorageMethod.CO2EnhancedOilRecovery:
                        return "CO_{2} \\; Storage\\; Yield=\\phi \\times E_{V} \\times [(S_{CO_{2}f} \\times \\rho_{CO_{2}f}) + (S_{of} \\times R_{Cof}) + (S_{wf}\\times R_{Cwf})] \\; where \\\\ \\;\\;\\;\\;\\;\\;\\;\\; E_{V} = E_{v} \\times E_{h} \\times E_{a} \\\\ \\;\\;\\;\\;\\;\\;\\;\\; S_{of}=(S_{oi} \\times SF) \\times (1 - \\Delta RE)\\\\ \\;\\;\\;\\;\\;\\;\\;\\; S_{wf}=(1-S_{of}-S_{CO_{2}f}) \\\\ \\\\ Oil\\; Yield= \\phi \\times S_{oi} \\; \\div FVF \\times \\Delta RE";
                    case ProductTypes.CO2InjectionStorageMethod.BrineFilledTrap:
                        return "CO_{2}\\; Storage Yield = \\phi\\times E_{S} \\times \\rho_{CO_{2}f} \\; where \\\\ \\;\\;\\;\\;\\;\\;\\;\\; E_{S}=E_{V}\\times E_{d} \\\\ \\;\\;\\;\\;\\;\\;\\;\\; E_{V}=E_{v}\\times E_{h} \\times E_{a} \\\\ \\;\\;\\;\\;\\;\\;\\;\\; E_{d}=S_{CO_{2}f}";
                    case ProductTypes.CO2InjectionStorageMethod.NaturalGasInjection:
                        return "";
                    default:
                        return "Undefined";
                }
            }
        }

        /// <summary>
        /// The Sample properties are the inputs Calculate reads. Setters only store the value
        /// through RaiseAndSetIfChanged and do not trigger a recalculation.
        /// </summary>
        public double MicroscopicDisplacementEfficiencySample
        {
            get { return _MicroscopicDisplacementEfficiency; }
            set { this.RaiseAndSetIfChanged(ref _MicroscopicDisplacementEfficiency, value, nameof(MicroscopicDisplacementEfficiencySample)); }
        }

        /// <summary>
        /// Backed by _CO2Porosity. Every branch multiplies by it, and the confined saline branch
        /// also divides by it.
        /// </summary>
        public double PorositySample
        {
            get { return _CO2Porosity; }
            set { this.RaiseAndSetIfChanged(ref _CO2Porosity, value, nameof(PorositySample)); }
        }

        /// <summary>
        /// Used raw as kg/m³ by the gas and oil branches and divided by 1000 by the brine and
        /// confined branches.
        /// </summary>
        public double CO2DensitySample
        {
            get { return _CO2Density; }
            set { this.RaiseAndSetIfChanged(ref _CO2Density, value, nameof(CO2DensitySample)); }
        }

        /// <summary>
        /// Read only by the brine branches under the one-parameter storage method.
        /// </summary>
        public double StorageEfficiencySample
        {
            get { return _StorageEfficiencySample; }
            set { this.RaiseAndSetIfChanged(ref _StorageEfficiencySample, value, nameof(StorageEfficiencySample)); }
        }

        public double HorizontalDisplacementEfficiencySample
        {
            get { return _HorizontalDisplacementEfficiency; }
            set { this.RaiseAndSetIfChanged(ref _HorizontalDisplacementEfficiency, value, nameof(HorizontalDisplacementEfficiencySample)); }
        }

        public double VerticalDisplacementEfficiencySample
        {
            get { return _VerticalDisplacementEfficiency; }
            set { this.RaiseAndSetIfChanged(ref _VerticalDisplacementEfficiency, value, nameof(VerticalDisplacementEfficiencySample)); }
        }

        public double AccessibilitySample
        {
            get { return _Accessibility; }
            set { this.RaiseAndSetIfChanged(ref _Accessibility, value, nameof(AccessibilitySample)); }
        }

        /// <summary>
        /// Copied into VolumetricAndDisplacementEfficiency under the one-parameter path of either
        /// method selector.
        /// </summary>
        public double VolumetricAndDisplacementEfficiencySample
        {
            get { return _VolumetricAndDisplacementEfficiencySample; }
            set { this.RaiseAndSetIfChanged(ref _VolumetricAndDisplacementEfficiencySample, value, nameof(VolumetricAndDisplacementEfficiencySample)); }
        }

        public double GravitySample
        {
            get { return _Gravity; }
            set { this.RaiseAndSetIfChanged(ref _Gravity, value, nameof(GravitySample)); }
        }

        public double FinalAverageResidualOilSaturationSample
        {
            get { return _FinalAverageResidualOilSaturation; }
            set { this.RaiseAndSetIfChanged(ref _FinalAverageResidualOilSaturation, value, nameof(FinalAverageResidualOilSaturationSample)); }
        }

        public double InitialOilSaturationSample
        {
            get { return _InitialOilSaturation; }
            set { this.RaiseAndSetIfChanged(ref _InitialOilSaturation, value, nameof(InitialOilSaturationSample)); }
        }

        /// <summary>
        /// Shared by the gas, oil and enhanced-recovery branches, both as a direct CO₂ term and in
        /// the water saturation balance.
        /// </summary>
        public double FinalCO2SaturationSample
        {
            get { return _FinalCO2SaturationSample; }
            set { this.RaiseAndSetIfChanged(ref _FinalCO2SaturationSample, value, nameof(FinalCO2SaturationSample)); }
        }

        public double FinalOilCO2ConcentrationSample
        {
            get { return _FinalOilCO2Concentration; }
            set { this.RaiseAndSetIfChanged(ref _FinalOilCO2Concentration, value, nameof(FinalOilCO2ConcentrationSample)); }
        }

        /// <summary>
        /// Multiplied by the derived water saturation in the gas and oil branches.
        /// </summary>
        public double FinalBrineCO2ConcentrationSample
        {
            get { return _FinalBrineCO2Concentration; }
            set { this.RaiseAndSetIfChanged(ref _FinalBrineCO2Concentration, value, nameof(FinalBrineCO2ConcentrationSample)); }
        }

        public double OilSwellingFactorSample
        {
            get { return _OilSwellingFactor; }
            set { this.RaiseAndSetIfChanged(ref _OilSwellingFactor, value, nameof(OilSwellingFactorSample)); }
        }

        public double IncrementalOilRecoveryEfficiencySample
        {
            get { return _IncrementalOilRecoveryEfficiency; }
            set { this.RaiseAndSetIfChanged(ref _IncrementalOilRecoveryEfficiency, value, nameof(IncrementalOilRecoveryEfficiencySample)); }
        }

        public double WaterCompressibilitySample
        {
            get { return _WaterCompressibilitySample; }
            set { this.RaiseAndSetIfChanged(ref _WaterCompressibilitySample, value, nameof(WaterCompressibilitySample)); }
        }

        public double BulkRockCompressibilitySample
        {
            get { return _BulkRockCompressibilitySample; }
            set { this.RaiseAndSetIfChanged(ref _BulkRockCompressibilitySample, value, nameof(BulkRockCompressibilitySample)); }
        }

        /// <summary>
        /// In the gas branch it is the denominator of the pressure ratio. In the confined saline
        /// branch it is subtracted from the final pressure.
        /// </summary>
        public double InitialReservoirPressureSample
        {
            get { return _InitialReservoirPressureSample; }
            set { this.RaiseAndSetIfChanged(ref _InitialReservoirPressureSample, value, nameof(InitialReservoirPressureSample)); }
        }

        public double FinalReservoirPressureSample
        {
            get { return _FinalReservoirPressureSample; }
            set { this.RaiseAndSetIfChanged(ref _FinalReservoirPressureSample, value, nameof(FinalReservoirPressureSample)); }
        }

        /// <summary>
        /// Numerator of the compressibility-factor ratio in the gas branch.
        /// CO2CompressibilityFactorSample is the denominator.
        /// </summary>
        public double OriginalGasCompressibilityFactorSample
        {
            get { return _OriginalGasCompressibilityFactorSample; }
            set { this.RaiseAndSetIfChanged(ref _OriginalGasCompressibilityFactorSample, value, nameof(OriginalGasCompressibilityFactorSample)); }
        }

        public double CO2CompressibilityFactorSample
        {
            get { return _CO2CompressibilityFactorSample; }
            set { this.RaiseAndSetIfChanged(ref _CO2CompressibilityFactorSample, value, nameof(CO2CompressibilityFactorSample)); }
        }

        public double FinalGasSaturationSample
        {
            get { return _FinalGasSaturationSample; }
            set { this.RaiseAndSetIfChanged(ref _FinalGasSaturationSample, value, nameof(FinalGasSaturationSample)); }
        }

        /// <summary>
        /// The main result, already multiplied by the unit factor. Any setting that matches no
        /// branch, such as natural gas injection, leaves it unchanged.
        /// </summary>
        public double CO2StorageYield
        {
            get { return _CO2StorageYield; }
            set { this.RaiseAndSetIfChanged(ref _CO2StorageYield, value, nameof(CO2StorageYield)); }
        }

        /// <summary>
        /// Set by the brine efficiency block or recomputed by the gas branch. The oil branches
        /// neither set nor read it.
        /// </summary>
        public double StorageEfficiency
        {
            get { return _StorageEfficiency; }
            set { this.RaiseAndSetIfChanged(ref _StorageEfficiency, value, nameof(StorageEfficiency)); }
        }

        public double VolumetricAndDisplacementEfficiency
        {
            get { return _VolumetricAndDisplacementEfficiency; }
            set { this.RaiseAndSetIfChanged(ref _VolumetricAndDisplacementEfficiency, value, nameof(VolumetricAndDisplacementEfficiency)); }
        }

        /// <summary>
        /// Derived by subtraction from one in the gas and oil branches.
        /// </summary>
        public double FinalWaterSaturation
        {
            get { return _FinalWaterSaturation; }
            set { this.RaiseAndSetIfChanged(ref _FinalWaterSaturation, value, nameof(FinalWaterSaturation)); }
        }

        public double FinalOilSaturation
        {
            get { return _FinalOilSaturation; }
            set { this.RaiseAndSetIfChanged(ref _FinalOilSaturation, value, nameof(FinalOilSaturation)); }
        }

        public double CO2TrappedInPores
        {
            get { return _CO2TrappedInPores; }
            set { this.RaiseAndSetIfChanged(ref _CO2TrappedInPores, value, nameof(CO2TrappedInPores)); }
        }

        public double CO2DissolvedInOil
        {
            get { return _CO2DissolvedInOil; }
            set { this.RaiseAndSetIfChanged(ref _CO2DissolvedInOil, value, nameof(CO2DissolvedInOil)); }
        }

        public double CO2DissolvedInBrine
        {
            get { return _CO2DissolvedInBrine; }
            set { this.RaiseAndSetIfChanged(ref _CO2DissolvedInBrine, value, nameof(CO2DissolvedInBrine)); }
        }

        /// <summary>
        /// Written only by the depleted-oil and enhanced-recovery branches.
        /// </summary>
        public double TotalTrappedAndDissolvedCO2
        {
            get { return _TotalTrappedAndDissolvedCO2; }
            set { this.RaiseAndSetIfChanged(ref _TotalTrappedAndDissolvedCO2, value, nameof(TotalTrappedAndDissolvedCO2)); }
        }

        /// <summary>
        /// Written only by the confined saline branch, as bulk compressibility divided by porosity.
        /// </summary>
        public double PoreCompressibility
        {
            get { return _PoreCompressibility; }
            set { this.RaiseAndSetIfChanged(ref _PoreCompressibility, value, nameof(PoreCompressibility)); }
        }

        /// <summary>
        /// Copies every backing value, inputs and derived results alike, without running Calculate,
        /// so the copy shows the same yield as the source. YieldParent is assigned directly rather
        /// than duplicated through its own Copy. Each setter stores only its own field, so the
        /// order of assignments does not matter.
        /// </summary>
        public CO2Yield Copy()
        {
            return new CO2Yield()
            {
                YieldParent = this.YieldParent,
                CO2_Method = this.CO2_Method,
                StorageEfficiencyMethod = this.StorageEfficiencyMethod,
                VolumetricAndDisplacementEfficiencyMethod = this.VolumetricAndDisplacementEfficiencyMethod,
                MicroscopicDisplacementEfficiencySample = this.MicroscopicDisplacementEfficiencySample,
                PorositySample = this.PorositySample,
                CO2DensitySample = this.CO2DensitySample,
                StorageEfficiencySample = this.StorageEfficiencySample,
                VolumetricAndDisplacementEfficiencySample = this.VolumetricAndDisplacementEfficiencySample,
                VerticalDisplacementEfficiencySample = this.VerticalDisplacementEfficiencySample,
                HorizontalDisplacementEfficiencySample = this.HorizontalDisplacementEfficiencySample,
                AccessibilitySample = this.AccessibilitySample,
                GravitySample = this.GravitySample,
                IncrementalOilRecoveryEfficiencySample = this.IncrementalOilRecoveryEfficiencySample,
                OilSwellingFactorSample = this.OilSwellingFactorSample,
                FinalBrineCO2ConcentrationSample = this.FinalBrineCO2ConcentrationSample,
                FinalOilCO2ConcentrationSample = this.FinalOilCO2ConcentrationSample,
                InitialOilSaturationSample = this.InitialOilSaturationSample,
                FinalAverageResidualOilSaturationSample = this.FinalAverageResidualOilSaturationSample,
                FinalCO2SaturationSample = this.FinalCO2SaturationSample,
                BulkRockCompressibilitySample = this.BulkRockCompressibilitySample,
                WaterCompressibilitySample = this.WaterCompressibilitySample,
                InitialReservoirPressureSample = this.InitialReservoirPressureSample,
                FinalReservoirPressureSample = this.FinalReservoirPressureSample,
                PoreCompressibility = this.PoreCompressibility,
                CO2CompressibilityFactorSample = this.CO2CompressibilityFactorSample,
                OriginalGasCompressibilityFactorSample = this.OriginalGasCompressibilityFactorSample,
                FinalGasSaturationSample = this.FinalGasSaturationSample,
                StorageEfficiency = this.StorageEfficiency,
                VolumetricAndDisplacementEfficiency = this.VolumetricAndDisplacementEfficiency,
                FinalWaterSaturation = this.FinalWaterSaturation,
                FinalOilSaturation = this.FinalOilSaturation,
                CO2TrappedInPores = this.CO2TrappedInPores,
                CO2DissolvedInOil = this.CO2DissolvedInOil,
                CO2DissolvedInBrine = this.CO2DissolvedInBrine,
                TotalTrappedAndDissolvedCO2 = this.TotalTrappedAndDissolvedCO2,
                CO2StorageYield = this.CO2StorageYield
            };
        }

        #region Constructors

        /// <summary>
        /// The parameterless constructor is what the object initializer in Copy calls.
        /// </summary>
        public CO2Yield()
        {
        }

        #endregion
    }
}
