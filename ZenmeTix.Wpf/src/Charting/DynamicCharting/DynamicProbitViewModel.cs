/*
 * Drives a probit chart from Monte Carlo trial data: the selector view model picks the portfolio
 * or book, products and properties, and each property that reports it can get data queues a
 * background build through the registered data fetchers. A finished build replaces the chart
 * series that share its key, and legend items follow the chart's plotted series. The chart title
 * tracks the selected properties, and Commit only becomes executable once the chart holds series.
 * The fetcher dictionary is only read here, so no build is requested while it is empty.
 */
#pragma warning disable 108
#pragma warning disable 114



using DynamicData;
using DynamicData.Binding;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenmeTix;
using ZenmeTix.MonteCarlo;
using Newtonsoft.Json;

namespace ZenmeTix.Wpf.Charting.DynamicCharting {
    public abstract class DynamicProbitViewModel : ReactiveObject, IDynamicChartViewModel<ProbitSeries, ProbitChartViewModel> {
        private protected readonly PortfolioOrBookDataSource _portfolioOrBookDataSource;
        private protected PortfolioAndBookSelectorViewModel _portfolioAndBookSelectorVm;
        private protected ProductSelectorViewModel _productSelectorVm;
        private protected DynamicPropertySelectorViewModel _propertySelectorVm;
        /// <summary>
        /// Only the values are used here; each build filters them by the fetcher's selected
        /// property item, so the string key plays no part in choosing series.
        /// </summary>
        private protected readonly Dictionary<string, IFetchesDynamicSimulatorData> _dataFetchers = new Dictionary<string, IFetchesDynamicSimulatorData>();

        public DynamicProbitViewModel(IPortfolio portfolio = default, IReadOnlyTrialDataStorage trialDataStore = default, PortfolioOrBookDataSource portfolioOrBookDataSource = PortfolioOrBookDataSource.Both, PortfolioAndBookSelectorViewModel portfolioAndBookSelectorViewModel = default, ProductSelectorViewModel productSelectorVm = default, DynamicPropertySelectorViewModel propertySelectorVm = default) {
            // Must exist before the pipeline below combines with it, otherwise that subscription
            // would start from a null command.
            Invalidate = ReactiveCommand.Create(RxUiHelpers.NoOp);

            // Either fallback can still be null; when no product selector is passed in, Portfolio
            // must be non-null because its Data is read a few lines down.
            Portfolio = portfolio ?? ZenmeTixApp.Current.Portfolios?.Active;
            TrialDataStore = trialDataStore ?? ZenmeTixApp.CurrentMonteCarlo.Simulator?.Storage;

            _portfolioOrBookDataSource = portfolioOrBookDataSource;
            _portfolioAndBookSelectorVm = portfolioAndBookSelectorViewModel ?? new PortfolioAndBookSelectorViewModel(portfolioOrBookDataSource, PortfolioOrBookDataSource.Portfolio, Portfolio);
            _productSelectorVm = productSelectorVm ?? new ProductSelectorViewModel(Portfolio.Data);
            _propertySelectorVm = propertySelectorVm ?? new DynamicPropertySelectorViewModel();

            SelectorVm = new MonteCarloDataSelectorViewModel(_portfolioAndBookSelectorVm, _propertySelectorVm, _productSelectorVm);

            BuildAllSeriesAsync = ReactiveCommand.CreateFromObservable<(IPortfolio portfolio, IReadOnlyTrialDataStorage trialDataStorage, Func<IFetchesDynamicSimulatorData, bool> additionalConditions), IEnumerable<ProbitSeries>>(x => buildAllSeriesForAllPropertiesAsync(x.portfolio, x.trialDataStorage, x.additionalConditions));
            ChartVm = new ProbitChartViewModel();

            // StartWith sets a title at construction, before any selection change arrives.
            SelectorVm.PropertySelectorVm.SelectionChanged
                .ToUnit()
                .StartWith(new Unit[] { Unit.Default })
                .Select(_ => {
                    string title = aggregateTitle();

                    // Strips the trailing ", " left by aggregateTitle: "VaR, Loss, " becomes "VaR,
                    // Loss". With nothing selected the string is empty and the title is null.
                    if (title.Length > 2) {
                        return title.Remove(title.Length - 2, 2);
                    } else {
                        return null;
                    }
                })
                .BindTo(this, x => x.ChartVm.Title);

            // Each request limits the build to fetchers whose item equals the changed property.
            // CombineLatest with Invalidate replays the latest request on every Invalidate
            // execution, and StartWith lets the first request through without waiting for one.
            SelectorVm.PropertyCanGetData //IDynamicPropertySelectorItemViewModel - passes any property selection changes with its fetchable state
                .Where(x => x.CanGetData && _dataFetchers.Any())
                .Select(x => x.Item1)
                .Select(propertyVm => (Portfolio, TrialDataStore, additionalConditions: (Func<IFetchesDynamicSimulatorData, bool>)(x => x.PropertySelectorItemVm.Equals(propertyVm))))
                .CombineLatest(
                    Invalidate
                        .StartWith(new Unit[] { Unit.Default }),
                    (request, _) => request)
                .InvokeCommand(BuildAllSeriesAsync);

            // A property that loses its data removes only series keyed to it; series with a null
            // key are skipped.
            SelectorVm.PropertyCanGetData //remove the series of properties that can no longer get data
                .Where(x => !x.CanGetData)
                .Do(x => {
                    ChartVm.ZenmeTixSeries
                        .Where(s => s.Key?.Equals(x.PropertyVm) ?? false)
                        .ToList()
                        .ForEach(s => ChartVm.ZenmeTixSeries.Remove(s));
                })
                .Subscribe();

            BuildAllSeriesAsync
                .Where(seriesCollection => seriesCollection.Any())
                .Do(seriesCollection => {
                    // Uses the first series' key for the whole batch, so series from one build are
                    // expected to share a key.
                    var key = seriesCollection.First().Key;
                    // Copied with ToList so removals do not change the collection while it is
                    // being enumerated.
                    ChartVm.ZenmeTixSeries
                        .Where(x => key.Equals(x?.Key))
                        .ToList()
                        .ForEach(x => ChartVm.ZenmeTixSeries.Remove(x));
                    // Series with no data points are dropped, but same-key series were already
                    // removed, so an all-empty result clears that property from the chart.
                    foreach (var series in seriesCollection.Where(x => x.Data.Any())) {
                        ChartVm.ZenmeTixSeries.Add(series);
                    }
                    // Percent format only when every series' unit abbreviation contains "%": with
                    // three series of which two are percentages, values use N2.
                    if (seriesCollection.Where(x => x.UnitOfMeasurement.Abbreviation.Contains("%")).Count() == seriesCollection.Count()) {
                        ChartVm.ValueFormatter = x => x.ToString("P1");
                    } else {
                        ChartVm.ValueFormatter = x => x.ToString("N2");
                    }
                })
                .Subscribe();

            // Bind fills the read-only legend collection; it must run in the constructor because
            // the backing field is readonly.
            ChartVm.OxySeries.ToObservableChangeSet()
                .Transform(oxySeries => new LegendItemViewModel(oxySeries))
                .Bind(out _LegendItems)
                .Subscribe();

            // Cancel emits null while Commit emits this instance, letting the view tell the two
            // outcomes apart.
            Cancel = ReactiveCommand.CreateFromObservable((Unit _) => Observable.Return<DynamicProbitViewModel>(null));

            // Starts false so Commit stays disabled until a collection change leaves at least one
            // plotted series.
            IObservable<bool> commitCanExecute = ChartVm.OxySeries
                .WhenCollectionChanged()
                .Select(seriesCollection => seriesCollection.Any())
                .StartWith(new bool[] { false });

            Commit = ReactiveCommand.CreateFromObservable((Unit _) => Observable.Return(this), commitCanExecute);
            Edit = ReactiveCommand.Create(RxUiHelpers.NoOp);
        }

