/*
 * Records one zone's outcome for one trial: four chance results, single-value doubles, per-trial
 * arrays and three resource result sets. The zone reference is kept out of JSON, while SourceUid
 * is serialized with the rest; SourceUid is filled from the zone's Uid whenever a non-null zone is
 * set. A deserialized result therefore knows its zone only by id until SetZone is called.
 * OutcomeFlag is worked out from IsProspect and the chance results on every read rather than
 * stored. Copy builds a detached duplicate with no zone attached and also serves the
 * ICopiesByValue<IZoneResult> contract.
 */
using ZenmeTix.Utility;
using Newtonsoft.Json;
using System;
using static System.Linq.Enumerable;
using static System.Linq.Queryable;

namespace ZenmeTix.Volumetrics.Models
{

    public class ZoneResult : IZoneResult
    {
        /// <summary>
        /// Backing field for Zone, written only through the private setter, so every non-null
        /// assignment also updates SourceUid.
        /// </summary>
        private IZone _Zone;
        /// <summary>
        /// Each outcome starts as a new ChanceResult, so OutcomeFlag can read IsSuccessful on a
        /// fresh result without a null check; PgByPcmcfsOutcome takes no part in OutcomeFlag.
        /// </summary>
        public virtual ChanceResult GeologicOutcome { get; set; } = new ChanceResult();
        public virtual ChanceResult ProspectOutcome { get; set; } = new ChanceResult();
        public virtual ChanceResult CommercialOutcome { get; set; } = new ChanceResult();
        public virtual ChanceResult PgByPcmcfsOutcome { get; set; } = new ChanceResult();

        /// <summary>
        /// Every array starts with a single element of 0.0, so index 0 can be read before a real
        /// array is assigned; the setters accept arrays of any length.
        /// </summary>
        public virtual double[] ProductiveAreaArray { get; set; } = new double[1];
        public virtual double[] ClosedAreaArray { get; set; } = new double[1];
        public virtual double[] ColumnHeightArray { get; set; } = new double[1];
        public virtual double[] PercentFillArray { get; set; } = new double[1];
        public virtual double[] NetPayArray { get; set; } = new double[1];
        public virtual double[] GrossPayArray { get; set; } = new double[1];
        public virtual double[] AvgGrossPayArray { get; set; } = new double[1];
        public virtual double[] NetToGrossArray { get; set; } = new double[1];
        public virtual double[] GeometricCorrectionFactorArray { get; set; } = new double[1];
        public virtual double[] GrossIntervalArray { get; set; } = new double[1];
        public virtual double[] GrossReservoirArray { get; set; } = new double[1];
        public virtual double[] AverageNetThicknessArray { get; set; } = new double[1];
        public virtual double[] CrestalDepthArray { get; set; } = new double[1];
        public virtual double[] MaximumSpillPointArray { get; set; } = new double[1];
        public virtual double[] GasOilContactArray { get; set; } = new double[1];
        public virtual double[] GasWaterContactArray { get; set; } = new double[1];
        public virtual double[] OilWaterContactArray { get; set; } = new double[1];
        

        /// <summary>
        /// Each resource set starts as a new ResourceResults and is duplicated through its own Copy
        /// inside Copy below.
        /// </summary>
        public virtual ResourceResults Resources { get; set; } = new ResourceResults();
        public virtual ResourceResults ChanceWeightedResources { get; set; } = new ResourceResults();
        public virtual ResourceResults CommercialResources { get; set; } = new ResourceResults();

        /// <summary>
        /// The zone is optional; when it is null, SourceUid stays Guid.Empty until SetZone supplies
        /// a zone.
        /// </summary>
        public ZoneResult(IZone zone = null)
        {
            Zone = zone;
        }

