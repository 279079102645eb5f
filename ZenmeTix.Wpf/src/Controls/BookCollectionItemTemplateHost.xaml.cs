/*
 * Hosts one book inside a collection view, rendered through a DataTemplate carried by its view
 * model.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Wpf.Controls
{
	/// <summary>
	/// Closes the generic ReactiveUserControl as a non-generic base class, which the XAML-defined
	/// partial class can derive from.
	/// </summary>
	public class BookCollectionItemTemplateHostBase : ReactiveUserControl<BookCollectionItemTemplateHostViewModel>
	{
		
	} 
	
	public partial class BookCollectionItemTemplateHost
	{
		public BookCollectionItemTemplateHost()
		{
			InitializeComponent();

			this.WhenActivated(disposables =>
			                   {
				                   // While active, the view model becomes the DataContext, so
				                   // bindings inside ItemTemplate resolve against Book and
				                   // ItemTemplate.
				                   this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
			                   });
		}
	}
	
	public class BookCollectionItemTemplateHostViewModel : ReactiveObject, IBookDataViewModel
	{
		private IBook _Book;

		public BookCollectionItemTemplateHostViewModel(DataTemplate itemTemplate)
		{
			ItemTemplate = itemTemplate;
		}
		
		public IBook Book { get => _Book; set => this.RaiseAndSetIfChanged(ref _Book, value); }
		/// <summary>
		/// Raises no change notification, so swapping the template after binding does not update
		/// the view.
		/// </summary>
		public DataTemplate ItemTemplate { get;set; }
	}
}
