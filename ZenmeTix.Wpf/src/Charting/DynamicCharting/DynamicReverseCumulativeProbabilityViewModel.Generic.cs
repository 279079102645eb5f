/*
 * Lets a caller register portfolio properties under display paths, each becoming a selector item
 * plus a data fetcher that feeds reverse cumulative probability series. Every AddProperty overload
 * builds a resolver from the caller's expressions and hands it to addProperty. addProperty also
 * records an optional per-book probability transform keyed by that resolver. When series are
 * requested, only fetchers whose item is selected are built, and every builder receives the whole
 * transform dictionary. Copy clones the selector view models and rebuilds the fetchers by
 * reflection, since each item's tracked type is only known at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    public class DynamicReverseCumulativeProbabilityViewModel<TPortfolio, TBook> : DynamicReverseCumulativeProbabilityViewModel, IAddsProperties<TPortfolio, TBook>
        where TPortfolio : class, IPortfolio
        where TBook : class, IBook
    {
        /// <summary>
        /// Probability transform per resolver, where a null value means probabilities are used
        /// unchanged. Keys are resolver instances, so storing the same resolver again replaces its
        /// entry. Only addProperty fills it, and it is passed whole to every series builder.
        /// </summary>
        private readonly Dictionary<IDynamicPropertyResolver, Func<TBook, double, double>> _probabilityMutators;

        /// <summary>
        /// Set when the first item that asks to be selected by default is granted it. Later
        /// requests are refused, so at most one item created by this instance starts selected.
        /// </summary>
        private bool _hasDefaultSelection;
        
        /// <summary>
        /// Copy uses this constructor so a clone can receive already-copied selector view models
        /// and the existing transform dictionary. The dictionary reference is stored as given, so a
        /// clone and its source share one instance.
        /// </summary>
        private DynamicReverseCumulativeProbabilityViewModel
        (
            TPortfolio portfolio,
            IReadOnlyTrialDataStorage trialDataStore,
            PortfolioOrBookDataSource portfolioOrBookDataSource,
            PortfolioAndBookSelectorViewModel portfolioAndBookSelectorVm,
            ProductSelectorViewModel productSelectorVm, 
            DynamicPropertySelectorViewModel propertySelectorVm, 
            Dictionary<IDynamicPropertyResolver, Func<TBook, double, double>> probabilityMutators
        )
        :
        base(portfolio, trialDataStore, portfolioOrBookDataSource, portfolioAndBookSelectorVm, productSelectorVm, propertySelectorVm)
        {
            Portfolio = portfolio;
            // A null dictionary becomes an empty one, which is what the public constructor relies
            // on.
            _probabilityMutators = probabilityMutators ?? new Dictionary<IDynamicPropertyResolver, Func<TBook, double, double>>();
        }
        
        /// <summary>
        /// Every argument is optional, and the transform dictionary is passed as null, so each
        /// instance created this way starts with its own empty dictionary.
        /// </summary>
        public DynamicReverseCumulativeProbabilityViewModel
        (
            TPortfolio portfolio = null, 
            IReadOnlyTrialDataStorage trialDataStore = null,
            PortfolioOrBookDataSource portfolioOrBookDataSource = PortfolioOrBookDataSource.Both,
            PortfolioAndBookSelectorViewModel portfolioAndBookSelectorVm = null, 
            ProductSelectorViewModel productSelectorVm = null, 
            DynamicPropertySelectorViewModel propertySelectorVm = null
        )
        :
        this(portfolio, trialDataStore, portfolioOrBookDataSource, portfolioAndBookSelectorVm, productSelectorVm, propertySelectorVm, null) {}
        
        
        public TPortfolio Portfolio { get; }
        
        /// <summary>
        /// The overloads differ in what the value expression receives and in whether a probability
        /// transform is accepted. The value expression may take the tracked object alone, with the
        /// book, with the product, or with both. Every overload ends in addProperty.
        /// </summary>
        public void AddProperty<TTracked>
        (
            string displayString, 
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression, 
            Expression<Func<TTracked, double>> propertyResolverFunc, 
            Func<double, double> probabilityTransform = null, 
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        )
        {
            // A book-independent transform is wrapped into the per-book shape by ignoring the book
            // argument, so every dictionary entry has the same signature.
            addProperty
            (
                displayString, 
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc), 
                probabilityTransform == null ? null : new Func<TBook, double, double>((_, x) => probabilityTransform.Invoke(x)),
                unitMutator,
                isSelectedByDefault
            );
        }
        
        public void AddProperty<TTracked>
        (
            string displayString, 
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression, 
            Expression<Func<TTracked, TBook, double>> propertyResolverFunc, 
            Func<TBook, double, double> probabilityTransform = null, 
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        )
        {
            // A book-aware transform needs no wrapping and is stored as given.
            addProperty
            (
                displayString, 
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc), 
                probabilityTransform,
                unitMutator,
                isSelectedByDefault
            );
        }
        
        public void AddProperty<TTracked>
        (
            string displayString, 
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression, 
            Expression<Func<TTracked, Product, double>> propertyResolverFunc, 
            Func<double, double> probabilityTransform = null, 
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        )
        {
            addProperty
            (
                displayString, 
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc), 
                probabilityTransform == null ? null : new Func<TBook, double, double>((_, x) => probabilityTransform.Invoke(x)),
                unitMutator,
                isSelectedByDefault
            );
        }
        
        public void AddProperty<TTracked>
        (
            string displayString, 
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression, 
            Expression<Func<TTracked, TBook, Product, double>> propertyResolverFunc, 
            Func<TBook, double, double> probabilityTransform = null, 
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        )
        {
            addProperty
            (
                displayString, 
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc), 
                probabilityTransform,
                unitMutator,
                isSelectedByDefault
            );
        }
        
        public void AddProperty<TTracked>
        (
            string displayString, 
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression, 
            Expression<Func<TTracked, double>> propertyResolverFunc, 
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        )
        {
            // Overloads without a transform parameter store null, so their probabilities are used
            // unchanged.
            addProperty
            (
                displayString, 
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc), 
                null,
                unitMutator,
                isSelectedByDefault
            );
        }
        
        public void AddProperty<TTracked>
        (
            string displayString, 
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression, 
            Expression<Func<TTracked, TBook, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        )
        {
            addProperty
            (
                displayString, 
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc), 
                null,
                unitMutator,
                isSelectedByDefault
            );
        }
        
        public void AddProperty<TTracked>
        (
            string displayString, 
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression, 
            Expression<Func<TTracked, Product, double>> propertyResolverFunc, 
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        )
        {
            addProperty
            (
                displayString, 
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc), 
                null,
                unitMutator,
                isSelectedByDefault
            );
        }
        
        public void AddProperty<TTracked>
        (
            string displayString, 
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression, 
            Expression<Func<TTracked, TBook, Product, double>> propertyResolverFunc, 
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        )
        {
            addProperty
            (
                displayString, 
                new DynamicPropertyResolver<TPortfolio, TTracked, TBook>(trackedPropertyExpression, propertyResolverFunc), 
                null,
                unitMutator,
                isSelectedByDefault
            );
        }

        /// <summary>
        /// Registers one resolver under a display path such as "Losses | Net". A repeated display
        /// string adds the resolver to the existing item instead of creating a second item and
        /// fetcher.
        /// </summary>
        public void addProperty<TTracked>
        (
            string displayString, 
            DynamicPropertyResolver<TPortfolio, TTracked, TBook> resolver, 
            Func<TBook, double, double> probabilityTransform = null, 
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        )
        {
            // This is recorded before the duplicate check, so a resolver appended to an existing
            // item still has its transform registered.
            _probabilityMutators[resolver] = probabilityTransform;
            
            // On a repeat, unitMutator and isSelectedByDefault are ignored, and the
            // default-selection flag is left untouched.
            if (_dataFetchers.TryGetValue(displayString, out IFetchesDynamicSimulatorData existingFetcher))
            {
                existingFetcher.PropertySelectorItemVm.AppendResolver(resolver);
                return;
            }

            // Splitting on '|' and trimming gives the tree path: "Losses | Net" yields ["Losses",
            // "Net"], and the last segment, "Net", becomes the item's key.
            var paths = displayString.Split('|').Select(x => x.Trim()).ToList();
            var key = paths.LastOrDefault();

            var itemVm = new DynamicPropertySelectorItem<TPortfolio, TTracked, TBook>
            (
                key,
                displayString,
                resolver,
                calculatedIsSelectedByDefault(isSelectedByDefault),
                unitMutator
            );
            
            // SkipAdd controls what the selector tree does when this path already holds an item.
            _propertySelectorVm.AddItem(paths, itemVm, SelectorTreeExistingItemHandling.SkipAdd);
            
            // The fetcher is keyed by the full display string, which is the key the duplicate
            // check above looks up.
            _dataFetchers.Add(displayString, DynamicSimulationDataFetcher.Create<TPortfolio, TTracked, TBook>(_portfolioAndBookSelectorVm, itemVm, _productSelectorVm));
        }

        /// <summary>
        /// The first call that passes true gets true and sets the flag, and every later call
        /// returns false. For items added as A(false), B(true) and C(true), only B starts selected.
        /// </summary>
        private bool calculatedIsSelectedByDefault(bool isSelectedByDefaultInput)
        {
            if (_hasDefaultSelection) return false;
            
            if (isSelectedByDefaultInput)
            {
                _hasDefaultSelection = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Selection is read each time this runs. ToList materialises the result, so later
        /// selection changes do not alter the returned sequence.
        /// </summary>
        private protected override IEnumerable<ReverseCumulativeProbabilitySeries> buildAllSeries(object baseObject, IReadOnlyTrialDataStorage trialDataStore)
        {
            // One selected fetcher can yield several series, and SelectMany flattens them all into
            // a single list.
            return _dataFetchers.Values.Where(fetcher => fetcher.PropertySelectorItemVm.IsSelected).SelectMany
            (
                fetcher => new DynamicReverseCumulativeProbabilitySeriesBuilder(fetcher).BuildAllSeries<TBook>
                (
                    baseObject, 
                    trialDataStore, 
                    _probabilityMutators
                )
            ).ToList();
        }

        /// <summary>
        /// The clone gets its own selector view models but the same portfolio, trial data store,
        /// data source setting and transform dictionary. Its default-selection flag starts false.
        /// </summary>
        public override DynamicReverseCumulativeProbabilityViewModel Copy()
        {
            // Rebuilt fetchers take these copies as constructor arguments, so the copies must
            // exist before the loop below runs.
            var portfolioAndBookSelectorVmCopy = _portfolioAndBookSelectorVm.Copy();
            var propertySelectorVmCopy = _propertySelectorVm.Copy();
            var productSelectorVmCopy = _productSelectorVm.Copy();
            
            var copy = new DynamicReverseCumulativeProbabilityViewModel<TPortfolio, TBook>
            (
                Portfolio,
                TrialDataStore,
                _portfolioOrBookDataSource,
                portfolioAndBookSelectorVmCopy,
                productSelectorVmCopy,
                propertySelectorVmCopy,
                _probabilityMutators
            );
            
            // Fetchers are built fresh from the copied items rather than copied, so each one reads
            // the clone's selectors instead of the original's.
            foreach (var itemVm in propertySelectorVmCopy.ItemVMs)
            {
                // An item made by addProperty is a DynamicPropertySelectorItem<TPortfolio,
                // TTracked, TBook>, which supplies the three type arguments the open fetcher type
                // needs. TTracked is not a parameter of this class, so the closed type has to be
                // built by reflection.
                var genericArgTypes = itemVm.GetType().GetGenericArguments().ToArray();

                var dataFetcher = Activator.CreateInstance
                (
                    typeof(DynamicSimulationDataFetcher<,,>).MakeGenericType(genericArgTypes),
                    portfolioAndBookSelectorVmCopy,
                    itemVm,
                    productSelectorVmCopy
                ) as IFetchesDynamicSimulatorData;

                // If the created object does not implement IFetchesDynamicSimulatorData, that item
                // is left without a fetcher in the clone.
                if (dataFetcher != null)
                {
                    copy._dataFetchers.Add(itemVm.Path, dataFetcher);
                }
            }

            return copy;
        }
    }
}
