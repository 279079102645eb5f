/*
 * Shows the plot series of a ScatterChartViewModel on this control's OxyPlot plot, with a linear
 * and a logarithmic axis for each of X and Y. While the control is active, it rebuilds the plot
 * whenever the view model's OxySeries collection is replaced or changes. It takes axis units and
 * label formatters from the first ZenmeTix series and binds the titles. A throttled pipeline
 * combines series changes with the two logarithmic flags, points every series at the matching axis
 * key, and shows only that axis. Every subscription is handed to the activation disposable, so
 * deactivation tears it down.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Concurrency;
using ZenmeTix.Extensions;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using ReactiveUI;
using DynamicData.Binding;

namespace ZenmeTix.Wpf.Charting
{
    public partial class ScatterChart : UserControl, IViewFor<ScatterChartViewModel>
    {
        public static readonly DependencyProperty PlotProperty = DependencyProperty.Register(
            nameof(Plot), typeof(Plot), typeof(ScatterChart), new PropertyMetadata(null));
        public Plot Plot
        {
            get => (Plot) GetValue(PlotProperty);
            set => SetValue(PlotProperty, value);
        }

        public static readonly DependencyProperty IsLegendVisibleProperty = DependencyProperty.Register(
            nameof(IsLegendVisible), typeof(bool), typeof(ScatterChart), new PropertyMetadata(true));
        public bool IsLegendVisible
        {
            get => (bool) GetValue(IsLegendVisibleProperty);
            set => SetValue(IsLegendVisibleProperty, value);
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(ScatterChartViewModel), typeof(ScatterChart), new PropertyMetadata(null));
        public ScatterChartViewModel ViewModel
        {
            get => (ScatterChartViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        
        public static readonly DependencyProperty XAxisIsLogarithmicProperty = DependencyProperty.Register(
            nameof(XAxisIsLogarithmic), typeof(bool), typeof(ScatterChart), new PropertyMetadata(false));
        public bool XAxisIsLogarithmic
        {
            get => (bool) GetValue(XAxisIsLogarithmicProperty);
            set => SetValue(XAxisIsLogarithmicProperty, value);
        }
        
        public static readonly DependencyProperty YAxisIsLogarithmicProperty = DependencyProperty.Register(
            nameof(YAxisIsLogarithmic), typeof(bool), typeof(ScatterChart), new PropertyMetadata(false));
        public bool YAxisIsLogarithmic
        {
            get => (bool) GetValue(YAxisIsLogarithmicProperty);
            set => SetValue(YAxisIsLogarithmicProperty, value);
        }
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (ScatterChartViewModel)value; }

        public ScatterChart()
        {
            InitializeComponent();

            // Each subscription is passed to d so it is disposed when the control deactivates and
            // recreated on the next activation.
            this.WhenActivated(d =>
            {
                // DataContext follows ViewModel so that bindings declared in XAML resolve against
                // the current view model.
                d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext));
                d(this.WhenAnyValue(v => v.ThePlot).BindTo(this, v => v.Plot));

                var oxySeries =
                    this.WhenAnyValue(x => x.ViewModel.OxySeries)
                        .WhereNotNull();

                // Switch drops the previous collection's change stream when OxySeries is replaced,
                // so edits to a discarded collection no longer redraw the plot.
                var whenOxySeriesCollectionChanges = 
                    oxySeries.Select(x => 
                        x.ObserveCollectionChanges().Select(_ => x)).Switch();

                // Merging the two streams covers both triggers: a newly assigned collection and an
                // add or remove in the current one. Each emission carries the whole collection.
                d(oxySeries.Merge(whenOxySeriesCollectionChanges)
                    .Subscribe(chartSeries =>
                    {
                        // Clearing first keeps a series from being added twice, because every
                        // emission re-adds all series.
                        ThePlot.Series.Clear();

                        foreach (var series in chartSeries)
                        {
                            series.SafelyAddTo(ThePlot);
                        }

                        // Passing true makes OxyPlot refresh the series data as well as redraw.
                        ThePlot.InvalidatePlot(true);
                    }));

                // Only the first series in ZenmeTixSeries decides the X unit; units on the other
                // series are ignored.
                var xUnit = ZenmeTixSeriesWith(x => x.XUnitOfMeasurement);
                // Blank abbreviations are filtered out, so the axis keeps its previous unit text.
                d(xUnit
                    .Select(x => x.Abbreviation)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .BindTo(this, x => x.LogarithmicXAxis.Unit));

                // The same formatter goes to both X axes, so whichever one is visible shows scaled
                // labels.
                d(xUnit
                    .Select(x => UnitLabelFormatter(x))
                    .BindTo(this, x => x.LogarithmicXAxis.LabelFormatter));

                d(xUnit
                    .Select(x => UnitLabelFormatter(x))
                    .BindTo(this, x => x.LinearXAxis.LabelFormatter));

                var yUnit = ZenmeTixSeriesWith(x => x.YUnitOfMeasurement);

                d(yUnit
                    .Select(x => x.Abbreviation)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .BindTo(this, x => x.LogarithmicYAxis.Unit));

                d(yUnit
                    .Select(x => UnitLabelFormatter(x))
                    .BindTo(this, x => x.LogarithmicYAxis.LabelFormatter));

                d(yUnit
                    .Select(x => UnitLabelFormatter(x))
                    .BindTo(this, x => x.LinearYAxis.LabelFormatter));
                
                d(this.OneWayBind(ViewModel, vm => vm.Title, v => v.ThePlot.Title));
                d(this.OneWayBind(ViewModel, vm => vm.XAxisTitle, v => v.LogarithmicXAxis.Title));
                d(this.OneWayBind(ViewModel, vm => vm.YAxisTitle, v => v.LogarithmicYAxis.Title));

                // Publish and RefCount share one subscription to the current collection's change
                // stream, and Switch keeps it on the latest collection.
                var oxySeriesChanges = oxySeries
                    .Select(oxySeriesCollection => oxySeriesCollection.WhenCollectionChanged())
                    .Switch()
                    .Publish()
                    .RefCount();

                // CombineLatest emits only after both the series stream and the flag pair have
                // produced a value. Throttle then waits for UiConstants.InputDelay of quiet on the
                // main-thread scheduler, so a burst of changes is applied once on the UI thread.
                d(oxySeriesChanges
                    .CombineLatest(this.WhenAnyValue(x => x.XAxisIsLogarithmic, y => y.YAxisIsLogarithmic),
                        (series, isLog) => new { oxySeries = series, xIsLog = isLog.Item1, yIsLog = isLog.Item2 })
                    .Throttle(UiConstants.InputDelay, RxApp.MainThreadScheduler)
                    .Do(x =>
                    {
                        if (x.oxySeries != null)
                        {
                            foreach (var i in x.oxySeries)
                            {
                                // A series is drawn against the axis whose Key matches its
                                // XAxisKey and YAxisKey, so both keys are switched together with
                                // the axis visibility below.
                                i.XAxisKey = x.xIsLog ? ChartAxes.LogarithmicXAxis : ChartAxes.LinearXAxis;
                                i.YAxisKey = x.yIsLog ? ChartAxes.LogarithmicYAxis : ChartAxes.LinearYAxis;
                            }
                        }
            
                        // In each dimension exactly one of the two axes is visible.
                        LinearXAxis.IsAxisVisible = !x.xIsLog;
                        LogarithmicXAxis.IsAxisVisible = x.xIsLog;
            
                        LinearYAxis.IsAxisVisible = !x.yIsLog;
                        LogarithmicYAxis.IsAxisVisible = x.yIsLog;
            
                        if (!x.yIsLog)
                        {
                            // The major step is a tenth of the axis range, rounded to a whole
                            // number, and never lower than the current step. For Minimum 0 and
                            // Maximum 250 the result is 25, but an existing step of 50 stays 50.
                            // The minor step is a tenth of that, rounded: 25 gives
                            // Math.Round(2.5), which is 2 because ties round to even.
                            LinearYAxis.MajorStep = Math.Max(Math.Round(
                                    (LinearYAxis.Maximum - LinearYAxis.Minimum) / 10d, 0),
                                LinearYAxis.MajorStep);
                            LinearYAxis.MinorStep = Math.Round(LinearYAxis.MajorStep / 10d);
                        }
                        if (!x.xIsLog)
                        {
                            LinearXAxis.MajorStep = Math.Max(Math.Round(
                                    (LinearXAxis.Maximum - LinearXAxis.Minimum) / 10d, 0),
                                LinearXAxis.MajorStep);
                            LinearXAxis.MinorStep = Math.Round(LinearXAxis.MajorStep / 10d);
                        }
                    })
                    .Subscribe());
            });
        }
        
        /// <summary>
        /// Emits the unit from the first series once at once through StartWith, then on every
        /// collection change or replacement of ZenmeTixSeries. An empty collection yields the
        /// default value of UnitOfMeasurement.
        /// </summary>
        private IObservable<UnitOfMeasurement> ZenmeTixSeriesWith(Func<ScatterSeries, UnitOfMeasurement> unitFunc)
        {
            return this.WhenAnyValue(x => x.ViewModel.ZenmeTixSeries)
                    .WhereNotNull()
                    .Select(x => x.ObserveCollectionChanges().Select(_ => x).StartWith(x)).Switch()
                    .Select(x =>
                        x.Select(y => unitFunc(y)).FirstOrDefault());
        }

        /// <summary>
        /// Multiplies the raw axis value by the unit's Scale and formats it with its NumberFormat.
        /// For example, Scale 1000 with format "0.0" turns 0.25 into "250.0".
        /// </summary>
        internal static Func<double, string> UnitLabelFormatter(UnitOfMeasurement unit)
        {
            return y => (y * unit.Scale).ToString(unit.NumberFormat);
        }
    }
}
