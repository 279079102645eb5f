/*
 * Displays a compact row with a name label and a coloured toggle, wired to a
 * SmallNameAndCheckboxViewModel when the view activates. IsSelected is bound two ways, so clicking
 * the toggle updates the view model and setting the property updates the toggle. Header rows hide
 * the toggle and bold the name.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZenmeTix.Extensions;
using ReactiveUI;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Charts
{
    public class SmallNameAndCheckboxViewBase : ReactiveUserControl<SmallNameAndCheckboxViewModel> { }
    public partial class SmallNameAndCheckboxView : SmallNameAndCheckboxViewBase
    {
        public SmallNameAndCheckboxView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);
                // The colour is read once at activation rather than bound, so a later ColorHex
                // change shows only after the next activation. BrushConverter parses strings such
                // as "#BBBBBB".
                IsSelectedToggle.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(ViewModel.ColorHex);
                this.OneWayBind(ViewModel, vm => vm.Name, v => v.Name.Text).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.IsSelected, v => v.IsSelectedToggle.IsChecked).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.IsHeader, v => v.IsSelectedToggle.Visibility, g => g ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.IsHeader, v => v.Name.FontWeight, g => g ? FontWeights.Bold : FontWeights.Regular).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.IsHeader, v => v.Name.Margin.Left, g => g ? -25 : 0).DisposeWith(disposables);
            });
        }
    }
}
