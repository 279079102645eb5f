/*
 * Lets the user pick products from the active or a given portfolio's data. ProductSelector exposes
 * Mode and ViewModel as dependency properties, and while activated it binds the view model to
 * DataContext, fills the list from ItemVMs and keeps Mode in two-way sync.
 * ProductSelectorViewModel rebuilds its items whenever the portfolio's product list changes and
 * makes sure one item is selected.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ReactiveUI;
using IDisposable = System.IDisposable;

namespace ZenmeTix.Wpf.Controls
{
	public partial class ProductSelector : UserControl, IViewFor<IProductSelectorViewModel>
	{
		/// <summary>
		/// A dependency property lets Mode be set in XAML and bound; it defaults to
		/// MultipleSelection.
		/// </summary>
		public static readonly DependencyProperty ModeProperty      = DependencyProperty.Register(nameof(Mode), typeof(SelectorMode), typeof(ProductSelector), new PropertyMetadata(SelectorMode.MultipleSelection));
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(IProductSelectorViewModel), typeof(ProductSelector), new PropertyMetadata(null));

		public ProductSelector()
		{
			InitializeComponent();
			
			this.WhenActivated(d =>
			                   {
				                   d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext));
				                   d(this.OneWayBind(ViewModel, vm => vm.ItemVMs, v => v.ProductList.ItemsSource));
				                   // Two-way binding: a Mode set on the control reaches the view
				                   // model, and changes in the view model update the control.
				                   d(this.Bind(ViewModel, vm => vm.Mode, v => v.Mode));
			                   });
		}


		public SelectorMode Mode
		{
			get => (SelectorMode) GetValue(ModeProperty);
			set => SetValue(ModeProperty, value);
		}
		
		public IProductSelectorViewModel ViewModel
		{
			get => (IProductSelectorViewModel) GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}
		
		/// <summary>
		/// Non-generic IViewFor access casts, so assigning any other type throws
		/// InvalidCastException.
		/// </summary>
		object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (IProductSelectorViewModel) value; }
	}
	
	public class ProductSelectorViewModel : SelectorViewModel<ISelectorItemViewModel<Product>>, IProductSelectorViewModel
	{
		private readonly ObservableAsPropertyHelper<IPortfolioData> _PortfolioData;
		private bool _ShouldShowEquivalent;

		public ProductSelectorViewModel(IPortfolioData portfolioData = null)
		{
			ShouldShowEquivalent = true;
			
			// A given data set is fixed; otherwise the data follows the active portfolio, skipping
			// null values.
			if (portfolioData != null)
				Observable.Return(portfolioData).ToProperty(this, x => x.PortfolioData, out _PortfolioData);
			else
				ZenmeTixApp.Current.Portfolios.ActiveChanged
				      .WhereNotNull()
				      .Select(x => x.Data)
				      .ToProperty(this, x => x.PortfolioData, out _PortfolioData);

			// ShouldShowEquivalent is only read when Products changes, so toggling it alone does
			// not rebuild the list.
			this.WhenAnyValue(x => x.PortfolioData.Products)
			    .Select(x => ShouldShowEquivalent ? x.WithEquivalent() : x)
			    .Subscribe(x =>
			               {
				               ItemVMs.Fill(x.Select(y => new SelectorItemViewModel<Product>(y.Name, y)));
				               // The check runs after Fill, so it sees only the new items; an
				               // empty product list leaves nothing selected.
				               if (ItemVMs.Any() && ItemVMs.All(item => item.IsSelected == false))
					               ItemVMs.First().IsSelected = true; // Because only ONE of these is allowed to be selected, and none are currently lol
			               });
		}

		public IPortfolioData PortfolioData              => _PortfolioData.Value;
		public bool ShouldShowEquivalent                 { get => _ShouldShowEquivalent; set => this.RaiseAndSetIfChanged(ref _ShouldShowEquivalent, value); }
		/// <summary>
		/// The copy shares the same PortfolioData and Mode; its items, first built from Products by
		/// the constructor, are then replaced with copies of this instance's items.
		/// </summary>
		public ProductSelectorViewModel Copy()
		{
			var copy = new ProductSelectorViewModel(PortfolioData)
			{
				Mode = Mode
			};
			copy.ItemVMs.Fill(ItemVMs.Select(x => x.Copy()));
			return copy;
		}

	}
}
