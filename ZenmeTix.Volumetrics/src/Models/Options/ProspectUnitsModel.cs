/*
 * Keeps the units chosen for a prospect as observable properties and turns those choices into
 * numeric conversion factors and display labels. The properties are area, depth and thickness,
 * rock volume, yield, liquid, gas, CO2 mass and CO2 density. Each setter passes through
 * MutateAndNotify with RaisePropertyChanged and the property's name, so bound listeners are told
 * when a unit changes. Every factor method and label getter reads the current unit fields when it
 * is called, so results follow the latest settings and nothing is cached. GetEurConversionFactor
 * multiplies two private lookup tables: one for rock volume to yield, and one for calculation
 * volume to the chosen resource unit. Copy and Default each build a fresh instance, and the label
 * getters return an empty string for any enum value they do not list.
 */
using System;
using System.ComponentModel;
using ZenmeTix.Utility;
using ZenmeTix.Extensions;

namespace ZenmeTix.Volumetrics.Models.Options
{
    /// <summary>
    /// Model for the unit selections. It raises PropertyChanged through the RaisePropertyChanged
    /// delegate and supplies Copy for ICopiesByValue.
    /// </summary>
    public class ProspectUnitsModel : INotifyPropertyChanged, ICopiesByValue<ProspectUnitsModel>
    {
        /// <summary>
        /// Starts as a new AllowedUnitsModel, so the getter returns an object even if the property
        /// is never set. Copy does not carry this value over.
        /// </summary>
        AllowedUnitsModel _AllowedUnits = new AllowedUnitsModel();
        public AllowedUnitsModel AllowedUnits
        {
            get { return _AllowedUnits; }
            // The name string passed here is the one listeners receive. It must match the property
            // name for bindings to refresh.
            set { this.MutateAndNotify(ref _AllowedUnits, value, RaisePropertyChanged, "AllowedUnits"); }
        }

        /// <summary>
        /// This field has no initializer, so it starts at the enum's default value until a setter
        /// or Default assigns it. The same applies to the other enum fields that have no
        /// initializer.
        /// </summary>
        ProspectUnitsTypes.AreaUnits _areaUnits;
        public ProspectUnitsTypes.AreaUnits AreaUnits
        {
            get { return _areaUnits; }
            set { this.MutateAndNotify(ref _areaUnits, value, RaisePropertyChanged, "AreaUnits"); }
        }

        ProspectUnitsTypes.DepthAndThicknessUnits _depthAndThicknessUnits;
        public ProspectUnitsTypes.DepthAndThicknessUnits DepthAndThicknessUnits
        {
            get { return _depthAndThicknessUnits; }
            set { this.MutateAndNotify(ref _depthAndThicknessUnits, value, RaisePropertyChanged, "DepthAndThicknessUnits"); }
        }

        ProspectUnitsTypes.RockVolumeUnits _rockVolumeUnits;
        public ProspectUnitsTypes.RockVolumeUnits RockVolumeUnits
        {
            get { return _rockVolumeUnits; }
            set { this.MutateAndNotify(ref _rockVolumeUnits, value, RaisePropertyChanged, "RockVolumeUnits"); }
        }

        ProspectUnitsTypes.YieldUnits _yieldUnits;
        public ProspectUnitsTypes.YieldUnits YieldUnits
        {
            get { return _yieldUnits; }
            set { this.MutateAndNotify(ref _yieldUnits, value, RaisePropertyChanged, "YieldUnits"); }
        }

        /// <summary>
        /// Starts as Megaton. Until it changes, ConvertCO2toGas uses a mass multiplier of 1 and
        /// CO2_Mass_Conversion_Factor returns 1,000,000.
        /// </summary>
        ProspectUnitsTypes.CO2Units _CO2Units = ProspectUnitsTypes.CO2Units.Megaton;
        public ProspectUnitsTypes.CO2Units CO2Units
        {
            get { return _CO2Units; }
            set { this.MutateAndNotify(ref _CO2Units, value, RaisePropertyChanged, "CO2Units"); }
        }


        ProspectUnitsTypes.CO2DensityUnits _CO2DensityUnits;
        public ProspectUnitsTypes.CO2DensityUnits CO2DensityUnits
        {
            get { return _CO2DensityUnits; }
            set { this.MutateAndNotify(ref _CO2DensityUnits, value, RaisePropertyChanged, "CO2DensityUnits"); }
        }


        /// <summary>
        /// Starts as MMCubicF. Default replaces it with BCubicF.
        /// </summary>
        ProspectUnitsTypes.ResourceUnits _GasUnit = ProspectUnitsTypes.ResourceUnits.MMCubicF;
        public ProspectUnitsTypes.ResourceUnits GasUnit
        {
            get { return _GasUnit; }
            set { this.MutateAndNotify(ref _GasUnit, value, RaisePropertyChanged, "GasUnit"); }
        }


