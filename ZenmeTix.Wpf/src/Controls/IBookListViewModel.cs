/*
 * Declares a book list view model. It has commands to add, import and specially import books and
 * to invalidate weights, and interactions that ask for a new book or for books to import. It also
 * exposes read-only item view models, a settable copy handler, and active, total and maximum book
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public interface IBookListViewModel
    {
        IPortfolioConfig Config { get; }

        ReactiveCommand<Unit, Unit> AddNewBook { get; }
        ReactiveCommand<Unit, Unit> Import { get; }
        ReactiveCommand<Unit, Unit> ImportSpecial { get; }
        ReactiveCommand<Unit, Unit> InvalidateWeights { get; }

        Interaction<Unit, IBook> ConfirmNewBook { get; }
        Interaction<Unit, IEnumerable<IBook>> ConfirmImportBooks { get; }

        ReadOnlyObservableCollection<BookListItemViewModel> ItemViewModels { get; }

        Func<IBook, IBook> ConfirmCopyHandler { get; set; }

        int ActiveBooksCount { get; }
        int TotalBooksCount { get; }
        int MaxBooks { get; set; }
    }
}
