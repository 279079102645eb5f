/*
 * Holds the data and settings a histogram view draws: the series collection, title, value
 * formatter, X-axis title and unit. When any series changes IsEnabled or Color, the collection is
 * recalculated and NeedsUpdate is incremented. That increment is the view's signal to rebuild its
 * plot from scratch.
 */
using ZenmeTix.MonteCarlo;
using OxyPlot.Wpf;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ZenmeTix;
using ZenmeTix.Extensions;
using OxyPlot;
using OxyPlot.Series;
using Newtonsoft.Json;

namespace ZenmeTix.Wpf.Charting
{
    public class HistogramViewModel : ReactiveObject, IChartViewModel
    {
        private string _Title;
        private Func<double, string> _ValueFormatter;
        private string _XAxisTitle;
        private UnitOfMeasurement _UnitOfMeasurement;
        /// <summary>
        /// Only changes of this counter matter, not its value; each increment triggers one full
        /// rebuild in the view.
        /// </summary>
        private int _NeedsUpdate;

        public HistogramViewModel(IEnumerable<HistogramSeries> data = null)
        {
            Data = new HistogramSeriesCollection(false);

            if (data != null) 
            {
                foreach (var x in data)
                {
                    Data.Add(x);
                }

                // Recalculates once after all initial series are in, rather than after each add;
                // with no initial data no recalculation runs here.
                Data.Recalculate();
            }

            // Recalculating before incrementing NeedsUpdate means the rebuild the increment
            // triggers reads the updated collection.
            Data.ItemChanged
                .Where(x => x.PropertyName == nameof(HistogramSeries.IsEnabled))
                .Subscribe(_ =>
                {
                    Data.Recalculate();
                    NeedsUpdate++;
                });

            // A color change triggers the same recalculate-then-rebuild step as enabling or
            // disabling a series.
            Data.ItemChanged
                .Where(x => x.PropertyName == nameof(HistogramSeries.Color))
                .Subscribe(_ =>
                {
                    Data.Recalculate();
                    NeedsUpdate++;
                });
        }

        public string Title
        {
            get => _Title;
            set => this.RaiseAndSetIfChanged(ref _Title, value);
        }

        public Func<double, string> ValueFormatter
        {
            get => _ValueFormatter;
            set => this.RaiseAndSetIfChanged(ref _ValueFormatter, value);
        }

        public string XAxisTitle
        {
            get => _XAxisTitle;
            set => this.RaiseAndSetIfChanged(ref _XAxisTitle, value);
        }

        public UnitOfMeasurement UnitOfMeasurement
        {
            get => _UnitOfMeasurement;
            set => this.RaiseAndSetIfChanged(ref _UnitOfMeasurement, value);
        }

        public HistogramSeriesCollection Data { get; set; }

        /// <summary>
        /// Raises change notifications, so the view can rebuild the plot after each increment.
        /// </summary>
        public int NeedsUpdate
        {
            get => _NeedsUpdate;
            set => this.RaiseAndSetIfChanged(ref _NeedsUpdate, value);
        }
    }
}
