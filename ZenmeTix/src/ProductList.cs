using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using ZenmeTix.Annotations;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using Newtonsoft.Json;
using static ZenmeTix.Extensions.INCC;
using static ZenmeTix.Extensions.INotifyPropertyChangedExtensions;

namespace ZenmeTix
{
    /// <summary>
    /// A list containing products which can be hydrocarbon bearing, water, etc.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ProductList : IProductList
    {
        /// <summary>
        /// The inner list of product objects.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private readonly List<Product> _inner;

        /// <summary>
        /// Unit of measure mapping.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private readonly Dictionary<Product, string> _unitMap;

        /// <summary>
        /// A buffer to keep track of recently deleted items so that unit inheritance can occur
        /// when products are edited and saved.
        /// </summary>
        [JsonIgnore]
        private readonly Dictionary<Product, string> _recentlyDeletedUnitsMap;

        public ProductList()
        {
            _inner = new List<Product>();
            _unitMap = new Dictionary<Product, string>();
            _recentlyDeletedUnitsMap = new Dictionary<Product, string>();
        }

        /// <summary>
        /// initialContents is enumerated three times, and every product starts with an empty unit.
        /// Two equal products make ToDictionary throw ArgumentException.
        /// </summary>
        public ProductList([NotNull] IEnumerable<Product> initialContents)
        {
            _inner = new List<Product>(initialContents);
            _unitMap = initialContents.ToDictionary(p => p, _ => UnitOfMeasurement.Empty.Name);
            _recentlyDeletedUnitsMap = initialContents.ToDictionary(p => p, _ => UnitOfMeasurement.Empty.Name);
        }

        /// <summary>
        /// Get the product with the name matching the argument. If no matching product is found,
        /// Product.None is returned.
        /// </summary>
        public Product this[string name] => _inner.Where(x => x.Name == name).FallbackIfEmpty(Product.None).First();

        /// <summary>
        /// The names of the products.
        /// </summary>
        public IEnumerable<string> Names => this.Select(x => x.Name);

        /// <summary>
        /// Get the name of the unit of measure associated with this product. Returns UnitOfMeasurement.Empty
        /// if there is no measure present.
        /// </summary>
        public string GetUnitOfMeasurementName(Product product)
        {
            // Unknown products get the empty unit name instead of an exception.
            return _unitMap.TryGetValue(product, out var result) ? result : UnitOfMeasurement.Empty.Name;
        }

        /// <summary>
        /// Set the name of the unit of measurement name associated with a product.
        /// </summary>
        public void SetUnitOfMeasurement(Product product, UnitOfMeasurement unit)
        {
            // The key is the whole product, so a product differing in any field needs its own
            // entry. The product does not have to be in the list.
            _unitMap[product] = unit.Name;
        }

        /// <inheritdoc />
        public void Remove(string name)
        {
            // An unknown name resolves to Product.None, which removes nothing.
            Remove(this[name]);
        }

        /// <inheritdoc />
        public void Insert(int index, Product item)
        {
            Ensure.ArgumentNotNull(item, nameof(item));
            // Names must be non-blank and unique. Uniqueness is by name alone, compared
            // case-sensitively, although equality uses all fields.
            if (string.IsNullOrWhiteSpace(item.Name))
                throw new ArgumentOutOfRangeException("Cannot be null or whitespace");
            if (this.Any(x => x.Name == item.Name))
                throw new ArgumentException("Must be unique.");

            _inner.Insert(index, item);

            // A product equal to one removed earlier gets its old unit back. Shown code never
            // prunes the buffer, so the latest removal wins.
            if (_recentlyDeletedUnitsMap.TryGetValue(item, out var unitName))
                _unitMap[item] = unitName;
            else
                _unitMap[item] = UnitOfMeasurement.Empty.Name;
        }

        /// <summary>
        /// Add a range of product objects.
        /// </summary>
        public void AddRange(IEnumerable<Product> products)
        {
            // Each product goes through Insert; a failure part-way keeps the products already
            // added.
            foreach (var product in products)
                Insert(_inner.Count, product);
        }

        /// <summary>
        /// Move an item in the product list from the old index to the new index.
        /// </summary>
        public void Move(int oldIndex, int newIndex)
        {
            // The unit map is untouched. newIndex applies after removal: moving 0 to 2 in [A,B,C]
            // gives [B,C,A].
            var item = _inner[oldIndex];
            _inner.RemoveAt(oldIndex);
            _inner.Insert(newIndex, item);
        }

        public void Add(Product item)
        {
            Insert(_inner.Count, item);
        }

        /// <inheritdoc />
        public void Clear()
        {
            _inner.Clear();
            // Units are buffered before clearing, so products added back keep their unit.
            _unitMap.ForEach(x => _recentlyDeletedUnitsMap[x.Key] = x.Value);
            _unitMap.Clear();
        }

        /// <inheritdoc />
        public bool Contains(Product item) => _inner.Contains(item);

        /// <inheritdoc />
        public void CopyTo(Product[] array, int arrayIndex) => _inner.CopyTo(array, arrayIndex);

        public bool Remove(Product item)
        {
            // If this item is hanging around in the unit map,
            // save it for later. We may need to inherit this unit
            // name in the future if the user is making changes
            // and has not saved the product series to the database.
            if (_unitMap.TryGetValue(item, out var unitName))
                _recentlyDeletedUnitsMap[item] = unitName;

            _unitMap.Remove(item);
            return _inner.Remove(item);
        }

        /// <inheritdoc />
        public int Count => _inner.Count;

        /// <inheritdoc />
        public bool IsReadOnly => false;

        /// <inheritdoc />
        public IEnumerator<Product> GetEnumerator() => _inner.GetEnumerator();

        /// <inheritdoc />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => GetEnumerator();

        /// <inheritdoc />
        public int IndexOf(Product item) => _inner.IndexOf(item);

        /// <inheritdoc />
        public void RemoveAt(int index)
        {
            // If this item is hanging around in the unit map,
            // save it for later. We may need to inherit this unit
            // name in the future if the user is making changes
            // and has not saved the product series to the database.
            var toRemove = _inner[index];
            if (_unitMap.TryGetValue(toRemove, out var unitName))
                _recentlyDeletedUnitsMap[toRemove] = unitName;

            _unitMap.Remove(toRemove);
            _inner.RemoveAt(index);
        }

        /// <inheritdoc />
        public Product this[int index]
        {
            get => _inner[index];
            // Assignment applies the name checks and unit bookkeeping of RemoveAt and Insert.
            set
            {
                Ensure.ArgumentNotNull(value, nameof(value));
                if (string.IsNullOrWhiteSpace(value.Name))
                    throw new ArgumentOutOfRangeException("Cannot be null or whitespace");
                if (_inner.Where((x, i) => i != index).Any(x => x.Name == value.Name))
                    throw new ArgumentException("Must be unique.");

                RemoveAt(index);
                Insert(index, value);
            }
        }

        /// <inheritdoc />
        private ProductList Copy()
        {
            // The constructor gives every product an empty unit, so the map is cleared and
            // refilled from the source. This also carries units for products not in the list; the
            // deleted buffer is not copied.
            var list = new ProductList(_inner.Select(x => x.Copy()));
            list._unitMap.Clear();

            foreach (var (product, name) in _unitMap)
                list._unitMap.Add(product, name);

            return list;
        }

        /// <inheritdoc />
        IProductList ICopiesByValue<IProductList>.Copy() => Copy();
    }
}
