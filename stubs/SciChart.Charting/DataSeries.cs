// Stand-in for SciChart's data series: an XyDataSeries holds the x and y values appended to it,
// in order, under its name.
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    public class XyDataSeries<TX, TY>
    {
        private readonly List<TX> _xValues = new List<TX>();
        private readonly List<TY> _yValues = new List<TY>();

        public string SeriesName { get; set; }

        /// <summary>Adds one point at the end of the series.</summary>
        public void Append(TX x, TY y)
        {
            _xValues.Add(x);
            _yValues.Add(y);
        }
    }
}
