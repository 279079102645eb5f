/*
 * Lists the two chance aggregation strategies, WeakestLink and Product.
 */
namespace ZenmeTix.Volumetrics.Models
{
    public enum ChanceAggregationStrategy
    {
        WeakestLink,
        Product,
    }
}
