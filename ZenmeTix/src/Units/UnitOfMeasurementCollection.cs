using System.Collections.Generic;
using System.Linq;

namespace ZenmeTix.Units
{
    /// <summary>
    /// A list of units of measurement with lookup by name.
    /// </summary>
    public class UnitOfMeasurementCollection : List<UnitOfMeasurement>, IUnitOfMeasurementCollection
    {
        public UnitOfMeasurementCollection() { }

        /// <summary>
        /// The given units are copied in order; a null sequence throws ArgumentNullException.
        /// </summary>
        public UnitOfMeasurementCollection(IEnumerable<UnitOfMeasurement> units) : base(units) { }

        /// <summary>
        /// Exact, case-sensitive match on Name. With duplicate names the first in list order wins,
        /// and no match gives Empty, never null.
        /// </summary>
        public UnitOfMeasurement this[string name]
            => this.Where(x => x.Name == name).DefaultIfEmpty(UnitOfMeasurement.Empty).First();

        /// <summary>
        /// Every built-in unit; a new collection on each access.
        /// </summary>
        public static UnitOfMeasurementCollection Default => new UnitOfMeasurementCollection
        {
            UnitOfMeasurement.Empty,
            UnitOfMeasurement.Equivalent,
            UnitOfMeasurement.Currency,
            UnitOfMeasurement.Percent,
            UnitOfMeasurement.GasVolumes.MCF,
            UnitOfMeasurement.GasVolumes.ThousandCubicMeters,
            UnitOfMeasurement.LiquidVolumes.Barrels,
            UnitOfMeasurement.LiquidVolumes.CubicMeters,
            UnitOfMeasurement.OtherVolumes.Tons,
            UnitOfMeasurement.OtherVolumes.Tonnes,
            UnitOfMeasurement.Energy.MMBTU,
            UnitOfMeasurement.Energy.GJ,
            UnitOfMeasurement.LandArea.Acres,
            UnitOfMeasurement.VolumetricLand.SquareMiles,
            UnitOfMeasurement.Depth.Feet,
            UnitOfMeasurement.Depth.Meters,
        };
    }
}
