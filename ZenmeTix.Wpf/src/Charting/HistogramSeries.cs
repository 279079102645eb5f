using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Media;
using OxyPlot;
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting
{
    /// <summary>
    /// A histogram of one set of values: the values are sorted into numBars equal bins between
    /// bounds rounded outward by RoundingMethod, one <see cref="HistogramColumnItem"/> per bin.
    /// </summary>
    public class HistogramSeries : ChartSeriesBase
    {
        private readonly bool _yAxisIsPercent;
        private readonly int _numBars;
        private readonly string _conversionHint;

        /// <summary>
        /// variableChange is applied to every value before binning; a null yAxisIsPercent gives
        /// frequencies as fractions of the total, false gives raw counts.
        /// </summary>
        public HistogramSeries(IList<double> data,
                               bool? yAxisIsPercent = null,
                               Func<double, double> variableChange = null,
                               string name = null,
                               int numBars = 50,
                               Color? markerColor = null,
                               UnitOfMeasurement? unitOfMeasurement = null,
                               string conversionHint = null)
            : base(name)
        {
            Results = (variableChange == null ? data : data.Select(variableChange)).ToList();
            _numBars = numBars;
            _yAxisIsPercent = yAxisIsPercent ?? true;
            _conversionHint = conversionHint ?? "N2";
            UnitOfMeasurement = unitOfMeasurement ?? UnitOfMeasurement.Empty;
            TrackerFormatString = "{0}\n{1}\n{2:" + (_yAxisIsPercent ? "P1" : "N0") + "}";

            if (markerColor.HasValue)
                Color = Observable.Return(markerColor.Value);

            // The marker colour follows the latest colour stream, so columns and axes take the
            // colour the series is given.
            this.WhenAnyObservable(x => x.Color)
                .Subscribe(x => MarkerColor = x);

            Recalculate();
        }

        public IReadOnlyList<double> Results { get; }

        public object Key { get; set; }

        private Color _MarkerColor = Colors.Black;
        public Color MarkerColor { get => _MarkerColor; set => this.RaiseAndSetIfChanged(ref _MarkerColor, value); }

        private HistogramBoundsRoundingMethod _RoundingMethod = HistogramBoundsRoundingMethod.NearestDecade;
        public HistogramBoundsRoundingMethod RoundingMethod { get => _RoundingMethod; set => this.RaiseAndSetIfChanged(ref _RoundingMethod, value); }

        public double ActualLowerBound { get; private set; }
        public double ActualUpperBound { get; private set; }

        public IList<HistogramColumnItem> ColumnItems { get; private set; } = new List<HistogramColumnItem>();

        /// <summary>
        /// Rebuilds the bounds and the bins from Results with the current rounding method and colour.
        /// </summary>
        public void Recalculate()
        {
            if (Results.Count == 0)
            {
                ActualLowerBound = 0;
                ActualUpperBound = 0;
                ColumnItems = new List<HistogramColumnItem>();
                return;
            }

            (ActualLowerBound, ActualUpperBound) = roundBounds(Results.Min(), Results.Max(), RoundingMethod);

            var width = (ActualUpperBound - ActualLowerBound) / _numBars;
            var counts = new int[_numBars];
            foreach (var value in Results)
            {
                var index = width > 0 ? (int)((value - ActualLowerBound) / width) : 0;
                counts[Math.Max(0, Math.Min(index, _numBars - 1))]++;
            }

            var color = OxyColor.FromArgb(MarkerColor.A, MarkerColor.R, MarkerColor.G, MarkerColor.B);
            var items = new List<HistogramColumnItem>(_numBars);
            for (var i = 0; i < _numBars; i++)
            {
                var lower = ActualLowerBound + i * width;
                var upper = lower + width;
                items.Add(new HistogramColumnItem(_yAxisIsPercent ? (double)counts[i] / Results.Count : counts[i], i)
                {
                    LowerBound = lower,
                    UpperBound = upper,
                    Title = $"{lower.ToString(_conversionHint)} - {upper.ToString(_conversionHint)}",
                    UnitOfMeasurement = UnitOfMeasurement,
                    Color = color
                });
            }
            ColumnItems = items;
        }

        /// <summary>
        /// Rounds the lower bound down and the upper bound up: to multiples of ten (NearestDecade), to
        /// multiples of the power of ten below the span (NearestPowerOfTen, e.g. 0.23 to 0.87 gives 0.2
        /// to 0.9), or to whole numbers (ClosestWholeNumber).
        /// </summary>
        private static (double lower, double upper) roundBounds(double min, double max, HistogramBoundsRoundingMethod method)
        {
            double step;
            switch (method)
            {
                case HistogramBoundsRoundingMethod.NearestDecade:
                    step = 10;
                    break;
                case HistogramBoundsRoundingMethod.NearestPowerOfTen:
                    if (max <= min)
                        return (min, max);
                    step = Math.Pow(10, Math.Floor(Math.Log10(max - min)));
                    break;
                case HistogramBoundsRoundingMethod.ClosestWholeNumber:
                    step = 1;
                    break;
                default:
                    return (min, max);
            }
            return (Math.Floor(min / step) * step, Math.Ceiling(max / step) * step);
        }
    }
}
