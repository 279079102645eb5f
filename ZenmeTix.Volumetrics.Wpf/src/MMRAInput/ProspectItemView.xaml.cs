/*
 * Code-behind for a reactive WPF control that shows one imported prospect's file name, prospect
 * name, country and business unit. The bindings are created when the control activates and are
 * disposed when it deactivates.
 */
using Humanizer;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    /// <summary>
    /// The non-generic subclass lets the XAML root name a concrete base type, because XAML cannot
    /// name the generic ReactiveUserControl directly.
    /// </summary>
    public class ProspectItemViewBase : ReactiveUserControl<ProspectItemViewModel> { }

    public partial class ProspectItemView : ProspectItemViewBase
    {
        public ProspectItemView()
        {
            InitializeComponent();

            this.WhenActivated(
                disposables =>
                {
                    // Mirroring ViewModel into DataContext lets bindings declared in the XAML
                    // resolve against the same view model.
                    this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                    this.OneWayBind(ViewModel, vm => vm.FileName, v => v.FileName.Text).DisposeWith(disposables);
                    this.OneWayBind(ViewModel, vm => vm.Prospect.Data.Metadata.Name, v => v.ProspectName.Text).DisposeWith(disposables);
                    this.OneWayBind(ViewModel, vm => vm.Prospect.Data.ProspectTextInputs.Country, v => v.ProspectCountry.Text).DisposeWith(disposables);
                    this.OneWayBind(ViewModel, vm => vm.Prospect.Data.ProspectTextInputs.BusinessUnit, v => v.BusinessUnit.Text).DisposeWith(disposables);

                }
            );
        }
    }
}
