/*
 * Code-behind for the import dialog: it builds its view model from the given books, and each time
 * it is activated it binds the row list, the Cancel and Import commands, and two buttons that set
 * every row's selection at once. Only one of those two buttons is visible at a time, and clicking
 * it flips all rows and swaps which button shows. Two string properties carry portfolio and books
 * aliases whose defaults come from the app's UI configuration.
 */
namespace ZenmeTix.Wpf.Controls.BookList
{
	using ReactiveUI;
	using ZenmeTix.Extensions;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Windows;
	using System.Windows.Controls.Primitives;

	public class ImportDialogViewBase : ReactiveUserControl<ImportDialogViewModel> { }

	public partial class ImportDialogView
	{
		/// <summary>
		/// The default is read once, when the class is first initialized, so later changes to the
		/// configuration do not reach it.
		/// </summary>
		public static readonly DependencyProperty PortfolioAggregateAliasProperty = DependencyProperty.Register(
			nameof(PortfolioAggregateAlias), typeof(string), typeof(ImportDialogView),
			new PropertyMetadata(ZenmeTixApp.UiConfig.Aliases.Portfolio)
			);

		public static readonly DependencyProperty BooksAliasProperty = DependencyProperty.Register(
			nameof(BooksAlias), typeof(string), typeof(ImportDialogView),
			new PropertyMetadata(ZenmeTixApp.UiConfig.Aliases.Books)
			);

		public ImportDialogView(IEnumerable<IBook> books)
		{ this.InitializeComponent();
			// The view model is set before WhenActivated so the bindings below have a target on
			// first activation.
			this.ViewModel = new ImportDialogViewModel(books);
			
			this.WhenActivated(disposables =>
			{
				this
					.WhenAnyValue(v => v.ViewModel)
					.BindTo(this, v => v.DataContext)
					.DisposeWith(disposables);
				this
					.OneWayBind(this.ViewModel, vm => vm.BookVms, v => v.BookList.ItemsSource)
					.DisposeWith(disposables);
				this
					.BindCommand(this.ViewModel, vm => vm.Cancel, v => v.CancelButton)
					.DisposeWith(disposables);
				this
					.BindCommand(this.ViewModel, vm => vm.Import, v => v.ImportButton)
					.DisposeWith(disposables);
				this.SelectNoneButton.Events().Click
					.Subscribe(_ =>
					{
						foreach (var vm in this.ViewModel.BookVms)
							vm.IsSelected = false;
						this.SelectAllButton.Visibility = Visibility.Visible;
						this.SelectNoneButton.Visibility = Visibility.Collapsed;
					})
					.DisposeWith(disposables);
				this.SelectAllButton.Events().Click
					.Subscribe(_ =>
					{
						foreach (var vm in this.ViewModel.BookVms)
							vm.IsSelected = true;
						this.SelectNoneButton.Visibility = Visibility.Visible;
						this.SelectAllButton.Visibility = Visibility.Collapsed;
					})
					.DisposeWith(disposables);
			});
		}

		public string PortfolioAggregateAlias
		{
			get { return (string)this.GetValue(PortfolioAggregateAliasProperty); }
			set { this.SetValue(PortfolioAggregateAliasProperty, value); }
		}

		public string BooksAlias
		{
			get { return (string)this.GetValue(BooksAliasProperty); }
			set { this.SetValue(BooksAliasProperty, value); }
		}
	}
}
