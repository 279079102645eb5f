/*
 * Backs a dialog that creates a product. The name, category, fluid type, shrink flag and unit are
 * notifying properties. AddNewItem emits the new product and its unit, but only while the name is
 * valid and a unit is chosen. CancelOperation emits Product.None with an empty unit, so both
 * commands share one output type and callers tell cancellation apart by the product.
 */
using ReactiveUI;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls
{
	public class NewProductDialogViewModel
		: ReactiveObject
	{
		public IProductList Products { get; }

		private string _Name;
		public string Name
		{
			get => _Name;
			set => this.RaiseAndSetIfChanged(ref _Name, value);
		}

		private ProductAccountingCategory _Category;
		public ProductAccountingCategory Category
		{
			get => _Category;
			set => this.RaiseAndSetIfChanged(ref _Category, value);
		}

		private ProductFluidType _FluidType;
		public ProductFluidType FluidType
		{
			get => _FluidType;
			set => this.RaiseAndSetIfChanged(ref _FluidType, value);
		}

		private bool _CanShrink;
		public bool CanShrink
		{
			get => _CanShrink;
			set => this.RaiseAndSetIfChanged(ref _CanShrink, value);
		}

		private UnitOfMeasurement? _UnitOfMeasurement;
		public UnitOfMeasurement? UnitOfMeasurement
		{
			get => _UnitOfMeasurement;
			set => this.RaiseAndSetIfChanged(ref _UnitOfMeasurement, value);
		}

		public ReactiveCommand<Unit, (Product product, UnitOfMeasurement units)> AddNewItem { get; }
		public ReactiveCommand<Unit, (Product product, UnitOfMeasurement units)> CancelOperation { get; }

		
		public NewProductDialogViewModel(IProductList products)
		{
			ZenmeTix.Helpers.Ensure.ArgumentNotNull(products, nameof(products));
			Products = products;


			// The guard is recomputed only when Name or UnitOfMeasurement changes. For example,
			// name "Oil" with no unit gives false; setting a unit then gives true if "Oil" is not
			// already listed.
			var guard = this.WhenAnyValue(
				x => x.Name,
				x => x.UnitOfMeasurement,
				(name, units) => (name : name, units : units))
			.Select(x => 
				isValidProductName(x.name, products) && x.units.HasValue);

			AddNewItem = ReactiveCommand.CreateFromObservable(() =>
			{
				var newProduct = new Product(Name, FluidType, Category, CanShrink);
				// The guard requires a unit, so the Empty fallback only fills the non-nullable
				// tuple element.
				var units = UnitOfMeasurement ?? ZenmeTix.UnitOfMeasurement.Empty;
				return Observable.Return((newProduct, units));
			}, guard);

			CancelOperation = ReactiveCommand.CreateFromObservable(() =>
			{
				// The cancel command has no guard, so the dialog can always be cancelled.
				return Observable.Return((Product.None, ZenmeTix.UnitOfMeasurement.Empty));
			});
		}

		/// <summary>
		/// A name is valid when it is not blank, does not end in "+" or "-", and the list's indexer
		/// returns Product.None for it, meaning it is not already taken. For example, "Gas+" fails,
		/// and "Gas" passes only if it is unlisted.
		/// </summary>
		private bool isValidProductName(string productName, IProductList products)
		{
			return !string.IsNullOrWhiteSpace(productName)
				&& !productName.EndsWith("+")
				&& !productName.EndsWith("-")
				&& products?[productName] == Product.None;
		}
	}
}
