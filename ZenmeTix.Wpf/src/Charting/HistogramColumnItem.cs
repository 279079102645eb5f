/*
 * Holds one histogram bin as an OxyPlot column item. It adds a title, a unit and the bin's lower
 * and upper bounds. The column value doubles as the bin's frequency.
 */
using ZenmeTix.MonteCarlo;
using OxyPlot;
using OxyPlot.Series;
using System.Reactive.Disposables;
using ZenmeTix;

namespace ZenmeTix.Wpf.Charting
{
    public class HistogramColumnItem : ColumnItem
    {
        public HistogramColumnItem()
        {
        }

        /// <summary>
        /// A category index of -1 is kept unless the caller passes an explicit category.
        /// </summary>
        public HistogramColumnItem(double value, int categoryIndex = -1)
        {
            Value = value;
            CategoryIndex = categoryIndex;
        }

        public string Title { get; set; }

        public double LowerBound { get; set; }
        public double UpperBound { get; set; }
        /// <summary>
        /// Midpoint between the bounds; for example, bounds 2 and 6 give 2 + (6 - 2) / 2 = 4.
        /// </summary>
        public double MidPoint => LowerBound + ((UpperBound - LowerBound) / 2);

        public double Frequency => Value;

        public UnitOfMeasurement UnitOfMeasurement { get; set; }
    }
}
