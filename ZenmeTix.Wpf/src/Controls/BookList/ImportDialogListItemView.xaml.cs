/*
 * Code-behind for one row of the import list: while the view is active, it mirrors its view model
 * into DataContext and hides the description block when the book's description is null, empty or
 * whitespace.
 */
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

namespace ZenmeTix.Wpf.Controls.BookList
{
	public class ImportDialogListItemViewBase : ReactiveUserControl<ImportDialogListItemViewModel> { }

	public partial class ImportDialogListItemView
	{
		public ImportDialogListItemView()
		{ this.InitializeComponent();
			this.WhenActivated(disposables =>
			{
				this.WhenAnyValue(v => v.ViewModel)
					.BindTo(this, v => v.DataContext)
					.DisposeWith(disposables);
				this.OneWayBind(this.ViewModel, vm => vm.Book.Description, v => v.DescriptionTextBlock.Visibility,
						x => string.IsNullOrWhiteSpace(x) ? Visibility.Collapsed : Visibility.Visible)
					.DisposeWith(disposables);
			});
		}
	}
}
