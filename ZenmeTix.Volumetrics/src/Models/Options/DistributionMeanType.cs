/*
 * Lists two distribution mean options: the average of all values, or the average between P99 and
 * P01.
 */
namespace ZenmeTix.Volumetrics.Models.Options
{
    public enum DistributionMeanType
    {
        AverageOfAll,
        AverageBetweenP99_P01,
    }
}
