/*
 * Sets up the net rock volume page: once the view activates, it turns off an "AvD" correlation
 * family for the zone and binds the net rock volume and oil proportion inputs to the view model.
 * It then keeps the unit labels, the current NRV text and the complex-trap panel in step with the
 * model. Whenever a sample changes and no Monte Carlo run is active, it recalculates the rock
 * volume and refreshes the oil-proportion percentiles. SetOilProp runs first and again when the
 * zone's products change, so the oil proportion is fixed for single-product zones. Subscriptions
 * registered with DisposeWith end when the view deactivates.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Linq;
using ZenmeTix.Extensions;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using CorrelationService = ZenmeTix.Wpf.CorrelationService;
using ZenmeTix.Volumetrics.Modernizer;
using System.Windows.Markup;
using System.Reactive;
using ZenmeTix.Volumetrics.Models.Options;
using Correlation = ZenmeTix.MonteCarlo.Correlation;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV
{
    /// <summary>
    /// Interaction logic for DirectNRVView.xaml
    /// </summary>
    public partial class DirectNRVView : DirectNRVViewBase
    {
        public DirectNRVView()
        {
            InitializeComponent(); this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
            
                // Takes the first prospect correlation that has a parameter whose data path
                // contains this zone's Guid and a parameter whose code name contains "AvD". The
                // result is null if there is no match or the match is not a Correlation.
                var correlation = ((IMonteCarloPortfolio)ViewModel.Zone.Prospect).Correlations
                    .Where(y => y.Parameters.Any(dp => dp.DataPath.Contains(ViewModel.Zone.Guid.ToString())))
                    .Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("AvD"))).FirstOrDefault() as Correlation;

                if (correlation != null)
                {
                    // Fills the DataPathPattern of the first definition's primary parameter with
                    // the zone Guid to get the family prefix; First throws if the correlation has
                    // no definitions.
                    var CorrelationFamilyPrefix = String.Format(
                    ParameterService.Current.TryGetInfo(correlation.Definitions.First().Primary).Item2.DataPathPattern, ViewModel.Zone.Guid.ToString());

                    ZenmeTix.Wpf.CorrelationService.Current.DeactivateFamily(CorrelationFamilyPrefix); 
                }
               // Emits the configured distribution view type once; both probabilistic bindings
               // take it.
               var distributionViewType = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);

                // Runs before the bindings so that single-product zones already have their fixed
                // oil proportion and a hidden input.
                SetOilProp();

                // WhenAnyValue also emits the current values, so the unit labels are set right
                // away and again when any of the four unit settings changes.
                this.WhenAnyValue(x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.DepthAndThicknessUnits, x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.AreaUnits, x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.EquivalentResource, x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.RockVolumeUnits).Subscribe(_ => { SetUnits(); }).DisposeWith(disposables);

                // Moves to the dispatcher before writing CurrentNRV. "N0" gives a whole number
                // with group separators, e.g. 12345.6 shows as "12,346" in an English culture.
                this.WhenAnyValue(v => v.ViewModel.RockVolume.NetRockVolume).ObserveOnDispatcher().Subscribe(_ =>
                {
                    CurrentNRV.Text = ViewModel.RockVolume.NetRockVolume.ToString("N0");
                }).DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.Products).Subscribe(_ =>
                {
                    SetOilProp();
                }).DisposeWith(disposables);

                // Binds the NRV sample to its input under a data path built from the zone. The
                // validator rejects values below 1, and values are shown with two decimals.
                this.BindProbabilisticInput("RockVolume.NRV.NetRockVolume", ViewModel, vm => vm.RockVolume.NetRockVolumeSample, v => v.NetRockVolumeInput,
                  this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To(zone, "Volume", "NetRockVolume", nameof(NetRockVolumeModel.NetRockVolumeSample))),
                  ViewModel.DisableProbabalisticInputsUpdate, "N2", NumericConverter.Instance, NumericConverter.Instance,
                  distributionViewType,
                  validator: x => x.Initialize().IsGreaterThanOrEqualTo(1).Validate()).DisposeWith(disposables);
                // Sets the control's range to 0.01 and up, with no upper bound.
                NetRockVolumeInput.SetLimits(.01, Double.PositiveInfinity);

                // The oil proportion is held as a fraction from 0 to 1 and shown as a percentage
                // with "P1", e.g. 0.25 shows as 25.0 %.
                this.BindProbabilisticInput("RockVolume.NRV.OilProportionPercent", ViewModel, vm => vm.RockVolume.OilProportionPercentSample, v => v.OilProportionInput,
                this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To(zone, "Volume", "NetRockVolume", nameof(NetRockVolumeModel.OilProportionPercentSample))),
                ViewModel.DisableProbabalisticInputsUpdate, "P1", PercentageConverter.Instance, PercentageConverter.Instance,
                distributionViewType,
                validator: x => x.Initialize().IsGreaterThanOrEqualTo(0, "Must be ≥ 0%").IsLessThanOrEqualTo(1, "Must be ≤ 100%").Validate()).DisposeWith(disposables);
                OilProportionInput.SetLimits(0, 1);

                // Fires at activation and whenever either sample changes, but does nothing during
                // a Monte Carlo run.
                this.WhenAnyValue(x => x.ViewModel.RockVolume.NetRockVolumeSample, x => x.ViewModel.RockVolume.OilProportionPercentSample)
                .Subscribe(_ =>
                { 
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        // ComplexTrapVM may be null; then only Calculate runs. Otherwise the
                        // trap's P99/P10 are set before the volume is recalculated.
                        ViewModel.ComplexTrapVM?.SetP99P10();
                        ViewModel.RockVolume.Calculate();
                    } 
                }).DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.RockVolume.ComplexTrap.Option).Subscribe(_ =>
                {
                    // The panel is shown only for ComplexTrap1 and ComplexTrap2; every other
                    // option collapses it.
                    if (ViewModel.RockVolume.ComplexTrap.Option == RockVolumeOption.ComplexTrap1 ||
                    ViewModel.RockVolume.ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
                    {
                        ComplexTrapPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ComplexTrapPanel.Visibility = Visibility.Collapsed;
                    }
                }).DisposeWith(disposables);

               this.OneWayBind(ViewModel, vm => vm.ComplexTrapVM, v => v.ComplexTrapViewHost.ViewModel);

                // Sets the first percentiles from the current mapping, which may still be null
                // here.
                VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo?.Mapping);

                // Skip(2) drops the first two emissions of the success flag, so only later
                // validation changes react. DistributionUpdated runs even during a Monte Carlo
                // run; only the percentile refresh is skipped.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.ValidationResult, a => a.Success).Skip(2).Subscribe(_ =>
                {
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                    }
                    ViewModel.DistributionUpdated();
                }).DisposeWith(disposables);

                // Skip(1) drops the initial value, so only turning the oil mapping on or off
                // triggers the refresh.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled).Skip(1).Subscribe(_ =>
                {
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                    }
                    ViewModel.DistributionUpdated();
                }).DisposeWith(disposables);

                this.WhenAnyValue(x => x.NetRockVolumeInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled).Skip(1).Subscribe(_ =>
                {
                    ViewModel.DistributionUpdated();
                }).DisposeWith(disposables);

                // Reacts to the oil sample or the mapping object changing after activation; the
                // emitted value is ignored. The updated flag is set whether or not a run is
                // active.
                this.WhenAnyValue(x => x.ViewModel.RockVolume.OilProportionPercentSample, x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).Skip(1).Subscribe(_ =>
                {
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                    }
                    ViewModel.RockVolume.DistributionUpdated = true;
                }).DisposeWith(disposables);

                // Take(1) handles only the initial emission, which the Skip(1) subscription above
                // drops.
                this.WhenAnyValue(x => x.ViewModel.RockVolume.OilProportionPercentSample, x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).Take(1).Subscribe(_ =>
                {
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                    }
                }).DisposeWith(disposables);

                // Unlike the oil case, this sets the NRV updated flag only when no Monte Carlo run
                // is active.
                this.WhenAnyValue(x => x.ViewModel.RockVolume.NetRockVolumeSample, x => x.NetRockVolumeInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).Skip(1).Subscribe(_ =>
                {
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        ViewModel.RockVolume.DistributionUpdated = true;
                    }
                }).DisposeWith(disposables);
            });
        }

        /// <summary>
        /// The GRV and NRV labels both show the rock volume unit string. The input's unit text
        /// wraps it in parentheses, e.g. a unit string "m3" becomes "(m3)".
        /// </summary>
        private void SetUnits()
        {
            GRVUnit.Text = ViewModel.RockVolume.GlobalOptions.RockVolumeUnitsString;
            NRVUnit.Text = ViewModel.RockVolume.GlobalOptions.RockVolumeUnitsString;

            NetRockVolumeInput.UnitText = "(" + ViewModel.RockVolume.GlobalOptions.RockVolumeUnitsString + ")";
        }

        public void SetOilProp()
        {
            // Oil-only is tested on its own, and gas-only and CO2-only form a separate if/else
            // chain. A zone matching none of these checks keeps its current visibility.
            if (Products.IsPrimaryOilOnly(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                // 1 means 100% because the sample is a fraction.
                ViewModel.Zone.Volume.NetRockVolume.OilProportionPercentSample = 1;
                // Turns off the distribution mapping when one exists, so the fixed value is not
                // sampled.
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = "Primary product is oil. Oil Proportion set to 100%.";
            }
            if (Products.IsPrimaryGasOnly(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                ViewModel.Zone.Volume.NetRockVolume.OilProportionPercentSample = 0;
                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = "Primary product is gas. Oil Proportion set to 0%.";
            }
            else if (Products.IsCO2Only(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                ViewModel.Zone.Volume.NetRockVolume.OilProportionPercentSample = 0;
                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = "Primary product is CO₂. Oil Proportion set to 0%.";
            }
            // Only a primary oil-and-gas zone shows the input again and hides the message. The
            // deterministic checkbox and sample value set earlier are left unchanged.
            if (Products.IsPrimaryOilAndGas(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.Visibility = Visibility.Visible;
                OilPropMessage.Visibility = Visibility.Collapsed;
            }
        }
    }
}
