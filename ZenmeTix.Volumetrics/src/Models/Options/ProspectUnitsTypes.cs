/*
 * Groups unit enumerations for resources, area, depth and thickness, rock volume, yield, CO2 mass
 * and density, and the equivalent resource, all nested inside one class that has no fields.
 */
using ZenmeTix.Utility;
using Newtonsoft.Json;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Models.Options
{
    public class ProspectUnitsTypes
    {
        /// <summary>
        /// The explicit public constructor does nothing, since the class holds no state.
        /// </summary>
        public ProspectUnitsTypes() { }

        public enum ResourceUnits
        {
            MBO,
            MMBO,
            MMCubicF,
            BCubicF,
            MCubicMetres,
            MMCubicMetres,
            BCubicMetres
        }

        public enum AreaUnits
        {
            Acres,
            Hectares,
            SquareKm,
        }
        public enum DepthAndThicknessUnits
        {
            Feet,
            Metres
        }

        public enum RockVolumeUnits
        {
            AcreFeet,
            ThousandsOfAcreFeet,
            MillionsOfCubicMetres,
            BillionsOfCubicMetres,
            ThousandsOfCubicMetres,
        }

        public enum YieldUnits
        {
            BblMCF_AcreFeet,
            MetresCubed_Hectare,
            MetresCubed_KilometreSquared,
        }
        /// <summary>
        /// HCYieldUnit picks a whole unit system, Imperial or SI, whereas YieldUnits names specific
        /// yield units.
        /// </summary>
        public enum HCYieldUnit
        {
            Imperial,
            SI
        }

        public enum CO2Units
        {
            Gigaton,
            Megaton,
            kiloton,
            ton,
        }

        public enum CO2DensityUnits
        {
            kg_m_cubed,
            g_cm_cubed
        }

        public enum EquivalentResource
        {
            Oil,
            Gas,
        }
    }
}
