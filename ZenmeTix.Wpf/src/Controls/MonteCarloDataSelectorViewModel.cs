/*
 * Ties together a portfolio-and-book selector, a dynamic-property selector and a product selector.
 * For each selected property it reports whether the current selections allow its data to be
 * fetched. A change to a property's own selection re-checks that property, while any
 * portfolio/book or product selection change re-checks every selected property. Each result is
 * pushed as a (property, can-get-data) pair onto a replay subject exposed as PropertyCanGetData.
 * DeselectAll runs the three selectors' own deselect commands together.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    internal class MonteCarloDataSelectorViewModel : ReactiveObject, IMonteCarloDataSelectorViewModel
    {
        public MonteCarloDataSelectorViewModel(IPortfolio portfolio)            : this(
            new PortfolioAndBookSelectorViewModel(PortfolioOrBookDataSource.Both, PortfolioOrBookDataSource.Portfolio, portfolio), 
            new DynamicPropertySelectorViewModel(null),
            new ProductSelectorViewModel(portfolio.Data)) { }
        /// <summary>
        /// Null portfolio/book or product selectors are replaced by defaults with no portfolio.
        /// propertySelectorVM has no fallback and must not be null, because it is subscribed to
        /// straight away.
        /// </summary>
        public MonteCarloDataSelectorViewModel(
            PortfolioAndBookSelectorViewModel portfolioAndBookSelectorVM, 
            DynamicPropertySelectorViewModel propertySelectorVM,
            ProductSelectorViewModel         productSelectorVM)
        {
            this.PortfolioAndBookSelectorVM = portfolioAndBookSelectorVM
                                           ?? new PortfolioAndBookSelectorViewModel(
                                                  dataSource              : PortfolioOrBookDataSource.Both,
                                                  defaultSelection        : PortfolioOrBookDataSource.Portfolio,
                                                  portfolio               : null);
            this.ProductSelectorVM          = productSelectorVM
                                           ?? new ProductSelectorViewModel(null);
            this.PropertySelectorVm         = propertySelectorVM;
            this.PropertySelectorVm.SelectionChanged.Select(args => args.Sender)
                                                    .Do     (propertyVm => checkPropertySelectorItemPrerequisites(propertyVm))
                                                    .Subscribe();
            // Only properties that are currently selected are re-checked here; an unselected
            // property keeps whatever result it last received.
            this.PortfolioAndBookSelectorVM.SelectionItems.ItemSelectionChanged("PortfolioAndBookSelectorVm")
                                                          .Do(_ => checkAllSelectedPropertyPrerequisites())
                                                          .Subscribe();

            ProductSelectorVM.ItemVMs.ItemSelectionChanged("ProductSelectorVm")
                                     .Do(productVm => checkAllSelectedPropertyPrerequisites())
                                     .Subscribe();

            DeselectAll = ReactiveCommand.CreateCombined(new []{ PortfolioAndBookSelectorVM.DeselectAll, PropertySelectorVm.DeselectAll, ProductSelectorVM.DeselectAll });
        }
        

        private void checkAllSelectedPropertyPrerequisites() 
        { 
            foreach (var propertyVm in PropertySelectorVm.ItemVMs.Where(x => x.IsSelected))
            { 
                checkPropertySelectorItemPrerequisites(propertyVm); 
            } 
        }

        /// <summary>
        /// With no buffer limit, a late subscriber receives every past result in order, so the last
        /// pair for a property is its current state.
        /// </summary>
        private readonly ReplaySubject<(IDynamicPropertySelectorItemViewModel DynamicPropertySelectorItemViewModel, bool CanGetData)> _canGetData
            = new ReplaySubject<(IDynamicPropertySelectorItemViewModel DynamicPropertySelectorItemViewModel, bool CanGetData)>();

        /// <summary>
        /// Item holds the property's resolvers. A book-based resolver is satisfied by a selected
        /// entry with a non-null Item, and a non-book-based one by a selected entry with a null
        /// Item. If either branch matches and any resolver is product-based, the result is whether
        /// a product is selected; otherwise it is true. Example: all resolvers book-based, none
        /// product-based, and only a null-Item entry selected. The first branch fails,
        /// portfolioPropertyRequired is false, so false is pushed. An empty Item fails both
        /// branches.
        /// </summary>
        private void checkPropertySelectorItemPrerequisites(IDynamicPropertySelectorItemViewModel propertyVm)
        {
            if (!propertyVm.IsSelected)
            {
                _canGetData.OnNext((propertyVm, false));
                return;
            }
            bool portfolioPropertyRequired  =  propertyVm.Item.Any(x => !x.IsBookBased);
            bool bookPropertyRequired       =  propertyVm.Item.Any(x =>  x.IsBookBased);
            bool productPropertyRequired    =  propertyVm.Item.Any(x =>  x.IsProductBased);
            bool portfolioAndBook           =  PortfolioAndBookSelectorVM.SelectionItems.Any(item => item.IsSelected && item.Item != null);
            bool bookSelected               =  PortfolioAndBookSelectorVM.SelectionItems.Any(item => item.IsSelected && item.Item == null);
            bool productSelected            =  ProductSelectorVM.ItemVMs.Any(item => item.IsSelected);
            if (bookPropertyRequired && portfolioAndBook)
            {
                if (productPropertyRequired)
                    _canGetData.OnNext((propertyVm, productSelected));
                else
                    _canGetData.OnNext((propertyVm, true));
                return;
            }

            if (portfolioPropertyRequired && bookSelected)
            {
                if (productPropertyRequired)
                    _canGetData.OnNext((propertyVm, productSelected));
                else
                    _canGetData.OnNext((propertyVm, true));
                return;
            }

            _canGetData.OnNext((propertyVm, false));
        }
        public PortfolioAndBookSelectorViewModel               PortfolioAndBookSelectorVM { get; }
        public DynamicPropertySelectorViewModel                PropertySelectorVm         { get; }
        public ProductSelectorViewModel                        ProductSelectorVM          { get; }
        public IObservable<(IDynamicPropertySelectorItemViewModel PropertyVm, bool CanGetData)> PropertyCanGetData => _canGetData;

        public IMonteCarloDataSelectorViewModel Copy() => copy();
        /// <summary>
        /// The copy gets copied selectors, fresh subscriptions and a new replay subject, so earlier
        /// results are not carried over.
        /// </summary>
        private     MonteCarloDataSelectorViewModel copy() => new MonteCarloDataSelectorViewModel(PortfolioAndBookSelectorVM.Copy(),
            PropertySelectorVm.Copy(), ProductSelectorVM.Copy());


        public CombinedReactiveCommand<Unit, Unit> DeselectAll { get; }
        public CombinedReactiveCommand<bool, Unit> ForceBookSelections { get; }
        public CombinedReactiveCommand<bool, Unit> ForcePortfolioSelections { get; }
    }
}
