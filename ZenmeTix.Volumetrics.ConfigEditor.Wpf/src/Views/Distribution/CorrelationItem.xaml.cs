/*
 * Code-behind for one correlation row. When the view activates, it copies its view model into
 * DataContext and shows the view model's Name as read-only text. It two-way binds the default rho
 * to a numeric text box that checks the value against a range, and ties the read-only and enabled
 * flags of the correlation to two toggle controls. Every binding is added to the activation's
 * disposables, so all of them are released when the view deactivates.
 */
using ReactiveUI;

using System.Windows;
using System.Windows.Controls;
using System.Reactive.Disposables;
using ReactiveUI.Legacy;

using ZenmeTix.Utility;
using ZenmeTix.Extensions;

using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Converters;
using ValidationResult = ZenmeTix.Utility.ValidationResult;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution
{
    public partial class CorrelationItem : CorrelationItemBase
    {
        public CorrelationItem()
        {
            this.InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Bind the ViewModel fields to the view
                this.OneWayBind(ViewModel, vm => vm.Name, v => v.CorrelatedParameters.Text).DisposeWith(disposables);

                // DefaultRho goes through NumericConverter in both directions, with "0.##" passed
                // as the conversion hint. The validator below decides whether a typed value is
                // accepted.
                this.BindTextInput(
                    ViewModel, vm => vm.Correlation.DefaultRho,
                    v => v.Rvalue.Text,
                    conversionHint: "0.##",
                    vmToViewConverterOverride: NumericConverter.Instance,
                    viewToVmConverterOverride: NumericConverter.Instance,
                    validator: (x) =>
                    {
                        // The bounds are read from Correlation.Original each time the validator
                        // runs, not captured once. For example, with a MinimumRho of -1, an input
                        // of -1.5 fails here and the message shows the current minimum.
                        if (x < ViewModel.Correlation.Original.MinimumRho) return new ValidationResult(false, "Must be >= " + ViewModel.Correlation.Original.MinimumRho);
                        if (x > ViewModel.Correlation.Original.MaximumRho) return new ValidationResult(false, "Must be <= 1");
                        // Both bounds are inclusive, so a value equal to MinimumRho or MaximumRho
                        // passes with no message.
                        return new ValidationResult(true, null);
                    }
                )
                .DisposeWith(disposables);

                // Locked 
                this.Bind(ViewModel, vm => vm.Correlation.IsReadOnly, v => v.IsLockedButton.IsChecked).DisposeWith(disposables);

                // Enabled 
                this.Bind(ViewModel, vm => vm.Correlation.IsEnabled, v => v.IsEnabled.IsChecked).DisposeWith(disposables);

            });
        }
    }
}
