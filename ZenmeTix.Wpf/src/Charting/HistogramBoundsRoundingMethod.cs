/*
 * Lists the ways histogram bounds may be rounded, including none.
 */
namespace ZenmeTix.Wpf.Charting
{
    public enum HistogramBoundsRoundingMethod
    {
        NearestDecade,
        NearestPowerOfTen,
        None,
        ClosestWholeNumber
    }
}