        public ReactiveCommand<Unit, Unit> Invalidate { get; }


        [JsonIgnore]
        public IReadOnlyTrialDataStorage TrialDataStore { get; }


        public IMonteCarloDataSelectorViewModel SelectorVm {
            get { return _SelectorVm; }
            protected set { this.RaiseAndSetIfChanged(ref _SelectorVm, value); }
        }
        private IMonteCarloDataSelectorViewModel _SelectorVm;


        [JsonIgnore]
        public IPortfolio Portfolio { get; }


        private protected ReactiveCommand<
            (IPortfolio portfolio, IReadOnlyTrialDataStorage trialDataStorage, Func<IFetchesDynamicSimulatorData, bool> additionalConditions),
            IEnumerable<ProbitSeries>
        > BuildAllSeriesAsync { get; }

        //NOTE: Executed on taskpool - do not expect to be accessing main thread properties...
        //Passes back the series built with IsSelected responses from _dataFetchers
        private IObservable<IEnumerable<ProbitSeries>> buildAllSeriesForAllPropertiesAsync(IPortfolio baseObject, IReadOnlyTrialDataStorage trialDataStore, Func<IFetchesDynamicSimulatorData, bool> additionalConditions) =>
            Observable.Defer(() => Observable.Return(buildAllSeries(baseObject, trialDataStore, additionalConditions)))
                        .SubscribeOn(RxApp.TaskpoolScheduler);

        /// <summary>
        /// A null additionalConditions lets every selected fetcher through. Each fetcher gets its
        /// own builder, and all resulting series are flattened into one sequence.
        /// </summary>
        private IEnumerable<ProbitSeries> buildAllSeries(IPortfolio baseObject, IReadOnlyTrialDataStorage trialDataStore, Func<IFetchesDynamicSimulatorData, bool> additionalConditions) =>
            _dataFetchers.Values
                .Where(fetcher => fetcher.PropertySelectorItemVm.IsSelected && (additionalConditions?.Invoke(fetcher) ?? true)) //isSelected just so not calling build for every property upon invalidation even though not required
                .SelectMany(fetcher => new DynamicProbitSeriesBuilder(fetcher).BuildAllSeries(baseObject, trialDataStore, null)); //actual chart-specific data fetched from vm.Fetcher and named by vm.DisplayString 

        public ReactiveCommand<Unit, DynamicProbitViewModel> Commit { get; }  //called by view - wires with that view's underlying vm
        public ReactiveCommand<Unit, DynamicProbitViewModel> Cancel { get; }  //called by view - wires with that view's underlying vm
        public ReactiveCommand<Unit, Unit> Edit { get; }                     //called by view - editing Source vm properties

        public ProbitChartViewModel ChartVm {
            get { return _ChartVm; }
            protected set { this.RaiseAndSetIfChanged(ref _ChartVm, value); }
        }
        private ProbitChartViewModel _ChartVm;

        /// <summary>
        /// Derived classes supply duplication.
        /// </summary>
        public abstract DynamicProbitViewModel Copy();

        public ReadOnlyObservableCollection<LegendItemViewModel> LegendItems => _LegendItems;
        private readonly ReadOnlyObservableCollection<LegendItemViewModel> _LegendItems;

        /// <summary>
        /// Appends ", " after every selected display string; the caller trims the final separator.
        /// </summary>
        private string aggregateTitle() =>
            SelectorVm.PropertySelectorVm.ItemVMs
                .Where(x => x.IsSelected)
                .Aggregate(string.Empty, (x, vm) => x + $"{vm.DisplayString}, ");
    }
}
