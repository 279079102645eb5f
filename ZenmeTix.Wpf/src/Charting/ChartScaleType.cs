/*
 * Names the two chart scale types, linear and logarithmic.
 */
namespace ZenmeTix.Wpf.Charting
{
    public enum ChartScaleType
    {
        Linear,
        Logarithmic
    }
}
