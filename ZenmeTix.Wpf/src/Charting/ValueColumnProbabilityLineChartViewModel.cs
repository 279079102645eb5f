/*
 * Turns a list of value and probability series into pairs of OxyPlot series. Each series with
 * non-zero statistics yields a column series of values and a line series of transformed
 * percentages. Both plot six categories in order: P99, P90, P50, mean or clipped mean, P10 and
 * P01. One shared change set from ZenmeTixSeries feeds three pipelines. The first filters and
 * transforms series into OxySeries, the second runs each series' Invalidate command, and the third
 * joins the distinct units into one string. The visibility of each OxyPlot series follows the
 * source series' IsEnabled.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using ZenmeTix;
using OxyPlot.Wpf;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ColumnSeries = OxyPlot.Wpf.ColumnSeries;
using LineSeries = OxyPlot.Wpf.LineSeries;

namespace ZenmeTix.Wpf.Charting
{
    public class ValueColumnProbabilityLineChartViewModel : ReactiveObject
    {
        /// <summary>
        /// Filled only by the Bind step in the constructor; each pair is built from one source
        /// series at the same time.
        /// </summary>
        private readonly ReadOnlyObservableCollection<(ColumnSeries columnSeries, LineSeries lineSeries)> _OxySeries;
        private string _Title;
        private bool _IsClippedMean;
        private Func<double, string> _ValueFormatter;
        private readonly ObservableAsPropertyHelper<string> _UnitOfMeasurement;

        public ValueColumnProbabilityLineChartViewModel(IEnumerable<ValueColumnProbabilityLineSeries> initialContents = null)
        {
            // Initial contents are copied into a new collection; null gives an empty one.
            ZenmeTixSeries = new ObservableCollectionExtended<ValueColumnProbabilityLineSeries>(initialContents ?? Enumerable.Empty<ValueColumnProbabilityLineSeries>());
            // RefCount lets the three pipelines below share one subscription to the collection's
            // change set.
            var zenmetixObservableListChangeSetObservable = ZenmeTixSeries.ToObservableChangeSet()
                                                                .RefCount();
            
            // AutoRefresh turns property changes on a series into refresh notifications, throttled
            // by InputDelay on the UI scheduler. On each refresh the filter is checked again, so a
            // series whose statistics become null or zero drops out of OxySeries. Bind resets the
            // target collection instead of sending single changes when a change set holds more
            // than 25 changes.
            zenmetixObservableListChangeSetObservable.AutoRefresh(propertyChangeThrottle: UiConstants.InputDelay, scheduler: RxApp.MainThreadScheduler)
                                                .Filter(x => x.ValueStatistics != null &&
                                                             x.TransformedPercentages != null &&
                                                             !x.ValueStatistics.Equals(DistributionStatistics.Zero) &&
                                                             !x.TransformedPercentages.Equals(DistributionStatistics.Zero))
                                                .Transform(zenmetixSeries => (createOxyColumnSeries(zenmetixSeries), createOxyLineSeries(zenmetixSeries)))
                                                .Bind(out _OxySeries, resetThreshold: 25)
                                                .Subscribe();

            // SubscribeMany runs once for each series as it enters the list. Execute returns a
            // cold observable, so the inner Subscribe is what makes the Invalidate command run.
            zenmetixObservableListChangeSetObservable.SubscribeMany(x => x.Invalidate.Execute().Subscribe())
                                                .Subscribe();
            
            // Every change set recomputes the text from the whole ZenmeTixSeries, including series
            // the filter left out. For example, units m, m and s give "m, s".
            _UnitOfMeasurement = zenmetixObservableListChangeSetObservable.Select(_ => string.Join(", ",
                                                                                              ZenmeTixSeries.Select(x => x.UnitOfMeasurement).Distinct()))
                                                                     .ToProperty(this, nameof(UnitOfMeasurement));
        }

        public ObservableCollectionExtended<ValueColumnProbabilityLineSeries> ZenmeTixSeries { get; }

        public ReadOnlyObservableCollection<(ColumnSeries columnSeries, LineSeries lineSeries)> OxySeries => _OxySeries;

        public string Title
        {
            get => _Title;
            set => this.RaiseAndSetIfChanged(ref _Title, value);
        }

        public bool IsClippedMean
        {
            get => _IsClippedMean;
            set => this.RaiseAndSetIfChanged(ref _IsClippedMean, value);
        }

        public Func<double, string> ValueFormatter
        {
            get => _ValueFormatter;
            set => this.RaiseAndSetIfChanged(ref _ValueFormatter, value);
        }

        public string UnitOfMeasurement => _UnitOfMeasurement.Value;

        /// <summary>
        /// Columns use the series color lightened halfway to white, with alpha kept, and casting to
        /// byte truncates. For example, red (255, 0, 0) becomes G = (255 - 0) * 0.5 + 0 = 127.5, so
        /// the result is (255, 127, 127).
        /// </summary>
        private ColumnSeries createOxyColumnSeries(ValueColumnProbabilityLineSeries zenmetixSeries)
        {
            var disposable = new CompositeDisposable();

            var columnSeries = new ColumnSeries();
            columnSeries.Title = zenmetixSeries.Title;
            columnSeries.StrokeColor = System.Windows.Media.Colors.Black;
            columnSeries.StrokeThickness = 1;
            var color = (System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString(zenmetixSeries.ColorHex);
            float R = color.R;
            float G = color.G;
            float B = color.B;
            R = ((255 - R) * 0.5f) + R;
            G = ((255 - G) * 0.5f) + G;
            B = ((255 - B) * 0.5f) + B;

            color = System.Windows.Media.Color.FromArgb(color.A, (byte)R, (byte)G, (byte)B);
            columnSeries.Color = color;
            columnSeries.FillColor = color;
            // A disabled series is collapsed rather than removed, so it keeps its place in
            // OxySeries.
            zenmetixSeries.WhenAnyValue(x => x.IsEnabled)
                     .Select(x => x ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed)
                     .BindTo(columnSeries, x => x.Visibility)
                     .DisposeWith(disposable);

            var balVariable = ZenmeTixApp.UiConfig.Aliases.Portfolio;
            // Tracker text shows the series title on the first line, then category and value, each
            // with one decimal.
            columnSeries.TrackerFormatString = $"{{0}}\n{{1:N1}} = {{2:N1}}";

            // The category index fixes column order: 0 is P99, 1 is P90, 2 is P50, 3 is the mean,
            // 4 is P10 and 5 is P01. The line series uses the same x positions.
            columnSeries.Items.Add(new ColumnItem(zenmetixSeries.ValueStatistics.P99, 0));
            columnSeries.Items.Add(new ColumnItem(zenmetixSeries.ValueStatistics.P90, 1));
            columnSeries.Items.Add(new ColumnItem(zenmetixSeries.ValueStatistics.P50, 2));

            // IsClippedMean is read only when a series is built; changing it later does not alter
            // series already in OxySeries.
            if (IsClippedMean)
            {
                columnSeries.Items.Add(new ColumnItem(zenmetixSeries.ValueStatistics.ClippedMean, 3));
            }
            else
            {
                columnSeries.Items.Add(new ColumnItem(zenmetixSeries.ValueStatistics.Mean, 3));
            }

            columnSeries.Items.Add(new ColumnItem(zenmetixSeries.ValueStatistics.P10, 4));
            columnSeries.Items.Add(new ColumnItem(zenmetixSeries.ValueStatistics.P01, 5));

            return columnSeries;
        }

        /// <summary>
        /// Plots the transformed percentages against the axis keyed LinearYAltAxis, each rounded to
        /// two decimals, so 0.4567 becomes 0.46. The line and markers use the series color at full
        /// strength, unlike the lightened columns.
        /// </summary>
        private LineSeries createOxyLineSeries(ValueColumnProbabilityLineSeries zenmetixSeries)
        {
            var disposable = new CompositeDisposable();

            var lineSeries = new LineSeries();
            lineSeries.Title = zenmetixSeries.Title;
            lineSeries.MarkerType = MarkerType.Circle;
            lineSeries.YAxisKey = ChartAxes.LinearYAltAxis;
            lineSeries.StrokeThickness = 2;
            lineSeries.Color = (System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString(zenmetixSeries.ColorHex);
            lineSeries.MarkerStroke = (System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString(zenmetixSeries.ColorHex);
            lineSeries.MarkerFill = (System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString(zenmetixSeries.ColorHex);
            zenmetixSeries.WhenAnyValue(x => x.IsEnabled)
                    .Select(x => x ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed)
                    .BindTo(lineSeries, x => x.Visibility)
                    .DisposeWith(disposable);

            // With interpolation off, the tracker snaps to the six actual points instead of
            // reporting values between them.
            lineSeries.CanTrackerInterpolatePoints = false;

            var dp = new List<DataPoint>
            {
                new DataPoint(0, Math.Round(zenmetixSeries.TransformedPercentages.P99, 2)),
                new DataPoint(1, Math.Round(zenmetixSeries.TransformedPercentages.P90, 2)),
                new DataPoint(2, Math.Round(zenmetixSeries.TransformedPercentages.P50, 2)),
                IsClippedMean ?
                    new DataPoint(3, Math.Round(zenmetixSeries.TransformedPercentages.ClippedMean, 2)) :
                    new DataPoint(3, Math.Round(zenmetixSeries.TransformedPercentages.Mean, 2)),
                new DataPoint(4, Math.Round(zenmetixSeries.TransformedPercentages.P10, 2)),
                new DataPoint(5, Math.Round(zenmetixSeries.TransformedPercentages.P01, 2))
            };

            lineSeries.ItemsSource = dp;

            return lineSeries;
        }
    }
}
