using ZenmeTix.Extensions;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
    public partial class BookCollectionViewHost : BookCollectionViewHostBase
    {
        /// <summary>
        /// Title is stored here for bindings only; nothing in this control reads it.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(BookCollectionViewHost), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty NamespaceProperty = DependencyProperty.Register(
            nameof(Namespace), typeof(string), typeof(BookCollectionViewHost), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Items is an observable stream; each emitted collection rebuilds the whole view model, so
        /// a new sequence replaces the previous cards rather than merging with them.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            nameof(Items), typeof(IObservable<IEnumerable<IBook>>), typeof(BookCollectionViewHost), new PropertyMetadata(null));
        /// <summary>
        /// At least one of ItemViewModelType, ItemTemplate or ItemViewModelFactory must be set
        /// before any view model is built; with all three null the pipeline waits and nothing is
        /// shown.
        /// </summary>
        public static readonly DependencyProperty ItemViewModelTypeProperty = DependencyProperty.Register(
            nameof(ItemViewModelType), typeof(Type), typeof(BookCollectionViewHost), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(BookCollectionViewHost), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemViewModelFactoryProperty = DependencyProperty.Register(
            nameof(ItemViewModelFactory), typeof(Func<IBookDataViewModel>), typeof(BookCollectionViewHost), new PropertyMetadata(null));
        /// <summary>
        /// The default of 10000 pixels acts as no practical limit on card width.
        /// </summary>
        public static readonly DependencyProperty CardMaxWidthProperty = DependencyProperty.Register(
            nameof(CardMaxWidth), typeof(double), typeof(BookCollectionViewHost), new PropertyMetadata(10000.0));

        public BookCollectionViewHost()
        {
            InitializeComponent();

            // All subscriptions live only while the control is activated and are disposed on
            // deactivation, so bindings made here never outlive the visual tree.
            this.WhenActivated(disposables =>
            {
                // The view model also becomes the DataContext, so XAML bindings inside the cards
                // resolve against it.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Create the body view model when the surrounding data changes.
                this.WhenAnyValue(x => x.Items).WhereNotNull().Switch()
                    .CombineLatest(
                        this.WhenAnyValue(
                            x => x.ItemViewModelType, x => x.ItemTemplate, x => x.ItemViewModelFactory,
                            (type, template, factory) => new { type, template, factory }).Where(x => x.type != null || x.template != null || x.factory != null),
                        (items, tuple) => new { items, tuple.type, tuple.template, tuple.factory })
                    .Select(x => new BookCollectionViewHostViewModel(x.items, x.type, x.template, x.factory))
                    .BindTo(this, x => x.ViewModel)
                    .DisposeWith(disposables);

                // Bind the view model collection to the items control collection.
                this.OneWayBind(ViewModel,
                        vm => vm.ItemViewModels,
                        v => v.DataItemsControl.ItemsSource)
                    .DisposeWith(disposables);

                // Bind the itemTemplate to the viewmodel's template.
                this.WhenAnyValue(x => x.ItemTemplate)
                    .BindTo(this, x => x.ViewModel.ItemTemplate)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// A name for this set of books.
        /// </summary>
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// A namespace that hints at the class of items, i.e. books:persons.
        /// </summary>
        public string Namespace
        {
            get => (string)GetValue(NamespaceProperty);
            set => SetValue(NamespaceProperty, value);
        }
        
        /// <summary>
        /// An observable to provide a collection of <see cref="IBook"/> items to display.
        /// </summary>
        public IObservable<IEnumerable<IBook>> Items
        {
            get => (IObservable<IEnumerable<IBook>>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }
        
        /// <summary>
        /// A type of an <see cref="IBookDataViewModel"/> viewmodel object that should be instantiated for every book in the collection.
        /// <see cref="ItemViewModelType"/> will be given preference over <see cref="ItemTemplate"/> if both are set.
        /// </summary>
        public Type ItemViewModelType
        {
            get => (Type)GetValue(ItemViewModelTypeProperty);
            set => SetValue(ItemViewModelTypeProperty, value);
        }
        
        /// <summary>
        /// The <see cref="DataTemplate"/> to use for displaying the book items.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }
        
        /// <summary>
        /// A factory <see cref="Func{T}"/> to return an instance of a <see cref="IBookDataViewModel"/> to use for each book in the collection.
        /// </summary>
        public Func<IBookDataViewModel> ItemViewModelFactory
        {
            get => (Func<IBookDataViewModel>)GetValue(ItemViewModelFactoryProperty);
            set => SetValue(ItemViewModelFactoryProperty, value);
        }

        /// <summary>
        /// How large in pixels should the item cards be? Default is no limit to horizontal width of cards.
        /// </summary>
        public double CardMaxWidth
        {
            get => (double)GetValue(CardMaxWidthProperty);
            set => SetValue(CardMaxWidthProperty, value);
        }
    }
}
