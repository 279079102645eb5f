using System;
using System.Linq;
using System.Linq.Expressions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
	/// <summary>
	/// Registers measures for the X and Y axes by display string. At most one default pick is made
	/// per axis, and the two defaults go to different measures.
	/// </summary>
	public class DynamicScatterViewModel<TPortfolio, TBook> : DynamicScatterViewModel, 
		IAddsProperties<TPortfolio, TBook>
		where TPortfolio : class, IPortfolio
		where TBook : class, IBook
	{
		private bool _xHasDefaultSelection = false;
		private bool _xDefaultWasSetThisCall = false;
		private bool _yHasDefaultSelection = false;

		public DynamicScatterViewModel(TPortfolio portfolio = null,
			IReadOnlyTrialDataStorage trialDataStore = null,
			PortfolioOrBookDataSource portfolioOrBookDataSource = PortfolioOrBookDataSource.Both,
			PortfolioAndBookSelectorViewModel portfolioAndBookSelectorViewModel = null,
			DynamicPropertySelectorViewModel xPropertySelectorVm = null,
			ProductSelectorViewModel xProductSelectorVm = null,
			DynamicPropertySelectorViewModel yPropertySelectorVm = null,
			ProductSelectorViewModel yProductSelectorVm = null)
			: base(portfolio, trialDataStore, portfolioOrBookDataSource, portfolioAndBookSelectorViewModel,
				  xPropertySelectorVm, xProductSelectorVm, yPropertySelectorVm, yProductSelectorVm)
		{
			Portfolio = portfolio;
		}

		/// <summary>
		/// Hides the base Portfolio with the typed one so callers get TPortfolio without casting.
		/// </summary>
		public new TPortfolio Portfolio { get; }

		/// <summary>
		/// Maps a property of a portfolio to a double value that can be computed with the portfolio alone.
		/// </summary>
		public void AddProperty<TTracked>(string displayString, Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
			Expression<Func<TTracked, double>> propertyResolverFunc, Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
			bool isSelectedByDefault = false)
		{
			this.addProperty(displayString, new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc),
				unitMutator, isSelectedByDefault);
		}

		/// <summary>
		/// Maps a property of a portfolio to a double value that can be computed with a portfolio and a book.
		/// </summary>
		public void AddProperty<TTracked>(string displayString, Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
			Expression<Func<TTracked, TBook, double>> propertyResolverFunc, Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
			bool isSelectedByDefault = false)
		{
			this.addProperty(displayString, new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc),
				unitMutator, isSelectedByDefault);
		}
		/// <summary>
		/// Maps a property of a portfolio to a double value that can be computed with a portfolio and a product. Only
		/// makes sense with products and portfolio
		/// </summary>
		public void AddProperty<TTracked>(string displayString, Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
			Expression<Func<TTracked, Product, double>> propertyResolverFunc, Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
			bool isSelectedByDefault = false)
		{
			this.addProperty(displayString, new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc),
				unitMutator, isSelectedByDefault);
		}

		/// <summary>
		/// Maps a property of a portfolio to a double value that can be computed with a portfolio, a book and a product.
		/// </summary>
		public void AddProperty<TTracked>(string displayString, Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
			Expression<Func<TTracked, TBook, Product, double>> propertyResolverFunc, Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
			bool isSelectedByDefault = false)
		{
			this.addProperty(displayString, new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc),
				unitMutator, isSelectedByDefault);
		}

		private void addProperty<TTracked>(string displayString, DynamicPropertyResolver<TPortfolio, TTracked, TBook> resolver,
			Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null, bool isSelectedByDefault = false)
		{
			// if the datafetcher is already being tracked, append the current resolver to the view model
			if (_xdataFetchers.TryGetValue(displayString, out IFetchesDynamicSimulatorData xFetcher))
			{
				xFetcher.PropertySelectorItemVm.AppendResolver(resolver);
			}
			if (_ydataFetchers.TryGetValue(displayString, out IFetchesDynamicSimulatorData yFetcher))
			{
				yFetcher.PropertySelectorItemVm.AppendResolver(resolver);
			}
			// Returns only when the name is already registered on both axes. If it is known on
			// just one axis, execution continues and the Add calls below throw on the duplicate
			// key of that axis.
			if (xFetcher != null && yFetcher != null) return;

			// Display strings use '|' to nest items in the selector tree, e.g. "Risk | VaR" gives
			// the path ["Risk", "VaR"] and the leaf label "VaR".
			var path = displayString.Split('|').Select(x => x.Trim()).ToList();

			// Separate items per axis so X and Y selection states stay independent while sharing
			// the same resolver.
			var xItem = new DynamicPropertySelectorItem<TPortfolio, TTracked, TBook>(
				path.LastOrDefault(), displayString, resolver, isSelectedByDefaultX(isSelectedByDefault), unitMutator);
			var yItem = new DynamicPropertySelectorItem<TPortfolio, TTracked, TBook>(
				path.LastOrDefault(), displayString, resolver, isSelectedByDefaultY(isSelectedByDefault), unitMutator);

			_xPropertySelectorVm.AddItem(path, xItem, SelectorTreeExistingItemHandling.SkipAdd);
			_yPropertySelectorVm.AddItem(path, yItem, SelectorTreeExistingItemHandling.SkipAdd);

			_xdataFetchers.Add(displayString, DynamicSimulationDataFetcher.Create(_portfolioAndBookSelectorVm, xItem, _xProductSelectorVm));
			_ydataFetchers.Add(displayString, DynamicSimulationDataFetcher.Create(_portfolioAndBookSelectorVm, yItem, _yProductSelectorVm));
		}

		private bool isSelectedByDefaultX(bool isSelectedByDefaultInput)
		{
			// Reset on every call because isSelectedByDefaultY reads this flag right after, and it
			// must reflect only the current addProperty call. The X check must always run before
			// the Y check.
			_xDefaultWasSetThisCall = false;
			// Only the first property added with isSelectedByDefault becomes the X default; every
			// later request is ignored for X.
			if (_xHasDefaultSelection) return false;
			if (isSelectedByDefaultInput)
			{
				_xHasDefaultSelection = true;
				_xDefaultWasSetThisCall = true;
				return true;
			}
			return false;
		}

		private bool isSelectedByDefaultY(bool isSelectedByDefaultInput)
		{
			// The Y default is refused when the X default was taken by this same call, so one
			// property flagged as default lands on X and the next flagged property becomes the Y
			// default; both axes never start on the same measure.
			if (_yHasDefaultSelection || _xDefaultWasSetThisCall) return false;
			if (isSelectedByDefaultInput)
			{
				_yHasDefaultSelection = true;
				return true;
			}
			return false;
		}

		public override DynamicScatterViewModel Copy()
		{
			// have to create copies of the selector view models so they don't interfere with the selectors from the 
			// original VM
			var portfolioAndBookSelectorVm = _portfolioAndBookSelectorVm.Copy();
			// Each copied selector is passed both to the new view model and to its fetchers, so
			// the copy's fetchers follow the copy's selections and not the original's.
			var xPropertySelectorVm = _xPropertySelectorVm.Copy();
			var xProductSelectorVm = _xProductSelectorVm.Copy();
			var yPropertySelectorVm = _yPropertySelectorVm.Copy();
			var yProductSelectorVm = _yProductSelectorVm.Copy();
			// have to use the constructor that takes all of the selector VMs
			var newVm = new DynamicScatterViewModel<TPortfolio, TBook>(Portfolio, TrialDataStore, _portfolioOrBookDataSource,
				portfolioAndBookSelectorVm, xPropertySelectorVm, xProductSelectorVm, yPropertySelectorVm, yProductSelectorVm);
			foreach (var item in xPropertySelectorVm.ItemVMs)
			{
				// The fetcher is rebuilt with the same generic arguments as the copied selector
				// item, so its portfolio, tracked and book types match the item it wraps.
				var genericTypeArgs = item.GetType().GetGenericArguments().ToArray();
				var xFetcher = Activator.CreateInstance(typeof(DynamicSimulationDataFetcher<,,>).MakeGenericType(genericTypeArgs),
					portfolioAndBookSelectorVm, item, xProductSelectorVm) as IFetchesDynamicSimulatorData;
				// Items whose type does not yield an IFetchesDynamicSimulatorData are left without
				// a fetcher.
				if (xFetcher != null)
				{
					// Fetchers are keyed by item.Path here, while addProperty keys them by
					// displayString; both must agree for later AppendResolver lookups on the copy.
					newVm._xdataFetchers.Add(item.Path, xFetcher);
				}
			}
			foreach (var item in yPropertySelectorVm.ItemVMs)
			{
				var genericTypeArgs = item.GetType().GetGenericArguments().ToArray();
				var yFetcher = Activator.CreateInstance(typeof(DynamicSimulationDataFetcher<,,>).MakeGenericType(genericTypeArgs),
					portfolioAndBookSelectorVm, item, yProductSelectorVm) as IFetchesDynamicSimulatorData;
				if (yFetcher != null)
				{
					newVm._ydataFetchers.Add(item.Path, yFetcher);
				}
			}
			return newVm;
		}
	}
}
