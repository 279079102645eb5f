using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using static ZenmeTix.Extensions.INCC;

namespace ZenmeTix
{
    /// <summary>
    /// <para>Struct encapsulating the concept of a product.</para>
    /// <para>For the sake of making a compatible TypeConverter, there is
    /// ONE REQUIRED INVARIANT: A Product can not have a '|' in its name.
    /// The pipe character is used by the converter to split the string
    /// apart into values.</para>
    /// </summary>
    [TypeConverter(typeof(ProductConverter))]
    public struct Product : IEquatable<Product>, ICopiesByValue<Product>
    {
        /// <summary>
        /// Json.NET builds products through this constructor, matching parameters by name. A null
        /// name becomes empty.
        /// </summary>
        [JsonConstructor]
        public Product(string name, 
                       ProductFluidType fluidType, 
                       ProductAccountingCategory category,
                       bool canShrink = false)
        {
            Name = name ?? string.Empty;
            AccountingCategory = category;
            CanShrink = canShrink;
            FluidType = fluidType;
        }

        /// <summary>
        /// The Product name.
        /// </summary>
        [JsonProperty]
        public string Name { get; set; }

        /// <summary>
        /// The Product types..
        /// </summary>
        [JsonProperty]
        public ProductAccountingCategory AccountingCategory { get; set; }

        /// <summary>
        /// The Product fluid type.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ProductFluidType FluidType { get; set; }

        /// <summary>
        /// Gets or sets whether or not the product can shrink.
        /// </summary>
        [JsonProperty]
        public bool CanShrink { get; set; }

        /// <inheritdoc />
        public Product Copy()
        {
            // Every field is a value type or a string, so the copy equals the original.
            return new Product
            {
                Name = Name,
                AccountingCategory = AccountingCategory,
                CanShrink = CanShrink,
                FluidType = FluidType
            };
        }

        /// <inheritdoc />
        public bool Equals(Product other)
        {
            // All four fields take part. Two products with the same name but a different category
            // or fluid type are different keys in ProductList's unit map.
            return other.Name == Name &&
                   other.AccountingCategory == AccountingCategory &&
                   other.CanShrink == CanShrink &&
                   other.FluidType == FluidType;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is Product ohmy && Equals(ohmy);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Combines the same four fields as Equals, in the same order, by multiply-xor. Name
            // can be null in default(Product) because the constructor is skipped.
            return (((unchecked((int) 2166136261 * 16777619) ^ (Name ?? string.Empty).GetHashCode()) * 16777619 ^
                    AccountingCategory.GetHashCode()) * 16777619 ^
                   CanShrink.GetHashCode()) * 16777619 ^
                   FluidType.GetHashCode();
        }

        /// <inheritdoc />
        public static bool operator ==(Product lhs, Product rhs)
        {
            return lhs.Equals(rhs);
        }

        /// <inheritdoc />
        public static bool operator !=(Product lhs, Product rhs)
        {
            return !(lhs == rhs);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Only the name is returned, so this cannot round-trip; ProductConverter writes the
            // full pipe-separated form.
            return Name;
        }

        /// <summary>
        /// None has an empty name. ProductValueList treats a pair with a blank product name as "not
        /// found".
        /// </summary>
        public static Product None { get; } = new Product(string.Empty, ProductFluidType.Other,
            ProductAccountingCategory.Expense, false);
    }

    /// <summary>
    /// Converter for the Product type.
    /// </summary>
    public class ProductConverter : TypeConverter
    {
        /// <inheritdoc />
        public override bool CanConvertFrom(ITypeDescriptorContext context,
                                            Type sourceType)
        {
            if (sourceType == typeof(string)) return true;
            return base.CanConvertFrom(context, sourceType);
        }

        /// <inheritdoc />
        public override object ConvertFrom(ITypeDescriptorContext context,
                                           System.Globalization.CultureInfo culture,
                                           object value)
        {
            // Null converts to Product.None rather than throwing.
            if (value == null)
                return Product.None;

