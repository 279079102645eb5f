/*
 * Extends the chart series contract with a read-only sequence of double values.
 */
using System.Collections.Generic;

namespace ZenmeTix.Wpf.Charting
{
    public interface ILineSeries : IChartSeries
    {
        IEnumerable<double> Data { get;  }
    }
}
