/*
 * Pairs one book with a selection flag for the import list; every item starts selected, so an
 * unchanged import takes all books.
 */
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls.BookList
{
    public class ImportDialogListItemViewModel : ReactiveObject
    {
        public ImportDialogListItemViewModel(IBook book)
        {
            this.Book = book;
			this.IsSelected = true;
		}

		public IBook Book { get; }

		private bool _IsSelected;
		public bool IsSelected { get => _IsSelected; set => this.RaiseAndSetIfChanged(ref _IsSelected, value); }
	}
}