        /// <summary>
        /// Starts as BCubicF, which no liquid branch of the factor methods lists, so liquid lookups
        /// fall back to 0 or NaN until this changes. Default sets it to MMBO.
        /// </summary>
        ProspectUnitsTypes.ResourceUnits _LiquidUnit = ProspectUnitsTypes.ResourceUnits.BCubicF;
        public ProspectUnitsTypes.ResourceUnits LiquidUnit
        {
            get { return _LiquidUnit; }
            set { this.MutateAndNotify(ref _LiquidUnit, value, RaisePropertyChanged, "LiquidUnit"); }
        }


        ProspectUnitsTypes.EquivalentResource _EquivalentResource;
        public ProspectUnitsTypes.EquivalentResource EquivalentResource
        {
            get { return _EquivalentResource; }
            set { this.MutateAndNotify(ref _EquivalentResource, value, RaisePropertyChanged, "EquivalentResource"); }
        }

        /// <summary>
        /// Derived, with no backing field. Oil selects LiquidUnit and every other
        /// EquivalentResource value selects GasUnit. Setting EquivalentResource, GasUnit or
        /// LiquidUnit raises only that property's own name, never this one.
        /// </summary>
        public ProspectUnitsTypes.ResourceUnits EquivalentUnit
        {
            get { return EquivalentResource == ProspectUnitsTypes.EquivalentResource.Oil ? LiquidUnit : GasUnit; }
        }

        /// <summary>
        /// Starts at 6, the same value Default assigns. Copy does not carry it over, so a copy
        /// holds 6 again.
        /// </summary>
        private double _DefaultGasConversionFactor = 6;
        public double DefaultGasConversionFactor
        {
            get { return _DefaultGasConversionFactor; }
            set { this.MutateAndNotify(ref _DefaultGasConversionFactor, value, RaisePropertyChanged, "DefaultGasConversionFactor"); }
        }


        /// <summary>
        /// False by default. Copy does not carry it over.
        /// </summary>
        bool _IsGasConversionFactorLocked;
        public bool IsGasConversionFactorLocked
        {
            get { return this._IsGasConversionFactorLocked; }
            set { this.MutateAndNotify(ref this._IsGasConversionFactorLocked, value, RaisePropertyChanged, "IsGasConversionFactorLocked"); }
        }

        /// <summary>
        /// False by default. Copy does not carry this flag over either.
        /// </summary>
        bool _IsProspectUnitsLocked;
        public bool IsProspectUnitsLocked
        {
            get { return this._IsProspectUnitsLocked; }
            set { this.MutateAndNotify(ref this._IsProspectUnitsLocked, value, RaisePropertyChanged, "IsProspectUnitsLocked"); }
        }
		
        /// <summary>
        /// Returns the multiplier for the prefix of the current liquid or gas unit, chosen by the
        /// product's FluidType. For example, a gas product with BCubicF gives 1,000,000, and a
        /// liquid product with MCubicMetres gives 1,000. A null product throws when FluidType is
        /// read.
        /// </summary>
        public double GetResourceMagnitudeFactor(Product product)
        {
            // Starts at 0, so a unit that matches none of the branches below returns 0. The ifs
            // are not chained with else, but a unit equals at most one value, so at most one
            // branch assigns.
            double result = 0;

            // Liquid branch: MBO and MCubicMetres give 1,000, while MMBO and MMCubicMetres give
            // 1,000,000. BCubicMetres and the gas units are not listed, so they leave 0.
            if (product.FluidType == ProductFluidType.Liquid)
            {
                if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO)
                {
                    result = 1000.0;
                }
                if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO)
                {
                    result = 1000000.0;
                }

