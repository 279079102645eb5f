using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Converters;
using MathNet.Numerics.Statistics;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Media;

namespace ZenmeTix.Wpf.Charting {
  /// <summary>
  /// A <see cref="IChartSeries"/> which wraps cumulative probability functions or inverse cumulative probability
  /// functions.
  /// </summary>
  public class ReverseCumulativeProbabilitySeries : ReactiveObject, ILineSeries {

    /// <summary>
    /// The mode describing what the cumulative probability means.
    /// </summary>
    readonly CumulativeProbabilityMode _mode;

    /// <summary>
    /// A delegate for transforming the values to be used for the cumulative probability calculations.
    /// </summary>
    readonly Func<double, double> _valueTransform;

    /// <summary>
    /// A delegate for transforming the reverse cumulative probabilities.
    /// </summary>
    readonly Func<double, double> _probabilityTransform;

    /// <summary>
    /// A conversion hint object which can be supplied if <see cref="_converter"/> is not null.
    /// </summary>
    readonly object _conversionHint;

    /// <summary>
    /// A converter for transforming the values to be used for the cumulative probability calculations.
    /// </summary>
    readonly IBindingTypeConverter _converter;


    string _Title = null;
    bool _IsEnabled = false;
    string _TrackerFormatString = null;
    UnitOfMeasurement _UnitOfMeasurement = default;
    MarkerType _MarkerType;
    double _MarkerSize;

    /// <summary>
    /// Calculates the points of the series from the data and fills <see cref="Points"/> with them.
    /// </summary>
    public ReactiveCommand<Unit, IEnumerable<DataPoint>> CalculatePoints;


    /// <summary>
    /// Constructs a new series with the given parameters.
    /// </summary>
    /// <param name="initialContents">The data series from which to calculate the cumulative probabilities.</param>
    /// <param name="title">The title of the series.</param>
    /// <param name="mode">Whether the probability/likelihood is the independent variable.</param>
    /// <param name="conversionHint">The conversion hint to use for the conversion from the X value of the series to the
    /// X value of the data to be plotted.</param>
    /// <param name="converter">The converter to use for the conversion from the X value of the series to the X value of the
    /// data to be plotted.</param>
    public ReverseCumulativeProbabilitySeries(IEnumerable<double> initialContents, string title, CumulativeProbabilityMode mode,
                                              object conversionHint, IBindingTypeConverter converter)
      : this(initialContents, title, mode, probabilityTransform: null) {
      _conversionHint = conversionHint;
      _converter = converter;
      // The chained constructor has already started a calculation without the converter.
      Invalidate.Execute().Subscribe();

      string format = conversionHint as string;
      if (format != null) {
        // The hint is spliced in as the numeric format of the X value. For example, "N2" yields
        // "{2:N2}" in place of the default "{2:N0}".
        TrackerFormatString = "{0}\n{3} = {4:P1} for {2:" + format + "} %unit%";
      }
    }

    /// <summary>
    /// Constructs a new series with the given parameters.
    /// </summary>
    /// <param name="data">The data series from which to calculate the cumulative probabilities.</param>
    /// <param name="title">The title of the series.</param>
    /// <param name="mode">Whether the probability/likelihood is the independent variable.</param>
    /// <param name="valueTransform">The transformation to be applied to the values before the calculation.</param>
    /// <param name="probabilityTransform">The transformation to be applied to the probabilities.</param>
    public ReverseCumulativeProbabilitySeries(IEnumerable<double> data, string title, CumulativeProbabilityMode mode,
                                              Func<double, double> valueTransform, Func<double, double> probabilityTransform)
      : this(data, title, mode, probabilityTransform) {
      _valueTransform = valueTransform;
      // The chained constructor has already started a calculation without the transform.
      Invalidate.Execute().Subscribe();
    }

