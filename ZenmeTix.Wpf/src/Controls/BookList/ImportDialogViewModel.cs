/*
 * Wraps each book in a selectable row and exposes two commands that return a book sequence: Cancel
 * returns an empty sequence, and Import returns the books whose rows are selected.
 */
using DynamicData.Binding;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ReactiveUI;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls.BookList
{
    public class ImportDialogViewModel : ReactiveObject
    {
        public ImportDialogViewModel(IEnumerable<IBook> books)
        {
			this.BookVms = new ObservableCollectionExtended<ImportDialogListItemViewModel>
				(books.Select(x => new ImportDialogListItemViewModel(x)));

			this.Cancel = LognormalRxCommand
				.Create<IEnumerable<IBook>>(() => Enumerable.Empty<IBook>());

			var canImport = Observable.Return(true);

			// The Where and Select are deferred, so selection is read when the result is
			// enumerated, not when the command runs.
			this.Import = LognormalRxCommand
				.Create<IEnumerable<IBook>>(() => this.BookVms
					.Where(x => x.IsSelected)
					.Select(x => x.Book),
				canImport
				);
		}

		public ObservableCollectionExtended<ImportDialogListItemViewModel> BookVms { get; }

		public ReactiveCommand<Unit, IEnumerable<IBook>> Import { get; }

		public ReactiveCommand<Unit, IEnumerable<IBook>> Cancel { get; }
	}
}
