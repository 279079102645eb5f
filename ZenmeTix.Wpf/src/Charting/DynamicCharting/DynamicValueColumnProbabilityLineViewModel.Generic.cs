/*
 * A generic view model that registers chart properties of TPortfolio and builds value-column
 * probability line series from them. Every AddProperty overload wraps its expressions in a
 * DynamicPropertyResolver and funnels into addProperty. That method stores an optional percent
 * mutator under the resolver's expression text. It then either appends the resolver to the fetcher
 * already registered under the same display string, or creates a selector tree item and a new
 * fetcher for it. buildAllSeries runs one builder per selected fetcher, passing the mutators and
 * keeping only positive values. Copy clones the selector view models and rebuilds the fetchers
 * against those clones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    public class DynamicValueColumnProbabilityLineViewModel<TPortfolio, TBook>
        : DynamicValueColumnProbabilityLineViewModel
        , IAddsProperties<TPortfolio, TBook>
        where TPortfolio : class, IPortfolio
        where TBook : class, IBook
    {
        /// <summary>
        /// Becomes true when the first property asks to be selected by default. Later requests are
        /// then refused, so at most one property per instance starts out selected.
        /// </summary>
        private bool _hasDefaultSelection = false;
        /// <summary>
        /// Keyed by the resolver expression text; a null value means that property has no mutator.
        /// Copy hands the same dictionary to the new instance, so entries added through either
        /// instance are seen by both.
        /// </summary>
        private Dictionary<string, Func<TBook, double, double>>
            _percentMutators
            = new Dictionary<string, Func<TBook, double, double>>();



        public DynamicValueColumnProbabilityLineViewModel(

            IPortfolio portfolio = null,
            IReadOnlyTrialDataStorage trialDataStore = null,
            PortfolioOrBookDataSource portfolioOrBookDataSource = PortfolioOrBookDataSource.Both,
            PortfolioAndBookSelectorViewModel portfolioAndBookSelectorVm = null,
            ProductSelectorViewModel productSelectorVm = null,
            DynamicPropertySelectorViewModel propertySelectorVm = null)
            : base(portfolio, trialDataStore, portfolioOrBookDataSource,
                    portfolioAndBookSelectorVm, productSelectorVm, propertySelectorVm)
        {
        }



        /// <summary>
        /// The percent mutator given here ignores the book. The adapter lambda discards the book
        /// argument and applies the mutator to the value alone.
        /// </summary>
        public void AddProperty<TTracked>(
            string displayString,
            System.Linq.Expressions.Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            System.Linq.Expressions.Expression<Func<TTracked, double>> propertyResolverFunc,
            Func<double, double> percentMutator = null,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false)
        {
            // The wrapping lambda is built only when percentMutator is given; otherwise null is
            // passed on, as the overloads without a percent mutator do.
            this.addProperty<TTracked>(
                displayString,
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(
                        trackedPropertyExpression,
                        propertyResolverFunc),
                percentMutator == null
                    ? (Func<TBook, double, double>)null
                    : (book, x) => percentMutator(x),
                unitMutator,
                isSelectedByDefault);
        }



        /// <summary>
        /// Named arguments leave percentMutator at its default of null, so the values of this
        /// property are not mutated.
        /// </summary>
        public void AddProperty<TTracked>(
            string displayString,
            System.Linq.Expressions.Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            System.Linq.Expressions.Expression<Func<TTracked, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false)
        {
            this.addProperty<TTracked>(
                displayString,
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(
                        trackedPropertyExpression,
                        propertyResolverFunc),
                unitMutator: unitMutator,
                isSelectedByDefault: isSelectedByDefault);
        }



        /// <summary>
        /// Both the resolver and the percent mutator here receive the book, and the mutator is
        /// passed through unchanged.
        /// </summary>
        public void AddProperty<TTracked>(
            string displayString,
            System.Linq.Expressions.Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            System.Linq.Expressions.Expression<Func<TTracked, TBook, double>> propertyResolverFunc,
            Func<TBook, double, double> percentMutator = null,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false)
        {
            this.addProperty<TTracked>(
                displayString,
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(
                        trackedPropertyExpression,
                        propertyResolverFunc),
                percentMutator,
                unitMutator,
                isSelectedByDefault);
        }



        public void AddProperty<TTracked>(
            string displayString,
            System.Linq.Expressions.Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            System.Linq.Expressions.Expression<Func<TTracked, TBook, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false)
        {
            this.addProperty<TTracked>(
                displayString,
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(
                        trackedPropertyExpression,
                        propertyResolverFunc),
                unitMutator: unitMutator,
                isSelectedByDefault: isSelectedByDefault);
        }



        /// <summary>
        /// This overload resolves against the tracked value and a Product, and it accepts no
        /// percent mutator.
        /// </summary>
        public void AddProperty<TTracked>(
            string displayString,
            System.Linq.Expressions.Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            System.Linq.Expressions.Expression<Func<TTracked, Product, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false)
        {
            this.addProperty<TTracked>(
                displayString,
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(
                        trackedPropertyExpression,
                        propertyResolverFunc),
                unitMutator: unitMutator,
                isSelectedByDefault: isSelectedByDefault);
        }



        /// <summary>
        /// This overload resolves against the tracked value, the book and a Product, and it accepts
        /// no percent mutator.
        /// </summary>
        public void AddProperty<TTracked>(
            string displayString,
            System.Linq.Expressions.Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            System.Linq.Expressions.Expression<Func<TTracked, TBook, Product, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false)
        {
            this.addProperty<TTracked>(
                displayString,
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(
                        trackedPropertyExpression,
                        propertyResolverFunc),
                unitMutator: unitMutator,
                isSelectedByDefault: isSelectedByDefault);
        }



        public void addProperty<TTracked>(
            string displayString,
            DynamicPropertyResolver<TPortfolio, TTracked, TBook> resolver,
            Func<TBook, double, double> percentMutator = null,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false)
        {
            // Registrations whose expressions print the same text share one entry. The later call
            // overwrites the mutator, even with null.
            string key = resolver.ResolverExpression.ToString();
            _percentMutators[key] = percentMutator;

            // Append to vm;
            IFetchesDynamicSimulatorData fetcher;
            // A repeated display string only appends the resolver to the existing selector item.
            // In that case the unitMutator and isSelectedByDefault of the later call are not used.
            if (_dataFetchers.TryGetValue(displayString, out fetcher))
            {
                //  Property selector vm;
                fetcher.PropertySelectorItemVm.AppendResolver(resolver);
            }
            else
            {
                // The display string is a '|'-separated path. "Risk | Loss | Mean" becomes
                // ["Risk", "Loss", "Mean"]: the full list is the tree path and "Mean" the item's
                // label.
                var keyItems = displayString.Split('|').Select(x => x.Trim()).ToList();

                var actualSelectorVm
                    = new DynamicPropertySelectorItem<TPortfolio, TTracked, TBook>
                    (
                        keyItems.LastOrDefault(),
                        displayString,
                        resolver,
                        calculatedIsSelectedByDefault(isSelectedByDefault),
                        unitMutator
                    );
                _propertySelectorVm.AddItem(
                    keyItems,
                    actualSelectorVm,
                    SelectorTreeExistingItemHandling.SkipAdd);

                //  Data fetcher
                _dataFetchers.Add(
                    displayString,
                    DynamicSimulationDataFetcher
                        .Create(
                            _portfolioAndBookSelectorVm,
                            actualSelectorVm,
                            _productSelectorVm));
            }

        }

        /// <summary>
        /// Returns true only for the first call that passes true. For example, calls with false,
        /// true, true return false, true, false.
        /// </summary>
        private bool calculatedIsSelectedByDefault(bool isSelectedByDefaultInput)
        {
            if (_hasDefaultSelection) { return false; }

            if (isSelectedByDefaultInput)
            {
                _hasDefaultSelection = true;
                return true;
            }
            else { return false; }
        }


        /// <summary>
        /// A fetcher contributes only when its property is selected and additionalConditions
        /// accepts it; a null condition accepts all fetchers. The x &gt; 0 filter drops zero and
        /// negative values before any series is built.
        /// </summary>
        private protected override IEnumerable<ValueColumnProbabilityLineSeries> buildAllSeries(
            object baseObject, 
            IReadOnlyTrialDataStorage trialDataStore,
            Func<IFetchesDynamicSimulatorData, bool> additionalConditions)
        {
            return _dataFetchers.Values
                .Where(fetcher => fetcher.PropertySelectorItemVm.IsSelected
                                    && (additionalConditions?.Invoke(fetcher) ?? true))
                .SelectMany(
                    fetcher => new DynamicValueColumnProbabilityLineSeriesBuilder(fetcher)
                        .BuildAllSeries<TBook>(
                            baseObject,
                            trialDataStore,
                            _percentMutators,
                            x => x > 0));
        }



        //  Copy;
        public override DynamicValueColumnProbabilityLineViewModel Copy()
        {
            // The selector view models are copied first, so that the new fetchers bind to these
            // copies and not to the originals.
            var portfolioBookSelectorVmCopy = _portfolioAndBookSelectorVm.Copy();
            var propertySelectorVmCopy = _propertySelectorVm.Copy();
            var productSelectorVmCopy = _productSelectorVm.Copy();

            var copyVm
                = new DynamicValueColumnProbabilityLineViewModel<TPortfolio, TBook>(
                    Portfolio,
                    TrialDataStore,
                    _portfolioOrBookDataSource,
                    portfolioBookSelectorVmCopy,
                    productSelectorVmCopy,
                    propertySelectorVmCopy);

            // The dictionary is shared by reference, not duplicated.
            copyVm._percentMutators = _percentMutators;
            foreach (var propertyVm in propertySelectorVmCopy.ItemVMs)
            {
                // The fetcher type is rebuilt from the item's own generic arguments. The item type
                // must therefore have exactly the three type arguments that
                // DynamicSimulationDataFetcher<,,> expects, or MakeGenericType throws. A result
                // that is not an IFetchesDynamicSimulatorData is skipped.
                var genericTypeArgs = propertyVm.GetType().GetGenericArguments().ToArray();
                if (Activator.CreateInstance(
                        typeof(DynamicSimulationDataFetcher<,,>).MakeGenericType(genericTypeArgs),
                        portfolioBookSelectorVmCopy,
                        propertyVm,
                        productSelectorVmCopy) is IFetchesDynamicSimulatorData fetcher)
                {
                    // Fetchers of the copy are keyed by the item's Path.
                    copyVm._dataFetchers.Add(propertyVm.Path, fetcher);
                }
            }

            // Axis titles and the clipped-mean setting are carried over to the copy.
            copyVm.CategoryAxisTitle = CategoryAxisTitle;
            copyVm.PercentAxisTitle = PercentAxisTitle;
            copyVm.ChartVm.IsClippedMean = ChartVm.IsClippedMean;
            
            return copyVm;
        }

    }
}
