/*
 * Edits the prospect unit settings held in the running application's custom configuration.
 * UnitsViewModel reads that configuration, creating an empty prospect config if none exists, and
 * exposes its ProspectUnits. On activation the view assigns a new view model and wires each group
 * of radio buttons to one enum property of ProspectUnits. It also binds the gas conversion factor
 * text box and shows the two lock flags as one-way toggle states.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ReactiveUI;
using System.Reactive.Disposables;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Units
{
    public partial class UnitsView : UnitsViewBase
    {
        public UnitsView()
        {
            InitializeComponent();

            // The DataContext binding is set up before ViewModel is assigned, so the assignment
            // just below flows into DataContext through it.
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Prospect Units Resource.
                ViewModel = new UnitsViewModel();

                // Each group registers one radio button per enum value. Bind then gets an
                // observable of the current model value and a callback that writes the user's
                // choice back to ProspectUnits.
                var liquidUnits = new RadioButtonHelper<ProspectUnitsTypes.ResourceUnits>();
                liquidUnits.Register(MBO_Option, ProspectUnitsTypes.ResourceUnits.MBO);
                liquidUnits.Register(MMBO_Option, ProspectUnitsTypes.ResourceUnits.MMBO);
                liquidUnits.Register(MCuM_Option, ProspectUnitsTypes.ResourceUnits.MCubicMetres);
                liquidUnits.Register(MMCuM_Option, ProspectUnitsTypes.ResourceUnits.MMCubicMetres);
                liquidUnits.Bind(this.WhenAnyValue(x => x.ViewModel.ProspectUnits.LiquidUnit),
                    x => { ViewModel.ProspectUnits.LiquidUnit = x; });


                // Liquid and gas both use ResourceUnits, so MCubicMetres and MMCubicMetres have a
                // button in each group. Each group reads and writes only its own property,
                // LiquidUnit or GasUnit.
                var gasUnits = new RadioButtonHelper<ProspectUnitsTypes.ResourceUnits>();
                gasUnits.Register(MMCF_Option, ProspectUnitsTypes.ResourceUnits.MMCubicF);
                gasUnits.Register(BCF_Option, ProspectUnitsTypes.ResourceUnits.BCubicF);
                gasUnits.Register(MCuM_Gas_Option, ProspectUnitsTypes.ResourceUnits.MCubicMetres);
                gasUnits.Register(MMCuM_Gas_Option, ProspectUnitsTypes.ResourceUnits.MMCubicMetres);
                gasUnits.Register(BCuM_Gas_Option, ProspectUnitsTypes.ResourceUnits.BCubicMetres);
                gasUnits.Bind(this.WhenAnyValue(x => x.ViewModel.ProspectUnits.GasUnit),
                    x => { ViewModel.ProspectUnits.GasUnit = x; });


                var equivalentResource = new RadioButtonHelper<ProspectUnitsTypes.EquivalentResource>();
                equivalentResource.Register(Equiv_Oil_Option, ProspectUnitsTypes.EquivalentResource.Oil);
                equivalentResource.Register(Equiv_Gas_Option, ProspectUnitsTypes.EquivalentResource.Gas);
                equivalentResource.Bind(this.WhenAnyValue(x => x.ViewModel.ProspectUnits.EquivalentResource),
                    x => { ViewModel.ProspectUnits.EquivalentResource = x; });


                // Ties DefaultGasConversionFactor to the GasConversion text box through the
                // BindTextInput helper.
                this.BindTextInput(ViewModel,
                    vm => vm.ProspectUnits.DefaultGasConversionFactor,
                    v => v.GasConversion.Text)
                    .DisposeWith(disposables);

                // Depth and thickness
                var depthUnits = new RadioButtonHelper<ProspectUnitsTypes.DepthAndThicknessUnits>();
                // The WhenAnyValue path runs through ViewModel.ProspectUnits, so the buttons
                // update when either the view model or its ProspectUnits object is replaced.
                depthUnits.Register(FeetOption, ProspectUnitsTypes.DepthAndThicknessUnits.Feet);
                depthUnits.Register(MetersOption, ProspectUnitsTypes.DepthAndThicknessUnits.Metres);
                depthUnits.Bind(this.WhenAnyValue(x => x.ViewModel.ProspectUnits.DepthAndThicknessUnits),
                        x => { ViewModel.ProspectUnits.DepthAndThicknessUnits = x; })
                    .DisposeWith(disposables);

                // Area
                var areaUnits = new RadioButtonHelper<ProspectUnitsTypes.AreaUnits>();
                areaUnits.Register(AcresOption, ProspectUnitsTypes.AreaUnits.Acres);
                areaUnits.Register(HectaresOption, ProspectUnitsTypes.AreaUnits.Hectares);
                areaUnits.Register(SquareKMOption, ProspectUnitsTypes.AreaUnits.SquareKm);
                areaUnits.Bind(this.WhenAnyValue(x => x.ViewModel.ProspectUnits.AreaUnits),
                        x => { ViewModel.ProspectUnits.AreaUnits = x; })
                    .DisposeWith(disposables);

                // Rock Volume
                var rockVolumeUnits = new RadioButtonHelper<ProspectUnitsTypes.RockVolumeUnits>();
                rockVolumeUnits.Register(AcreFeet, ProspectUnitsTypes.RockVolumeUnits.AcreFeet);
                rockVolumeUnits.Register(ThousandsOfAcreFeetOption, ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet);
                rockVolumeUnits.Register(ThousandsOfCubicMetresOption, ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres);
                rockVolumeUnits.Register(MillionsOfCubicMetresOption, ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres);
                rockVolumeUnits.Register(BillionsOfCubicMetresOption, ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres);
                rockVolumeUnits.Bind(this.WhenAnyValue(x => x.ViewModel.ProspectUnits.RockVolumeUnits),
                        x => { ViewModel.ProspectUnits.RockVolumeUnits = x; })
                    .DisposeWith(disposables);

                // Fluid Yield
                var yieldUnits = new RadioButtonHelper<ProspectUnitsTypes.YieldUnits>();
                yieldUnits.Register(YieldAcreFeetOption, ProspectUnitsTypes.YieldUnits.BblMCF_AcreFeet);
                yieldUnits.Register(YieldMetresOption, ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare);
                yieldUnits.Register(YieldKiloMetresOption, ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared);
                yieldUnits.Bind(this.WhenAnyValue(x => x.ViewModel.ProspectUnits.YieldUnits),
                        x => { ViewModel.ProspectUnits.YieldUnits = x; })
                    .DisposeWith(disposables);

                // Gas:Oil Conversion Locking
                (this.OneWayBind(ViewModel,
                    vm => vm.ProspectUnits.IsGasConversionFactorLocked,
                    v => v.IsGasOilConvLockedButton.IsChecked))
                    .DisposeWith(disposables);

                // Prospect Units Locking
                (this.OneWayBind(ViewModel,
                    vm => vm.ProspectUnits.IsProspectUnitsLocked,
                    v => v.IsProspectUnitsLockedButton.IsChecked))
                    .DisposeWith(disposables);

            });
        }
    }

    /// <summary>
    /// Holds the prospect units being edited, taken from the current application's CustomConfig
    /// when the view model is constructed.
    /// </summary>
    public class UnitsViewModel : ReactiveObject
    {
        private ProspectUnitsModel _ProspectUnits;

        public UnitsViewModel()
        {
            // Config is read once here, so replacing the app's CustomConfig afterwards does not
            // update this reference.
            Config = UIHelpers.CurrentApp().CustomConfig;

            // A missing prospect config is replaced with a new one so that ProspectUnits below can
            // be read from it. This also stores the new object in the app's config.
            if (Config.CustomProspectConfig == null)
            {
                Config.CustomProspectConfig = new Models.ProspectConfig();
            }

            ProspectUnits = Config.CustomProspectConfig.ProspectUnits;
        }

        public ProspectUnitsModel ProspectUnits
        {
            get => _ProspectUnits;
            // RaiseAndSetIfChanged raises PropertyChanged only when the value differs. That
            // notification lets the view's ViewModel.ProspectUnits chains emit again after a
            // replacement.
            set => this.RaiseAndSetIfChanged(ref _ProspectUnits, value);
        }

        /// <summary>
        /// Assigning another AppConfig does not refresh ProspectUnits, which keeps the units read
        /// from the earlier config.
        /// </summary>
        public AppConfig Config { get; set; }

    }
}
