/*
 * Registers chartable properties of a typed portfolio and builds one data fetcher per distinct
 * property path, on top of the non-generic probit view model that owns the selectors and the
 * fetcher map. Each AddProperty overload wraps its expressions in a resolver and hands it to
 * addProperty. addProperty either appends the resolver to an existing selector entry or creates a
 * new tree item plus its fetcher. Only the first property that asks to be selected by default gets
 * that selection. Copy copies the selector view models and rebuilds the fetchers against those
 * copies rather than reusing the original ones.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Linq.Expressions;
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;
using OxyPlot;
using OxyPlot.Series;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    public class DynamicProbitViewModel<TPortfolio, TBook> : DynamicProbitViewModel, IAddsProperties<TPortfolio,TBook>
        where TPortfolio : class, IPortfolio
        where TBook : class, IBook
    {
        /// <summary>
        /// Set once the first default-selected property is granted; after that every later request
        /// for default selection is refused by calculatedIsSelectedByDefault.
        /// </summary>
        private bool _hasDefaultSelection;

        public DynamicProbitViewModel(
            TPortfolio portfolio = null,
            IReadOnlyTrialDataStorage trialDataStore = null,
            PortfolioOrBookDataSource portfolioOrBookDataSource = PortfolioOrBookDataSource.Both,
            PortfolioAndBookSelectorViewModel portfolioAndBookSelectorViewModel = null,
            ProductSelectorViewModel productSelectorVm = null,
            DynamicPropertySelectorViewModel propertySelectorVm = null)
            : base(portfolio, trialDataStore, portfolioOrBookDataSource, portfolioAndBookSelectorViewModel, productSelectorVm, propertySelectorVm)
        {
            return;
        }


        public TPortfolio Portfolio { get; }


        /// <summary>
        /// Resolver that reads a double straight from the tracked value, with no book or product
        /// input.
        /// </summary>
        public void AddProperty<TTracked>(
            string displayString,
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            Expression<Func<TTracked, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false)
        {
            addProperty(displayString,
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc),
                unitMutator,
                isSelectedByDefault);
            return;
        }


        /// <summary>
        /// Same as the double overload, but for tracked values that resolve to a float.
        /// </summary>
        public void AddProperty<TTracked>(
            string displayString,
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            Expression<Func<TTracked, float>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false)
        {
            addProperty(displayString,
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc),
                unitMutator,
                isSelectedByDefault);
            return;
        }


        /// <summary>
        /// The resolver also depends on a book, which the fetcher fills in with the selected book
        /// when it evaluates the expression.
        /// </summary>
        public void AddProperty<TTracked>(
            string displayString,
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            Expression<Func<TTracked, TBook, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false)
        {
            addProperty(displayString,
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc),
                unitMutator,
                isSelectedByDefault);
            return;
        }


        /// <summary>
        /// The resolver also depends on a product, which the fetcher fills in for each selected
        /// product.
        /// </summary>
        public void AddProperty<TTracked>(
            string displayString,
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            Expression<Func<TTracked, Product, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false)
        {
            addProperty(displayString,
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc),
                unitMutator,
                isSelectedByDefault);
            return;
        }


        /// <summary>
        /// The resolver depends on both a book and a product, so it is evaluated per selected book
        /// and per selected product.
        /// </summary>
        public void AddProperty<TTracked>(
            string displayString,
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            Expression<Func<TTracked, TBook, Product, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false)
        {
            addProperty(displayString,
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc),
                unitMutator,
                isSelectedByDefault);
            return;
        }


        private void addProperty<TTracked>(
           string displayString,
           DynamicPropertyResolver<TPortfolio, TTracked, TBook> resolver,
           Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
           bool isSelectedByDefault = false)
        {
            // A repeated display string only adds a resolver to the existing entry; the
            // unitMutator and isSelectedByDefault of the repeat call are ignored, and no second
            // fetcher is created.
            if (_dataFetchers.TryGetValue(displayString, out var dataFetcher))
            {
                dataFetcher.PropertySelectorItemVm.AppendResolver(resolver);
                return;
            }

            // Each '|' starts a deeper tree level: "Costs | Capex" becomes ["Costs", "Capex"], its
            // last part "Capex" labels the item, and the untrimmed full string stays the key.
            var splitDisplayString = displayString.Split('|').Select(x => x.Trim()).ToList();


            var propertySelectorItemVm = new DynamicPropertySelectorItem<TPortfolio, TTracked, TBook>(
                    splitDisplayString.LastOrDefault(),
                    displayString,
                    resolver,
                    calculatedIsSelectedByDefault(isSelectedByDefault),
                    unitMutator);

            _propertySelectorVm.AddItem(splitDisplayString, propertySelectorItemVm, SelectorTreeExistingItemHandling.SkipAdd);


            // The fetcher is keyed by the full display string, the same key checked at the top, so
            // the next call with that string finds this entry.
            _dataFetchers.Add(
                displayString,
                DynamicSimulationDataFetcher.Create(
                    _portfolioAndBookSelectorVm,
                    propertySelectorItemVm,
                    _productSelectorVm));
            return;
        }


        /// <summary>
        /// Grants default selection to the first request only: inputs false, true, true return
        /// false, true, false, and nothing in this class clears the flag.
        /// </summary>
        private bool calculatedIsSelectedByDefault(bool isSelectedByDefaultInput)
        {
            if (_hasDefaultSelection) // Only have one default...
            {
                return false;
            }
            else
            if (isSelectedByDefaultInput)
            {
                _hasDefaultSelection = true;
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// The three selector view models are copied first so that the new instance and its
        /// fetchers bind to the copies.
        /// </summary>
        public override DynamicProbitViewModel Copy()
        {
            var portfolioAndBookSelectorVm = _portfolioAndBookSelectorVm.Copy();
            var propertySelectorVm = _propertySelectorVm.Copy();
            var productSelectorVm = _productSelectorVm.Copy();

            var copy = new DynamicProbitViewModel<TPortfolio, TBook>(
                Portfolio,
                TrialDataStore,
                _portfolioOrBookDataSource,
                portfolioAndBookSelectorVm,
                productSelectorVm,
                propertySelectorVm);

            // Fetchers are rebuilt by reflection because each item's tracked type is known only at
            // run time. This relies on the item's type having the same three generic arguments as
            // DynamicSimulationDataFetcher<,,>, as DynamicPropertySelectorItem<TPortfolio,
            // TTracked, TBook> does.
            foreach (IDynamicPropertySelectorItemViewModel propertySelectorItemVm in propertySelectorVm.ItemVMs)
            {
                var typeArguments = propertySelectorItemVm.GetType().GetGenericArguments().ToArray();

                var dataFetcher = Activator.CreateInstance(
                    typeof(DynamicSimulationDataFetcher<,,>).MakeGenericType(typeArguments),
                    portfolioAndBookSelectorVm,
                    propertySelectorItemVm,
                    productSelectorVm) as IFetchesDynamicSimulatorData;

                // An instance that does not implement IFetchesDynamicSimulatorData comes back null
                // from the as cast, and that item is left without a fetcher in the copy.
                if (dataFetcher != null)
                {
                    copy._dataFetchers.Add(
                        propertySelectorItemVm.Path,
                        dataFetcher);
                }
            }

            return copy;
        }
    }
}
