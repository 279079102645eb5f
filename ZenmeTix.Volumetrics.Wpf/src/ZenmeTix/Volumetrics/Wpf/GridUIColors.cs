/*
 * Hex color strings for grid backgrounds; resource, rock volume and yield share one grey.
 */
namespace ZenmeTix.Volumetrics.Wpf
{
    public static class GridUIColors
    {
        public const string DefaultGrey = "#F5F6F7";

        public const string ResourceGrey = "#A6A6A6";

        public const string RockVolumeGrey = "#A6A6A6";

        public const string YieldGrey = "#A6A6A6";
    }
}