            if (value is string s)
            {
                // Splitting on '|' is why names may not contain a pipe.
                // "Gas|HydrocarbonGas|Revenue|True" yields the Gas product; fields after the
                // fourth are ignored.
                var values = s.Split('|').ToList();

                // Fewer than four fields throw InvalidOperationException.
                if (values.Count < 4)
                    throw new InvalidOperationException("There must be four or more properties to fully define a product.");

                // Enum.Parse is case-sensitive and throws on an unknown name.
                var fluidType = (ProductFluidType)Enum.Parse(typeof(ProductFluidType), values[1]);
                var type = (ProductAccountingCategory)Enum.Parse(typeof(ProductAccountingCategory), values[2]);
                bool canShrink = bool.Parse(values[3]);

                return new Product(values[0], fluidType, type, canShrink);
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <inheritdoc />
        public override object ConvertTo(ITypeDescriptorContext context,
                                         System.Globalization.CultureInfo culture,
                                         object value,
                                         Type destinationType)
        {
            // Null is written as Product.None, giving "|Other|Expense|False".
            value = value ?? Product.None;
            Product product;
            if (value is Product p) product = p;
            else return base.ConvertTo(context, culture, value, destinationType);

            // The fields are joined in the order ConvertFrom reads them back.
            if (destinationType == typeof(string))
                return new[] {
                    product.Name,
                    product.FluidType.ToString(),
                    product.AccountingCategory.ToString(),
                    product.CanShrink.ToString()
                }.Aggregate((a, b) => a + "|" + b);

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// The static class which defines the global list of
    /// Product objects.
    /// </summary>
    public static class Products
    {
        /// <summary>
        /// Gas is the only built-in product created with CanShrink set.
        /// </summary>
        public static Product Gas = new Product("Gas", 
            ProductFluidType.HydrocarbonGas,
            ProductAccountingCategory.Revenue, true);

        public static Product Oil = new Product("Oil", 
            ProductFluidType.HydrocarbonLiquid,
            ProductAccountingCategory.Revenue);

        public static Product Ngl = new Product("NGL", 
            ProductFluidType.HydrocarbonLiquid,
            ProductAccountingCategory.Revenue);

        public static Product Condensate = new Product("Condensate", 
            ProductFluidType.HydrocarbonLiquid,
            ProductAccountingCategory.Revenue);

        public static Product Water = new Product("Water", ProductFluidType.Other,
            ProductAccountingCategory.Expense);

        /// <summary>
        /// Equivalent is left out of DefaultProductList; WithEquivalent adds it. DefaultProductList
        /// builds a new list on each access.
        /// </summary>
        public static Product Equivalent = new Product("Equivalent", ProductFluidType.Other,
            ProductAccountingCategory.Revenue);

        /// <summary>
        /// Gets a default list of products.
        /// </summary>
        public static IProductList DefaultProductList => new ProductList
        {
            Oil, Gas, Ngl, Condensate, Water,
        };

        /// <summary>
        /// Create a new product list copied from the source one, but with
        /// the addition of the Equivalent product type (useful for making
        /// revenue streams).
        /// </summary>
        public static IProductList WithEquivalent(this IProductList source)
        {
            var newList = source.Copy();
            // Placed at index 0. With a ProductList source this throws ArgumentException if a
            // product named "Equivalent" is already present.
            newList.Insert(0, Equivalent);

            return newList;
        }

        /// <summary>
        /// Do a LINQ filter on the products to only select the HC products.
        /// </summary>
        public static IEnumerable<Product> Hydrocarbons(this IEnumerable<Product> products)
        {
            // These methods are not iterators, so the null check runs at call time while the
            // filter itself stays lazy.
            Ensure.ArgumentNotNull(products, nameof(products));
            return products.Where(x => x.FluidType == ProductFluidType.HydrocarbonGas ||
                                       x.FluidType == ProductFluidType.HydrocarbonLiquid);
        }

        /// <summary>
        /// Do a LINQ filter on the products to only select revenue products.
        /// </summary>
        public static IEnumerable<Product> RevenueProducts(this IEnumerable<Product> products)
        {
            Ensure.ArgumentNotNull(products, nameof(products));
            return products.Where(x => x.AccountingCategory == ProductAccountingCategory.Revenue);
        }

        /// <summary>
        /// Do a LINQ filter on the products to only select expense products.
        /// </summary>
        public static IEnumerable<Product> ExpenseProducts(this IEnumerable<Product> products)
        {
            Ensure.ArgumentNotNull(products, nameof(products));
            return products.Where(x => x.AccountingCategory == ProductAccountingCategory.Expense);
        }

        /// <summary>
        /// Select each name from a list of product objects.
        /// </summary>
        public static IEnumerable<string> Names(this IEnumerable<Product> products)
        {
            Ensure.ArgumentNotNull(products, nameof(products));
            return products.Select(x => x.Name);
        }
    }
}
