/*
 * Pairs read-write or read-only minimum and maximum with limits at P100/P00, P99/P01, P90/P10, or
 * unchanged.
 */
namespace ZenmeTix.Wpf.Controls
{
    public enum DistributionLimitOptions
    {
        ReadWriteMinMaxAndLimitToP100andP00,
        ReadWriteMinMaxAndLimitToP99andP01,
        ReadOnlyMinMaxAndLimitToP100andP00,
        ReadOnlyMinMaxAndLimitToP99andP01,
        ReadOnlyMinMaxAndLimitToP90andP10,
        ReadOnlyMinMaxAndDontChangeLimits
    }
}
