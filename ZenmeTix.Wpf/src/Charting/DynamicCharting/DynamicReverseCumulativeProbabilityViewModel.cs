/*
 * Builds reverse cumulative probability charts from Monte Carlo trial data as the user picks
 * portfolios or books, products and properties. The constructor takes missing dependencies from
 * the current app and combines the three selectors into one series selector. A selection that can
 * get data triggers an asynchronous build, and the built series are loaded into the chart. A
 * property that can no longer get data has its series removed. The chart title and legend follow
 * the series, and Commit becomes executable only while the chart holds series; subclasses supply
 * series construction and Copy.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Collections.Generic;
using OxyPlot.Wpf;
using ReactiveUI;
using System.Linq.Expressions;
using DynamicData.Binding;
using DynamicData;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
	/// <summary>
	/// View model for dynamically created reverse cumulative probability charts
	/// </summary>
	public abstract class DynamicReverseCumulativeProbabilityViewModel : ReactiveObject, IDynamicChartViewModel<ReverseCumulativeProbabilitySeries, ReverseCumulativeProbabilityChartViewModel>, IDynamicChartViewModel, ICopiesByValue<DynamicReverseCumulativeProbabilityViewModel>
	{
		/// <summary>
		/// Reactive command that invalidates the reverse cumulative probability series collection
		/// </summary>
		public ReactiveCommand<Unit, Unit> Invalidate { get; }

		/// <summary>
		/// Underlying data on which this chart is built
		/// </summary>
		[JsonIgnore]
		public IReadOnlyTrialDataStorage TrialDataStore { get; }
		/// <summary>
		/// Portfolio with <see cref="IAssetData"/> on which this chart is built
		/// </summary>
		[JsonIgnore]
		public IPortfolio Portfolio { get; }

		private protected readonly PortfolioOrBookDataSource _portfolioOrBookDataSource;
		protected readonly PortfolioAndBookSelectorViewModel _portfolioAndBookSelectorVm;
		protected readonly ProductSelectorViewModel _productSelectorVm;
		protected readonly DynamicPropertySelectorViewModel _propertySelectorVm;
		/// <summary>
		/// Left empty here; while it has no entries, selection changes never trigger a series
		/// build.
		/// </summary>
		private protected readonly Dictionary<string, IFetchesDynamicSimulatorData> _dataFetchers = new Dictionary<string, IFetchesDynamicSimulatorData>();

		private IMonteCarloDataSelectorViewModel _SelectorVm;
		/// <summary>
		/// View model for a series selector
		/// </summary>
		public IMonteCarloDataSelectorViewModel SelectorVm
		{
			get => _SelectorVm;
			private set => this.RaiseAndSetIfChanged(ref _SelectorVm, value);
		}

		private ReverseCumulativeProbabilityChartViewModel _ChartVm;
		/// <summary>
		/// Chart on which reverse cumulative probability series are displayed
		/// </summary>
		public ReverseCumulativeProbabilityChartViewModel ChartVm
		{
			get => _ChartVm;
			private set => this.RaiseAndSetIfChanged(ref _ChartVm, value);
		}

		private readonly ReadOnlyObservableCollection<LegendItemViewModel> _LegendItems;
		/// <summary>
		/// Legend items corresponding to series
		/// </summary>
		public ReadOnlyObservableCollection<LegendItemViewModel> LegendItems => _LegendItems;

		/// <summary>
		/// Commit emits this instance and Cancel emits null, so a subscriber can tell the two
		/// outcomes apart by the value alone.
		/// </summary>
		public ReactiveCommand<Unit, DynamicReverseCumulativeProbabilityViewModel> Commit { get; }
		public ReactiveCommand<Unit, DynamicReverseCumulativeProbabilityViewModel> Cancel { get; }
		public ReactiveCommand<Unit, Unit> Edit { get; }

		public abstract DynamicReverseCumulativeProbabilityViewModel Copy();

		private ReactiveCommand<(object baseObject, IReadOnlyTrialDataStorage trialDataStore), IEnumerable<ReverseCumulativeProbabilitySeries>> BuildAllSeriesAsync { get; }
		/// <summary>
		/// Defer postpones buildAllSeries until subscription, and SubscribeOn moves that work to a
		/// task pool thread instead of the calling thread.
		/// </summary>
		private IObservable<IEnumerable<ReverseCumulativeProbabilitySeries>> buildAllSeriesAsync(object baseObject, IReadOnlyTrialDataStorage trialDataStore) =>
			Observable.Defer(() => Observable.Return(buildAllSeries(baseObject, trialDataStore))).SubscribeOn(RxApp.TaskpoolScheduler);

		/// <summary>
		/// Called on a task pool thread through buildAllSeriesAsync.
		/// </summary>
		private protected abstract IEnumerable<ReverseCumulativeProbabilitySeries> buildAllSeries(object baseObject, IReadOnlyTrialDataStorage trialDataStore);

		protected DynamicReverseCumulativeProbabilityViewModel(
			IPortfolio portfolio = default,
			IReadOnlyTrialDataStorage trialDataStore = default,
			PortfolioOrBookDataSource portfolioOrBookDataSource = PortfolioOrBookDataSource.Both,
			PortfolioAndBookSelectorViewModel portfolioAndBookSelectorVm = default,
			ProductSelectorViewModel productSelectorVm = default,
			DynamicPropertySelectorViewModel propertySelectorVm = default
		)
		{
			// Does nothing itself; each execution re-emits into the CombineLatest below and so
			// repeats the last build request.
			Invalidate = ReactiveCommand.Create(RxUiHelpers.NoOp);

			// Either fallback may be null; the build pipeline filters out requests with a null
			// portfolio or store.
			Portfolio = portfolio ?? ZenmeTixApp.Current.Portfolios?.Active;
			TrialDataStore = trialDataStore ?? ZenmeTixApp.CurrentMonteCarlo.Simulator?.Storage;
			_portfolioOrBookDataSource = portfolioOrBookDataSource;
			_portfolioAndBookSelectorVm = portfolioAndBookSelectorVm ?? new PortfolioAndBookSelectorViewModel(portfolioOrBookDataSource, PortfolioOrBookDataSource.Portfolio, Portfolio);
			_productSelectorVm = productSelectorVm ?? new ProductSelectorViewModel(Portfolio.Data);
			_propertySelectorVm = propertySelectorVm ?? new DynamicPropertySelectorViewModel();

			SelectorVm = new MonteCarloDataSelectorViewModel(_portfolioAndBookSelectorVm, _propertySelectorVm, _productSelectorVm);

			ChartVm = new ReverseCumulativeProbabilityChartViewModel();

			BuildAllSeriesAsync = ReactiveCommand.CreateFromObservable<(object baseObject, IReadOnlyTrialDataStorage trialDataStore), IEnumerable<ReverseCumulativeProbabilitySeries>>(x => buildAllSeriesAsync(x.baseObject, x.trialDataStore));

			Cancel = ReactiveCommand.CreateFromObservable(() => Observable.Return(default(DynamicReverseCumulativeProbabilityViewModel)));

			// StartWith(false) keeps Commit disabled until the series collection first changes;
			// afterwards it is enabled whenever at least one series exists.
			IObservable<bool> canCommit = ChartVm.OxySeries.WhenCollectionChanged().Select(seriesCollection => seriesCollection.Any()).StartWith(false);

			Commit = ReactiveCommand.CreateFromObservable(() => Observable.Return(this), canCommit);

			Edit = ReactiveCommand.Create(RxUiHelpers.NoOp);

			// Selection events are gathered over UiConstants.InputCommitDelay, and only the last
			// in each window becomes a request, so three quick property ticks produce one build. A
			// window with no events yields an empty buffer, whose LastOrDefault is a tuple of two
			// nulls and is dropped by the null filter. The portfolio and store are read when the
			// event arrives, not when the build runs.
			Observable.CombineLatest(
				SelectorVm.PropertyCanGetData
					.Where(x => x.CanGetData && _dataFetchers.Any())
					.Select(x => x.PropertyVm)
					.Select(_ => (baseObject: (object)Portfolio, trialDataStore: TrialDataStore))
					.Buffer(UiConstants.InputCommitDelay)
					.Select(buffered => buffered.LastOrDefault())
					.Where(x => x.baseObject != null && x.trialDataStore != null),
				Invalidate.StartWith(Unit.Default),
				(x, _) => x
			).InvokeCommand(BuildAllSeriesAsync);

			// Handles the opposite case: a property that can no longer get data loses its series
			// from the chart.
			SelectorVm.PropertyCanGetData
				.Where(x => !x.CanGetData && ChartVm != null)
				.Do(x =>
				{
					// Matches are copied to a list first, so removing them doesn't modify the
					// collection being enumerated.
					ChartVm.ZenmeTixSeries
						.Where(s => s.Key?.Equals(x.PropertyVm) ?? false)
						.ToList()
						.ForEach(s => ChartVm.ZenmeTixSeries.Remove(s));

					// With no property selected at all, the chart is flagged for an update.
					if (!SelectorVm.PropertySelectorVm.ItemVMs.Any(s => s.IsSelected))
						ChartVm.NeedsUpdate = true;
				})
				.Subscribe();

			// Null results are skipped; any other build result is loaded into the chart.
			BuildAllSeriesAsync.WhereNotNull()
				.Do(series =>
				{
					ChartVm.ZenmeTixSeries.Load(series);
				})
				.Subscribe();

			// After each build or removal, the title becomes the selected properties' display
			// strings joined by commas, e.g. "A, B", or an empty string when none are selected.
			Observable.Merge(
				BuildAllSeriesAsync.ToUnit(),
				SelectorVm.PropertyCanGetData
					.Where(x => !x.CanGetData && ChartVm != null)
					.ToUnit()
			).Select(_ => string.Join(
				", ",
				 SelectorVm.PropertySelectorVm.ItemVMs
					 .Where(x => x.IsSelected)
					 .Select(x => x?.DisplayString)
			)).BindTo(this, x => x.ChartVm.Title);

			// Each OxyPlot series gets one legend item, and Bind keeps LegendItems in step as
			// series are added or removed.
			ChartVm.OxySeries
				.ToObservableChangeSet()
				.Transform(oxySeries => new LegendItemViewModel(oxySeries))
				.Bind(out _LegendItems)
				.Subscribe();
		}
	}
}
