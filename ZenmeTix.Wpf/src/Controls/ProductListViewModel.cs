/*
 * Builds and maintains the item view models for an editable product list, keeping them and the
 * underlying IProductList in step. One SourceList is the single source of truth: every item
 * receives it so it can remove and reorder itself. It is also bound to ItemViewModels on the UI
 * thread and mirrored back into the product list as plain products. Items arriving through that
 * pipeline get their unit of measurement registered with the product list. New items come from the
 * ConfirmNewItem interaction, and both label properties feed every item's revenue status text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using ZenmeTix.Helpers;
using ReactiveUI;
using Unit = System.Reactive.Unit;

namespace ZenmeTix.Wpf.Controls
{
    public class ProductListViewModel : ReactiveObject
    {
        private readonly ReadOnlyObservableCollection<ProductListItemViewModel> _ItemViewModels;
        private string _RevenueGeneratingProductLabel;
        private string _ExpenseOnlyProductLabel;

        public ProductListViewModel(
            IProductList products,
            Action<Product> afterAddItemAction = null,
            Action<Product> afterRemoveItemAction = null,
            IScheduler actionScheduler = null)
        {
            Ensure.ArgumentNotNull(products, nameof(products));
            this.Products = products;

            actionScheduler = actionScheduler
                              ?? RxApp.MainThreadScheduler;

            var itemVmSource = new SourceList<ProductListItemViewModel>();
            // AddRange enumerates at once, so every item is built and its unit resolved against
            // the still-populated product list before the Clear below.
            itemVmSource.AddRange(products
                .Select(x => new ProductListItemViewModel(
                    x,
                    UnitService.Resolve(x, products),
                    itemVmSource,
                    afterRemoveItemAction,
                    this.WhenAnyValue(y => y.RevenueGeneratingProductLabel)
                    , this.WhenAnyValue(y => y.ExpenseOnlyProductLabel)
                    , actionScheduler
                )));

            // For some reason, I now need to clear the observable collection?!
            // Otherwise duplicates are created!!
            // (Probably new behavior on WPF caused by using Dynamic Data?)
            products.Clear();

            // RefCount shares one connection to the source list between the binding pipeline and
            // WithLatestFrom.
            IObservable<IChangeSet<ProductListItemViewModel>> itemVmObserver = itemVmSource
                .Connect()
                .RefCount();

            // Clone writes each change back into products. The first change set from Connect
            // replays all existing items, which is why products was emptied beforehand.
            itemVmObserver
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _ItemViewModels, 25)
                .Transform(itemVm => itemVm.Product)
                .Clone(products)
                .WithLatestFrom(
                    itemVmObserver,
                    (_, b) => b
                )
                .OnItemAdded(
                    x =>
                    {
                        // This has to be synchronous

                        products.SetUnitOfMeasurement(x.Product, x.Units);
                    })
                .Subscribe();

            // When adding an item
            AddItem = ReactiveCommand.Create(
                () =>
                {
                    // The handler's answer drives everything, and Product.None means cancelled, so
                    // nothing is created. The item enters the source list before the hop to
                    // actionScheduler, so afterAddItemAction runs only once the item is already in
                    // the list.
                    ConfirmNewItem
                        .Handle(Unit.Default)
                        .Where(tuple => tuple.Item1 != Product.None)
                        .Select(tuple => new ProductListItemViewModel(
                            tuple.Item1,
                            tuple.Item2,
                            itemVmSource,
                            afterRemoveItemAction,
                            this.WhenAnyValue(x => x.RevenueGeneratingProductLabel),
                            this.WhenAnyValue(x => x.ExpenseOnlyProductLabel),
                            actionScheduler
                        ))                            
                        .Do(itemVm =>
                            itemVmSource.Add(itemVm)) // Do syncronously
                        .ObserveOn(actionScheduler)
                        .Do(itemVm => afterAddItemAction?.Invoke(itemVm.Product))
                        .Subscribe();
                    
                });
        }

        public IProductList Products { get; }

        public ReadOnlyObservableCollection<ProductListItemViewModel> ItemViewModels => _ItemViewModels;

        /// <summary>
        /// Changing either label updates RevenueStatus on every item, since each item subscribes to
        /// these two properties.
        /// </summary>
        public string RevenueGeneratingProductLabel
        {
            get => _RevenueGeneratingProductLabel;
            set => this.RaiseAndSetIfChanged(ref _RevenueGeneratingProductLabel, value);
        }

        public string ExpenseOnlyProductLabel
        {
            get => _ExpenseOnlyProductLabel;
            set => this.RaiseAndSetIfChanged(ref _ExpenseOnlyProductLabel, value);
        }

        /// <summary>
        /// The handler must return the new product with its unit, or Product.None to cancel.
        /// </summary>
        public Interaction<Unit, (Product, UnitOfMeasurement)> ConfirmNewItem { get; }
            = new Interaction<Unit, (Product, UnitOfMeasurement)>();

        public ReactiveCommand<Unit, Unit> AddItem { get; }
    }
}
