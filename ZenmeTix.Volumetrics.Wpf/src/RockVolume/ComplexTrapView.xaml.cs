/*
 * Connects the complex-trap editor to its view model each time the view is activated. It binds
 * text boxes for the top and bottom trap elements and their chances, and shows or hides the
 * second-element panel. It also fills both element labels, toggles the element inputs against the
 * deterministic message, and opens help windows from two commands. Each binding and subscription
 * is added to the activation's disposables, so it ends when the view is deactivated.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume
{
    public partial class ComplexTrapView
    {
        /// <summary>
        /// The default formats with one decimal and group separators: 1234.56 becomes "1,234.6"
        /// under an English culture.
        /// </summary>
        public Func<double, string> InstanceToViewConversion { get; set; } = (x => x.ToString("N1"));
        public Func<string, double> ViewToInstanceConversion { get; set; } = (x => ZenmeTixConvert.ToDouble(x, double.NaN));

        public ComplexTrapView()
        {
            InitializeComponent();

            // Anything registered here lives only for one activation; without DisposeWith, each
            // reactivation would stack duplicate subscriptions on the same view model.
            this.WhenActivated(disposables =>
            {
                // Copying ViewModel into DataContext lets XAML bindings use the same object as
                // these code bindings, including when the view model is replaced.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                // Two-way bindings keep the conversion delegates on view and view model in step,
                // so replacing either one is seen by the other.
                this.Bind(this.ViewModel, vm => vm.InstanceToViewConversion, v => v.InstanceToViewConversion).DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.ViewToInstanceConversion, v => v.ViewToInstanceConversion).DisposeWith(disposables);

                // Second element visibility
                this.WhenAnyValue(x => x.ViewModel.RockVolume.ComplexTrap.UseSecondComplexTrap)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        // This reads the current flag instead of the emitted value, and it runs on
                        // the dispatcher because it changes a UI element. Collapsed removes the
                        // panel from layout, while Hidden would keep its space.
                        if (ViewModel.RockVolume.ComplexTrap.UseSecondComplexTrap)
                        {
                            SecondElementPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            SecondElementPanel.Visibility = Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposables);

                // Easier to bind to the underlying textbox since data will always be in sync with user input.
                this.BindTextInput(
                    this.ViewModel,
                    vm => vm.RockVolume.ComplexTrap.ComplexTrapElement1,
                    v => v.Top.Text,
                    conversionHint: "0.#",
                    vmToViewConverterOverride: NumericConverter.Instance)
                    .DisposeWith(disposables);

                // The percentage converter is passed twice and "P0" is the hint, so a fraction
                // shows as a whole percent, such as 0.25 as 25%. The validator rejects values
                // outside 0 to 1: 1.2 (120%) gives "Must be ≤ 100%", -0.1 gives "Must be ≥ 0%",
                // and 0 and 1 both pass.
                this.BindTextInput(
                    this.ViewModel,
                    vm => vm.RockVolume.ComplexTrap.ComplexTrapChance1,
                    v => v.TopChance.Text,
                    null,
                    "P0",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    x => x < 0.0 ? new ValidationResult(false, "Must be ≥ 0%") :
                         x > 1.0 ? new ValidationResult(false, "Must be ≤ 100%") :
                         new ValidationResult(true, null))
                    .DisposeWith(disposables);

                // This uses the same numeric setup as the top element, but for the bottom text
                // box.
                this.BindTextInput(
                    this.ViewModel,
                    vm => vm.RockVolume.ComplexTrap.ComplexTrapElement2,
                    v => v.Bottom.Text,
                    conversionHint: "0.#",
                    vmToViewConverterOverride: NumericConverter.Instance)
                    .DisposeWith(disposables);

                // This follows the same 0 to 1 rule as the top chance.
                this.BindTextInput(
                    this.ViewModel,
                    vm => vm.RockVolume.ComplexTrap.ComplexTrapChance2,
                    v => v.BottomChance.Text,
                    null,
                    "P0",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    x => x < 0.0 ? new ValidationResult(false, "Must be ≥ 0%") :
                         x > 1.0 ? new ValidationResult(false, "Must be ≤ 100%") :
                         new ValidationResult(true, null))
                    .DisposeWith(disposables);

                // Element names
                this.OneWayBind(this.ViewModel, vm => vm.Name, v => v.Element1Name.Text)
                    .DisposeWith(disposables);
                // Both element labels show the same Name value.
                this.OneWayBind(this.ViewModel, vm => vm.Name, v => v.Element2Name.Text)
                    .DisposeWith(disposables);

                // Both commands are bound to controls of the same names. Their only effect is the
                // window opened by the subscriptions below.
                this.BindCommand(ViewModel, vm => vm.ShowHelp1, v => v.ShowHelp1)
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel, vm => vm.ShowHelp2, v => v.ShowHelp2)
                    .DisposeWith(disposables);

                // WhenAnyObservable follows the command through changes of ViewModel, so a
                // replaced view model still opens help. Each execution creates a new
                // ComplexTrapHelpView window with argument 1.
                this.WhenAnyObservable(v => v.ViewModel.ShowHelp1).Subscribe(_ =>
                {
                    this.ShowViewInNewWindow(
                    new ComplexTrapHelpView(1),
                    "Complex Trap 1 Element",
                    null);
                })
                .DisposeWith(disposables);

                // This matches the first help subscription but uses argument 2 and its own title.
                this.WhenAnyObservable(v => v.ViewModel.ShowHelp2).Subscribe(_ =>
                {
                    this.ShowViewInNewWindow(
                    new ComplexTrapHelpView(2),
                    "Complex Trap 2 Elements",
                    null);
                })
                .DisposeWith(disposables);

                // The two IsDeterministic bindings map to opposite values, so only one of the
                // element inputs and the deterministic message is visible at a time.
                this.OneWayBind(
                    this.ViewModel,
                    vm => vm.IsDeterministic,
                    v => v.ComplexTrapElements.Visibility,
                    a => a ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(disposables);

                this.OneWayBind(
                    this.ViewModel,
                    vm => vm.IsDeterministic,
                    v => v.IsDeterministicMessage.Visibility,
                    a => a ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposables);
            });
        }
    }
}
