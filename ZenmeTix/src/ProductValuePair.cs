namespace ZenmeTix
{

    /// <summary>
    /// Simple struct of product-value pair. Used for multiportfolio results.
    /// </summary>
    public readonly struct ProductValuePair
    {
        public ProductValuePair(Product product, double value)
        {
            Product = product;
            Value = value;
        }

        /// <inheritdoc />
        public Product Product { get; }

        /// <inheritdoc />
        public double Value { get; }

        /// <summary>
        /// Lets callers write var (product, value) = pair.
        /// </summary>
        public void Deconstruct(out Product product, out double value)
        {
            product = Product;
            value = Value;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // N0 rounds to whole numbers with the current culture's group separators, e.g. 1234.6
            // gives "Oil - 1,235" in en-US.
            return $"{Product.Name} - {Value:N0}";
        }
    }
}
