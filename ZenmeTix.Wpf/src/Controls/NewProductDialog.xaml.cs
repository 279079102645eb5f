/*
 * Drives a dialog for defining a new product: a validated name box, radio groups for accounting
 * category and fluid type, a unit list that depends on the fluid type, a can-shrink check box and
 * add/cancel buttons, all tied to a NewProductDialogViewModel while the control is activated.
 * Changing the fluid type swaps the unit list and clears the chosen unit, which the two-way
 * binding writes back to the view model.
 */
using ZenmeTix.Wpf.Helpers;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Note that this is the actual class that ReactiveUI needs to bind to behind our controls.
    /// </summary>
    public partial class NewProductDialog : NewProductDialogBase
    {
        public NewProductDialog()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                /* Handle activations here. */

                // Bind ViewModel to Control
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);

                // Bind input controls to ViewModel
                this.BindTextInput(
                    instance: ViewModel,
                    vmProperty: vm => vm.Name,
                    viewProperty: v => v.NewProductName.Text,
                    validator: new ZenmeTix.Utility.Validator<string>(x => productNameValidator(x, ViewModel.Products)))
                    .DisposeWith(disposables);

                // Each radio button is registered with the enum value it stands for; Bind gets the
                // view model's Category as an observable plus a callback that stores the user's
                // choice.
                var categoryRadios = new RadioButtonHelper<ProductAccountingCategory>();
                categoryRadios.Register(RevenueProductOption, ProductAccountingCategory.Revenue);
                categoryRadios.Register(ExpenseProductOption, ProductAccountingCategory.Expense);
                categoryRadios.Bind(
                    this.WhenAnyValue(x => x.ViewModel.Category),
                    y => { ViewModel.Category = y; })
                    .DisposeWith(disposables);

                var fluidTypeRadios = new RadioButtonHelper<ProductFluidType>();
                fluidTypeRadios.Register(LiquidFluidOption, ProductFluidType.Liquid);
                fluidTypeRadios.Register(GasFluidOption, ProductFluidType.Gas);
                fluidTypeRadios.Register(OtherFluidOption, ProductFluidType.NonFluid);
                fluidTypeRadios.Bind(
                    this.WhenAnyValue(x => x.ViewModel.FluidType),
                    x => { ViewModel.FluidType = x; })
                    .DisposeWith(disposables);

                // Units depend on fluid type alone: a throwaway Product with an empty name and a
                // fixed Expense category exists only to carry the type into
                // UnitService.UnitsForProduct.
                this.WhenAnyValue(v => v.ViewModel.FluidType)
                    .Select(x => UnitService.UnitsForProduct(new Product("", x, ProductAccountingCategory.Expense, false), null))
                    .BindTo(this, v => v.NewProductUnits.ItemsSource)
                    .DisposeWith(disposables);

                // Clears the unit choice whenever the fluid type changes, including the first
                // value on activation, so a unit from the old list cannot stay selected; through
                // the two-way binding below, a fluid-type change by the user also sets
                // UnitOfMeasurement to null.
                this.WhenAnyValue(v => v.ViewModel.FluidType)
                    .Subscribe(_ => NewProductUnits.SelectedItem = null)
                    .DisposeWith(disposables);

                this.Bind(
                    ViewModel, vm => vm.UnitOfMeasurement,
                    view => view.NewProductUnits.SelectedItem)
                    .DisposeWith(disposables);

                this.Bind(
                    ViewModel, vm => vm.CanShrink,
                    view => view.NewProductCanShrink.IsChecked)
                    .DisposeWith(disposables);

                // Bind commands to buttons
                this.BindCommand(
                    ViewModel, vm => vm.AddNewItem,
                    view => view.AddNewItemButton)
                    .DisposeWith(disposables);

                this.BindCommand(
                    ViewModel, vm => vm.CancelOperation,
                    view => view.CancelOperationButton)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Checks run in order and the first failure wins: empty or whitespace gives Required, a
        /// trailing + or - is refused (so "Oil+" fails while "Oil+Gas" passes this check), and a
        /// name whose lookup in the product list returns anything other than Product.None is
        /// reported as not unique.
        /// </summary>
        private ZenmeTix.Utility.ValidationResult productNameValidator(string name, IProductList products)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                return new ZenmeTix.Utility.ValidationResult(false, "Required");
            }

            if (name.EndsWith("+") || name.EndsWith("-"))
            {
                return new ZenmeTix.Utility.ValidationResult(false, "Name cannot include the following characters: +-");
            }

            // Check if name exists in product list
            if (products?[name] != Product.None)
            {
                return new ZenmeTix.Utility.ValidationResult(false, "Name must be unique");
            }

            return ZenmeTix.Utility.ValidationResult.Successful;
        }
    }
}
