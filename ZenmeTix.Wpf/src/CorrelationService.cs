/*
 * Keeps one list of correlation view models per portfolio, keyed by its Uid, and publishes the
 * service on Reset whenever a list changes. Lists are built when a portfolio is added, dropped
 * when it is removed and created lazily on first lookup. A list is extended when a missing
 * correlation is built from templates or added directly. Lookups match a correlation by data path
 * or by code name, depending on the data-path predicate, and activate the matched parameter.
 * SuspendNotifications lets a caller batch changes and publish once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;
using MathNet.Numerics.Random;
using ReactiveUI;

namespace ZenmeTix.Wpf
{
	/// <summary>
	/// Every constructor argument is optional; a null one falls back to the current application's
	/// Monte Carlo setup or to a built-in default.
	/// </summary>
	public class CorrelationService<T> : IReadOnlyCorrelationService, IDisposable where T : IMonteCarloPortfolio
	{
		private readonly Dictionary<Guid, IList<CorrelationViewModel>> _correlationVmsByPortfolio;
		private readonly IDisposable _portfolioChangeSubscriptions;
		private readonly IDistributionFactory _distributionFactory;
		private readonly Func<Random> _randomSourceProvider;
		private readonly IPortfolioCollection<T> _portfolios;
		private readonly ICorrelationBuilder _builder;
		private readonly Predicate<DataPath> _isDataPathPredicate;
		/// <summary>
		/// While true, every change skips its Reset notification; only SuspendNotifications sets
		/// it.
		/// </summary>
		private bool _suspendNotifications;

		public CorrelationService(
			Func<IList<CorrelationDefinition>> definitionListProvider = null,
			IPortfolioCollection<T> portfolios = null,
			IDistributionFactory distributionFactory = null,
			Func<Random> randomSourceProvider = null,
			Func<ICorrelationOptions> optionsProvider = null,
			IReadOnlyParameterService parameterService = null,
			Func<IReadOnlyCorrelationService, ICorrelationBuilder> builderFactory = null,
			Predicate<DataPath> isDataPathPredicate = null)
		{
			this._portfolios = portfolios ?? ZenmeTixApp.CurrentMonteCarlo.Portfolios as IPortfolioCollection<T>;
			this._portfolioChangeSubscriptions = new SerialDisposable();
			// Replays the last published value to new subscribers and delivers on the UI thread
			// scheduler.
			this._reset = new ReplaySubject<IReadOnlyCorrelationService>(1, RxApp.MainThreadScheduler);

			// Remember we don't have direct access to the raw definitions,
			// only the readonly interface, thus we do this.
			this.Definitions = definitionListProvider?.Invoke()
				?? ZenmeTixApp.CurrentMonteCarlo.Config.CorrelationDefinitions
				?? new List<CorrelationDefinition>();

			this._distributionFactory = distributionFactory
				?? ZenmeTixApp.CurrentMonteCarlo.DistributionFactory
				?? DistributionFactory.Default;
			// Each call of the default provider makes a new generator with the same fixed seed, so
			// every view model draws the same sequence.
			this._randomSourceProvider = randomSourceProvider
				?? (() => new SystemRandomSource(24601));
			this.ParameterService = parameterService
				?? ZenmeTix.Wpf.ParameterService.Current
				?? throw new ArgumentNullException("Something is wrong with the parameter service");
			this.OptionsProvider = optionsProvider
				?? (() => ZenmeTixApp.CurrentMonteCarlo.Config.CorrelationOptions);

			// The default builder reads Definitions and OptionsProvider in its own constructor, so
			// both must be assigned before this line.
			this._builder = builderFactory?.Invoke(this)
				?? new BasicCorrelationBuilder(this, null);

			this._correlationVmsByPortfolio = new Dictionary<Guid, IList<CorrelationViewModel>>();

			// You MUST have a parameter with data path as CodeName before we can create this object.
			// Since its a dynamic invoke, (default) Root means any datapath UNTIL its replaced or added.


			this._isDataPathPredicate = isDataPathPredicate
				?? (dp => dp.ToString().StartsWith(DataPath.DefaultRoot));
			this._portfolios.WhenItemAdded<IPortfolioCollection<T>, T>()
				.Do(portfolio =>
				{
					// Replaces any cached list for the same Uid. The options from OptionsProvider
					// are copied into each correlation's own Options as its view model is made.
					this._correlationVmsByPortfolio[portfolio.Uid] =
						portfolio.Correlations
						.Select(corr =>
						{
							var corrVm = new CorrelationViewModel(corr, portfolio.Distributions,
								this._distributionFactory, this._randomSourceProvider);
							var optionSource = this.OptionsProvider?.Invoke();
							optionSource?.CopyTo(corr.Options);
							return corrVm;
						}).ToList();
					if (!this._suspendNotifications)
						this._reset.OnNext(this);
				})
				.Subscribe();

			// The removed portfolio's cached view models are discarded; the correlations
			// themselves stay on the portfolio.
			this._portfolios.WhenItemRemoved<IPortfolioCollection<T>, T>()
				.Do(portfolio =>
				{
					this._correlationVmsByPortfolio.Remove(portfolio.Uid);
					if (!this._suspendNotifications)
						this._reset.OnNext(this);
				}).Subscribe();
		}

		public IReadOnlyParameterService ParameterService { get; }

		public IEnumerable<CorrelationDefinition> Definitions { get; }

		public CorrelationViewModel GetCorrelationViewModelFor(string codeNameOrDataPath,
			IMonteCarloPortfolio portfolio = null)
		{
			// The one string serves as both code name and data path; the predicate in
			// getCorrelationViewModelFor decides which kind of match is used.
			return this.getCorrelationViewModelFor(codeNameOrDataPath, codeNameOrDataPath, portfolio);
		}

		/// <summary>
		/// A cache hit wins. Only on a miss does the builder run, and the result is still null when
		/// no template fits.
		/// </summary>
		public CorrelationViewModel GetOrCreateCorrelationViewModelFor(string codeName, string dataPath,
			IMonteCarloPortfolio portfolio = null)
		{
			return this.getCorrelationViewModelFor(codeName, dataPath, portfolio)
				?? this.buildCorrelationViewModelFor(codeName, dataPath, portfolio);
		}

		public void RebuildViewModels(IMonteCarloPortfolio portfolio = null)
		{
			portfolio = portfolio ?? ZenmeTixApp.CurrentMonteCarlo.Portfolios.Active as IMonteCarloPortfolio;
			// The portfolio must already have a cached list, since the indexer throws for a
			// missing key. Unlike the lazy path, this rebuild also copies the configured options
			// into each correlation.
			this._correlationVmsByPortfolio[portfolio.Uid].Clear();
			this._correlationVmsByPortfolio[portfolio.Uid] =
				portfolio.Correlations
				.Select(corr =>
				{
					var corrVm = new CorrelationViewModel(corr, portfolio.Distributions,
						this._distributionFactory, this._randomSourceProvider);
					var optionSource = this.OptionsProvider?.Invoke();
					optionSource?.CopyTo(corr.Options);
					return corrVm;
				}).ToList();
			if (!this._suspendNotifications)
				this._reset.OnNext(this);
		}

		/// <summary>
		/// Returns null only when no portfolio is given and none is active.
		/// </summary>
		private IList<CorrelationViewModel> getOrCreateCorrelationVmForPortfolio(
			IMonteCarloPortfolio portfolio)
		{
			portfolio = portfolio ?? this._portfolios.Active as IMonteCarloPortfolio;
			if (portfolio == null)
				return null;
			if (!this._correlationVmsByPortfolio.TryGetValue(portfolio.Uid,
				out var viewModels))
			{
				viewModels =
					portfolio.Correlations
					.Select(x => new CorrelationViewModel(x,
						portfolio.Distributions,
						this._distributionFactory,
						this._randomSourceProvider)
					).ToList();
				// An empty list is returned but not cached. A portfolio with no correlations is
				// therefore rebuilt on every lookup and raises no Reset.
				if (!viewModels.IsNullOrEmpty())
				{
					this._correlationVmsByPortfolio[portfolio.Uid] = viewModels;
					if (!this._suspendNotifications)
						this._reset.OnNext(this);
				}
			}
			return viewModels;
		}

		private CorrelationViewModel getCorrelationViewModelFor(string codeName, string dataPath,
			IMonteCarloPortfolio portfolio)
		{
			// Under the default predicate, a string starting with DataPath.DefaultRoot is matched
			// against the correlations' data paths; any other string is matched by code name. The
			// first matching view model is taken.
			var correlationVms = this.getOrCreateCorrelationVmForPortfolio(portfolio);

			// Normal lookup, cvm per datapath lookup
			var cvm = this._isDataPathPredicate(dataPath)
				? correlationVms?.FirstOrDefault(corrVm => corrVm.Correlation.ContainsDataPath(dataPath))
				// New design expects a cvm per codename
				: correlationVms?.FirstOrDefault(corrVm => corrVm.Correlation.ContainsCodeName(codeName));

			// Every successful lookup activates the parameter for dataPath as a side effect.
			if (cvm?.Correlation is {} correlation)
				correlation.ActivateParameter(dataPath);

			return cvm;
		}

		private CorrelationViewModel buildCorrelationViewModelFor(string codeName, string dataPath,
			IMonteCarloPortfolio portfolio)
		{
			// The built correlation is recorded in both the view-model cache and the portfolio's
			// own correlation list.
			var correlation = this._builder.Build(dataPath, codeName, portfolio);
			if (correlation == null)
				return null;

			portfolio = portfolio ?? this._portfolios.Active as IMonteCarloPortfolio;
			var result = new CorrelationViewModel(correlation,
				portfolio.Distributions,
				this._distributionFactory,
				this._randomSourceProvider);

			if (this._correlationVmsByPortfolio.TryGetValue(portfolio.Uid, out var correlationViewModels))
				correlationViewModels.Add(result);
			else
				this._correlationVmsByPortfolio.Add(portfolio.Uid, new List<CorrelationViewModel> { result });

			portfolio.Correlations.Add(correlation);            

			if (!this._suspendNotifications)
				_reset.OnNext(this);

			return result;
		}

		public CorrelationViewModel Add(ICorrelation correlation, IMonteCarloPortfolio portfolio = null)
		{
			portfolio = portfolio ?? this._portfolios.Active as IMonteCarloPortfolio;
			var result = new CorrelationViewModel(correlation,
				portfolio.Distributions,
				this._distributionFactory,
				this._randomSourceProvider);

			if (!this._correlationVmsByPortfolio.TryGetValue(portfolio.Uid, out var correlationVMs))
			{
				correlationVMs =
					portfolio.Correlations
					.Select(x => new CorrelationViewModel(x,
						portfolio.Distributions,
						this._distributionFactory,
						this._randomSourceProvider)
					).ToList();
				// Cached even when empty, so the view model appended below is the one later
				// look-ups find.
				this._correlationVmsByPortfolio[portfolio.Uid] = correlationVMs;
			}

			// A correlation that MostlyEquals one already on the portfolio is not added again. A
			// new view model is still appended below, so repeated adds grow the cached list.
			if (portfolio.Correlations.Count < 1
				|| !portfolio.Correlations.Any(x => x.MostlyEquals(correlation)))
				portfolio.Correlations.Add(correlation);

			correlationVMs.Add(result);
			if (!this._suspendNotifications)
				_reset.OnNext(this);
			return result;
		}

		public IEnumerable<CorrelatedPairViewModel> GetPairsFor(string codeNameOrDataPath, 
			CorrelatedPairDataPathCardinality inputCardinality = CorrelatedPairDataPathCardinality.AsPrimary, 
			IMonteCarloPortfolio portfolio = null)
		{
			var cvm = this.GetCorrelationViewModelFor(codeNameOrDataPath, portfolio: portfolio);
			return cvm?.GetPairs(codeNameOrDataPath, inputCardinality) ?? Enumerable.Empty<CorrelatedPairViewModel>();
		}

		/// <summary>
		/// Buffer of one: a late subscriber receives only the most recent publication.
		/// </summary>
		private readonly ReplaySubject<IReadOnlyCorrelationService> _reset;
		public IObservable<IReadOnlyCorrelationService> Reset => this._reset;

		/// <summary>
		/// Nesting is not counted. The first returned handle to be disposed clears the single flag
		/// for every caller.
		/// </summary>
		public IDisposable SuspendNotifications(bool shouldNotifyOnDispose = true)
		{
			this._suspendNotifications = true;
			return Disposable.Create(() =>
			{
				this._suspendNotifications = false;
				if (shouldNotifyOnDispose)
					this._reset.OnNext(this);
			});
		}

		/// <summary>
		/// Invoked for each correlation when a portfolio is added or rebuilt, by the builder for
		/// its templates, and by AddNewCorrelation when no options are passed.
		/// </summary>
		public Func<ICorrelationOptions> OptionsProvider { get; }

		#region IDisposable 

		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			// Calls after the first do nothing.
			if (!this.disposedValue)
			{
				if (disposing)
				{
					this._portfolioChangeSubscriptions.Dispose();
					this._reset.Dispose();
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion
	}

	public static class CorrelationService
	{
		private static IReadOnlyCorrelationService _Current;
		public static IReadOnlyCorrelationService Current
		{
			// Reading before a service is assigned throws; assignment goes through CurrentMutable,
			// the only public setter.
			get => _Current 
				?? throw new ArgumentNullException(
					nameof(Current), "You forgot to set the correlation service.");
			private set => _Current = value;
		}

		public static IReadOnlyCorrelationService CurrentMutable
		{
			get => Current;
			set => Current = value;
		}
	}
}
