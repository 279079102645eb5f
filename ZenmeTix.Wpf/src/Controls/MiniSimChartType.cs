/*
 * Lists the mini simulation chart kinds: probit, tornado and histogram.
 */
namespace ZenmeTix.Wpf.Controls
{
    public enum MiniSimChartType
    {
        Probit,
        Tornado,
        Histogram
    }
}
