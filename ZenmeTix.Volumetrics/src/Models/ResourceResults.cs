/*
 * Stores one set of volumetric results as plain double auto-properties: recoverable and equivalent
 * EUR figures, in-place amounts, net and gross rock volumes, yields, per-area values and CO2
 * storage capacity. There is no validation, change notification or derived member, so each value
 * is exactly what a caller last assigned and starts at 0. Copy implements ICopiesByValue by
 * building a new instance and assigning every property from this one. As all members are doubles,
 * the copy shares no state with its source.
 */
#nullable enable
using ZenmeTix.Utility;


namespace ZenmeTix.Volumetrics.Models
{
    public class ResourceResults : ICopiesByValue<ResourceResults>
    {   // ResourceResults takes the total liquids and total gas from ToalFluidInPlaceWorkflow and then divides them up into recoverable amounts based on the primary and secondary phase
        // IMPORTANT: This workflow performs ZERO calculations. It simply receives values, sorts them appropriately,
        // and stores them in the correct places. They are calculated in TotalFluidInPlaceWorkflow

        // These are all the global properties stored
        public double HCEquivalentEUR { get; set; }
        /// <summary>
        /// A value of 0 here and in the properties below means either unset or a computed zero; the
        /// class keeps no flag to tell them apart.
        /// </summary>
        public double OilEquivalentEUR { get; set; }
        public double GasEquivalentEUR { get; set; }
        public double TotalLiquids { get; set; }
        public double TotalGas { get; set; }
        public double TotalCondensate { get; set; }
        public double OilEUR { get; set; }
        public double SolutionGasSalesCalculated { get; set; }
        public double RecoverableRawSolutionGas { get; set; }

        /// <summary>
        /// Condensate and recoverable gas values are held apart from TotalGas and TotalCondensate,
        /// so setting one leaves the others unchanged.
        /// </summary>
        public double CondensateFromSolutionGasCalculated { get; set; }
        public double RecoverableRawGasEUR { get; set; }
        public double RecoverableSalesGas { get; set; }
        public double CondensateFromRawGasCalculated { get; set; }
        public double InPlaceOilEquivalent { get; set; }    // Total HC equivalent oil in place NOT REMOVED
        public double InPlaceGasEquivalent { get; set; }
        public double InPlaceOilEUR { get; set; }
        public double InPlaceSolutionGasEUR { get; set; }
        public double InPlaceCondensateFromSolutionGasEUR { get; set; }
        public double InPlaceGasRawEUR { get; set; }
        public double InPlaceCondensateFromRawGasEUR { get; set; }
        /// <summary>
        /// The net, gross, oil and gas rock volumes are stored independently. Nothing here keeps
        /// net within gross, or makes the oil and gas parts sum to the total.
        /// </summary>
        public double NetRockVolume { get; set; }
        public double NetOilRockVolume { get; set; }
        public double NetGasRockVolume { get; set; }
        public double GrossRockVolume { get; set; }
        public double GrossOilRockVolume { get; set; }
        public double GrossGasRockVolume { get; set; }
        public double OilYield { get; set; }
        public double GasYield { get; set; }
        /// <summary>
        /// Each ByArea value is its own property, so changing a total such as TotalGas leaves
        /// TotalGasByArea as it was.
        /// </summary>
        public double OilEquivalentByArea { get; set; }
        public double GasEquivalentByArea { get; set; }
        public double TotalLiquidsByArea { get; set; }
        public double TotalGasByArea { get; set; }
        public double InPlaceOilEURByArea { get; set; }
        public double InPlaceGasEURByArea { get; set; }
        /// <summary>
        /// The CO2 capacities and their ByArea forms follow the same rule: each is set on its own
        /// and not derived here from the rock volumes above.
        /// </summary>
        public double CO2StorageCapacity { get; set; }
        public double CO2StorageCapacityGas { get; set; }
        public double CO2StorageCapacityByArea { get; set; }
        public double CO2StorageCapacityGasByArea { get; set; }

        #region ICopiesByValue
        public ResourceResults Copy()
        {
            // Lists every property exactly once, in a different order from the declarations. A
            // property added to the class must also be added here, or copies will hold 0 for it.
            ResourceResults copy = new ResourceResults()
            {
                HCEquivalentEUR = this.HCEquivalentEUR,
                TotalLiquids = TotalLiquids,
                TotalGas = TotalGas,
                TotalCondensate = TotalCondensate,
                OilEquivalentEUR = OilEquivalentEUR,
                GasEquivalentEUR = GasEquivalentEUR,
                OilEUR = OilEUR,
                SolutionGasSalesCalculated = SolutionGasSalesCalculated,
                RecoverableRawSolutionGas = RecoverableRawSolutionGas,
                CondensateFromSolutionGasCalculated = CondensateFromSolutionGasCalculated,
                RecoverableRawGasEUR = RecoverableRawGasEUR,
                RecoverableSalesGas = RecoverableSalesGas,
                CondensateFromRawGasCalculated = CondensateFromRawGasCalculated,
                InPlaceOilEquivalent = InPlaceOilEquivalent,
                InPlaceGasEquivalent = InPlaceGasEquivalent,
                InPlaceOilEUR = InPlaceOilEUR,
                InPlaceSolutionGasEUR = InPlaceSolutionGasEUR,
                InPlaceCondensateFromSolutionGasEUR = InPlaceCondensateFromSolutionGasEUR,
                InPlaceGasRawEUR = InPlaceGasRawEUR,
                InPlaceCondensateFromRawGasEUR = InPlaceCondensateFromRawGasEUR,
                NetRockVolume = NetRockVolume,
                NetOilRockVolume = NetOilRockVolume,
                NetGasRockVolume = NetGasRockVolume,
                GrossRockVolume = GrossRockVolume,
                GrossOilRockVolume = GrossOilRockVolume,
                GrossGasRockVolume = GrossGasRockVolume,
                OilYield = OilYield,
                GasYield = GasYield,
                OilEquivalentByArea = OilEquivalentByArea,
                GasEquivalentByArea = GasEquivalentByArea,
                TotalLiquidsByArea = TotalLiquidsByArea,
                TotalGasByArea = TotalGasByArea,
                InPlaceOilEURByArea = InPlaceOilEURByArea,
                InPlaceGasEURByArea = InPlaceGasEURByArea,
                CO2StorageCapacity = CO2StorageCapacity,
                CO2StorageCapacityGas = CO2StorageCapacityGas,
                CO2StorageCapacityByArea = CO2StorageCapacityByArea,
                CO2StorageCapacityGasByArea = CO2StorageCapacityGasByArea
            };

            return copy;
        }
        #endregion // ICopiesByValue
    }
}