                if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                {
                    result = 1000.0;
                }
                if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres)
                {
                    result = 1000000.0;
                }
            }
            else if (product.FluidType == ProductFluidType.Gas)
            {
                // Gas branch: MMCubicF and MCubicMetres give 1,000, BCubicF and MMCubicMetres give
                // 1,000,000, and BCubicMetres gives 1,000,000,000.
                if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicF)
                {
                    result = 1000.0;
                }
                if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicF)
                {
                    result = 1000000.0;
                }
                if (GasUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                {
                    result = 1000.0;
                }
                if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres)
                {
                    result = 1000000.0;
                }
                if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres)
                {
                    result = 1000000000.0;
                }
            }
            else
                return 0.0;

            return result;
        }

        
        /// <summary>
        /// Returns the product of the rock-volume-to-yield factor and the
        /// calculation-to-user-volume factor for the given resource. With Default's units and Oil,
        /// this traces as 1 × 1,000,000 = 1,000,000. If either lookup yields NaN, the result is
        /// NaN, because nothing here checks for it.
        /// </summary>
        public double GetEurConversionFactor(ProspectUnitsTypes.EquivalentResource equivalentResource)
        {
            double conversionFactor = rockVolumeToYieldVolumeUnitsConversion() * calculationVolumeUnitsToUserLandVolumeUnits(equivalentResource);
                          
            return conversionFactor;
        }


        #region HELPERS

        /// <summary>
        /// Looks up a factor for each pair of YieldUnits and RockVolumeUnits. Within one yield
        /// family, each step up in the rock-volume prefix divides the factor by 1,000; for hectares
        /// the metric values run 10, 0.01, 0.00001. The kilometre-squared values are ten times the
        /// hectare ones, for example 81.07… against 8.107… for AcreFeet.
        /// </summary>
        private double rockVolumeToYieldVolumeUnitsConversion()
        {
            if (YieldUnits == ProspectUnitsTypes.YieldUnits.BblMCF_AcreFeet)
            {
                if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.AcreFeet)
                    return 1;
                else if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet)
                    return 0.001;
                else if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres)
                    return 1.2334890095142461;
                else if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres)
                    return 0.001233489009514246;
                else if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres)
                    return 1.2334890095142462e-06;
            }
            else if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare)
            {
                // The BillionsOfCubicMetres case in this block is written as 0.001 × 0.01, which
                // is 0.00001. That is one thousandth of the millions value.
                if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.AcreFeet)
                    return 8.107012565869477;
                else if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet)
                    return 0.008107012565869478;
                else if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres)
                    return 10;
                else if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres)
                    return 0.01;
                else if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres)
                    return 0.001 * 0.01;
            }
            else if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared) 
            {
                // Ten times each hectare factor: 100 against 10 for ThousandsOfCubicMetres, and
                // 0.1 against 0.01 for millions.
                if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.AcreFeet)
                    return 81.07012565869476;
                else if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet)
                    return 0.08107012565869479;
                else if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres)
                    return 100;
                else if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres)
                    return 0.1;
                else if (RockVolumeUnits == ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres)
                    return 0.001 * 0.1;
            }

            // Reached when the yield or rock-volume unit matches no listed case. The NaN passes
            // through GetEurConversionFactor instead of raising an exception.
            return double.NaN;
        }


        /// <summary>
        /// Picks the factor for the current yield family, then uses the resource to choose between
        /// LiquidUnit and GasUnit. In the BblMCF_AcreFeet family both sub-branches end in an else
        /// that returns NaN, so control never leaves that block.
        /// </summary>
        private double calculationVolumeUnitsToUserLandVolumeUnits(ProspectUnitsTypes.EquivalentResource resourceToConvert)
        {
            // Oil reads LiquidUnit and every other resource reads GasUnit. For example, Default's
            // MMBO gives 1,000,000, and BCubicF gives 1,000,000 for gas.
            if (YieldUnits == ProspectUnitsTypes.YieldUnits.BblMCF_AcreFeet)
            {
                if (resourceToConvert == ProspectUnitsTypes.EquivalentResource.Oil)
                {
                    if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO)
                        return 1000;
                    else if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO)
                        return 1.0e6;
                    else if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                        return 6289.810569;
                    else if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres)
                        return 6.289810569e+06;
                    else
                        return double.NaN;
                }
                else // GAS
                {
                    if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicF)
                        return 1000;
                    else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicF)
                        return 1.0e6;
                    else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                        return 35.314666572;
                    else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres)
                        return 35314.666572;
                    else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres)
                        return 3.5314666572e+07;
                    else
                        return double.NaN;
                }
            }
            
            // A separate if rather than an else. It is reached only when YieldUnits is not
            // BblMCF_AcreFeet, because the block above returns on every path.
            if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare)
            {
                // Factors for hectare yields. For example, Oil with MMCubicMetres returns
                // 1,000,000, and MBO returns 158.9873.
                if (resourceToConvert == ProspectUnitsTypes.EquivalentResource.Oil)
                {
                    if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO)
                        return 158.9873;
                    else if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO)
                        return 158987.3;
                    else if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                        return 1.0e+3;
                    else if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres)
                        return 1.0e+6;
                    else if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres)
                        return 1.0e+9;
                }
                // GAS
                {
                    // The block marked for gas is a plain block, not an else, and it is where a
                    // non-Oil resource reads GasUnit. For example, MMCubicMetres returns 1,000.
                    if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicF)
                        return 2.8173990e+1;
                    else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicF)
                        return 2.8173990e+4;
                    else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                        return 1.0e+0;
                    else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres)
                        return 1.0e+3;
                    else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres)
                        return 1.0e+6;
                }
            }

            // Each value here is ten times the matching hectare value: 1,589.873 against 158.9873
            // for MBO, and 281.7399 against 28.17399 for MMCubicF.
            if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared)
            {
                if (resourceToConvert == ProspectUnitsTypes.EquivalentResource.Oil)
                {
                    if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO)
                        return 1589.8729999999998;
                    else if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO)
                        return 1.589873e+6;
                    else if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                        return 1.0e+4;
                    else if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres)
                        return 1.0e+7;
                    else if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres)
                        return 1.0e+10;
                }
                // GAS
                {
                    if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicF)
                        return 281.73990000000003;
                    else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicF)
                        return 2.8173990e+5;
                    else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                        return 1.0e+1;
                    else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres)
                        return 1.0e+4;
                    else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres)
                        return 1.0e+7;
                }

            }

            // Returned when YieldUnits matches none of the three families, or when a metric family
            // finds no listed unit.
            return double.NaN;
        }


        /// <summary>
        /// Rescales a gas-to-liquid ratio according to a fixed table of GasUnit and LiquidUnit
        /// pairs, multiplying or dividing by 1, 1,000 or 1,000,000. For example, with 6 as input,
        /// BCubicF with MBO gives 0.006, MMCubicF with MMBO gives 6,000, and Default's BCubicF with
        /// MMBO gives 6. No pair appears twice, so the order of the tests does not change the
        /// result.
        /// </summary>
        public double LiquidToGasConversionFactor(double gasConversionFactor)
        {
            // Dividing by 0.001, as some later cases do, is the same as multiplying by 1,000. For
            // example, MCubicMetres with MMBO turns 6 into 6,000.
            if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicF && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO)
                return gasConversionFactor * 1;
            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicF && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO)
                return gasConversionFactor * 1;
            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicF && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO)
                return gasConversionFactor / 1000.0;

            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicF && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO)
                return gasConversionFactor * 1000.0;

            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres)
                return gasConversionFactor * 1.0;
            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres)
                return gasConversionFactor * 1.0;
            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                return gasConversionFactor * 1.0;

            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres)
                return gasConversionFactor / 1000.0;
            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                return gasConversionFactor / 1000000.0;
            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                return gasConversionFactor / 1000.0;

            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres)
                return gasConversionFactor * 1000;
            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres)
                return gasConversionFactor * 1000000;
            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres)
                return gasConversionFactor * 1000;

            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO)
                return gasConversionFactor / 1000.0;
            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO)
                return gasConversionFactor / 1000000.0;

            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO)
                return gasConversionFactor / 0.001;
            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicMetres && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO)
                return gasConversionFactor / 1000.0;

            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicF && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MCubicMetres)
                return gasConversionFactor / 1000.0;
            else if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicF && LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMCubicMetres)
                return gasConversionFactor / 0.001;
            
            // Any pair not listed above returns the input unchanged, as if the factor were 1.
            return gasConversionFactor;
        }

        /// <summary>
        /// Returns the reciprocal of LiquidToGasConversionFactor for the same input. For example,
        /// Default's units with 6 give 1/6, about 0.1667. An input of 0 makes the inner result 0,
        /// and the double division then gives positive infinity rather than an exception.
        /// </summary>
        public double GasToLiquidConversionFactor(double gasConversionFactor)
        {
            return 1 / LiquidToGasConversionFactor(gasConversionFactor);
        }

        #endregion HELPERS


        #region CO2 Units
        /// <summary>
        /// Starts as a new CO2MassVolumeConversionModel. ConvertCO2toGas reads its
        /// CO2Tons_to_Gas_ConversionFactor without a null check, so a null value set here makes
        /// that method throw.
        /// </summary>
        CO2MassVolumeConversionModel _CO2MassVolumeConversion = new CO2MassVolumeConversionModel();
        public CO2MassVolumeConversionModel CO2MassVolumeConversion
        {
            get { return _CO2MassVolumeConversion; }
            set { this.MutateAndNotify(ref _CO2MassVolumeConversion, value, RaisePropertyChanged, "CO2MassVolumeConversion"); }
        }
        /// <summary>
        /// Multiplies storage capacity by a unit multiplier and by the mass-to-gas factor of
        /// CO2MassVolumeConversion. The multiplier scales the CO2 unit to Megaton, which uses 1.
        /// For example, 2 with kiloton gives 2 × 0.001 × factor.
        /// </summary>
        public double ConvertCO2toGas(double CO2StorageCapacity)
        {
            double gasQuantity = 0;
            // Stays 1 for Megaton and for any CO2 unit not tested below, so those are treated as
            // Megaton.
            double CO2MassMultiplier = 1;

            if (CO2Units == ProspectUnitsTypes.CO2Units.ton)
            {
                CO2MassMultiplier = 0.000001;
            }
            else if (CO2Units == ProspectUnitsTypes.CO2Units.kiloton)
            {
                CO2MassMultiplier = 0.001;
            }
            else if (CO2Units == ProspectUnitsTypes.CO2Units.Gigaton)
            {
                CO2MassMultiplier = 1000;
            }


            // The product keeps the caller's capacity sign and scale. For example, 5 ton gives 5 ×
            // 0.000001 × factor.
            gasQuantity = CO2StorageCapacity * CO2MassMultiplier * CO2MassVolumeConversion.CO2Tons_to_Gas_ConversionFactor;

            return gasQuantity;
        }
        /// <summary>
        /// Number of tons in one of the selected CO2 units: ton returns 1, kiloton 1,000, Megaton
        /// 1,000,000 and Gigaton 1,000,000,000. Any other CO2 unit returns 0.
        /// </summary>
        public double CO2_Mass_Conversion_Factor
        {
            get
            {
                // Unlike ConvertCO2toGas, which treats unlisted CO2 units like Megaton, this
                // property returns 0 for them, so any product that uses it also becomes 0.
                if (CO2Units == ProspectUnitsTypes.CO2Units.Megaton)
                    return 1000000.0;
                else if (CO2Units == ProspectUnitsTypes.CO2Units.ton)
                    return 1.0;
                else if (CO2Units == ProspectUnitsTypes.CO2Units.kiloton)
                    return 1000.0;
                else if (CO2Units == ProspectUnitsTypes.CO2Units.Gigaton)
                    return 1000000000.0;
                else
                    return 0;
            }
        }
        #endregion CO2 Units


        /// <summary>
        /// Builds a new model with the unit enums and EquivalentResource copied, and passes
        /// CO2MassVolumeConversion through its own Copy method rather than assigning the reference.
        /// AllowedUnits, DefaultGasConversionFactor and both lock flags are not assigned, so the
        /// copy holds their initial values: a new AllowedUnitsModel, 6, and false. The setters
        /// notify during construction, but the fresh object has no subscribers yet, so no listener
        /// hears them.
        /// </summary>
        public ProspectUnitsModel Copy()
        {
            return new ProspectUnitsModel()
            {
                AreaUnits = this.AreaUnits,
                DepthAndThicknessUnits = this.DepthAndThicknessUnits,
                RockVolumeUnits = this.RockVolumeUnits,
                GasUnit = this.GasUnit,
                LiquidUnit = this.LiquidUnit,

                YieldUnits = this.YieldUnits,
                CO2Units = this.CO2Units,
                CO2DensityUnits = this.CO2DensityUnits,

                
                EquivalentResource = this.EquivalentResource,

                CO2MassVolumeConversion = this.CO2MassVolumeConversion.Copy()
            };
        }

        #region Strings for UI Boxes

        #region UNIT BOX STRINGS based on Radio Button Page
        public string GetEquivalentResourceString
        {
            // Any EquivalentResource value other than Oil reads as "Gas".
            get { return EquivalentResource == ProspectUnitsTypes.EquivalentResource.Oil ? "Oil" : "Gas"; }
        }
        public string AreaUnitsString
        {
            get
            {
                // Each label switch below follows this pattern and returns an empty string for any
                // enum value it does not list.
                switch (AreaUnits)
                {
                    case ProspectUnitsTypes.AreaUnits.Acres:
                        return "Acres";
                    case ProspectUnitsTypes.AreaUnits.Hectares:
                        return "Hectares";
                    case ProspectUnitsTypes.AreaUnits.SquareKm:
                        return "Square Km";
                    default:
                        return "";
                } 
            }
        }
        public string DepthAndThicknessUnitsString
        {
            get
            {
                switch (DepthAndThicknessUnits)
                {
                    case ProspectUnitsTypes.DepthAndThicknessUnits.Feet:
                        return "feet";
                    case ProspectUnitsTypes.DepthAndThicknessUnits.Metres:
                        return "metres";
                    default:
                        return "";
                }
            }
        }
        public string RockVolumeUnitsString
        {
            get
            {
                switch (RockVolumeUnits)
                {
                    case ProspectUnitsTypes.RockVolumeUnits.AcreFeet:
                        return "Acre Feet";
                    case ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet:
                        return "Thousands Acre Feet";
                    case ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres:
                        return "Thousands Metres³";
                    case ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres:
                        return "Millions Metres³";
                    case ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres:
                        return "Billions Metres³";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// The base unit is "MCF" only for the two cubic-foot units. Every other GasUnit, including
        /// an unset one, gets "M³".
        /// </summary>
        public string GasBaseUnitString
        {
            get
            {
                if (GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicF || GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicF)
                    return "MCF";
                else
                    return "M³";
            }
        }
        /// <summary>
        /// The base unit is "BBL" only for MBO and MMBO. Every other LiquidUnit, including the
        /// BCubicF start value, gets "M³".
        /// </summary>
        public string OilBaseUnitString
        {
            get
            {
                if (LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO || LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO)
                    return "BBL";
                else
                    return "M³";
            }
        }
        public string GasUnitString
        {
            get
            {
                switch (GasUnit)
                {
                    case ProspectUnitsTypes.ResourceUnits.MMCubicF:
                        return "Millions of Feet³";
                    case ProspectUnitsTypes.ResourceUnits.BCubicF:
                        return "Billions of Feet³";
                    case ProspectUnitsTypes.ResourceUnits.MCubicMetres:
                        return "Thousands of Metres³";
                    case ProspectUnitsTypes.ResourceUnits.MMCubicMetres:
                        return "Millions of Metres³";
                    case ProspectUnitsTypes.ResourceUnits.BCubicMetres:
                        return "Billions of Metres³";
                    default:
                        return "";
                }
            }
        }
        public string LiquidUnitString
        {
            get
            {
                // BCubicMetres has no case here, so a LiquidUnit of BCubicMetres produces an empty
                // label.
                switch (LiquidUnit)
                {
                    case ProspectUnitsTypes.ResourceUnits.MBO:
                        return "Thousands of Barrels";
                    case ProspectUnitsTypes.ResourceUnits.MMBO:
                        return "Millions of Barrels";
                    case ProspectUnitsTypes.ResourceUnits.MCubicMetres:
                        return "Thousands of Metres³";
                    case ProspectUnitsTypes.ResourceUnits.MMCubicMetres:
                        return "Millions of Metres³";
                    default:
                        return "";
                }
            }
        }
        public string YieldUnitString_Oil
        {
            get
            {
                // The imperial label is the fallback, and the two ifs override it for the metric
                // yield families. They are not chained with else, but YieldUnits matches at most
                // one of them. The other yield-label getters below work the same way.
                string unit = "Bbls / Acre Feet";

                if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare)
                    unit = "metres³ / hectare metre";
                if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared)
                    unit = "metres³ / kilometre² metre";

                return unit;
            }
        }        
        public string YieldUnitString_Gas
        {
            get
            {
                // Gas yields in the metric families are labelled in thousands of cubic metres,
                // unlike the oil labels above.
                string unit = "MCF / Acre Feet";

                if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare)
                    unit = "10³ metres³ / hectare metre";
                if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared)
                    unit = "10³ metres³ / kilometre² metre";

                return unit;
            }
        }
        public string YieldUnitString_OilAbrv
        {
            get
            {
                string unit = "Bbls/Ac-ft";

                if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare)
                    unit = "m³/ha-m";
                if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared)
                    unit = "m³/km²-m";

                return unit;
            }
        }
        public string YieldUnitString_GasAbrv
        {
            get
            {
                string unit = "MCF/Ac-ft";

                if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare)
                    unit = "10³m³/ha-m";
                if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared)
                    unit = "10³m³/km²-m";

                return unit;
            }
        }
        public string YieldUnitString_Cond
        {
            get
            {
                // Both metric yield families produce the same condensate label. Only
                // BblMCF_AcreFeet, or any unlisted yield, keeps bbl/MMCF.
                string unit = "bbl/MMCF";

                if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare)
                    unit = "m³ Cond/10⁶ m³";
                if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared)
                    unit = "m³ Cond/10⁶ m³";

                return unit;
            }
        }
        public string YieldUnitString_SolutionGas
        {
            get
            {
                string unit = "scf/stb";

                // Unlike the condensate label, this one names both metric families in a single
                // condition. Any other yield unit keeps the imperial scf/stb.
                if (YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare || YieldUnits == ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared)
                    unit = "m³ Gas/m³ Oil";

                return unit;
            }
        }
        public string YieldUnitString_FVF
        {
            get
            {
                string unit = "[Bo] (rb/stb)";

                // Tested as "not imperial", so any yield value other than BblMCF_AcreFeet, listed
                // or not, gets the metric label.
                if (YieldUnits != ProspectUnitsTypes.YieldUnits.BblMCF_AcreFeet)
                    unit = "rm³/stm³";

                return unit;
            }
        }
        public string YieldUnitString_GEF
        {
            get
            {
                string unit = "[1/Bg] (scf/rcf)";

                if (YieldUnits != ProspectUnitsTypes.YieldUnits.BblMCF_AcreFeet)
                    unit = "stm³/rm³";

                return unit;
            }
        }
        public string CO2UnitString_CO2StorageYieldStr
        {
            get
            {
                // Builds its label from RockVolumeUnitsStringAbrv, so AcreFeet gives "t/Ac-ft". A
                // rock-volume unit with no abbreviation leaves just "t/".
                string unit = "t/" + RockVolumeUnitsStringAbrv;

                return unit;
            }
        }
        public string CO2UnitString_CO2DensityStr
        {
            get
            {
                // Starts empty, so a density unit other than the two tested below yields an empty
                // label.
                string unit = "";

                if (CO2DensityUnits == ProspectUnitsTypes.CO2DensityUnits.kg_m_cubed)
                    unit = "kg/m³";
                if (CO2DensityUnits == ProspectUnitsTypes.CO2DensityUnits.g_cm_cubed)
                    unit = "g/cm³";

                return unit;
            }
        }
        public string PressureUnitStr
        {
            get
            {
                // Fixed, whatever units are selected.
                string unit = "MPa";

                return unit;
            }
        }
        public string CompressibilityUnitStr
        {
            get
            {
                // Fixed, whatever units are selected.
                string unit = "10⁻¹⁰ Pa⁻¹";

                return unit;
            }
        }
        


        #endregion

        #region GRID COLUMN HEADER STRINGS
        /// <summary>
        /// Labels the unit passed in rather than EquivalentUnit, so a caller can label any resource
        /// unit. resourceName matters only for the metric cases. For example, MCubicMetres with Gas
        /// gives "M Metres³ Eq Gas", while MBO always gives "MBOE".
        /// </summary>
        public string GetEquivalentStringAbrv(ProspectUnitsTypes.ResourceUnits unit)
        {
            string resourceName = EquivalentResource == ProspectUnitsTypes.EquivalentResource.Gas ? "Gas" : "Oil";


            switch (unit)
            {
                case ProspectUnitsTypes.ResourceUnits.MBO:
                    return "MBOE";
                case ProspectUnitsTypes.ResourceUnits.MMBO:
                    return "MMBOE";
                case ProspectUnitsTypes.ResourceUnits.MMCubicF:
                    return "MMCFE";
                case ProspectUnitsTypes.ResourceUnits.BCubicF:
                    return "BCFE";
                case ProspectUnitsTypes.ResourceUnits.MCubicMetres:
                    return "M Metres³ Eq " + resourceName;
                case ProspectUnitsTypes.ResourceUnits.MMCubicMetres:
                    return "MM Metres³ Eq " + resourceName;
                case ProspectUnitsTypes.ResourceUnits.BCubicMetres:
                    return "B Metres³ Eq " + resourceName;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Uses the same mapping as GetEquivalentStringAbrv, applied to EquivalentUnit. For
        /// example, Default's Oil with MMBO gives "MMBOE", and switching to Gas gives "BCFE" from
        /// BCubicF.
        /// </summary>
        public string EquivalentUnitStringAbrv
        {
            get
            {
                string resourceName = EquivalentResource == ProspectUnitsTypes.EquivalentResource.Gas ? "Gas" : "Oil";

                switch (EquivalentUnit)
                {
                    case ProspectUnitsTypes.ResourceUnits.MBO:
                        return "MBOE";
                    case ProspectUnitsTypes.ResourceUnits.MMBO:
                        return "MMBOE";
                    case ProspectUnitsTypes.ResourceUnits.MMCubicF:
                        return "MMCFE";
                    case ProspectUnitsTypes.ResourceUnits.BCubicF:
                        return "BCFE";
                    case ProspectUnitsTypes.ResourceUnits.MCubicMetres:
                        return "M Metres³ Eq " + resourceName;
                    case ProspectUnitsTypes.ResourceUnits.MMCubicMetres:
                        return "MM Metres³ Eq " + resourceName;
                    case ProspectUnitsTypes.ResourceUnits.BCubicMetres:
                        return "B Metres³ Eq " + resourceName;
                    default:
                        return "";
                }
            }
        }

        public string AreaUnitsStringAbrv
        {
            get
            {
                switch (AreaUnits)
                {
                    case ProspectUnitsTypes.AreaUnits.Acres:
                        return "Ac";
                    case ProspectUnitsTypes.AreaUnits.Hectares:
                        return "Ha";
                    case ProspectUnitsTypes.AreaUnits.SquareKm:
                        return "Sq Km";
                    default:
                        return "";
                }
            }
        }
        public string DepthAndThicknessUnitsStringAbrv
        {
            get
            {
                switch (DepthAndThicknessUnits)
                {
                    case ProspectUnitsTypes.DepthAndThicknessUnits.Feet:
                        return "ft";
                    case ProspectUnitsTypes.DepthAndThicknessUnits.Metres:
                        return "m";
                    default:
                        return "";
                }

            }
        }
        public string RockVolumeUnitsStringAbrv
        {
            get
            {
                // CO2UnitString_CO2StorageYieldStr also relies on this abbreviation, so changing
                // these strings changes that label too.
                switch (RockVolumeUnits)
                {
                    case ProspectUnitsTypes.RockVolumeUnits.AcreFeet:
                        return "Ac-ft";
                    case ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet:
                        return "10³ Ac-Ft";
                    case ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres:
                        return "10³ m³";
                    case ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres:
                        return "10⁶ m³";
                    case ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres:
                        return "10⁹ m³";
                    default:
                        return "";
                }
            }
        }
        public string GasUnitStringAbrv
        {
            get
            {
                switch (GasUnit)
                {
                    case ProspectUnitsTypes.ResourceUnits.MMCubicF:
                        return "MMCF";
                    case ProspectUnitsTypes.ResourceUnits.BCubicF:
                        return "BCF";
                    case ProspectUnitsTypes.ResourceUnits.MCubicMetres:
                        return "M Metres³";
                    case ProspectUnitsTypes.ResourceUnits.MMCubicMetres:
                        return "MM Metres³";
                    case ProspectUnitsTypes.ResourceUnits.BCubicMetres:
                        return "B Metres³";
                    default:
                        return "";
                }
            }
        }
        public string LiquidUnitStringAbrv
        {
            get
            {
                switch (LiquidUnit)
                {
                    case ProspectUnitsTypes.ResourceUnits.MBO:
                        return "MBO";
                    case ProspectUnitsTypes.ResourceUnits.MMBO:
                        return "MMBO";
                    case ProspectUnitsTypes.ResourceUnits.MCubicMetres:
                        return "M Metres³";
                    case ProspectUnitsTypes.ResourceUnits.MMCubicMetres:
                        return "MM Metres³";
                    default:
                        return "";
                }
            }
        }
        public string CO2UnitsStringAbrv
        {
            get
            {
                // Returns an empty string for an unlisted unit, although ConvertCO2toGas treats
                // that same unit like Megaton.
                switch (CO2Units)
                {
                    case ProspectUnitsTypes.CO2Units.ton:
                        return "t";
                    case ProspectUnitsTypes.CO2Units.kiloton:
                        return "kt";
                    case ProspectUnitsTypes.CO2Units.Megaton:
                        return "Mt";
                    case ProspectUnitsTypes.CO2Units.Gigaton:
                        return "Gt";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// Splits each label across two lines with Environment.NewLine, for tall column headers.
        /// ThousandsOfCubicMetres has no case here, so it produces an empty header.
        /// </summary>
        public string RockVolumeUnitsStringDoubleHeight
        {
            get
            {
                switch (RockVolumeUnits)
                {
                    case ProspectUnitsTypes.RockVolumeUnits.AcreFeet:
                        return "Acre" + System.Environment.NewLine + "Feet";
                    case ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet:
                        return "Thousands of" + System.Environment.NewLine + "Acre Feet";
                    case ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres:
                        return "Millions of" + System.Environment.NewLine + "Metres³";
                    case ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres:
                        return "Billions of" + System.Environment.NewLine + "Metres³";
                    default:
                        return "";
                }

            }
        }
        #endregion
        #endregion

        #region Events

        /// <summary>
        /// Subscribers are called only through RaisePropertyChanged, which the setters pass to
        /// MutateAndNotify.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each read builds a new delegate, and the delegate reads PropertyChanged when it runs.
        /// Copying it to a local first means a handler removed between the null check and the call
        /// cannot cause a null dereference.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            get
            {
                return args =>
                {
                    PropertyChangedEventHandler handler = PropertyChanged;

                    if (handler != null)
                        handler(this, args);
                };
            }
        }

        #endregion

        /// <summary>
        /// Returns a new instance on every read, so callers can change it without affecting each
        /// other. It leaves CO2Units at Megaton and CO2DensityUnits at its default value. With
        /// these settings, GetEurConversionFactor(Oil) gives 1,000,000 and
        /// LiquidToGasConversionFactor(6) gives 6.
        /// </summary>
        public static ProspectUnitsModel Default { get {
                return new ProspectUnitsModel()
                {
                    AreaUnits = ProspectUnitsTypes.AreaUnits.Acres,
                    DepthAndThicknessUnits = ProspectUnitsTypes.DepthAndThicknessUnits.Feet,
                    RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.AcreFeet,
                    YieldUnits = ProspectUnitsTypes.YieldUnits.BblMCF_AcreFeet,
                    LiquidUnit = ProspectUnitsTypes.ResourceUnits.MMBO,                  
                    GasUnit = ProspectUnitsTypes.ResourceUnits.BCubicF,
                    DefaultGasConversionFactor = 6.0,
                    EquivalentResource = ProspectUnitsTypes.EquivalentResource.Oil
                };
            } }
    }
}
