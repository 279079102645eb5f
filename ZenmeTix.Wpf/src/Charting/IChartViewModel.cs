/*
 * Declares a chart view model with a settable title and x-axis title.
 */
namespace ZenmeTix.Wpf.Charting
{
    public interface IChartViewModel
    {
        string Title { get; set; }
        string XAxisTitle { get; set; }
    }
}
