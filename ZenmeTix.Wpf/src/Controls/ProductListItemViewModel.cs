/*
 * Wraps one Product for display in a reorderable list whose items all share one DynamicData
 * SourceList, so each item can remove or move itself within that list. Display texts for revenue
 * status, shrinkage and fluid type are reactive properties computed from Product and from label
 * streams supplied by the parent. Removal first asks for confirmation through
 * ProductListView.ConfirmRemoval. It then drops the confirmed item from the shared list and hands
 * its product to a caller-supplied callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ReactiveUI;
using Unit = System.Reactive.Unit;

namespace ZenmeTix.Wpf.Controls
{
    public class ProductListItemViewModel : ReactiveObject
    {
        /// <summary>
        /// The list is owned by the parent; this item only changes it through Remove, MoveUp and
        /// MoveDown and never adds to it.
        /// </summary>
        private readonly SourceList<ProductListItemViewModel> _viewModels;
        private Product _Product;

        private readonly ObservableAsPropertyHelper<string> _RevenueStatus;
        private readonly ObservableAsPropertyHelper<string> _ShrinkageStatus;
        private readonly ObservableAsPropertyHelper<string> _FluidType;

        public ProductListItemViewModel(Product product,
            UnitOfMeasurement unitOfMeasurement,
            SourceList<ProductListItemViewModel> viewModels,
            Action<Product> postRemovalAction,
            IObservable<string> revenueGeneratingProductIndicatorTextObs,
            IObservable<string> expenseOnlyProductIndicatorTextObs,
            IScheduler actionScheduler = null)
        {
            this.Product = product;
            this.Units = unitOfMeasurement;
            this.PostRemovalAction = postRemovalAction;

            // When a scheduler is given, it replaces the UI thread for the steps that follow a
            // confirmed removal.
            actionScheduler = actionScheduler
                              ?? RxApp.MainThreadScheduler;

            Ensure.ArgumentNotNull(viewModels, nameof(viewModels));
            _viewModels = viewModels;

            // The command returns as soon as the confirmation is requested. A null answer from the
            // interaction cancels. The removed item is the one the handler returns, which is not
            // necessarily this.
            Remove = ReactiveCommand.Create(
                () =>
                {
                    // Display confirmation before anything else
                    ProductListView.ConfirmRemoval
                        .Handle(this)
                        .WhereNotNull()
                        .ObserveOn(actionScheduler)
                        .Do(vm => _viewModels.Remove(vm))  // Remove syncronously                        
                        .Do(vm =>
                        {
                            // Command the post remove action
                            PostRemovalAction?.Invoke(vm.Product);

                        })
                        .Subscribe();
                            // Need to subscribe because this is an observable
                });

            // Switch keeps only the label stream for the current category, so a later category
            // change drops the old label subscription. NetRevenue shows the revenue label; any
            // other category shows the expense label.
            this.WhenAnyValue(x => x.Product.AccountingCategory)
                .Select(x => x == ProductAccountingCategory.NetRevenue
                    ? revenueGeneratingProductIndicatorTextObs
                    : expenseOnlyProductIndicatorTextObs)
                .Switch()
                .ToProperty(this,
                    x => x.RevenueStatus,
                    out _RevenueStatus);

            this.WhenAnyValue(x => x.Product.CanShrink)
                .Select(x => x ? "Yes" : "No")
                .ToProperty(this,
                    x => x.ShrinkageStatus,
                    out _ShrinkageStatus);

            // The text is the value's ToString passed through ToTitleCase.
            this.WhenAnyValue(x => x.Product.FluidType)
                .Select(x => x.ToString().ToTitleCase())
                .ToProperty(this,
                    x => x.FluidType,
                    out _FluidType);

            MoveUp = ReactiveCommand.Create(
                () =>
                {
                    // The position is looked up on a fresh snapshot each time because other items
                    // may have moved. At index 0 newIndex stays 0, so moving the first item up is
                    // a move onto itself.
                    var index = _viewModels.Items.ToList().IndexOf(this);
                    var newIndex = index > 0
                        ? index - 1
                        : index;
                    
                    _viewModels.Move(index, newIndex);
                });

            MoveDown = ReactiveCommand.Create(
                () =>
                {
                    var index = _viewModels.Items.ToList().IndexOf(this);
                    // With three items, the item at index 2 keeps newIndex 2, so the last item
                    // cannot go further down.
                    var newIndex = index < _viewModels.Count - 1
                        ? index + 1
                        : index;

                    _viewModels.Move(index, newIndex);
                });

            // UnitsList and UnitName are fixed at construction from the initial Product and Units,
            // and reassigning Product does not refresh them. Units must be non-null because its
            // Name is read here.
            this.UnitsList = UnitService.UnitsForProduct(this.Product);
            this.UnitName = Units.Name;
        }

        public Product Product
        {
            get => _Product;
            // The change notification lets the WhenAnyValue pipelines above recompute their texts
            // when the product is replaced.
            set => this.RaiseAndSetIfChanged(ref _Product, value);
        }

        public IEnumerable<UnitOfMeasurement> UnitsList { get; }

        public string UnitName { get; }

        public UnitOfMeasurement Units { get; }

        public string RevenueStatus => _RevenueStatus.Value;
        public string ShrinkageStatus => _ShrinkageStatus.Value;
        public string FluidType => _FluidType.Value;
        public ReactiveCommand<Unit, Unit> Remove { get; }
        public Action<Product> PostRemovalAction { get; }

        public ReactiveCommand<Unit, Unit> MoveUp { get; }
        public ReactiveCommand<Unit, Unit> MoveDown { get; }
    }
}
