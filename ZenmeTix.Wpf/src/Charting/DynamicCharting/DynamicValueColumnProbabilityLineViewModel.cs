/*
 * Serves as an abstract base view model for a chart that pairs value columns with a probability
 * line built from Monte Carlo trial data. The constructor falls back to the app's active portfolio
 * and simulator storage for any missing arguments. It joins the portfolio/book, product and
 * property selectors into one selector and then wires several reactive pipelines. The chart title
 * follows the selected properties, and a property that becomes able to get data starts a series
 * build on the task pool. Non-empty results are loaded into the chart, and the chart's Oxy series
 * drive the legend items. Derived classes supply the series construction and copying.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    public abstract class DynamicValueColumnProbabilityLineViewModel :  
        ReactiveObject,
        IDynamicChartViewModel<ValueColumnProbabilityLineSeries, ValueColumnProbabilityLineChartViewModel>
    {
        /// <summary>
        /// Only checked with Any() here: while it is empty, no series build is started and Commit
        /// stays disabled, so derived classes must fill it for the chart to show anything.
        /// </summary>
        private protected readonly Dictionary<string, IFetchesDynamicSimulatorData> _dataFetchers = new Dictionary<string, IFetchesDynamicSimulatorData>();

        protected readonly DynamicPropertySelectorViewModel _propertySelectorVm;
        private protected readonly PortfolioOrBookDataSource _portfolioOrBookDataSource;
        protected readonly PortfolioAndBookSelectorViewModel _portfolioAndBookSelectorVm;
        protected readonly ProductSelectorViewModel _productSelectorVm;

        #region Binding properties

        private string _PercentAxisTitle;
        private string _CategoryAxisTitle;
        private IMonteCarloDataSelectorViewModel _SelectorVm;
        private ValueColumnProbabilityLineChartViewModel _ChartVm;

        /// <summary>
        /// Assigned once, through Bind(out ...) in the constructor, and kept in step with
        /// ChartVm.OxySeries from then on.
        /// </summary>
        private readonly ReadOnlyObservableCollection<LegendItemViewModel> _LegendItems;

        #endregion

        public DynamicValueColumnProbabilityLineViewModel(
            IPortfolio portfolio = null,
            IReadOnlyTrialDataStorage trialDataStore = null,
            PortfolioOrBookDataSource portfolioOrBookDataSource = PortfolioOrBookDataSource.Both,
            PortfolioAndBookSelectorViewModel portfolioAndBookSelectorVm = null,
            ProductSelectorViewModel productSelectorVm = null,
            DynamicPropertySelectorViewModel propertySelectorVm = null
        )
        {
            // Both fallbacks use null-conditional access, so Portfolio or TrialDataStore stays
            // null when no active portfolio or simulator exists.
            Portfolio = portfolio ?? ZenmeTixApp.Current.Portfolios?.Active;
            TrialDataStore = trialDataStore ?? ZenmeTixApp.CurrentMonteCarlo.Simulator?.Storage;

            _portfolioAndBookSelectorVm = portfolioAndBookSelectorVm ?? new PortfolioAndBookSelectorViewModel(
                portfolioOrBookDataSource, 
                PortfolioOrBookDataSource.Portfolio, 
                Portfolio
            );
            _productSelectorVm = productSelectorVm ?? new ProductSelectorViewModel(Portfolio.Data);
            _propertySelectorVm = propertySelectorVm ?? new DynamicPropertySelectorViewModel();

            SelectorVm = new MonteCarloDataSelectorViewModel(
                _portfolioAndBookSelectorVm, 
                _propertySelectorVm, 
                _productSelectorVm
            );

            PercentAxisTitle = "Probability of Exceeding";
            CategoryAxisTitle = "Probability of Exceeding";

            ChartVm = new ValueColumnProbabilityLineChartViewModel();

            // StartWith sets the title once at construction, before any selection change happens.
            // With "Loss" and "Gain" selected, aggregateTitle returns "Loss, Gain, ", and removing
            // the last two characters leaves "Loss, Gain". With nothing selected, the string is
            // empty, fails the length check and gives a null title.
            SelectorVm.PropertySelectorVm.SelectionChanged
                .ToUnit()
                .StartWith(Unit.Default)
                .Select(_ =>
                {
                    var aggregatedString = aggregateTitle();

                    if (aggregatedString.Length > 2)
                    {
                        return aggregatedString.Remove(aggregatedString.Length - 2, 2);
                    }
                    else
                    {
                        return null;
                    }
                })
                .BindTo(this, x => x.ChartVm.Title);

            // Unpacks the tuple so the command's single parameter can carry the portfolio, the
            // storage and the fetcher filter.
            BuildAllSeriesAsync = ReactiveCommand.CreateFromObservable<(IPortfolio, IReadOnlyTrialDataStorage, Func<IFetchesDynamicSimulatorData, bool>), IEnumerable<ValueColumnProbabilityLineSeries>>(x =>
                buildAllSeriesAsync(x.Item1, x.Item2, x.Item3)
            );

            // Each property that can get data produces a request whose predicate keeps only
            // fetchers tied to that property. CombineLatest with Invalidate, which starts with a
            // unit, lets the first request pass at once; each later Invalidate execution resends
            // the latest request. A ReactiveCommand cannot execute while it is already running, so
            // InvokeCommand drops requests that arrive during a build.
            SelectorVm.PropertyCanGetData
                .Where(x => x.CanGetData && _dataFetchers.Any())
                .Select(x => x.Item1)
                .Select(propertyVm => (Portfolio, TrialDataStore, (Func<IFetchesDynamicSimulatorData, bool>)(x => x.PropertySelectorItemVm.Equals(propertyVm))))
                .CombineLatest(Invalidate.StartWith(Unit.Default), (x, _) => x)
                .InvokeCommand(BuildAllSeriesAsync);

            SelectorVm.PropertyCanGetData
                .Where(x => x.CanGetData == false)
                .Do(x =>
                    ChartVm.ZenmeTixSeries
                        .Where(s => s.Key?.Equals(x.PropertyVm) ?? false)
                        .ToList()
                )
                .Subscribe();

            // Null or empty results are filtered out, so the chart keeps its current series rather
            // than being loaded with nothing.
            BuildAllSeriesAsync
                .WhereNotNull()
                .Where(seriesCollection => seriesCollection.Any())
                .Do(seriesCollection => ChartVm.ZenmeTixSeries.Load(seriesCollection))
                .Subscribe();

            // Each legend item is built from the first element of an Oxy series entry, so the
            // legend mirrors the chart's series as they change.
            ChartVm.OxySeries
                .ToObservableChangeSet()
                .Transform(oxySeries => new LegendItemViewModel(oxySeries.Item1))
                .Bind(out _LegendItems)
                .Subscribe();

            // Uses the same condition as the build gate above, so Commit is enabled exactly when a
            // build could be requested.
            var isValid = SelectorVm.PropertyCanGetData
                .Select(x => x.CanGetData && _dataFetchers.Any());

            // Emits this instance, while Cancel emits null, so a subscriber can tell a commit from
            // a cancel by the value it receives.
            Commit = ReactiveCommand.CreateFromObservable<Unit, DynamicValueColumnProbabilityLineViewModel>(
                _ => Observable.Return(this), 
                isValid
            );

            Cancel = ReactiveCommand.CreateFromObservable<Unit, DynamicValueColumnProbabilityLineViewModel>(
                _ => Observable.Return<DynamicValueColumnProbabilityLineViewModel>(null)
            );

            Edit = ReactiveCommand.Create(() => { });
        }

        #region Properties

        /// <summary>
        /// Its only effect comes through the CombineLatest in the constructor. Executing it repeats
        /// the most recent build request, and it does nothing before any property has been able to
        /// get data.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Invalidate { get; } = ReactiveCommand.Create(() => { });

        /// <summary>
        /// The title of the chart.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// The simulator output that the chart views.
        /// </summary>
        public IReadOnlyTrialDataStorage TrialDataStore { get; }

        /// <summary>
        /// The portfolio for which to show the data.
        /// </summary>
        /// <remarks>Kind of useless really, because it could just be derived from <see cref="TrialDataStore"/>. But this gives the other stuff some context, so we'll keep it.</remarks>
        public IPortfolio Portfolio { get; }

        /// <summary>
        /// The title of the percent axis.
        /// </summary>
        public string PercentAxisTitle
        {
            get => _PercentAxisTitle;
            set => this.RaiseAndSetIfChanged(ref _PercentAxisTitle, value);
        }

        /// <summary>
        /// The title of the category axis.
        /// </summary>
        public string CategoryAxisTitle
        {
            get => _CategoryAxisTitle;
            set => this.RaiseAndSetIfChanged(ref _CategoryAxisTitle, value);
        }

        /// <summary>
        /// The view model for the selector that the user uses when viewing the Monte Carlo data.
        /// </summary>
        public IMonteCarloDataSelectorViewModel SelectorVm
        {
            get => _SelectorVm;
            private set => this.RaiseAndSetIfChanged(ref _SelectorVm, value);
        }

        /// <summary>
        /// The view model for the chart.
        /// </summary>
        public ValueColumnProbabilityLineChartViewModel ChartVm
        {
            get => _ChartVm;
            private set => this.RaiseAndSetIfChanged(ref _ChartVm, value);
        }

        /// <summary>
        /// A collection of view models for creating custom legends for the chart. These, essentially, are the series
        /// in the chart.
        /// </summary>
        public ReadOnlyObservableCollection<LegendItemViewModel> LegendItems => _LegendItems;

        private ReactiveCommand<(IPortfolio, IReadOnlyTrialDataStorage, Func<IFetchesDynamicSimulatorData, bool>), IEnumerable<ValueColumnProbabilityLineSeries>> BuildAllSeriesAsync { get; }

        /// <summary>
        /// Defer postpones the abstract buildAllSeries call until subscription, and SubscribeOn
        /// runs it on the task pool, which keeps the UI thread free. The portfolio is passed on as
        /// an object.
        /// </summary>
        private IObservable<IEnumerable<ValueColumnProbabilityLineSeries>> buildAllSeriesAsync(IPortfolio baseObject, IReadOnlyTrialDataStorage trialDataStore, Func<IFetchesDynamicSimulatorData, bool> additionalConditions) =>
            Observable
                .Defer(() => Observable.Return(
                    buildAllSeries(baseObject, trialDataStore, additionalConditions)
                ))
                .SubscribeOn(RxApp.TaskpoolScheduler);

        /// <summary>
        /// Receives the portfolio, the trial storage and a predicate that picks the fetchers for
        /// the property that triggered the build. Only a non-empty, non-null result reaches the
        /// chart.
        /// </summary>
        private protected abstract IEnumerable<ValueColumnProbabilityLineSeries> buildAllSeries(
            object baseObject,
            IReadOnlyTrialDataStorage trialDataStore, 
            Func<IFetchesDynamicSimulatorData, bool> additionalConditions
        );

        public ReactiveCommand<Unit, DynamicValueColumnProbabilityLineViewModel> Commit { get; }

        public ReactiveCommand<Unit, DynamicValueColumnProbabilityLineViewModel> Cancel { get; }

        public ReactiveCommand<Unit, Unit> Edit { get; }

        #endregion

        /// <summary>
        /// Left to derived classes, which know their own fetchers and series construction.
        /// </summary>
        public abstract DynamicValueColumnProbabilityLineViewModel Copy();

        #region Utility member functions

        /// <summary>
        /// Joins the display strings of selected items, each followed by ", ". The constructor
        /// trims that trailing separator.
        /// </summary>
        private string aggregateTitle() => SelectorVm.PropertySelectorVm.ItemVMs
            .Where(x => x.IsSelected)
            .Aggregate(string.Empty, (x, vm) => x + vm.DisplayString + ", ");

        #endregion
    }
}
