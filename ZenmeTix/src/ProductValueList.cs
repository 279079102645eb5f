/*
 * Holds product/value pairs for one portfolio, with lookups by product name (case-insensitive) or
 * by Product equality. A lookup that finds nothing returns Product.None paired with NaN. The
 * setters use that result to choose between replacing the matched pair in place and appending. A
 * nested view lists the items in the debugger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using ZenmeTix.Utility;

namespace ZenmeTix
{
    /// <summary>
    /// List of product result items for an individual portfolio.
    /// </summary>
    [DebuggerTypeProxy(typeof(ProductResultsListDebugView))]
    public class ProductValueList : List<ProductValuePair>, ICopiesByValue<ProductValueList>
    {
        public ProductValueList() { }

        public ProductValueList(IEnumerable<ProductValuePair> initialContents)
            : base(initialContents)
        {
        }

        public ProductValueList(int capacity) : base(capacity) { }

        public ProductValuePair this[string productName]
        {
            get
            {
                foreach (var u in this)
                    if (u.Product.Name.Equals(productName, StringComparison.InvariantCultureIgnoreCase))
                        return u;

                // Product.None has an empty name, which the setters test to tell a miss from a
                // hit.
                return new ProductValuePair(Product.None, double.NaN);
            }
            set
            {
                var current = this[productName];
                // A match is replaced at its own index, otherwise the value is appended at the
                // end. A stored pair whose product name is blank also counts as a miss here.
                if (!string.IsNullOrWhiteSpace(current.Product.Name))
                    replaceItem(current, value);
                else
                    Add(value);
            }
        }

        public ProductValuePair this[Product product]
        {
            get
            {
                foreach (var u in this)
                    if (u.Product.Equals(product))
                        return u;

                return new ProductValuePair(Product.None, double.NaN);
            }
            set
            {
                var current = this[product];
                if (!string.IsNullOrWhiteSpace(current.Product.Name))
                    replaceItem(current, value);
                else
                    Add(value);
            }
        }

        /// <inheritdoc />
        public ProductValueList Copy()
        {
            return new ProductValueList(this);
        }

        private void replaceItem(ProductValuePair toRemove, ProductValuePair toInsert)
        {
            var index = IndexOf(toRemove);
            // Remove drops the first pair equal to toRemove under default struct equality, so
            // Insert puts the replacement at the index found just above.
            Remove(toRemove);
            Insert(index, toInsert);
        }

        internal class ProductResultsListDebugView
        {
            private readonly ProductValueList productResultsList;

            public ProductResultsListDebugView(ProductValueList productResultsList)
            {
                this.productResultsList = productResultsList;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public List<ProductValuePair> Items => productResultsList.ToList();
        }
    }
}
