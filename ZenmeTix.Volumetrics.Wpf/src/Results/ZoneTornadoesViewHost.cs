/*
 * Hosts one zone's set of tornado charts, giving each chart its matching child view model from the
 * zone view model and showing the zone's name and color. All bindings are built inside the
 * WhenActivated block and released when the view deactivates. On activation the view also picks
 * which charts to collapse, based on whether the zone's products include CO2 and whether any
 * active zone of the active prospect uses CO2 enhanced oil recovery. A refresh button handler asks
 * charts to redraw by bumping a counter on their view models.
 */
using System.Linq;
using System.Reactive.Disposables;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public partial class ZoneTornadoesViewHost : ZoneTornadoesViewHostBase
    {
        #region Constructors
        public ZoneTornadoesViewHost() : base()
        {
            //required by WPF to build .g.i.cs
            InitializeComponent();
            // The block reruns on each activation, so bindings and chart visibility are rebuilt
            // every time the view is shown again. DisposeWith ties each binding to this
            // activation, so none outlive it. The CO2 checks below read ViewModel.Zone directly
            // rather than through a binding, so ViewModel and its Zone must already be set when
            // the view activates.
            this.WhenActivated(context => {
                this.OneWayBind(ViewModel, vm => vm.Zone.Name, v => v.ZoneName.Text)
                    .DisposeWith(context);
                // Setting DataContext to the view model lets bindings declared in XAML resolve
                // against the same object these code bindings use.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext)
                    .DisposeWith(context);
                // The view model exposes a color, but Foreground needs a brush, so the shared
                // converter instance turns one into the other.
                this.OneWayBind(ViewModel, vm => vm.ZoneNameTextColor, v => v.ZoneName.Foreground, ColorToBrushConverter.Instance)
                    .DisposeWith(context);
                // The small swatch and the whole panel both take the zone color, bound straight
                // from the hex value with no converter given.
                this.OneWayBind(ViewModel, vm => vm.Zone.ColorHex, v => v.ZoneColor.Background)
                    .DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.Zone.ColorHex, v => v.ZonePanel.Background)
                    .DisposeWith(context);

                //This is to successfully update the view on opacity change. 
                this.OneWayBind(ViewModel, vm => vm.OilInPlacevm.IsActive, v => v.OilInPlaceTornado.Opacity,
                    a => a ? 1 : 0.3).DisposeWith(context);
                // The remaining charts follow the same rule: an active chart view model shows at
                // opacity 1 and an inactive one dims to 0.3. EUR and NRV get no opacity binding
                // here.
                this.OneWayBind(ViewModel, vm => vm.GasInPlacevm.IsActive, v => v.GasInPlaceTornado.Opacity,
                    a => a ? 1 : 0.3).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.OilYieldvm.IsActive, v => v.OilYieldTornado.Opacity,
                    a => a ? 1 : 0.3).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.GasYieldvm.IsActive, v => v.GasYieldTornado.Opacity,
                    a => a ? 1 : 0.3).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.CO2Massvm.IsActive, v => v.CO2MassTornado.Opacity,
                    a => a ? 1 : 0.3).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.CO2StorageYieldvm.IsActive, v => v.CO2StorageYieldTornado.Opacity,
                    a => a ? 1 : 0.3).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.CO2StorageEfficiencyvm.IsActive, v => v.CO2StorageEfficiencyTornado.Opacity,
                    a => a ? 1 : 0.3).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.CO2TrappedInPoresvm.IsActive, v => v.CO2TrappedInPoresTornado.Opacity,
                    a => a ? 1 : 0.3).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.CO2DissolvedInOilvm.IsActive, v => v.CO2DissolvedInOilTornado.Opacity,
                    a => a ? 1 : 0.3).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.CO2DissolvedInBrinevm.IsActive, v => v.CO2DissolvedInBrineTornado.Opacity,
                    a => a ? 1 : 0.3).DisposeWith(context);

                // Each chart control is itself a view with a ViewModel property, so it receives
                // its child view model through a one-way binding.
                this.OneWayBind(ViewModel, vm => vm.EURvm, v => v.EURTornado.ViewModel).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.OilInPlacevm, v => v.OilInPlaceTornado.ViewModel).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.GasInPlacevm, v => v.GasInPlaceTornado.ViewModel).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.NRVvm, v => v.NRVTornado.ViewModel).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.OilYieldvm, v => v.OilYieldTornado.ViewModel).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.GasYieldvm, v => v.GasYieldTornado.ViewModel).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.CO2Massvm, v => v.CO2MassTornado.ViewModel).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.CO2StorageYieldvm, v => v.CO2StorageYieldTornado.ViewModel).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.CO2StorageEfficiencyvm, v => v.CO2StorageEfficiencyTornado.ViewModel).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.CO2TrappedInPoresvm, v => v.CO2TrappedInPoresTornado.ViewModel).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.CO2DissolvedInOilvm, v => v.CO2DissolvedInOilTornado.ViewModel).DisposeWith(context);
                this.OneWayBind(ViewModel, vm => vm.CO2DissolvedInBrinevm, v => v.CO2DissolvedInBrineTornado.ViewModel).DisposeWith(context);

                //co2
                var isCO2 = this.ViewModel.Zone.ProductIdentification.Products.HasCO2();
                // Checks every active zone of the active prospect, not just this one. If any of
                // them uses CO2 enhanced oil recovery, the oil yield chart stays visible here too.
                var CO2Storage = Lookup.ActiveProspect().Data.Zones.Where(x => x.IsActive).Any(x => x.Yield.CO2Yield.CO2_Method == Models.Options.ProductTypes.CO2InjectionStorageMethod.CO2EnhancedOilRecovery);
                // A CO2 zone keeps NRV and the CO2 charts visible. Volume and yield charts are
                // collapsed, except oil yield when CO2-EOR is in use anywhere. Visibility is set
                // once on activation and does not follow later changes to products or methods.
                if (isCO2)
                {
                    // For example, a CO2 zone in a prospect where no active zone uses CO2-EOR
                    // collapses EUR, oil in place, gas in place, oil yield and gas yield. That
                    // leaves NRV and the six CO2 charts. Visibility is only ever set to Collapsed
                    // in this view, so a chart hidden on an earlier activation stays hidden.
                    this.EURTornado.Visibility = System.Windows.Visibility.Collapsed;
                    this.OilInPlaceTornado.Visibility = System.Windows.Visibility.Collapsed;
                    this.GasInPlaceTornado.Visibility = System.Windows.Visibility.Collapsed;
                    if (!CO2Storage)
                    {
                        this.OilYieldTornado.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    this.GasYieldTornado.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // A zone without CO2 hides all six CO2 charts and keeps EUR, NRV and the
                    // volume and yield charts.
                    this.CO2MassTornado.Visibility = System.Windows.Visibility.Collapsed;
                    this.CO2StorageYieldTornado.Visibility = System.Windows.Visibility.Collapsed;
                    this.CO2StorageEfficiencyTornado.Visibility = System.Windows.Visibility.Collapsed;
                    this.CO2TrappedInPoresTornado.Visibility = System.Windows.Visibility.Collapsed;
                    this.CO2DissolvedInOilTornado.Visibility = System.Windows.Visibility.Collapsed;
                    this.CO2DissolvedInBrineTornado.Visibility = System.Windows.Visibility.Collapsed;
                }

            });
        }
        #endregion
        /// <summary>
        /// Forces a redraw by changing ShouldUpdateView on ten chart view models: EUR, NRV, oil
        /// yield, gas yield and the six CO2 charts. The oil and gas in-place view models are not
        /// touched here.
        /// </summary>
        private void refresh_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Incrementing rather than setting a fixed value makes every click produce a new
            // value, so each click registers as a change even when clicked repeatedly.
            ViewModel.EURvm.ShouldUpdateView += 1;
            ViewModel.NRVvm.ShouldUpdateView += 1;
            ViewModel.OilYieldvm.ShouldUpdateView += 1;
            ViewModel.GasYieldvm.ShouldUpdateView += 1;
            ViewModel.CO2Massvm.ShouldUpdateView += 1;
            ViewModel.CO2StorageYieldvm.ShouldUpdateView += 1;
            ViewModel.CO2StorageEfficiencyvm.ShouldUpdateView += 1;
            ViewModel.CO2TrappedInPoresvm.ShouldUpdateView += 1;
            ViewModel.CO2DissolvedInOilvm.ShouldUpdateView += 1;
            ViewModel.CO2DissolvedInBrinevm.ShouldUpdateView += 1;
        }
    }
}
