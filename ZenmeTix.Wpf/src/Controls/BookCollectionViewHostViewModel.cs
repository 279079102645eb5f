/*
 * Turns a list of books into the item view models a book collection view displays. The constructor
 * first checks and stores the three ways of making an item view model, then copies the books into
 * a DynamicData source list. Those books flow through a deny-list filter, view model creation and
 * sorting into a read-only collection that is updated on the UI thread.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using DynamicData;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Extensions;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Orders item view models by where their books sit in the given book sequence, so the display
    /// keeps the input order.
    /// </summary>
    internal class BookDataViewModelComparer : IComparer<IBookDataViewModel>
    {
        private readonly IEnumerable<IBook> _books;

        public BookDataViewModelComparer(IEnumerable<IBook> books)
        {
            _books = books ?? throw new ArgumentNullException();
        }

        public int Compare(IBookDataViewModel x, IBookDataViewModel y)
        {
            // Each comparison searches the sequence for both books.
            var idxX = _books.IndexOf(x.Book);
            var idxY = _books.IndexOf(y.Book);

            return idxX.CompareTo(idxY);
        }
    }

    public class BookCollectionViewHostViewModel : ReactiveObject
	{
        private readonly ReadOnlyObservableCollection<IBookDataViewModel> _ItemViewModels;
        public ReadOnlyObservableCollection<IBookDataViewModel> ItemViewModels => _ItemViewModels;

        public Type ItemViewModelType { get; private set; }
        public DataTemplate ItemTemplate { get; private set; }
        public Func<IBookDataViewModel> ItemViewModelFactory { get; private set; }
        
        private IEnumerable<Guid> _DenyList;
        public IEnumerable<Guid> DenyList
        {
            get => _DenyList;
            set => this.RaiseAndSetIfChanged(ref _DenyList, value);
        }

        /// <summary>
        /// Throws InvalidOperationException before any pipeline is built if itemViewModelType does
        /// not implement IBookDataViewModel.
        /// </summary>
        public BookCollectionViewHostViewModel(
            IEnumerable<IBook> books,
            Type itemViewModelType,
            DataTemplate itemTemplate,
            Func<IBookDataViewModel> itemViewModelFactory)
		{
            checkPreconditionsAndSet(itemViewModelType, itemTemplate, itemViewModelFactory);

            var books2 = new SourceList<IBook>();
            books2.AddRange(books);

            // The comparer holds the original sequence, not the source list, so positions come
            // from the books passed in.
            var bookCompare = new BookDataViewModelComparer(books);

            // A book shows only if IsActive and its Uid is not in DenyList; a null DenyList hides
            // nothing. A non-null DenyList change re-runs the filter for every book once
            // InputCommitDelay has passed without a further change.
            books2.Connect()
                .AutoRefreshOnObservable(book => this.WhenAnyValue(x => x.DenyList)
                    .DistinctUntilChanged()
                    .Throttle(UiConstants.InputCommitDelay, RxApp.MainThreadScheduler)
                    .WhereNotNull())
                .Filter(book => book.IsActive && DenyList?.Contains(book.Uid) != true)
                .Transform(book => transformBookToVM(book))
                .Sort(bookCompare)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _ItemViewModels)
                .Subscribe();
        }

        /// <summary>
        /// Only the type is checked; a null type, template or factory is stored as given.
        /// </summary>
        private void checkPreconditionsAndSet(Type itemViewModelType, DataTemplate itemTemplate, Func<IBookDataViewModel> itemViewModelFactory)
        {
            if (itemViewModelType != null && !itemViewModelType.GetInterfaces().Contains(typeof(IBookDataViewModel)))
            {
                throw new InvalidOperationException(itemViewModelType.Name + " must inherit from IBookDataViewModel to be used as the ItemViewModelType in the BookCollectionViewHostViewModel.");
            }

            ItemViewModelType = itemViewModelType;
            ItemTemplate = itemTemplate;
            ItemViewModelFactory = itemViewModelFactory;
        }

        /// <summary>
        /// Choose the type and properties of the viewmodel object based on the build properties.
        /// </summary>
        private IBookDataViewModel transformBookToVM(IBook book)
        {
            IBookDataViewModel vm = null;

            // The first setting that is not null wins: type, then template, then factory. With
            // both a type and a template set, the template is ignored.
            if (ItemViewModelType != null)
            {
                // Activator.CreateInstance needs a public parameterless constructor on the type.
                vm = (IBookDataViewModel)Activator.CreateInstance(ItemViewModelType);
            }
            else if (ItemTemplate != null)
            {
                vm = new BookCollectionItemTemplateHostViewModel(ItemTemplate);
            }
            else if (ItemViewModelFactory != null)
            {
                vm = ItemViewModelFactory();
            }

            // If none of the three is set, nothing is assigned and null is returned.
            if (vm != null)
            {
                vm.Book = book;
            }

            return vm;
        }
    }
}
