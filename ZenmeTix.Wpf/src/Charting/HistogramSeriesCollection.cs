using System;
using System.Collections.Generic;

namespace ZenmeTix.Wpf.Charting
{
    /// <summary>
    /// The histograms drawn together on one chart, with a group name that defaults to an empty
    /// string. Item changes are tracked, so ItemChanged reports a series' IsEnabled or Color.
    /// </summary>
    public class HistogramSeriesCollection : ReactiveUI.Legacy.ReactiveList<HistogramSeries>
    {
        /// <summary>
        /// With recalculateOnChange, every added or removed series makes the whole collection
        /// recalculate; without it the owner calls <see cref="Recalculate"/> itself.
        /// </summary>
        public HistogramSeriesCollection(bool recalculateOnChange = true)
        {
            ChangeTrackingEnabled = true;
            if (recalculateOnChange)
                Changed.Subscribe(_ => Recalculate());
        }

        public string GroupName { get; set; } = "";

        public void Add(IEnumerable<HistogramSeries> series)
        {
            foreach (var x in series)
                Add(x);
        }

        public void Recalculate()
        {
            foreach (var series in this)
                series.Recalculate();
        }
    }
}
