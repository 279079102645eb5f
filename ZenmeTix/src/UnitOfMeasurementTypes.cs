using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenmeTix
{
    /// <summary>
    /// The physical state of a product. The older names (HydrocarbonLiquid, HydrocarbonGas,
    /// Other) and the newer ones (Liquid/Hydrocarbon, Gas, NonFluid/Water) name the same three
    /// kinds, so units allowed for one name are allowed for its alias.
    /// </summary>
    public enum ProductFluidType
    {
        HydrocarbonLiquid = 0,
        Liquid = HydrocarbonLiquid,
        Hydrocarbon = HydrocarbonLiquid,
        HydrocarbonGas = 1,
        Gas = HydrocarbonGas,
        Other = 2,
        NonFluid = Other,
        Water = Other,
    }

    /// <summary>
    /// Whether a product earns revenue or only costs money.
    /// </summary>
    public enum ProductAccountingCategory
    {
        Revenue = 0,
        NetRevenue = Revenue,
        Expense = 1,
    }

    /// <summary>
    /// The quantity a unit of measurement measures; None means no particular one.
    /// </summary>
    public enum UnitOfMeasurementType
    {
        None = 0,
        Other,
        General,
        Volume,
        ProductVolume,
        Resource,
        Currency,
        Energy,
        Land,
        Area,
        VolumetricLand,
        Depth,
    }

    /// <summary>
    /// The unit that products are converted into to be added up (e.g. barrels of oil equivalent).
    /// Each product's volume is divided by its conversion factor, the number of product units that
    /// make one equivalent unit; products without a factor count one to one.
    /// </summary>
    public class EquivalentUnit
    {
        [JsonConstructor]
        public EquivalentUnit(string name, string abbreviation, IDictionary<string, double> conversionFactors = null)
        {
            Name = name;
            Abbreviation = abbreviation;
            ConversionFactors = new Dictionary<string, double>(conversionFactors ?? new Dictionary<string, double>(), StringComparer.InvariantCultureIgnoreCase);
        }

        public string Name { get; }

        public string Abbreviation { get; }

        /// <summary>
        /// Product name to the number of that product's units in one equivalent unit.
        /// </summary>
        public IDictionary<string, double> ConversionFactors { get; }

        public double ToEquivalent(string productName, double value)
        {
            return productName != null && ConversionFactors.TryGetValue(productName, out var factor)
                ? value / factor
                : value;
        }

        /// <summary>
        /// Barrels of oil equivalent: six units of gas to one of liquid.
        /// </summary>
        public static EquivalentUnit Default { get; } = new EquivalentUnit("Barrels of Oil Equivalent", "BOE",
            new Dictionary<string, double>
            {
                { Products.Oil.Name, 1.0 },
                { Products.Ngl.Name, 1.0 },
                { Products.Condensate.Name, 1.0 },
                { Products.Gas.Name, 6.0 },
            });
    }

    /// <summary>
    /// The configured units of measurement, looked up by name.
    /// </summary>
    public interface IUnitOfMeasurementCollection : ICollection<UnitOfMeasurement>
    {
        /// <summary>
        /// The unit with the given name, or UnitOfMeasurement.Empty when there is none.
        /// </summary>
        UnitOfMeasurement this[string name] { get; }
    }

    /// <summary>
    /// A product to unit of measurement map that can be serialized.
    /// </summary>
    public interface IProductToUnitOfMeasurementMap : IDictionary<Product, UnitOfMeasurement>
    {
    }
}