        /// <summary>
        /// JsonIgnore keeps the zone out of serialized output, so after deserialization this is
        /// null and SourceUid is the only link to the zone.
        /// </summary>
        [JsonIgnore]
        public IZone Zone
        {
            get => _Zone;
            // Private, so outside code can attach a zone only through the constructor or SetZone.
            private set
            {
                _Zone = value;
                // Setting null clears the reference but leaves SourceUid at its last value, so a
                // result detached this way still names its former zone.
                if (_Zone != null)
                {
                    
                        // The Guid is copied at assignment time; a later change to the zone's Uid
                        // does not reach this result until the zone is set again.
                        SourceUid = _Zone.Uid;
                }
            }
        }

        /// <summary>
        /// Public route to the private Zone setter for attaching a zone after construction or
        /// deserialization; it updates SourceUid in the same way.
        /// </summary>
        public void SetZone(IZone zone)
        {
            Zone = zone;
        }
        /// <summary>
        /// Newtonsoft.Json does not write to a private setter on its own; JsonProperty lets
        /// deserialization restore the id.
        /// </summary>
        [JsonProperty]
        public Guid SourceUid { get; private set; }

        public int PseudoTrialNumber { get; set; }

        /// <summary>
        /// Picks which chance result OutcomeFlag checks first: ProspectOutcome when true,
        /// GeologicOutcome when false.
        /// </summary>
        public virtual bool IsProspect { get; set; }

        /// <summary>
        /// Not serialized and worked out on each read. For example, IsProspect true with
        /// ProspectOutcome failed and CommercialOutcome successful gives GeologicFailure.
        /// IsProspect false with GeologicOutcome successful and CommercialOutcome failed gives
        /// CommercialFailure. Only when both checks pass is the result CommercialSuccess.
        /// </summary>
        [JsonIgnore]
        public virtual OutcomeFlag OutcomeFlag
        {
            get
            {
                // A prospect result ignores GeologicOutcome entirely, and a non-prospect result
                // ignores ProspectOutcome.
                if (IsProspect)
                {
                    // A failed ProspectOutcome is reported as GeologicFailure; there is no
                    // separate prospect-failure flag here.
                    if (!ProspectOutcome.IsSuccessful)
                    {
                        return OutcomeFlag.GeologicFailure;
                    }
                }
                else
                {
                    if (!GeologicOutcome.IsSuccessful)
                    {
                        return OutcomeFlag.GeologicFailure;
                    }
                }
                // Reached only after the geologic-stage check has passed, so a geologic failure
                // always takes precedence over a commercial one.
                if (!CommercialOutcome.IsSuccessful)
                {
                    return OutcomeFlag.CommercialFailure;
                }
                return OutcomeFlag.CommercialSuccess;
            }
        }        

                
        /// <summary>
        /// Single values for this result. Each defaults to 0.0 and is carried into a copy only when
        /// Copy's initializer lists it.
        /// </summary>
        public virtual double ProductiveArea { get; set; }
        public virtual double ProductiveAreaAverage { get; set; }
        public virtual double ClosedArea { get; set; }
        public virtual double ClosedAreaAverage { get; set; }
        public virtual double ColumnHeight { get; set; }
        public virtual double ColumnHeightAggregate { get; set; }
        public virtual double NegativeColumnHeight { get; set; }
        public virtual double HCColumnHeightPercent { get; set; }
        public virtual double PercentFill { get; set; }
        public virtual double PercentFillAverage { get; set; }
        public virtual double NetReservoir { get; set; }
        public virtual double NetReservoirThickness { get; set; }
        public virtual double OilProportion { get; set; }
        public virtual double CrossCheckNetPay { get; set; }
        public virtual double AvgNetPay { get; set; }
        public virtual double NetPayAggregate { get; set; }
        public virtual double GrossPay { get; set; }
        public virtual double GrossPayAggregate { get; set; }
        public virtual double AvgGrossPay { get; set; }
        public virtual double AvgGrossPayAggregate { get; set; }
        public virtual double NetToGross { get; set; }
        public virtual double NetToGrossSample { get; set; }
        public virtual double NetToGrossAggregate { get; set; }
        public virtual double NetToGrossAverage { get; set; }
        public virtual double GeometricCorrectionFactor { get; set; }
        public virtual double GeometricCorrectionFactorAggregate { get; set; }
        public virtual double GrossInterval { get; set; }
        public virtual double GrossIntervalAggregate { get; set; }
        public virtual double GrossReservoirAggregate { get; set; }
        public virtual double GrossReservoir { get; set; }
        public virtual double AverageNetThickness { get; set; }
        public virtual double AverageNetThicknessAggregate { get; set; }
        public virtual double CrestalDepth { get; set; }
        public virtual double MaximumSpillPoint { get; set; }
        public virtual double NumberOfPayZones { get; set; }
        public virtual double GasOilContact { get; set; }
        public virtual double GasWaterContact { get; set; }
        public virtual double OilWaterContact { get; set; }
        public virtual double OilProportionSample { get; set; }

