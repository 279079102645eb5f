/*
 * Runs a Monte Carlo mini simulation in the background and turns its results into series and chart
 * view models for display. The Run command sets a running flag and runs the simulation on the
 * thread pool. Non-empty results go to BuildSeriesViewModelsAsync, which uses the registered
 * series generators to build SeriesViewModels on the task pool. A change of SeriesViewModels
 * regroups the series into probit, tornado and histogram collections, and each build output
 * recreates ChartVMs from those collections. The running flag is a shared subject that the run
 * path sets and every completion path clears, and Invalidate is enabled only while it is false.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Charting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI.Legacy;
using ZenmeTix.Extensions;
using ReactiveUI;


using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
    public class MiniSimViewModel<TIn, TOut> : MiniSimViewModel
    {
        /// <summary>
        /// Throws ArgumentNullException for a null simulation and starts with 1000 trials. The
        /// subscriptions below are wired once, so later runs reuse the same pipeline.
        /// </summary>
        protected internal MiniSimViewModel(IMiniSim<TIn, TOut> miniSim)
        {

            MiniSim = miniSim ?? throw new ArgumentNullException(nameof(miniSim));
            Trials = 1000;
            
            _MiniSimIsRunning = _miniSimIsRunning
                .ToProperty(this, x => x.MiniSimIsRunning);

            // Invalidate is enabled only while no run is in progress, which keeps a second run
            // from starting over the first.
            canInvalidate = _miniSimIsRunning.Select(isRunning => !isRunning);
            Run = ReactiveCommand.CreateFromTask(runAsync);
            // Exceptions are swallowed so a failing run does not end the command pipeline; the
            // running flag is cleared in that case.
            Run.ThrownExceptions.Subscribe(x => { _miniSimIsRunning.OnNext(false); });
            
            BuildSeriesViewModelsAsync = ReactiveCommand
                .CreateFromObservable<IEnumerable<TOut>, ReactiveUI.Legacy.ReactiveList<MiniSimSeriesViewModel>>(
                    buildSeriesViewModelsAsync);
            // Errors from the series build are discarded, so the command stays usable, but no
            // handler here clears the running flag on that path.
            BuildSeriesViewModelsAsync.ThrownExceptions.Subscribe(x => { });

            // Runs that return no results never reach the series build, so the running flag set in
            // runAsync is cleared for them directly.
            Run.Where(x => x.Any()).InvokeCommand(BuildSeriesViewModelsAsync);
            // Each run's result is routed exactly one way: non-empty results go to the series
            // build, and empty ones end the run here without touching SeriesViewModels.
            Run.Where(x => !x.Any()).Subscribe(_ =>
            {
                _miniSimIsRunning.OnNext(false);
                AfterSimRuns?.Invoke();
            });

            // SeriesViewModels holds the list from the latest successful build, and only builds
            // update it.
            _SeriesViewModels = BuildSeriesViewModelsAsync
                .ToProperty(this, x => x.SeriesViewModels);

            // Chart view models are rebuilt from whatever probit, tornado and histogram
            // collections GenerateChartSeries has filled when this handler fires.
            BuildSeriesViewModelsAsync.Subscribe(_ => {
                GenerateChartVMs();
            });
            
            BuildSeriesViewModelsAsync.Subscribe(
                _ => {
                    _miniSimIsRunning.OnNext(false);
                    AfterSimRuns?.Invoke();
                });

            // WhereNotNull skips the initial null value, so grouping only happens once a build has
            // produced a list.
            this.WhenAnyValue(x => x.SeriesViewModels).WhereNotNull().Subscribe(_ => GenerateChartSeries());

            // Forwards the property to every existing probit chart; before the first chart build
            // ChartVMs may be null and nothing is changed.
            this.WhenAnyValue(x => x.XAxisIsLogarithmic).Subscribe(_ =>
            {
                if (ChartVMs == null) return;

                foreach (var item in ChartVMs.Where(y => y.ChartType == MiniSimChartType.Probit))
                {
                    (item.ChartVM as ProbitChartViewModel).XAxisIsLogarithmic = XAxisIsLogarithmic;
                }
            });

            Invalidate = ReactiveCommand.CreateFromObservable(_Invalidate, canInvalidate);
        }

        public IMiniSim<TIn, TOut> MiniSim { get; }

        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _MiniSimIsRunning;
        public override bool MiniSimIsRunning => _MiniSimIsRunning.Value;
        /// <summary>
        /// BehaviorSubject starting at false, so a new subscriber sees "not running" until the
        /// first run begins.
        /// </summary>
        private readonly ISubject<bool> _miniSimIsRunning = new BehaviorSubject<bool>(false);

        /// <summary>
        /// When set, the generator list is sorted with it in place before each build, so the order
        /// persists between runs.
        /// </summary>
        public System.Collections.Generic.IComparer<MiniSimSeriesGeneratorInfo<TOut>> Comparer{ get; set;}

        private readonly List<MiniSimSeriesGeneratorInfo<TOut>> _seriesGenerators = new List<MiniSimSeriesGeneratorInfo<TOut>>();
        /// <summary>
        /// Only registers a generator; nothing is computed until the next build, which applies the
        /// selector to every result.
        /// </summary>
        public void CreateSeries(Func<TOut, object> selector, string label, string unitLabel = "", bool isEnabled = true, MiniSimSeriesOptions options = null)
        {
            _seriesGenerators.Add(new MiniSimSeriesGeneratorInfo<TOut>(selector, label, unitLabel, isEnabled, options));
        }

        protected override IObservable<bool> canInvalidate { get; }
        /// <summary>
        /// Starts Run without waiting and ignores its values and errors, then completes at once
        /// with a single Unit, so Invalidate finishes before the simulation does.
        /// </summary>
        protected override IObservable<System.Reactive.Unit> _Invalidate()
        {
            Run.Execute().Subscribe(_ => { }, _ => { });
            
            return Observable.Return(System.Reactive.Unit.Default);
        }

        public ReactiveCommand<System.Reactive.Unit, IEnumerable<TOut>> Run { get; protected set; }
        /// <summary>
        /// BeforeSimRuns is raised before the flag is set to true. Because of
        /// ConfigureAwait(false), MiniSim.Results is read on a thread-pool thread after the run.
        /// </summary>
        private async Task<IEnumerable<TOut>> runAsync()
        {

            BeforeSimRuns?.Invoke();
            this._miniSimIsRunning.OnNext(true);
            
            await Task.Run(runMiniSim).ConfigureAwait(false);
            
            return MiniSim.Results;
        }

        private void runMiniSim()
        {
            MiniSim.Run(trials: Trials);
            return;
        }


        public ReactiveCommand<IEnumerable<TOut>, ReactiveUI.Legacy.ReactiveList<MiniSimSeriesViewModel>> BuildSeriesViewModelsAsync  { get; }

        /// <summary>
        /// Defer delays the build until subscription, and SubscribeOn moves that work to the task
        /// pool, keeping it off the calling thread.
        /// </summary>
        private IObservable<ReactiveUI.Legacy.ReactiveList<MiniSimSeriesViewModel>> buildSeriesViewModelsAsync(IEnumerable<TOut> results)
        {
            return Observable.Defer(() =>
             {
                 return Observable.Return(buildSeriesViewModels(results));
             })
                .SubscribeOn(RxApp.TaskpoolScheduler);
        }

        /// <summary>
        /// Builds one series per generator that yields usable numbers, and skips the rest.
        /// </summary>
        private ReactiveUI.Legacy.ReactiveList<MiniSimSeriesViewModel> buildSeriesViewModels(IEnumerable<TOut> results)
        {
            ReactiveUI.Legacy.ReactiveList<MiniSimSeriesViewModel> r = new ReactiveUI.Legacy.ReactiveList<MiniSimSeriesViewModel>() { ChangeTrackingEnabled = true };

            if (Comparer != null)
            {
                _seriesGenerators.Sort(Comparer);
            }
            
            foreach (var gen in _seriesGenerators)
            {
                MiniSimSeriesViewModel series = new MiniSimSeriesViewModel()
                {
                    Label = gen.Label,
                    UnitLabel = gen.UnitLabel,
                    Options = gen.Options,
                    IsEnabled = gen.IsEnabled
                };
                
                // Each generator's selector runs once for every result, so with 1000 results a
                // scalar selector gives 1000 values.
                var genericResult = results.Select(x => gen.Selector(x)).ToList();

                if (genericResult.Count > 0)
                {
                    // The first element alone decides the conversion. A double or float becomes
                    // one value each, and an array is flattened, e.g. two results returning
                    // float[]{1, 2} give Data [1, 2, 1, 2]. Any other type leaves Data null.
                    if (genericResult[0].GetType() == typeof(double) || genericResult[0].GetType() == typeof(float))
                        series.Data = genericResult.Select(x => Convert.ToDouble(x)).ToList();

                    if (genericResult[0].GetType() == typeof(double[]) || genericResult[0].GetType() == typeof(float[]))
                        series.Data = genericResult.Select(i => i is float[] f ? Array.ConvertAll(f, v => (double)v) : (double[])i).SelectMany(i => i).ToList();
                }



                series.OneLine = StatisticsOneLineViewModel.CreateNew<double>(series.Data, x => x, series.Label + " " + series.UnitLabel, series.Options);

                // Series with null Data, or whose values are all NaN, are left out of the list and
                // get no IsEnabled subscription.
                if (series.Data != null)
                {
                    if (!series.Data.All(x => double.IsNaN(x)))
                    {
                        // Toggling a series re-derives the x-axis value formatter, presumably
                        // because the set of enabled series changed.
                        series.WhenAnyValue(x => x.IsEnabled).Subscribe(_ =>
                            {
                                SetXAxisValueFormater();
                            });
                        r.Add(series);
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Clears all three collections before refilling, so groups from the previous run do not
        /// remain.
        /// </summary>
        private void GenerateChartSeries()
        {            
            TornadoCollections.Clear();
            ProbitCollections.Clear();
            HistogramCollections.Clear();


            TornadoCollections.AddRange(genAllTornadoSeries(SeriesViewModels));
            ProbitCollections.AddRange(genProbitSeries(SeriesViewModels));
            HistogramCollections.AddRange(genAllHistogramSeries(SeriesViewModels));
        }

        private void GenerateChartVMs()
        {
            // Recreates every chart from scratch, and each new chart gets its own ValueFormatter
            // binding.
            ChartVMs.Clear();

            foreach (ProbitSeriesCollection item in ProbitCollections)
            {
                ProbitChartViewModel vm = new ProbitChartViewModel(item);

                // New probit charts start logarithmic with the legend hidden, whatever
                // XAxisIsLogarithmic holds at this point; only later changes of that property
                // reach them.
                vm.XAxisIsLogarithmic = true;
                vm.IsLegendVisible = false;

                this.WhenAnyValue(x => x.ValueFormatter).BindTo(vm, x => x.ValueFormatter);

                MiniSimChartViewModel mchart = new MiniSimChartViewModel(item.GroupName, MiniSimChartType.Probit, vm);

                ChartVMs.Add(mchart);
            }

            foreach (TornadoBarItemCollection item in TornadoCollections)
            {
                // A tornado group is charted only if it holds at least one parent bar, and groups
                // of child bars alone are dropped.
                if (item.Count(x => x.IsParent) != 0)
                {
                    TornadoChartViewModel vm = new TornadoChartViewModel(item);

                    this.WhenAnyValue(x => x.ValueFormatter).BindTo(vm, x => x.ValueFormatter);
                    MiniSimChartViewModel mchart = new MiniSimChartViewModel(item.GroupName, MiniSimChartType.Tornado, vm);

                    ChartVMs.Add(mchart);
                }
            }

            foreach (HistogramSeriesCollection item in HistogramCollections)
            {
                HistogramViewModel vm = new HistogramViewModel(item);

                this.WhenAnyValue(x => x.ValueFormatter).BindTo(vm, x => x.ValueFormatter);
                MiniSimChartViewModel mchart = new MiniSimChartViewModel(item.GroupName, MiniSimChartType.Histogram, vm);

                ChartVMs.Add(mchart);
            }
        }


        /// <summary>
        /// A series with ProbitChartGroup names is added, as the same object, to each named
        /// collection, which is created on first use. A series without names joins the first
        /// collection in the list, and an unnamed one is created only if none exists yet. So if
        /// grouped series A ("Cost") comes before ungrouped B, B lands in "Cost".
        /// </summary>
        private IEnumerable<ProbitSeriesCollection> genProbitSeries(IEnumerable<MiniSimSeriesViewModel> vmCollection)
        {
            var rProbit = new List<ProbitSeriesCollection>();

            foreach (MiniSimSeriesViewModel item in vmCollection)
            {
                var series = new ProbitSeries(item.Data, item.Label + " " + item.UnitLabel);

                if (item.Options?.NumberFormat != null)
                {
                    // Builds a tracker string whose value placeholder {2} uses the series' own
                    // number format, e.g. "N2" gives "{0}\nP{4:N1} = {2:N2}".
                    series.TrackerFormatString = "{0}\n" + "P{4:N1} = {2:" + item.Options.NumberFormat + "}";
                }

                if (item.Options?.MarkerType != null)
                {
                    series.MarkerType = item.Options.MarkerType.Value;
                }

                if (item.Options?.MarkerSize != null)
                {
                    series.MarkerSize = item.Options.MarkerSize.Value;
                }

                if (item.Options?.MarkerColor != null)
                {
                    series.MarkerColor = item.Options.MarkerColor.Value;
                }

                // The chart series follows the view model's IsEnabled from now on, not only at
                // creation.
                item.WhenAnyValue(x => x.IsEnabled).BindTo(series, x => x.IsEnabled);

                if (item.Options?.ProbitChartGroup?.Count > 0)
                {
                    foreach (string name in item.Options.ProbitChartGroup)
                    {
                        if (rProbit.Count(x => x.GroupName == name) == 0)
                        {
                            rProbit.Add(new ProbitSeriesCollection { GroupName = name });
                        }

                        rProbit.First(x => x.GroupName == name).Add(series);
                    }

                    continue;
                }

                if (rProbit.Count() == 0)
                {
                    rProbit.Add(new ProbitSeriesCollection { GroupName = "" });
                }

                rProbit.FirstOrDefault().Add(series);
            }

            return rProbit;
        }


        private IEnumerable<TornadoBarItemCollection> genAllTornadoSeries(IEnumerable<MiniSimSeriesViewModel> vmCollection)
        {
            var rTornado = new List<TornadoBarItemCollection>();

            // Only series with options and a tornado role other than None become bars.
            foreach (MiniSimSeriesViewModel item in vmCollection.Where(x => x.Options != null && x.Options.TornadoOption != MiniSimSeriesOptions.PlotOnTornado.None))
            {
                // The bar label drops the unit label text from the series label when a unit label
                // is set.
                var tornadoItem = new TornadoBar(item.Data.ToArray().GetStatistics(), string.IsNullOrEmpty(item.UnitLabel) ? item.Label : item.Label.Replace(item.UnitLabel, ""), false, null);

                if (item.Options?.TornadoOption == MiniSimSeriesOptions.PlotOnTornado.Parent)
                {
                    tornadoItem.IsParent = true;
                }
                else if (item.Options?.TornadoOption == MiniSimSeriesOptions.PlotOnTornado.Child)
                {
                    tornadoItem.IsParent = false;
                }
                else
                {
                    tornadoItem.IsParent = false;
                    tornadoItem.IsEnabled = false; //This ensures that Child and Parent with different groups are not plotted on a single tornado chart.
                }

                if (item.Options?.NumberFormat != null)
                {
                    tornadoItem.TrackerFormatString = "{0}\n" + "P{4:N1} = {2:" + item.Options.NumberFormat + "}";
                }

                if (item.Options?.MarkerColor != null)
                {
                    tornadoItem.MarkerColor = item.Options.MarkerColor.Value;
                }

                item.WhenAnyValue(x => x.IsEnabled).BindTo(tornadoItem, x => x.IsEnabled);

                // Bars without any TornadoChartGroup are built but added to no collection, so they
                // never appear on a tornado chart.
                if (item.Options?.TornadoChartGroup?.Count > 0)
                {
                    foreach (string name in item.Options.TornadoChartGroup)
                    {
                        if (rTornado.Count(x => x.GroupName == name) == 0)
                        {
                            rTornado.Add(new TornadoBarItemCollection { GroupName = name });
                        }

                        rTornado.First(x => x.GroupName == name).Add(tornadoItem);
                    }
                }
            }

            return rTornado;
        }

        /// <summary>
        /// Each series gets one histogram per named HistogramChartGroup. Series without options, or
        /// with an empty group list, produce none.
        /// </summary>
        private IEnumerable<HistogramSeriesCollection> genAllHistogramSeries(IEnumerable<MiniSimSeriesViewModel> vmCollection)
        {
            var rHists = new List<HistogramSeriesCollection>();

            foreach (MiniSimSeriesViewModel item in vmCollection)
            {
                var series = new HistogramSeries(item.Data.ToList(), null, null, item.Label + " " + item.UnitLabel, 50, item.Options?.MarkerColor);

                if (item.Options?.NumberFormat != null)
                {
                    // A number format containing "P" or "%" switches bounds rounding to nearest
                    // power of ten.
                    if (item.Options.NumberFormat.Contains("P") || item.Options.NumberFormat.Contains("%"))
                    {
                        series.RoundingMethod = HistogramBoundsRoundingMethod.NearestPowerOfTen;
                    }
                }

                if (item.Options?.NumberFormat != null)
                {
                    // With any number format set, the tracker uses the percentage converter's
                    // default format, not the series' own format.
                    series.TrackerFormatString = "{0}\n" + "P{1:N1} = {2:" + Converters.PercentageConverter.DefaultFormat + "}";
                }

                item.WhenAnyValue(x => x.IsEnabled).BindTo(series, x => x.IsEnabled);

                if (item.Options?.HistogramChartGroup.Count > 0)
                {
                    foreach (string name in item.Options.HistogramChartGroup)
                    {
                        // The group collection is created even when this series is then skipped,
                        // so a group can end up empty.
                        if (rHists.Count(x => x.GroupName == name) == 0)
                        {
                            rHists.Add(new HistogramSeriesCollection(false) { GroupName = name });
                        }

                        // A series is added only if at least one result is positive, e.g. data
                        // that is all zero or negative is never plotted as a histogram.
                        if (series.Results.Any(x => x > 0))
                            rHists.First(x => x.GroupName == name).Add(series);

                    }
                }
            }

            return rHists;
        }
    }
}
