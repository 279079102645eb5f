using ReactiveUI;

namespace ZenmeTix.Wpf.Charting
{
    /// <summary>
    /// One entry of a chart's legend, for the plotted series it names.
    /// </summary>
    public class LegendItemViewModel : ReactiveObject
    {
        public LegendItemViewModel(OxyPlot.Wpf.Series series)
        {
            Series = series;
        }

        public OxyPlot.Wpf.Series Series { get; }

        public string Title => Series.Title;

        public override string ToString() => Title;
    }
}