    /// <summary>
    /// Constructs a new series with the given parameters.
    /// </summary>
    /// <param name="data">The data series from which to calculate the cumulative probabilities.</param>
    /// <param name="title">The title of the series.</param>
    /// <param name="mode">Whether the probability/likelihood is the independent variable.</param>
    /// <param name="probabilityTransform">The transformation to be applied to the probabilities; if null,
    /// an identity function will be used.</param>
    public ReverseCumulativeProbabilitySeries(IEnumerable<double> data, string title = null,
                                              CumulativeProbabilityMode mode = CumulativeProbabilityMode.ReverseCumulative,
                                              Func<double, double> probabilityTransform = null) {
      // A null data sequence is rejected here. An empty one is accepted and yields no points.
      Data = data ?? throw new ArgumentOutOfRangeException(nameof(data));
      _probabilityTransform = probabilityTransform ?? (x => x);
      _mode = mode;

      // In the tracker, {2} is the X value and {4} the Y value shown as a percentage with one
      // decimal. %unit% is replaced when the string is read.
      TrackerFormatString = "{0}\n{3} = {4:P1} for {2:N0} %unit%";
      Title = title;
      IsEnabled = true;

      Invalidate = ReactiveCommand.Create(() => Unit.Default);
      if (Color == null) {
        // The colour is derived from the title, with a null title ignored. Black is emitted until
        // a non-null title arrives.
        Color = this.WhenAnyValue(x => x.Title).WhereNotNull().Select(x => FuzzyKeyToBrushConverter.Instance.Convert(x).Color)
                    .StartWith(Colors.Black);
      }

      Points = new ReactiveUI.Legacy.ReactiveList<DataPoint>();


      // Results from each execution flow through this command's output into Points.
      CalculatePoints = ReactiveCommand.CreateFromObservable<IEnumerable<DataPoint>>(calculatePointsAsync);
      CalculatePoints.Subscribe(points => Points.Fill(points));

      // Executes once at construction so Points is filled from the initial data. The Subscribe is
      // needed so the execution actually runs.
      CalculatePoints.Execute(Unit.Default).Subscribe();
      // Every execution of Invalidate triggers a fresh calculation of the points, queued
      // behind one that is still running.
      Invalidate.ToUnit()
                .Select(_ => CalculatePoints.IsExecuting.Where(x => !x).Take(1)
                                            .SelectMany(__ => CalculatePoints.Execute()))
                .Concat()
                .Subscribe();
    }

    /// <summary>
    /// The key of the original object.
    /// </summary>
    public object Key { get; set; }


    /// <summary>
    /// All the data.
    /// </summary>
    public IEnumerable<double> Data { get; }
    /// <summary>
    /// Explicit implementation that exposes the same sequence through the interface.
    /// </summary>
    IEnumerable<double> ILineSeries.Data => Data;


    /// <summary>
    /// All the points.
    /// </summary>
    public ReactiveUI.Legacy.ReactiveList<DataPoint> Points { get; }


    /// <summary>
    /// The title of the series.
    /// </summary>
    public string Title {
      get => _Title;
      set => this.RaiseAndSetIfChanged(ref _Title, value);
    }


    /// <summary>
    /// If true, this series can be plotted, otherwise it can't be displayed/hidden on the plot.
    /// </summary>
    public bool IsEnabled {
      get => _IsEnabled;
      set => this.RaiseAndSetIfChanged(ref _IsEnabled, value);
    }


    /// <summary>
    /// The format string for the tracker. Note that the following tokens will be replaced by the accompanying properties:
    /// %unit% - The abbreviation of the <see cref="UnitOfMeasurement"/>.
    /// </summary>
    public string TrackerFormatString {
      // The token is substituted on every read rather than when set, so a later unit change shows
      // without resetting the format string.
      get => replaceSpecialStrings(_TrackerFormatString);
      set => this.RaiseAndSetIfChanged(ref _TrackerFormatString, value);
    }


    /// <summary>
    /// The unit of measurement of the series.
    /// </summary>
    public UnitOfMeasurement UnitOfMeasurement {
      get => _UnitOfMeasurement;
      set => this.RaiseAndSetIfChanged(ref _UnitOfMeasurement, value);
    }


    /// <summary>
    /// The <see cref="MarkerType"/> to denote markers with.
    /// </summary>
    public MarkerType MarkerType {
      get => _MarkerType;
      set => this.RaiseAndSetIfChanged(ref _MarkerType, value);
    }


