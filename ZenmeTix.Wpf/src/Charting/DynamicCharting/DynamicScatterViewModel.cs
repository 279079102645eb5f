/*
 * View model for a Monte Carlo scatter chart that plots one selected property (X) against another
 * (Y) for a chosen portfolio or book. The X and Y sides each get their own property and product
 * selectors but share one portfolio/book selector. When both sides report they can get data and
 * both fetcher dictionaries have entries, predicates for the current selections are sent to
 * BuildAllSeriesAsync, and the results replace matching series in ChartVm. When a side loses its
 * data, series keyed on that side's item are removed. Axis titles, the chart title and the legend
 * follow the selections and the chart's series.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;
using MathNet.Numerics.LinearAlgebra;
using OxyPlot;
using OxyPlot.Wpf;
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    /// <summary>
    /// Subclasses supply Copy and whatever fills the fetcher dictionaries; the constructor wires
    /// every reactive pipeline, so all state it reads must exist before it runs.
    /// </summary>
    public abstract class DynamicScatterViewModel : ReactiveObject, IDynamicChartViewModel<ScatterSeries, ScatterChartViewModel>
    {
        private protected readonly PortfolioOrBookDataSource _portfolioOrBookDataSource;
        /// <summary>
        /// A single instance is passed to both the X and Y data selectors, so both axes always read
        /// from the same portfolio or book.
        /// </summary>
        private protected PortfolioAndBookSelectorViewModel _portfolioAndBookSelectorVm;
        private protected DynamicPropertySelectorViewModel _xPropertySelectorVm;
        private protected ProductSelectorViewModel _xProductSelectorVm;
        private protected DynamicPropertySelectorViewModel _yPropertySelectorVm;
        private protected ProductSelectorViewModel _yProductSelectorVm;
        /// <summary>
        /// X-side fetchers; buildAllSeries keeps only the selected ones that match the X predicate
        /// and pairs them with the Y-side fetchers below.
        /// </summary>
        private protected Dictionary<string, IFetchesDynamicSimulatorData> _xdataFetchers = new Dictionary<string, IFetchesDynamicSimulatorData>();
        private protected Dictionary<string, IFetchesDynamicSimulatorData> _ydataFetchers = new Dictionary<string, IFetchesDynamicSimulatorData>();

        /// <summary>
        /// Does nothing itself; each execution re-sends the latest selection predicates so the
        /// series are rebuilt from current data.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Invalidate { get; } = ReactiveCommand.Create(RxUiHelpers.NoOp);

        /// <summary>
        /// Removes every series whose key is an (X item, Y item) tuple with an X item equal to the
        /// given one; series with any other key type are left alone. Matches are gathered first and
        /// removed afterwards, because removing from a Collection while enumerating it throws.
        /// </summary>
        private void removeXSeriesWithMatchingKeys((IDynamicPropertySelectorItemViewModel _ , bool) tuple)
        {
            var seriesToRemove = new List<ScatterSeries>();
            foreach (var series in (Collection<ScatterSeries>) ChartVm.ZenmeTixSeries)
            {
                if (series.Key is ValueTuple<IDynamicPropertySelectorItemViewModel, IDynamicPropertySelectorItemViewModel> keys)
                {
                    if (keys.Item1.Equals(tuple.Item1))
                    {
                        seriesToRemove.Add(series);
                    }
                }
            }

            seriesToRemove.ForEach(series => ChartVm.ZenmeTixSeries.Remove(series));
        }

        /// <summary>
        /// Same as the X variant, but matches on the Y item (Item2) of the series key.
        /// </summary>
        private void removeYSeriesWithMatchingKeys((IDynamicPropertySelectorItemViewModel _ , bool) tuple)
        {
            var seriesToRemove = new List<ScatterSeries>();
            foreach (var series in (Collection<ScatterSeries>) ChartVm.ZenmeTixSeries)
            {
                if (series.Key is ValueTuple<IDynamicPropertySelectorItemViewModel, IDynamicPropertySelectorItemViewModel> keys)
                {
                    if (keys.Item2.Equals(tuple.Item1))
                    {
                        seriesToRemove.Add(series);
                    }
                }
            }

            seriesToRemove.ForEach(series => ChartVm.ZenmeTixSeries.Remove(series));
        }

        /// <summary>
        /// Data selector for the X axis; YSelectorVm is its Y counterpart.
        /// </summary>
        public IMonteCarloDataSelectorViewModel SelectorVm
        {
            get => _SelectorVm;
            private set => this.RaiseAndSetIfChanged(ref _SelectorVm, value);
        }

        public IMonteCarloDataSelectorViewModel YSelectorVm
        {
            get => _YSelectorVm;
            private set => this.RaiseAndSetIfChanged(ref _YSelectorVm, value);
        }

        private IMonteCarloDataSelectorViewModel _SelectorVm;
        private IMonteCarloDataSelectorViewModel _YSelectorVm;
        private ScatterChartViewModel _ChartVm;

        /// <summary>
        /// Every argument is optional. When a product selector is not supplied, Portfolio must
        /// resolve to a non-null value, because its Data is read to build the default one.
        /// </summary>
        public DynamicScatterViewModel(IPortfolio portfolio = null, ZenmeTix.MonteCarlo.IReadOnlyTrialDataStorage trialDataStore = null, PortfolioOrBookDataSource portfolioOrBookDataSource = PortfolioOrBookDataSource.Both, PortfolioAndBookSelectorViewModel portfolioAndBookSelectorViewModel = null, DynamicPropertySelectorViewModel xPropertySelectorVm = null, ProductSelectorViewModel xProductSelectorVm = null, DynamicPropertySelectorViewModel yPropertySelectorVm = null, ProductSelectorViewModel yProductSelectorVm = null)
        {
            Portfolio = portfolio ?? ZenmeTixApp.Current.Portfolios?.Active;
            TrialDataStore = trialDataStore ?? ZenmeTixApp.CurrentMonteCarlo.Simulator?.Storage;

            _portfolioAndBookSelectorVm = portfolioAndBookSelectorViewModel ?? new PortfolioAndBookSelectorViewModel(portfolioOrBookDataSource,
                PortfolioOrBookDataSource.Portfolio, Portfolio);
            _xPropertySelectorVm = xPropertySelectorVm ?? new DynamicPropertySelectorViewModel();
            _xProductSelectorVm = xProductSelectorVm ?? new ProductSelectorViewModel(Portfolio.Data);
            _yPropertySelectorVm = yPropertySelectorVm ?? new DynamicPropertySelectorViewModel();
            _yProductSelectorVm = yProductSelectorVm ?? new ProductSelectorViewModel(Portfolio.Data);

            SelectorVm = new MonteCarloDataSelectorViewModel(_portfolioAndBookSelectorVm, _xPropertySelectorVm,
                _xProductSelectorVm);

            YSelectorVm = new MonteCarloDataSelectorViewModel(_portfolioAndBookSelectorVm, _yPropertySelectorVm,
                _yProductSelectorVm);

            ChartVm = new ScatterChartViewModel();
            // Bound only after ChartVm is assigned, since the binding writes through the ChartVm
            // property path.
            aggregateTitle().BindTo(this, vm => vm.ChartVm.Title);

            // StartWith seeds the X axis title with the current selection. After that, changes
            // that leave nothing selected are filtered out, so the title keeps its last value
            // instead of going blank.
            SelectorVm
                .PropertySelectorVm
                .SelectionChanged
                .Where(_ => SelectorVm
                    .PropertySelectorVm
                    .ItemVMs.Any(x => x.IsSelected))
                .Select(_ => SelectorVm
                    .PropertySelectorVm
                    .ItemVMs.FirstOrDefault(x => x.IsSelected)?.DisplayString)
                .StartWith(SelectorVm.PropertySelectorVm.ItemVMs.FirstOrDefault(x => x.IsSelected)?.DisplayString)
                .BindTo(this, vm => vm.ChartVm.XAxisTitle);

            YSelectorVm
                .PropertySelectorVm
                .SelectionChanged
                .Where(_ => YSelectorVm
                    .PropertySelectorVm
                    .ItemVMs.Any(x => x.IsSelected))
                .Select(_ => YSelectorVm
                    .PropertySelectorVm
                    .ItemVMs.FirstOrDefault(x => x.IsSelected)?.DisplayString)
                .StartWith(YSelectorVm.PropertySelectorVm.ItemVMs.FirstOrDefault(x => x.IsSelected)?.DisplayString)
                .BindTo(this, vm => vm.ChartVm.YAxisTitle);

            // Created before the InvokeCommand call further down, which needs a non-null command
            // to bind to.
            BuildAllSeriesAsync = ReactiveCommand.CreateFromObservable<(IPortfolio portfolio, IReadOnlyTrialDataStorage trialDataStore, Func<IFetchesDynamicSimulatorData, bool> xPredicate, Func<IFetchesDynamicSimulatorData, bool> yPredicate), IEnumerable<ScatterSeries>>(x => buildAllSeriesAsync(x.portfolio, x.trialDataStore, x.xPredicate, x.yPredicate));

            // Emits only after both sides have produced a value, then on every change to either
            // side. Item1 of each side is its selected item and Item2 is its can-get-data flag.
            var canGetData = SelectorVm
                .PropertyCanGetData
                .CombineLatest(YSelectorVm.PropertyCanGetData,
                    (x, y) => new { x, y });

            // The dictionaries are checked at each emission, so a selection change that arrives
            // while either dictionary is empty produces no build. Each predicate accepts only
            // fetchers whose item equals that side's current item.
            var predicatesTuple = canGetData
                .Where(x => x.x.Item2 && x.y.Item2 && _xdataFetchers.Any() && _ydataFetchers.Any())
                .Select(tuple =>
                    (Portfolio, TrialDataStore,
                    (Func<IFetchesDynamicSimulatorData, bool>)(x =>
                        x.PropertySelectorItemVm.Equals(tuple.x.Item1)),
                    (Func<IFetchesDynamicSimulatorData, bool>) (x =>
                        x.PropertySelectorItemVm.Equals(tuple.y.Item1))));

            // StartWith lets the first predicates build at once without an Invalidate.
            // InvokeCommand skips values while the command cannot execute, including while a
            // previous build is still running.
            predicatesTuple.CombineLatest(Invalidate.StartWith(Unit.Default), (x, _) => x).InvokeCommand(BuildAllSeriesAsync);

            // When the X side reports it cannot get data, series built from that X item are taken
            // off the chart.
            canGetData
                .Select(x => x.x)
                .Where(x => !x.Item2)
                .Do(tuple => removeXSeriesWithMatchingKeys(tuple))
                .Subscribe();

            canGetData
                .Select(x => x.y)
                .Where(x => !x.Item2)
                .Do(tuple => removeYSeriesWithMatchingKeys(tuple))
                .Subscribe();
            
            // Empty results are dropped. Otherwise, only series whose key equals the first
            // result's key are replaced. New series with no X or Y points are not added, and
            // SuspendNotifications batches the removals and additions into one change.
            BuildAllSeriesAsync
                .Where(seriesCollection => seriesCollection.Any())
                .Do(seriesCollection =>
                {
                    using (ChartVm.ZenmeTixSeries.SuspendNotifications())
                    {
                        var key = seriesCollection.First().Key;
                        // The null-conditional on x lets null entries in the collection be
                        // compared without throwing.
                        ChartVm.ZenmeTixSeries.Where(x => key.Equals(x?.Key))
                            .ToList()
                            .ForEach(x => ChartVm.ZenmeTixSeries.Remove(x));
                        foreach (var series in seriesCollection.Where(x => x.XData.Any() && x.YData.Any()))
                        {
                            ChartVm.ZenmeTixSeries.Add(series);
                        }
                    }
                }).Subscribe();

            // Mirrors ChartVm.OxySeries into LegendItems, with one LegendItemViewModel per series;
            // Bind assigns the read-only field through its out parameter.
            ChartVm.OxySeries
                .ToObservableChangeSet()
                .Transform(oxySeries => new LegendItemViewModel(oxySeries))
                .Bind(out _LegendItems)
                .Subscribe();


            // Commit is enabled only while the chart holds at least one series.
            var canCommit = ChartVm
                .OxySeries
                .WhenCollectionChanged()
                .Select(x => x.Count > 0);

            Commit = ReactiveCommand.CreateFromObservable(
                (Unit _) => Observable.Return(this), canCommit);

            // Emits null instead of a view model, so subscribers can tell a cancel apart from a
            // commit.
            Cancel = ReactiveCommand.CreateFromObservable(
                (Unit _) => Observable.Return((DynamicScatterViewModel) null));

            Edit = ReactiveCommand.Create(RxUiHelpers.NoOp);
        }

        /// <summary>
        /// Subclasses return a fresh instance of their own type.
        /// </summary>
        public abstract DynamicScatterViewModel Copy();

        public string Title { get; }

        public ZenmeTix.MonteCarlo.IReadOnlyTrialDataStorage TrialDataStore { get; }
        public IPortfolio Portfolio { get; }

        public ScatterChartViewModel ChartVm
        {
            get => _ChartVm;
            private set => this.RaiseAndSetIfChanged(ref _ChartVm, value);
        }

        private readonly ReadOnlyObservableCollection<LegendItemViewModel> _LegendItems;
        public ReadOnlyObservableCollection<LegendItemViewModel> LegendItems => _LegendItems;

        public ReactiveCommand<Unit, DynamicScatterViewModel> Commit { get; }
        public ReactiveCommand<Unit, DynamicScatterViewModel> Cancel { get; }
        public ReactiveCommand<Unit, Unit> Edit { get; }

        /// <summary>
        /// X and Y selection changes both feed the title, but nothing passes while X has no
        /// selection; StartWith computes an initial title. With X "Delta" and Y "PnL" the title is
        /// "Delta -vs- PnL". If either side is blank, the result is null, which clears the title.
        /// </summary>
        private IObservable<string> aggregateTitle()
        {
            return YSelectorVm
                .PropertySelectorVm
                .SelectionChanged
                .Merge(SelectorVm
                    .PropertySelectorVm
                    .SelectionChanged
                    .Where(_ => SelectorVm
                        .PropertySelectorVm
                        .ItemVMs.Any(x => x.IsSelected)))
                .Where(_ => SelectorVm
                    .PropertySelectorVm
                    .ItemVMs.Any(x => x.IsSelected))
                .ToUnit()
                .StartWith(Unit.Default)
                .Select(_ =>
                {
                    var xValue = SelectorVm
                        .PropertySelectorVm
                        .ItemVMs.FirstOrDefault(x => x.IsSelected)?.DisplayString;

                    var yValue = YSelectorVm
                        .PropertySelectorVm
                        .ItemVMs.FirstOrDefault(x => x.IsSelected)?.DisplayString;

                    if (!string.IsNullOrWhiteSpace(xValue) && !string.IsNullOrWhiteSpace(yValue))
                    {
                        return $@"{xValue} -vs- {yValue}";
                    }

                    return default;
                });
        }

        /// <summary>
        /// The input tuple carries the portfolio, the trial store and the X and Y fetcher
        /// predicates; the output is the built series.
        /// </summary>
        private ReactiveCommand<(IPortfolio portfolio, IReadOnlyTrialDataStorage trialDataStore, Func<IFetchesDynamicSimulatorData, bool>, Func<IFetchesDynamicSimulatorData, bool>), IEnumerable<ScatterSeries>> BuildAllSeriesAsync { get; }

        private IObservable<IEnumerable<ScatterSeries>> buildAllSeriesAsync(IPortfolio baseObject, IReadOnlyTrialDataStorage trialDataStore, Func<IFetchesDynamicSimulatorData, bool> xPredicate, Func<IFetchesDynamicSimulatorData, bool> yPredicate)
        {
            // Defer holds the buildAllSeries call until subscription, and SubscribeOn makes that
            // subscription run on the task pool. ReactiveCommand delivers results on its output
            // scheduler, which defaults to the main thread.
            return Observable
                .Defer(() => Observable
                    .Return(buildAllSeries(baseObject, trialDataStore, xPredicate, yPredicate)))
                .SubscribeOn(RxApp.TaskpoolScheduler);
        }

        private IEnumerable<ScatterSeries> buildAllSeries(IPortfolio baseObject, IReadOnlyTrialDataStorage trialDataStore, Func<IFetchesDynamicSimulatorData, bool> xPredicate, Func<IFetchesDynamicSimulatorData, bool> yPredicate)
        {
            // Zip pairs matching X and Y fetchers in dictionary enumeration order and stops at the
            // shorter side. For example, two X matches and one Y match give one pair.
            var fetchersZipped = _xdataFetchers.Values
                .Where(fetcher => fetcher.PropertySelectorItemVm.IsSelected && xPredicate(fetcher))
                .Zip(_ydataFetchers.Values
                    .Where(fetcher => fetcher.PropertySelectorItemVm.IsSelected && yPredicate(fetcher)), (x, y) => new {x, y});

            // Each X/Y fetcher pair gets its own builder, and all their series are flattened into
            // one sequence. The result is a deferred LINQ query, so the builders run when it is
            // enumerated.
            return fetchersZipped.SelectMany(fetchers => new DynamicScatterSeriesBuilder(fetchers.x, fetchers.y).BuildAllSeries(baseObject, trialDataStore));
        }
    }
}
