/*
 * Turns one selectable chart property into per-trial data series. Fetch returns nothing unless the
 * property is selected; otherwise it walks every resolver of the property against every selected,
 * active book or portfolio entry, pairing book-based resolvers with books and the rest with the
 * portfolio entry. A resolver without a product input yields one series per entry, while one with
 * a product input yields a series for each selected product that has a value above zero. Each
 * series comes from compiling the resolver with the book and product filled in and applying it to
 * stored trial data, then wrapping the result with the selections that identify it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    /// <summary>
    /// Immutable description of one fetched series: the values plus the book, product and property
    /// selections and the resolver that produced them; the product is null for a series not cut by
    /// product.
    /// </summary>
    internal class FetchedDynamicSimulatorDataItem : IFetchedDynamicSimulatorDataItem
    {
        /// <summary>
        /// The empty default is replaced by whatever the constructor receives, including null.
        /// </summary>
        public IEnumerable<double> Data { get; } = Enumerable.Empty<double>();
        
        public FetchedDynamicSimulatorDataItem(
            IEnumerable<double> data,
            ISelectorItemViewModel<IBook> portfolioAndBookSelectorItemVm,
            IDynamicPropertySelectorItemViewModel propertySelectorItemVm,
            IDynamicPropertyResolver propertyResolver,
            ISelectorItemViewModel<Product> productSelectorItemVm)
        {
            Data = data;

            PortfolioAndBookSelectorItemVm = portfolioAndBookSelectorItemVm; // base

            // range definition
            ProductSelectorItemVm = productSelectorItemVm;
            PropertySelectorItemVm = propertySelectorItemVm;

            PropertyResolver = propertyResolver;


            return;
        }


        public ISelectorItemViewModel<IBook> PortfolioAndBookSelectorItemVm { get; }
        public ISelectorItemViewModel<Product> ProductSelectorItemVm { get; }
        public IDynamicPropertySelectorItemViewModel PropertySelectorItemVm { get; }
        public IDynamicPropertyResolver PropertyResolver { get; }
    }


    /// <summary>
    /// Factory that lets callers have the fetcher's three type arguments inferred from the selector
    /// item instead of spelling them out.
    /// </summary>
    internal static class DynamicSimulationDataFetcher
    {
        public static DynamicSimulationDataFetcher<TBaseObject, TTracked, TBook> Create<TBaseObject, TTracked, TBook>(
            PortfolioAndBookSelectorViewModel portfolioAndBookSelectorVm,
            DynamicPropertySelectorItem<TBaseObject, TTracked, TBook> propertySelectorItemVm,
            ProductSelectorViewModel productSelectorVm)
            where TBaseObject : class
            where TBook : class, IBook
        {
            return new DynamicSimulationDataFetcher<TBaseObject, TTracked, TBook>(portfolioAndBookSelectorVm, propertySelectorItemVm, productSelectorVm);
        }
    }


    /// <summary>
    /// Holds references to the shared selector view models, not copies, so each Fetch reads the
    /// selection state as it stands at that moment.
    /// </summary>
    internal class DynamicSimulationDataFetcher<TBaseObject, TTracked, TBook> : ReactiveObject, IFetchesDynamicSimulatorData<TBaseObject, TTracked, TBook>, IFetchesDynamicSimulatorData
        where TBaseObject : class
        where TBook : class, IBook
    {
        public DynamicSimulationDataFetcher(
            PortfolioAndBookSelectorViewModel portfolioAndBookSelectorVm,
            DynamicPropertySelectorItem<TBaseObject, TTracked, TBook> propertySelectorItemVm,
            ProductSelectorViewModel productSelectorVm)
        {
            // Only the book selector is checked here; the property item is dereferenced on every
            // Fetch, and a null product selector just means no product series.
            Ensure.ArgumentNotNull(portfolioAndBookSelectorVm, nameof(portfolioAndBookSelectorVm));

            PortfolioAndBookSelectorVm = portfolioAndBookSelectorVm;
            PropertySelectorItemVm = propertySelectorItemVm;
            ProductSelectorVm = productSelectorVm;

            return;
        }


        public PortfolioAndBookSelectorViewModel PortfolioAndBookSelectorVm { get; }
        public DynamicPropertySelectorItem<TBaseObject, TTracked, TBook> PropertySelectorItemVm { get; }
        /// <summary>
        /// Exposes the typed item through the non-generic interface for callers that do not know
        /// the tracked type.
        /// </summary>
        IDynamicPropertySelectorItemViewModel IFetchesDynamicSimulatorData.PropertySelectorItemVm => PropertySelectorItemVm;
        public ProductSelectorViewModel ProductSelectorVm { get; }


        public IEnumerable<IFetchedDynamicSimulatorDataItem> Fetch(object baseObject, IReadOnlyTrialDataStorage trialDataStore)
        {
            // A base object of another type becomes null through as, and then meets the null check
            // in fetchData.
            return Fetch(baseObject as TBaseObject, trialDataStore);
        }


        public IEnumerable<IFetchedDynamicSimulatorDataItem> Fetch(TBaseObject baseObject, IReadOnlyTrialDataStorage trialDataStore)
        {
            var returnList = new List<IFetchedDynamicSimulatorDataItem>();

            // An unselected property contributes no series at all, whatever books or products are
            // selected.
            if (PropertySelectorItemVm.IsSelected == false)
            {
                return returnList;
            }

            // The selected books are materialised once, so every resolver below is paired with the
            // same selection.
            var bookSelectorItemVms = PortfolioAndBookSelectorVm.SelectionItems.OfType<ISelectorItemViewModel<IBook>>().Where(x => (x != null) && x.IsSelected).ToList();

            // The item can hold several resolvers when one display string was registered more than
            // once, and each resolver adds its own series.
            foreach (DynamicPropertyResolver<TBaseObject, TTracked, TBook> propertyResolver in PropertySelectorItemVm.Item)
            {
                returnList.AddRange(fetchForEachPropertyWithinSelector(propertyResolver, bookSelectorItemVms, baseObject, trialDataStore));
            }

            return returnList;
        }


        private IEnumerable<IFetchedDynamicSimulatorDataItem> fetchForEachPropertyWithinSelector(
            DynamicPropertyResolver<TBaseObject, TTracked, TBook> propertyResolver,
            List<ISelectorItemViewModel<IBook>> bookSelectorItemVms,
            TBaseObject baseObject,
            IReadOnlyTrialDataStorage trialDataStore)
        {
            var returnList = new List<IFetchedDynamicSimulatorDataItem>();

            // An entry with a null item stands for the whole portfolio and counts as active; book
            // entries are kept only while their book is active.
            foreach (var projectOrSegmentSelectorVm in bookSelectorItemVms.Where(x => x.Item?.IsActive ?? true))
            {
                // Book-based resolvers apply only to book entries and portfolio-based ones only to
                // the portfolio entry, so each resolver and entry pair produces output from at
                // most one side.
                if (propertyResolver.IsBookBased && (projectOrSegmentSelectorVm.Item == null))
                {
                    continue; // Portfolio selected, but trying to resolve a book based property
                }

                if (propertyResolver.IsBookBased == false && (projectOrSegmentSelectorVm.Item != null))
                {
                    continue; // Book selected, but trying to resolve a portfolio based property
                }

                // Non-product resolvers give one series per entry here; product-based ones are
                // handled by the next call, which returns nothing for non-product resolvers.
                if (propertyResolver.IsProductBased == false)
                {
                    var data = fetchNonProductBasedData(baseObject, trialDataStore, propertyResolver, projectOrSegmentSelectorVm);

                    if (data != null)
                    {
                        returnList.Add(data);
                    }
                }

                returnList.AddRange(fetchProductBasedData(baseObject, trialDataStore, propertyResolver, projectOrSegmentSelectorVm, ProductSelectorVm));
            }

            return returnList;
        }


        /// <summary>
        /// Returns null instead of an empty item, so an entry with no stored trials adds no empty
        /// series.
        /// </summary>
        private IFetchedDynamicSimulatorDataItem fetchNonProductBasedData(
            TBaseObject baseObject,
            IReadOnlyTrialDataStorage trialDataStore,
            DynamicPropertyResolver<TBaseObject, TTracked, TBook> propertyResolver,
            ISelectorItemViewModel<IBook> projectOrSegmentSelectorVm)
        {
            if (propertyResolver == null)
            {
                return null;
            }

            // The entry's item is passed as the book, so the portfolio entry, or a book not of
            // type TBook, gives a null book; no product is filled in.
            var data = fetchData(baseObject, trialDataStore, propertyResolver.TrackedPropertyExpression, propertyResolver.ResolverExpression, projectOrSegmentSelectorVm.Item as TBook, null);

            if (data.Any())
            {
                return new FetchedDynamicSimulatorDataItem(data, projectOrSegmentSelectorVm, PropertySelectorItemVm, propertyResolver, null);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Each selected product gives its own series, evaluated with both the entry's book and
        /// that product filled in.
        /// </summary>
        private IEnumerable<IFetchedDynamicSimulatorDataItem> fetchProductBasedData(
            TBaseObject baseObject,
            IReadOnlyTrialDataStorage trialDataStore,
            DynamicPropertyResolver<TBaseObject, TTracked, TBook> propertyResolver,
            ISelectorItemViewModel<IBook> projectOrSegmentSelectorVm,
            ProductSelectorViewModel productSelectorVm)
        {
            var returnList = new List<IFetchedDynamicSimulatorDataItem>();
            
            if (propertyResolver == null)
            {
                return returnList;
            }

            if (propertyResolver.IsProductBased == false)
            {
                return returnList;
            }

            // With no product selector nothing can be cut by product.
            if (ProductSelectorVm == null)
            {
                return returnList;
            }

            foreach (var productSelectorItemVm in productSelectorVm.ItemVMs.Where(x => (x != null) && x.IsSelected))
            {
                var data = fetchData(baseObject, trialDataStore, propertyResolver.TrackedPropertyExpression, propertyResolver.ResolverExpression, projectOrSegmentSelectorVm.Item as TBook, productSelectorItemVm.Item);

                // The data is lazy, so this check runs the stored-data query and each later
                // enumeration runs it again; values [0, 0, 0] drop the product, while [0, 2, 0]
                // keep it.
                if (data.Any(x => x > 0)) // Only get product cuts where the products appear in the segment, no point in plotting a series that's all 0s...
                {
                    var productCutData = new FetchedDynamicSimulatorDataItem(data, projectOrSegmentSelectorVm, PropertySelectorItemVm, propertyResolver, productSelectorItemVm);
                    returnList.Add(productCutData);
                }
            }


            return returnList;
        }


        /// <summary>
        /// Book and product are substituted into the three-parameter resolver, then a new lambda is
        /// built over the tracked-value parameter alone and compiled, giving a Func&lt;TTracked,
        /// double&gt; fixed for this book and product.
        /// </summary>
        private IEnumerable<double> fetchData(TBaseObject baseObject, IReadOnlyTrialDataStorage trialDataStore, Expression<Func<TBaseObject, TTracked>> trackedPropertyExpression, Expression<Func<TTracked, TBook, Product, double>> resolver, TBook book, Product? product)
        {
            Ensure.ArgumentNotNull(baseObject, nameof(baseObject));
            Ensure.ArgumentNotNull(trialDataStore, nameof(trialDataStore));

            // Compilation happens on every call, so once per entry and product pair on each Fetch.
            var resolverCompiled = Expression.Lambda(replaceBookAndProductIndexes(resolver, book, product), resolver.Parameters[0]).Compile() as Func<TTracked, double>;

            return fetchStoredTrialData(baseObject, trackedPropertyExpression, resolverCompiled, trialDataStore);
        }

        /// <summary>
        /// Substitution happens only for a value actually given: a null book or a product without a
        /// value leaves that part of the tree untouched, and with no book the tree also goes
        /// through Rewrite.
        /// </summary>
        private Expression replaceBookAndProductIndexes(
            Expression<Func<TTracked, TBook, Product, double>> originalExpr,
            TBook book,
            Product? product)
        {
            var replaced = originalExpr as Expression;

            if (book != null)
            {
                replaced = new ExpressionIndexSubber<TBook>(book).Visit(replaced);
            }

            if (product.HasValue)
            {
                replaced = new ExpressionIndexSubber<Product>(product.Value).Visit(replaced);
            }

            if (book == null)
            {
                replaced = replaced.Rewrite();
            }

            return replaced;
        }

        /// <summary>
        /// A null result from storage yields an empty sequence. Otherwise the first stored entry is
        /// skipped and each remaining trial is projected, so stored [a, b, c] gives [selector(b),
        /// selector(c)], computed only when enumerated.
        /// </summary>
        private IEnumerable<double> fetchStoredTrialData(TBaseObject baseObject, Expression<Func<TBaseObject, TTracked>> trackedPropertyExpression, Func<TTracked, double> selector, IReadOnlyTrialDataStorage storage)
        {
            return storage
                .GetTrialData<TBaseObject, TTracked>(baseObject, trackedPropertyExpression)?
                .Skip(1).Select(x => selector(x))
                ?? Enumerable.Empty<double>();
        }
    }
}