    /// <summary>
    /// The size of the markers to draw.
    /// </summary>
    public double MarkerSize {
      get => _MarkerSize;
      set => this.RaiseAndSetIfChanged(ref _MarkerSize, value);
    }

    /// <summary>
    /// A command for informing the chart that the series has changed in some ways, and should now be re-drawn/updated.
    /// </summary>
    [JsonIgnore]
    public ReactiveCommand<Unit, Unit> Invalidate { get; }

    /// <summary>
    /// This series's color.
    /// </summary>
    [JsonIgnore]
    public IObservable<Color> Color { get; set; }


    /// <summary>
    /// Replace the special strings for the series's tracker string.
    /// </summary>
    string replaceSpecialStrings(string tracker) {
      return tracker.Replace("%unit%", this.UnitOfMeasurement.Abbreviation);
    }

    IObservable<IEnumerable<DataPoint>> calculatePointsAsync() {
      // Defer runs calculatePoints only on subscription, and SubscribeOn moves that run onto the
      // task pool instead of the caller's thread.
      return Observable.Defer(() => Observable.Return(calculatePoints()))
                       .SubscribeOn(RxApp.TaskpoolScheduler);
    }

    IEnumerable<DataPoint> calculatePoints() {
      List<DataPoint> points = new List<DataPoint>();
      // Empty data gives an empty point list, which the line series shows as nothing.
      if (Data.IsNullOrEmpty()) {
        return points;
      }

      IEnumerable<double> processeddata = Data;
      // The order of these checks sets precedence. A PercentageConverter leaves the values
      // unchanged, any other converter comes next, and _valueTransform applies only when there is
      // no converter.
      if (_converter is PercentageConverter) {
        processeddata = Data;
      }
      else if (_converter != null) {
        processeddata = Data.Select(x => {
          object output;
          // A value the converter cannot convert is kept unchanged, so one failure does not drop
          // that point from the curve.
          return _converter.TryConvert(x, typeof(double), _conversionHint, out output) ? (double)output : x;
        });
      }
      else if (_valueTransform != null) {
        processeddata = Data.Select(_valueTransform);
      }

      // Builds 101 probabilities from 0.01 to 1.01 in steps of 0.01, so n = 50 gives 0.5.
      IList<double> probabilities = Enumerable.Range(1, 101).Select(n => n / 100.0).ToList();
      // The quantile function is built once over the processed data and then evaluated for every
      // probability.
      Func<double, double> quantileFunc = Statistics.QuantileCustomFunc(processeddata, MathNet.Numerics.Statistics.QuantileDefinition.Default);
      if (_mode == CumulativeProbabilityMode.ReverseCumulative) {
        // In ReverseCumulative mode the X value is the quantile at 1 - p, so each point pairs a
        // probability with the value exceeded with that probability. For example, p = 0.1 uses the
        // 90th percentile.
        points.AddRange(probabilities.Select(x => new DataPoint(quantileFunc.Invoke(1 - x), _probabilityTransform(x))));
      }
      else {
        // Otherwise the X value is the p-quantile itself, so p = 0.1 uses the 10th percentile. The
        // Y value is always the transformed probability.
        points.AddRange(probabilities.Select(x => new DataPoint(quantileFunc.Invoke(x), _probabilityTransform(x))));
      }

      return points;
    }

    /// <summary>
    /// Builds the OxyPlot line series which displays this series.
    /// </summary>
    public OxyPlot.Wpf.LineSeries BuildOxySeries() {
      OxyPlot.Wpf.LineSeries oxySeries = new OxyPlot.Wpf.LineSeries();
      // With no data the line series is returned with no items source, tracker or bindings.
      if (Data.IsNullOrEmpty()) {
        return oxySeries;
      }

      // Setup the data
      oxySeries.ItemsSource = Points;

      // Setup the tracker
      this.SetupTracker(oxySeries);

      // Setup bindings
      this.BindVisuals(oxySeries);

      return oxySeries;
    }
  }
}
