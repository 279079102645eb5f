/*
 * Abstract WPF view model that turns the portfolio/book, product and property selections into
 * histogram series built from Monte Carlo trial data. The property selector's PropertyCanGetData
 * stream drives it. A true flag, with at least one registered fetcher, invokes BuildAllSeriesAsync
 * with a filter for that property, and the results replace chart series that carry the same key. A
 * false flag removes that property's series. Invalidate replays the latest build request. Commit
 * and Cancel emit this instance or null to whoever hosts the editor.
 */
using DynamicData;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    public abstract class DynamicHistogramViewModel
        : ReactiveObject, IDynamicChartViewModel<HistogramSeries, HistogramViewModel>
    {
        public DynamicHistogramViewModel(IPortfolio portfolio = null,
                                       IReadOnlyTrialDataStorage trialDataStore = null,
                                       PortfolioOrBookDataSource portfolioOrBookDataSource = PortfolioOrBookDataSource.Both,
                                       PortfolioAndBookSelectorViewModel portfolioAndBookSelectorViewModel = null,
                                       ProductSelectorViewModel productSelectorVm = null,
                                       DynamicPropertySelectorViewModel propertySelectorVm = null)
        {
            // Invalidate does nothing itself; its executions are combined into the build pipeline
            // below, so each one re-runs the last build request.
            Invalidate = ReactiveCommand.Create(RxUiHelpers.NoOp);
            // When no arguments are passed, the app-wide active portfolio and simulator storage
            // are used, and either of these may be null.
            Portfolio = portfolio ?? ZenmeTixApp.Current.Portfolios?.Active;
            TrialDataStore = trialDataStore ?? ZenmeTixApp.CurrentMonteCarlo.Simulator?.Storage;
            _portfolioOrBookDataSource = portfolioOrBookDataSource;
            // The resolved Portfolio is passed, so the selector shows the same portfolio that the
            // product selector and the builds use.
            _portfolioAndBookSelectorVm = portfolioAndBookSelectorViewModel ?? new PortfolioAndBookSelectorViewModel(portfolioOrBookDataSource, PortfolioOrBookDataSource.Portfolio, Portfolio);
            _productSelectorVm = productSelectorVm ?? new ProductSelectorViewModel(Portfolio.Data);
            _propertySelectorVm = propertySelectorVm ?? new DynamicPropertySelectorViewModel(null);
            SelectorVm = new MonteCarloDataSelectorViewModel(_portfolioAndBookSelectorVm, _propertySelectorVm, _productSelectorVm);

            BuildAllSeriesAsync = ReactiveCommand.CreateFromObservable((ValueTuple<IPortfolio, IReadOnlyTrialDataStorage, Func<IFetchesDynamicSimulatorData, bool>> x)
                => buildAllSeriesForAllPropertiesAsync(x.Item1, x.Item2, x.Item3));
            ChartVm = new HistogramViewModel();
            #region Aggregate Title
            // StartWith gives the chart an initial title before any selection change occurs.
            SelectorVm.PropertySelectorVm.SelectionChanged
                .ToUnit()
                .StartWith(Unit.Default)
                .Select(_ =>
                {
                    // aggregateTitle ends every name with ", ", so the last two characters are
                    // dropped: selecting "A" and "B" yields "A, B, " and then "A, B". With nothing
                    // selected the string is empty and the title becomes null.
                    var title = aggregateTitle();
                    // Bumping NeedsUpdate tells the chart to redraw after the title changes.
                    ChartVm.NeedsUpdate++;
                    return title.Length > 2 ? title.Remove(title.Length - 2, 2) : null;
                })
                .BindTo(this, x => x.ChartVm.Title);
            #endregion
            #region Main Reactive Command Pipeline
            // Each emission pairs a property item with whether it can get data. The filter lambda
            // limits the build to fetchers whose property item equals this one, so only that
            // property is rebuilt.
            SelectorVm.PropertyCanGetData
                .Where(x => x.Item2 && _dataFetchers.Any())
                .Select(x => x.Item1)
                .Select(propertyVm => (Portfolio, TrialDataStore, new Func<IFetchesDynamicSimulatorData, bool>(x => x.PropertySelectorItemVm.Equals(propertyVm))))
                .CombineLatest(Invalidate.StartWith(new Unit()), (x, _) => x)
                .InvokeCommand(BuildAllSeriesAsync);

            // When a property can no longer get data, every chart collection keyed by that
            // property item is removed.
            SelectorVm.PropertyCanGetData
                .Where(x => !x.Item2)
                .Do(x => ChartVm.Data.Where(s => s.Key?.Equals(x.Item1) == true).ToList().ForEach(s => ChartVm.Data.Remove(s)))
                .Subscribe();

            BuildAllSeriesAsync
                .Where(seriesCollection => seriesCollection.Any())
                .Do(seriesCollection =>
                {
                    var id = seriesCollection.First().Key;
                    // Existing collections with the same key are removed first, so a rebuild
                    // replaces the old series rather than adding a duplicate.
                    ChartVm.Data.Where(x => id.Equals(x?.Key)).ToList().ForEach(x => ChartVm.Data.Remove(x));

                    var newSeriesCollection = new HistogramSeriesCollection();
                    // Series with no Results are left out, but the collection is still added even
                    // if every series was dropped; empty batches never reach this point because of
                    // the Where above.
                    foreach (var series in seriesCollection.Where(x => x.Results.Any())) newSeriesCollection.Add(series);
                    ChartVm.Data.Add(newSeriesCollection);
                    ChartVm.NeedsUpdate++;
                })
                .Subscribe();
            #endregion
            #region Commit, Cancel, Edit
            // Cancel emits null, while Commit emits this instance, so a subscriber can tell the
            // two apart from the value alone.
            Cancel = ReactiveCommand.CreateFromObservable<Unit, DynamicHistogramViewModel>(_ => Observable.Return((DynamicHistogramViewModel)null));

            // Commit is enabled only while the current property can get data and at least one
            // fetcher is registered.
            var canCommit = SelectorVm.PropertyCanGetData
                                      .Select(x => x.Item2 && _dataFetchers.Any());

            Commit = ReactiveCommand.CreateFromObservable<Unit, DynamicHistogramViewModel>(_ => Observable.Return(this), canCommit);

            Edit = ReactiveCommand.Create(RxUiHelpers.NoOp);
            #endregion
        }
        public ReactiveCommand<Unit, Unit> Invalidate { get; }

        private protected PortfolioAndBookSelectorViewModel _portfolioAndBookSelectorVm;
        private protected ProductSelectorViewModel _productSelectorVm;
        private protected DynamicPropertySelectorViewModel _propertySelectorVm;
        /// <summary>
        /// The dictionary starts empty here. Until it holds fetchers, no build runs and Commit
        /// stays disabled.
        /// </summary>
        private protected readonly Dictionary<string, IFetchesDynamicSimulatorData> _dataFetchers
            = new Dictionary<string, IFetchesDynamicSimulatorData>();


        private IMonteCarloDataSelectorViewModel _SelectorVm;
        public IMonteCarloDataSelectorViewModel SelectorVm
        {
            get => _SelectorVm;
            protected set => this.RaiseAndSetIfChanged(ref _SelectorVm, value);
        }

        private HistogramViewModel _ChartVm;
        public HistogramViewModel ChartVm
        {
            get => _ChartVm;
            protected set => this.RaiseAndSetIfChanged(ref _ChartVm, value);
        }

        private readonly ReadOnlyObservableCollection<LegendItemViewModel> _LegendItems;
        public ReadOnlyObservableCollection<LegendItemViewModel> LegendItems => _LegendItems;

        [JsonIgnore]
        public IReadOnlyTrialDataStorage TrialDataStore { get; }

        [JsonIgnore]
        public IPortfolio Portfolio { get; }

        private protected readonly PortfolioOrBookDataSource _portfolioOrBookDataSource;

        private protected ReactiveCommand<
            (IPortfolio baseObject, IReadOnlyTrialDataStorage trialDataStore, Func<IFetchesDynamicSimulatorData, bool> additionalConditions),
            IEnumerable<HistogramSeries>> BuildAllSeriesAsync { get; }
        /// <summary>
        /// Defer postpones the call until subscription, and SubscribeOn runs that subscription on
        /// the task pool rather than the calling thread.
        /// </summary>
        private IObservable<IEnumerable<HistogramSeries>> buildAllSeriesForAllPropertiesAsync(IPortfolio baseObject,
                                                                                              IReadOnlyTrialDataStorage trialDataStore,
                                                                                              Func<IFetchesDynamicSimulatorData, bool> additionalConditions)
        {
            return Observable
                .Defer(() => Observable.Return(buildAllSeries(baseObject, trialDataStore, additionalConditions)))
                .SubscribeOn(RxApp.TaskpoolScheduler);
        }

        private IEnumerable<HistogramSeries> buildAllSeries(IPortfolio baseObject,
                                                            IReadOnlyTrialDataStorage trialDataStore,
                                                            Func<IFetchesDynamicSimulatorData, bool> additionalConditions)
        {
            // The LINQ chain is lazy, so fetchers are filtered and builders are created only when
            // the result is enumerated. A fetcher qualifies if its property item is selected and
            // additionalConditions accepts it, and a null condition accepts every fetcher.
            return _dataFetchers.Values
                .Where(fetcher => fetcher.PropertySelectorItemVm.IsSelected &&
                                 (additionalConditions?.Invoke(fetcher) ?? true))
                .SelectMany(fetcher => new DynamicHistogramSeriesBuilder(fetcher).BuildAllSeries(baseObject, trialDataStore));
        }

        public ReactiveCommand<Unit, DynamicHistogramViewModel> Commit { get; }
        public ReactiveCommand<Unit, DynamicHistogramViewModel> Cancel { get; }
        public ReactiveCommand<Unit, Unit> Edit { get; }

        /// <summary>
        /// Derived types supply the copy, because this base class cannot construct itself.
        /// </summary>
        public abstract DynamicHistogramViewModel Copy();

        /// <summary>
        /// The result is built by concatenating each selected item's DisplayString followed by ",
        /// ".
        /// </summary>
        private string aggregateTitle() => SelectorVm.PropertySelectorVm.ItemVMs
                                                     .Where(x => x.IsSelected)
                                                     .Aggregate(string.Empty, (x, vm) => x + vm.DisplayString + ", ");
    }
}
