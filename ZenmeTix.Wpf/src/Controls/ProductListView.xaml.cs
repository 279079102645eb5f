/*
 * Code-behind for the product list control: on activation it connects the view model to
 * DataContext, the Products grid and the add button. It answers the view model's ConfirmNewItem
 * interaction with a modal new-product dialog and the shared ConfirmRemoval interaction with a
 * yes/no alert, and it drives the revenue column and footer visibility from dependency properties.
 * Every binding and handler registration goes into the activation disposables, so all are released
 * on deactivation and made again on the next activation.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public partial class ProductListView : ProductListViewBase
    {
        /// <summary>
        /// Static, so every ProductListView shares one interaction; each activated view registers a
        /// handler, and ReactiveUI tries the most recently registered handler first, so the newest
        /// active view answers removal requests.
        /// </summary>
        public static Interaction<ProductListItemViewModel, ProductListItemViewModel> ConfirmRemoval =
            new Interaction<ProductListItemViewModel, ProductListItemViewModel>();

        public ProductListView()
        {
            InitializeComponent();

            this.WhenActivated(
                disposables =>
                {
                    // Bind the view model to the view
                    this.WhenAnyValue(v => v.ViewModel)
                        .BindTo(this, v => v.DataContext)
                        .DisposeWith(disposables);

                    // Bind products to the DataGrid
                    this.OneWayBind(ViewModel,
                        vm => vm.ItemViewModels,
                        v => v.Products.ItemsSource)
                        .DisposeWith(disposables);

                    // Bind the add item button
                    this.BindCommand(ViewModel,
                        vm => vm.AddItem,
                        view => view.AddItemButton)
                        .DisposeWith(disposables);

                    // A handler is registered on each non-null view model as it arrives;
                    // registrations are released only at deactivation, so a replaced view model
                    // keeps its handler until then.
                    this.WhenAnyValue(x => x.ViewModel)
                        .WhereNotNull()
                        .Do(
                            (ProductListViewModel vm) =>
                            {
                                vm.ConfirmNewItem.RegisterHandler(
                                    async context =>
                                    {
                                        // The dialog is built over the current ViewModel's
                                        // Products and shown in the highest-level dialog host,
                                        // with AddNewItem confirming and CancelOperation
                                        // cancelling; the result is cast to the product and unit
                                        // tuple that becomes the interaction output.
                                        var result =
                                            await DialogHelpers
                                                .ShowModalDialog<
                                                    NewProductDialogViewModel,
                                                    (Product, UnitOfMeasurement),
                                                    (Product, UnitOfMeasurement)
                                                >(
                                                    this,
                                                    new NewProductDialogViewModel(ViewModel.Products),
                                                    DialogHelpers
                                                        .DialogIdentifierSearchStrategy
                                                        .HighestLevel,
                                                    dialogVm => dialogVm.AddNewItem,
                                                    dialogVm => dialogVm.CancelOperation);

                                        context.SetOutput(((Product, UnitOfMeasurement))result);
                                    })
                                    .DisposeWith(disposables);
                            })
                        .Subscribe()
                        .DisposeWith(disposables);
                    
                    ConfirmRemoval.RegisterHandler(
                            async context =>
                            {
                                var result = await this.DisplayAlert(
                                    "Confirm Irreversible Action",
                                    "Do you really want to delete?" 
                                        + Environment.NewLine 
                                        + "This cannot be undone.",
                                    DialogHelpers.DialogIdentifierSearchStrategy.HighestLevel,
                                    "Yes",
                                    "No"
                                );

                                // A result of 0 hands the input item back, confirming removal; any
                                // other result outputs null, which the caller receives in place of
                                // the item.
                                if (result == 0)
                                    context.SetOutput(context.Input);
                                else
                                    context.SetOutput(null);
                            })
                        .DisposeWith(disposables);

                    // Bind revenue stats column visibility to its property
                    this.WhenAnyValue(x => x.RevenueStatusVisibility)
                        .BindTo(this, x => x.RevenueStatusColumn.Visibility)
                        .DisposeWith(disposables);

                    // The footer presenter collapses while FooterContent is null, so an empty
                    // footer takes no space.
                    this.WhenAnyValue(x => x.FooterContent)
                        .Select(x => x == null
                            ? Visibility.Collapsed
                            : Visibility.Visible)
                        .BindTo(this, x => x.FooterContentPresenter.Visibility)
                        .DisposeWith(disposables);
                });
        }

        #region "Designer" dependency properties

        public static readonly DependencyProperty NotesHaverProperty =
            DependencyProperty.Register("NotesHaver",
                typeof(IHasNotes),
                typeof(ProductListView),
                new PropertyMetadata(null));

        public IHasNotes NotesHaver
        {
            get => (IHasNotes)GetValue(NotesHaverProperty);
            set => SetValue(NotesHaverProperty, value);
        }

        /// <summary>
        /// Defaults to Visible; the activation binding copies each change onto RevenueStatusColumn.
        /// </summary>
        public static readonly DependencyProperty RevenueStatusVisibilityProperty =
            DependencyProperty.Register("RevenueStatusVisibility",
                typeof(Visibility),
                typeof(ProductListView),
                new PropertyMetadata(Visibility.Visible));

        public Visibility RevenueStatusVisibility
        {
            get => (Visibility)GetValue(RevenueStatusVisibilityProperty);
            set => SetValue(RevenueStatusVisibilityProperty, value);
        }

        #endregion

        #region  "Visual" dependency properties

        /// <summary>
        /// Accepts any object; any non-null value also makes FooterContentPresenter visible while
        /// the view is active.
        /// </summary>
        public static readonly DependencyProperty FooterContentProperty =
            DependencyProperty.Register("FooterContent",
                typeof(object),
                typeof(ProductListView),
                new PropertyMetadata(null));

        public object FooterContent
        {
            get => GetValue(FooterContentProperty);
            set => SetValue(FooterContentProperty, value);
        }

        #endregion
    }
}
