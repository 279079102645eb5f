/*
 * Shows one card per item of the view model's TextInputVMs list, with both bindings held only
 * while the view is activated.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs;

/// <summary>
///     Interaction logic for TextInputsHost.xaml
/// </summary>
public partial class TextInputsHost : TextInputsHostBase
{
    public TextInputsHost()
    {
        InitializeComponent();

        ViewForMixins.WhenActivated(this, disposables =>
        {
            // Keeps DataContext equal to ViewModel, also when ViewModel is replaced after
            // activation.
            this.WhenAnyValue( v=>v.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.TextInputVMs, v => v.TextInputCards.ItemsSource)
                .DisposeWith(disposables);
        });
    }
}
