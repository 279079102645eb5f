using System.Collections.Generic;
using ZenmeTix.Utility;

namespace ZenmeTix
{
    /// <summary>
    /// The products of a portfolio, each with the name of its unit of measurement.
    /// </summary>
    public interface IProductList : IList<Product>, ICopiesByValue<IProductList>
    {
        /// <summary>
        /// The product with the given name, or Product.None.
        /// </summary>
        Product this[string name] { get; }

        IEnumerable<string> Names { get; }

        string GetUnitOfMeasurementName(Product product);

        void SetUnitOfMeasurement(Product product, UnitOfMeasurement unit);

        void Remove(string name);

        void AddRange(IEnumerable<Product> products);

        void Move(int oldIndex, int newIndex);
    }
}