        /// <summary>
        /// Plain auto-properties with no validation, so any double, including a negative saturation
        /// or efficiency, is stored as given.
        /// </summary>
        public virtual double ReservoirPorosity { get; set; }
        public virtual double ReservoirHCSaturation { get; set; }
        public virtual double ReservoirWaterSaturation { get; set; }
        public virtual double OilRecoverable { get; set; }
        public virtual double OilInPlace { get; set; }
        public virtual double GasRecoverable { get; set; }
        public virtual double GasInPlace { get; set; }
        public virtual double FormationVolumeFactor { get; set; }
        public virtual double OilRecoveryEfficiency { get; set; }
        public virtual double GasExpansionFactor { get; set; }
        public virtual double GasRecoveryEfficiency { get; set; }
        public virtual double SolutionGasShrinkage { get; set; }
        public virtual double FreeGasShrinkage { get; set; }
        public virtual double SurfaceLossFuelFlared { get; set; }
        public virtual double SurfaceLossInerts { get; set; }
        public virtual double SolutionGasGOR { get; set; }
        public virtual double SolutionGasRecoveryEfficiency { get; set; }
        public virtual double CondensateFromSolutionGas { get; set; }
        public virtual double CondensateYield { get; set; }
        public virtual double CondensateRecoveryEfficiency { get; set; }
        public virtual double CO2Density { get; set; }
        public virtual double CO2Porosity { get; set; }
        public virtual double StorageEfficiency { get; set; }
        public virtual double VolumetricAndDisplacementEfficiency { get; set; }
        public virtual double VerticalDisplacementEfficiency { get; set; }
        public virtual double HorizontalDisplacementEfficiency { get; set; }
        public virtual double Accessibility { get; set; }
        public virtual double MicroscopicDisplacementEfficiency { get; set; }
        public virtual double FinalWaterSaturation { get; set; }
        public virtual double FinalGasSaturation { get; set; }
        public virtual double InitialOilSaturation { get; set; }
        public virtual double OilSwellingFactor { get; set; }
        public virtual double IncrementalOilRecoveryEfficiency { get; set; }
        public virtual double FinalBrineCO2Concentration { get; set; }
        public virtual double FinalOilCO2Concentration { get; set; }
        public virtual double FinalCO2Saturation { get; set; }
        public virtual double FinalOilSaturation { get; set; }
        public virtual double CO2TrappedInPores { get; set; }
        public virtual double CO2DissolvedInOil { get; set; }
        public virtual double CO2DissolvedInBrine { get; set; }
        public virtual double TotalTrappedAndDissolvedCO2 { get; set; }
        public virtual double WaterCompressibility { get; set; }
        public virtual double BulkRockCompressibility { get; set; }
        public virtual double InitialReservoirPressure { get; set; }
        public virtual double FinalReservoirPressure { get; set; }
        public virtual double PoreCompressibility { get; set; }
        public virtual double CO2CompressibilityFactor { get; set; }
        public virtual double OriginalGasCompressibilityFactor { get; set; }
        public virtual double CO2StorageYield { get; set; }
        public virtual double TotalPoreVolume { get; set; }
        public virtual double OilPoreVolume { get; set; }
        public virtual double GasPoreVolume { get; set; }
        public virtual double TotalSaturatedPoreVolume { get; set; }
        public virtual double OilSaturatedPoreVolume { get; set; }
        public virtual double GasSaturatedPoreVolume { get; set; }
        /// <summary>
        /// Builds a detached duplicate with Zone left null. SourceUid is set directly, since the
        /// private setter can be reached inside the class, so the copy still names the same zone.
        /// Chance results and resource sets go through their own Copy methods, and the scalar
        /// doubles are copied by value.
        /// </summary>
        public ZoneResult Copy()
        {
            // Array properties are assigned by reference, so the copy and the source share the
            // same double[] instances. Writing an element through one is seen through the other,
            // while assigning a new array to one leaves the other untouched. A property reaches
            // the copy only if it appears in this initializer; any other keeps its constructor
            // default.
            return new ZoneResult(null)
            {
                SourceUid = SourceUid,

                GeologicOutcome = GeologicOutcome.Copy(),
                ProspectOutcome = ProspectOutcome.Copy(),
                CommercialOutcome = CommercialOutcome.Copy(),
                PgByPcmcfsOutcome = PgByPcmcfsOutcome.Copy(),

                ReservoirPorosity = ReservoirPorosity,
                ReservoirHCSaturation = ReservoirHCSaturation,
                OilRecoverable = OilRecoverable,
                OilInPlace = OilInPlace,
                GasRecoverable = GasRecoverable,
                GasInPlace = GasInPlace,
                FormationVolumeFactor = FormationVolumeFactor,
                OilRecoveryEfficiency = OilRecoveryEfficiency,
                GasExpansionFactor = GasExpansionFactor,
                GasRecoveryEfficiency = GasRecoveryEfficiency,
                SolutionGasGOR = SolutionGasGOR,
                SolutionGasRecoveryEfficiency = SolutionGasRecoveryEfficiency,
                CondensateFromSolutionGas = CondensateFromSolutionGas,
                CondensateYield = CondensateYield,
                CondensateRecoveryEfficiency = CondensateRecoveryEfficiency,
                SolutionGasShrinkage = SolutionGasShrinkage,
                FreeGasShrinkage = FreeGasShrinkage,
                SurfaceLossFuelFlared = SurfaceLossFuelFlared,
                SurfaceLossInerts = SurfaceLossInerts,
                CO2Density = CO2Density,
                CO2Porosity = CO2Porosity,
                StorageEfficiency = StorageEfficiency,
                MicroscopicDisplacementEfficiency = MicroscopicDisplacementEfficiency,
                VerticalDisplacementEfficiency = VerticalDisplacementEfficiency,
                HorizontalDisplacementEfficiency = HorizontalDisplacementEfficiency,
                Accessibility = Accessibility,
                FinalWaterSaturation = FinalWaterSaturation,
                FinalGasSaturation = FinalGasSaturation,
                InitialOilSaturation = InitialOilSaturation,
                OilSwellingFactor = OilSwellingFactor,
                IncrementalOilRecoveryEfficiency = IncrementalOilRecoveryEfficiency,
                FinalBrineCO2Concentration = FinalBrineCO2Concentration,
                FinalOilCO2Concentration = FinalOilCO2Concentration,
                FinalCO2Saturation = FinalCO2Saturation,
                FinalOilSaturation = FinalOilSaturation,
                CO2TrappedInPores = CO2TrappedInPores,
                CO2DissolvedInOil = CO2DissolvedInOil,
                CO2DissolvedInBrine = CO2DissolvedInBrine,
                TotalTrappedAndDissolvedCO2 = TotalTrappedAndDissolvedCO2,
                WaterCompressibility = WaterCompressibility,
                BulkRockCompressibility = BulkRockCompressibility,
                InitialReservoirPressure = InitialReservoirPressure,
                FinalReservoirPressure = FinalReservoirPressure,
                CO2CompressibilityFactor = CO2CompressibilityFactor,
                OriginalGasCompressibilityFactor = OriginalGasCompressibilityFactor,
                CO2StorageYield = CO2StorageYield,

                ProductiveArea = ProductiveArea,
                ProductiveAreaArray = ProductiveAreaArray,
                ProductiveAreaAverage = ProductiveAreaAverage,
                ColumnHeight = ColumnHeight,
                ColumnHeightAggregate = ColumnHeightAggregate,
                ColumnHeightArray = ColumnHeightArray,
                NegativeColumnHeight = NegativeColumnHeight,
                HCColumnHeightPercent = HCColumnHeightPercent,
                PercentFill = PercentFill,
                PercentFillArray = PercentFillArray,
                PercentFillAverage = PercentFillAverage,
                ClosedArea = ClosedArea,
                ClosedAreaArray = ClosedAreaArray,
                ClosedAreaAverage = ClosedAreaAverage,
                NetReservoir = NetReservoir,
                NetReservoirThickness = NetReservoirThickness,
                OilProportion = OilProportion,
                CrossCheckNetPay = CrossCheckNetPay,
                AvgNetPay = AvgNetPay,
                NetPayArray = NetPayArray,
                NetPayAggregate = NetPayAggregate,
                GrossPayArray = GrossPayArray,
                AvgGrossPayArray = AvgGrossPayArray,
                NetToGross = NetToGross,
                NetToGrossSample = NetToGrossSample,
                NetToGrossArray = NetToGrossArray,
                NetToGrossAggregate = NetToGrossAggregate,
                GeometricCorrectionFactor = GeometricCorrectionFactor,
                GeometricCorrectionFactorAggregate = GeometricCorrectionFactorAggregate,
                GeometricCorrectionFactorArray = GeometricCorrectionFactorArray,
                GrossInterval = GrossInterval,
                GrossIntervalAggregate = GrossIntervalAggregate,
                GrossIntervalArray = GrossIntervalArray,
                GrossReservoir = GrossReservoir,
                GrossReservoirAggregate = GrossReservoirAggregate,
                AverageNetThickness = AverageNetThickness,
                AverageNetThicknessAggregate = AverageNetThicknessAggregate,
                AverageNetThicknessArray = AverageNetThicknessArray,
                CrestalDepth = CrestalDepth,
                CrestalDepthArray = CrestalDepthArray,
                MaximumSpillPoint = MaximumSpillPoint,
                MaximumSpillPointArray = MaximumSpillPointArray,
                NumberOfPayZones = NumberOfPayZones,
                GasOilContact = GasOilContact,
                GasWaterContact = GasWaterContact,
                OilWaterContact = OilWaterContact,
                GasOilContactArray = GasOilContactArray,
                GasWaterContactArray = GasWaterContactArray,
                OilWaterContactArray = OilWaterContactArray,
                OilProportionSample = OilProportionSample,
                TotalPoreVolume = TotalPoreVolume,
                OilPoreVolume = OilPoreVolume,
                GasPoreVolume = GasPoreVolume,

                Resources = Resources.Copy(),
                ChanceWeightedResources = ChanceWeightedResources.Copy(),
                CommercialResources = CommercialResources.Copy()

            };
        }

        /// <summary>
        /// Explicit ICopiesByValue&lt;IZoneResult&gt; implementation; it returns the same detached
        /// duplicate as the public Copy, typed as the interface.
        /// </summary>
        IZoneResult ICopiesByValue<IZoneResult>.Copy()
        {
            return Copy();
        }
    }
}
