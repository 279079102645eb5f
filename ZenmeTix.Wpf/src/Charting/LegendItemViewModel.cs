using ReactiveUI;

namespace ZenmeTix.Wpf.Charting
{
    /// <summary>
    /// One entry of a chart's legend, for the plotted series it names.
    /// </summary>
    public class LegendItemViewModel : ReactiveObject
    {
        private readonly OxyPlot.Wpf.Series _series;

        public LegendItemViewModel(OxyPlot.Wpf.Series series)
        {
            _series = series;
        }

        public override string ToString() => _series.Title;
    }
}
