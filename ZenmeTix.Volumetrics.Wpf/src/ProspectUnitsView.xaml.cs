/*
 * Lets the user pick the measurement units a prospect uses: liquid and gas resource, equivalent
 * resource, depth and thickness, area, rock volume, yield, CO2 mass and CO2 density. Each time the
 * control is activated it makes a fresh view model and mirrors it into DataContext. Whenever a
 * prospect arrives, it enables only the radio buttons that the prospect's allowed-units config
 * permits, and it forces a locked equivalent resource. Each radio group is tied to one unit
 * property through a RadioButtonHelper, which maps buttons to enum values and reads and writes
 * that property. CO2 panels follow view model flags.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;

using ReactiveUI;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using static ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class ProspectUnitsView : ProspectUnitsViewBase
    {
        /// <summary>
        /// All wiring happens inside WhenActivated, so nothing is bound until the control is first
        /// shown.
        /// </summary>
        public ProspectUnitsView()
        {
            // Must run first: it creates the named controls, such as MBO_Option, that the
            // activation block reads and registers.
            this.InitializeComponent();

            // Runs on every activation. Subscriptions added to disposables are torn down on
            // deactivation, so the next activation starts over with a new view model.
            this.WhenActivated(disposables =>
            {
                // Set up before the assignment below so that the new view model is pushed into
                // DataContext at once and the XAML bindings resolve against it.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                // Replaces any view model assigned before activation. Every activation therefore
                // begins with a new ProspectUnitsViewModel and no prospect until one is set on it.
                this.ViewModel = new ProspectUnitsViewModel();

                // WhereNotNull skips a null Prospect, so the handler runs only once a prospect
                // exists, and again each time Prospect is replaced.
                this.ViewModel.WhenAnyValue(x => x.Prospect)
                              .WhereNotNull()
                              .Subscribe(_ =>
                              {
                                  // A prospect with no AllowedUnits gets a default
                                  // AllowedUnitsModel written into its config. The reads below
                                  // then cannot fail, and later readers of the config see the same
                                  // object.
                                  if (this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits == null)
                                      this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits = new AllowedUnitsModel();

                                  // Only IsEnabled changes here. The currently selected unit is
                                  // left alone, so a config that already holds a disallowed unit
                                  // keeps it.
                                  this.MBO_Option.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MBO;
                                  this.MMBO_Option.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MMBO;
                                  this.MCuM_Option.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MCubicMetres;
                                  this.MMCuM_Option.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MMCubicMetres;
                                  this.MMCF_Option.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MMCubicF;
                                  this.BCF_Option.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_BCubicF;
                                  this.MCuM_Gas_Option.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_Gas_MCubicMetres;
                                  this.MMCuM_Gas_Option.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_Gas_MMCubicMetres;
                                  this.BCuM_Gas_Option.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_BCubicMetres;
                                  this.FeetOption.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_Feet;
                                  this.MetersOption.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_Metres;
                                  this.AcresOption.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_Acres;
                                  this.HectaresOption.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_Hectares;
                                  this.SquareKMOption.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_SquareKM;
                                  this.AcreFeet.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_AcreFeet;
                                  this.ThousandsOfAcreFeetOption.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_ThousandsOfAcreFeet;
                                  this.ThousandsOfCubicMetresOption.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_ThousandsOfCubicMetres;
                                  this.MillionsOfCubicMetresOption.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MillionsOfCubicMetres;
                                  this.BillionsOfCubicMetresOption.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_BillionsOfCubicMetres;
                                  this.YieldAcreFeetOption.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_BblMCF_AcreFeet;
                                  this.YieldMetresOption.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MetresCubed_Hectare;
                                  this.YieldKiloMetresOption.IsEnabled = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsAllowed_MetresCubed_KilometreSquared;

                                  // Reset to enabled first so that loading an unlocked prospect
                                  // after a locked one makes the equivalent-resource choice
                                  // available again.
                                  this.EquivalentUnitsPanel.IsEnabled = true;
                                  // Only an explicit true locks the choice; any other value leaves
                                  // the panel usable.
                                  if (this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.IsLocked_EquivalentResource ==true)
                                  {
                                      // This overwrites whatever equivalent resource the config
                                      // held. The Equiv radio group bound below observes this
                                      // property, so its checked button follows, while the
                                      // disabled panel stops the user from changing it.
                                      this.ViewModel.Prospect.Config.ProspectUnits.EquivalentResource = this.ViewModel.Prospect.Config.ProspectUnits.AllowedUnits.LockedEquivalentResource;
                                      this.EquivalentUnitsPanel.IsEnabled = false;
                                  }
                              }).DisposeWith(disposables);

                // Each helper pairs buttons with enum values through Register, then Bind gives it
                // an observable of the current value and a setter that is called when the user
                // checks a button.
                ZenmeTix.Wpf.RadioButtonHelper<ResourceUnits> radioButtons = new ZenmeTix.Wpf.RadioButtonHelper<ResourceUnits>();

                radioButtons.Register(this.MBO_Option, ResourceUnits.MBO);
                radioButtons.Register(this.MMBO_Option, ResourceUnits.MMBO);
                radioButtons.Register(this.MCuM_Option, ResourceUnits.MCubicMetres);
                radioButtons.Register(this.MMCuM_Option, ResourceUnits.MMCubicMetres);
                // WhenAnyValue over the whole ViewModel.Prospect.Config path fires again when any
                // link in the path changes. The setter dereferences ViewModel.Prospect.Config, so
                // it expects a prospect to be loaded when a liquid button is checked.
                radioButtons.Bind(this.WhenAnyValue(x => x.ViewModel.Prospect.Config.ProspectUnits.LiquidUnit), x => this.ViewModel.Prospect.Config.ProspectUnits.LiquidUnit = x);

                ZenmeTix.Wpf.RadioButtonHelper<ResourceUnits> radioButtons2 = new ZenmeTix.Wpf.RadioButtonHelper<ResourceUnits>();

                radioButtons2.Register(this.MMCF_Option, ResourceUnits.MMCubicF);
                radioButtons2.Register(this.BCF_Option, ResourceUnits.BCubicF);
                // MCubicMetres and MMCubicMetres are registered in both the liquid and gas groups.
                // Separate helpers keep the two selections independent, so the same enum value can
                // be chosen for liquid and for gas.
                radioButtons2.Register(this.MCuM_Gas_Option, ResourceUnits.MCubicMetres);
                radioButtons2.Register(this.MMCuM_Gas_Option, ResourceUnits.MMCubicMetres);
                radioButtons2.Register(this.BCuM_Gas_Option, ResourceUnits.BCubicMetres);
                radioButtons2.Bind(this.WhenAnyValue(x => x.ViewModel.Prospect.Config.ProspectUnits.GasUnit), x => this.ViewModel.Prospect.Config.ProspectUnits.GasUnit = x);

                // This group sits inside EquivalentUnitsPanel, the panel disabled when the
                // allowed-units config locks the equivalent resource.
                ZenmeTix.Wpf.RadioButtonHelper<EquivalentResource> radioButtons3 = new ZenmeTix.Wpf.RadioButtonHelper<EquivalentResource>();

                radioButtons3.Register(this.Equiv_Oil_Option, EquivalentResource.Oil);
                radioButtons3.Register(this.Equiv_Gas_Option, EquivalentResource.Gas);
                radioButtons3.Bind(this.WhenAnyValue(x => x.ViewModel.Prospect.Config.ProspectUnits.EquivalentResource), x => this.ViewModel.Prospect.Config.ProspectUnits.EquivalentResource = x);

                // Depth and thickness share one unit setting: feet or metres.
                ZenmeTix.Wpf.RadioButtonHelper<DepthAndThicknessUnits> radioButtons4 = new ZenmeTix.Wpf.RadioButtonHelper<DepthAndThicknessUnits>();

                radioButtons4.Register(this.FeetOption, DepthAndThicknessUnits.Feet);
                radioButtons4.Register(this.MetersOption, DepthAndThicknessUnits.Metres);
                radioButtons4.Bind(this.WhenAnyValue(x => x.ViewModel.Prospect.Config.ProspectUnits.DepthAndThicknessUnits), x => this.ViewModel.Prospect.Config.ProspectUnits.DepthAndThicknessUnits = x).DisposeWith(disposables);
          
                // Area offers three choices. Each choice is also gated by its own IsAllowed flag
                // in the prospect handler above.
                ZenmeTix.Wpf.RadioButtonHelper<AreaUnits> radioButtons5 = new ZenmeTix.Wpf.RadioButtonHelper<AreaUnits>();

                radioButtons5.Register(this.AcresOption, AreaUnits.Acres);
                radioButtons5.Register(this.HectaresOption, AreaUnits.Hectares);
                radioButtons5.Register(this.SquareKMOption, AreaUnits.SquareKm);
                radioButtons5.Bind(this.WhenAnyValue(x => x.ViewModel.Prospect.Config.ProspectUnits.AreaUnits), x => this.ViewModel.Prospect.Config.ProspectUnits.AreaUnits = x).DisposeWith(disposables);
          
                // Rock volume choices mix imperial acre-feet scales with metric cubic-metre scales
                // in one group, so choosing any one of them unchecks the rest.
                ZenmeTix.Wpf.RadioButtonHelper<RockVolumeUnits> radioButtons6 = new ZenmeTix.Wpf.RadioButtonHelper<RockVolumeUnits>();

                radioButtons6.Register(this.AcreFeet, RockVolumeUnits.AcreFeet);
                radioButtons6.Register(this.ThousandsOfAcreFeetOption, RockVolumeUnits.ThousandsOfAcreFeet);
                radioButtons6.Register(this.ThousandsOfCubicMetresOption, RockVolumeUnits.ThousandsOfCubicMetres);
                radioButtons6.Register(this.MillionsOfCubicMetresOption, RockVolumeUnits.MillionsOfCubicMetres);
                radioButtons6.Register(this.BillionsOfCubicMetresOption, RockVolumeUnits.BillionsOfCubicMetres);
                radioButtons6.Bind(this.WhenAnyValue(x => x.ViewModel.Prospect.Config.ProspectUnits.RockVolumeUnits), x => this.ViewModel.Prospect.Config.ProspectUnits.RockVolumeUnits = x).DisposeWith(disposables);
                
                // Yield units pair a volume with an area, matching the area families above:
                // acre-feet, hectare and square kilometre.
                ZenmeTix.Wpf.RadioButtonHelper<YieldUnits> radioButtons7 = new ZenmeTix.Wpf.RadioButtonHelper<YieldUnits>();

                radioButtons7.Register(this.YieldAcreFeetOption, YieldUnits.BblMCF_AcreFeet);
                radioButtons7.Register(this.YieldMetresOption, YieldUnits.MetresCubed_Hectare);
                radioButtons7.Register(this.YieldKiloMetresOption, YieldUnits.MetresCubed_KilometreSquared);
                radioButtons7.Bind(this.WhenAnyValue(x => x.ViewModel.Prospect.Config.ProspectUnits.YieldUnits), x => this.ViewModel.Prospect.Config.ProspectUnits.YieldUnits = x).DisposeWith(disposables);
          
                // The CO2 mass and density groups have no IsAllowed gating in the prospect
                // handler. They are controlled only by the panel bindings at the end of this
                // block.
                ZenmeTix.Wpf.RadioButtonHelper<CO2Units> radioButtons8 = new ZenmeTix.Wpf.RadioButtonHelper<CO2Units>();

                // CO2 mass runs from gigaton down to ton, each mapped to its own CO2Units value.
                radioButtons8.Register(this.Gt_Option, CO2Units.Gigaton);
                radioButtons8.Register(this.Mt_Option, CO2Units.Megaton);
                radioButtons8.Register(this.Kt_Option, CO2Units.kiloton);
                radioButtons8.Register(this.t_Option, CO2Units.ton);
                radioButtons8.Bind(this.WhenAnyValue(x => x.ViewModel.Prospect.Config.ProspectUnits.CO2Units), x => this.ViewModel.Prospect.Config.ProspectUnits.CO2Units = x).DisposeWith(disposables);

                // CO2 density can be set in kg per cubic metre or g per cubic centimetre.
                ZenmeTix.Wpf.RadioButtonHelper<CO2DensityUnits> radioButtons9 = new ZenmeTix.Wpf.RadioButtonHelper<CO2DensityUnits>();

                radioButtons9.Register(this.kg_mCubed_Option, CO2DensityUnits.kg_m_cubed);
                radioButtons9.Register(this.g_cmCubed_Option, CO2DensityUnits.g_cm_cubed);
                radioButtons9.Bind(this.WhenAnyValue(x => x.ViewModel.Prospect.Config.ProspectUnits.CO2DensityUnits), x => this.ViewModel.Prospect.Config.ProspectUnits.CO2DensityUnits = x).DisposeWith(disposables);

                // Collapsed rather than Hidden, so the CO2 panel takes no layout space when
                // sequestration is not allowed.
                this.OneWayBind(this.ViewModel, vm => vm.AllowCO2Sequestration, v => v.CO2StorageUnitsPanel.Visibility, a => a ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed).DisposeWith(disposables);
                // Visibility and enabled state come from different flags. The panel can therefore
                // be visible but greyed out when the prospect's config has CO2 switched off.
                this.OneWayBind(this.ViewModel, vm => vm.Prospect.Config.IsCO2Enabled, v => v.CO2StorageUnitsPanel.IsEnabled).DisposeWith(disposables);
                // The mass conversion view follows the same IsCO2Enabled flag as the storage units
                // panel, so the two are enabled and disabled together.
                this.OneWayBind(this.ViewModel, vm => vm.Prospect.Config.IsCO2Enabled, v => v.CO2MassConvView.IsEnabled).DisposeWith(disposables);

            });
        }
    }

    public abstract partial class ProspectUnitsViewBase : ReactiveUserControl<ProspectUnitsViewModel> { }
}
