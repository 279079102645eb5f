/*
 * Edits the gas conversion factor and its lock flag directly on the application's custom
 * configuration. Each activation builds a fresh view model and exposes it as DataContext. A text
 * box and a toggle are then two-way bound to properties under
 * Config.CustomProspectConfig.ProspectUnits, which the view model makes reachable by creating an
 * empty ProspectConfig when none exists.
 */
using ZenmeTix.Wpf.Controls;
using System.Reactive.Disposables;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.ConversionFactors
{
    public class ConversionFactorsViewBase : ReactiveUI.ReactiveUserControl<ConversionFactorsViewModel> { }
    public class ConversionFactorsViewModel : ReactiveObject
    {
        // this viewmodel wraps the AppConfig object for the view
        public ConversionFactorsViewModel()
        {
            Config = UIHelpers.CurrentApp().CustomConfig;
            // Without this default, the binding paths below would start from a null
            // CustomProspectConfig.
            if (Config.CustomProspectConfig == null) Config.CustomProspectConfig = new ProspectConfig();
        }

        public AppConfig Config { get; set; }
    }

    public partial class ConversionFactorsView : ConversionFactorsViewBase
    { 

        public ConversionFactorsView() : base()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                ViewModel = new ConversionFactorsViewModel();

                // Mirrors ViewModel into DataContext so bindings declared in XAML resolve against
                // the same instance the code-behind bindings use.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                this.BindTextInput(ViewModel, 
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.DefaultGasConversionFactor,
                    v => v.GasConversion.Text)
                    .DisposeWith(disposables);

                //Checked      
                this.Bind(ViewModel,
                    vm => vm.Config.CustomProspectConfig.ProspectUnits.IsGasConversionFactorLocked,
                    v => v.IsGasOilConvLockedButton.IsChecked)
                    .DisposeWith(disposables);
            });
        }
    }
}
