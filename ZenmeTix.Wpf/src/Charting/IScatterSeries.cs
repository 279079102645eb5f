/*
 * Extends the chart series contract with read-only OxyPlot scatter points.
 */
using System.Collections.Generic;
using OxyPlot.Series;

namespace ZenmeTix.Wpf.Charting
{
    public interface IScatterSeries : IChartSeries
    {
        IEnumerable<ScatterPoint> Points { get; }
    }
}
