/*
 * Drives the net rock volume panel: on activation it binds the view model as DataContext,
 * deactivates a correlation family tied to this zone's NRV parameters, and wires four
 * probabilistic inputs (gross rock volume, net-to-gross, percent fill, oil proportion) with
 * formats, converters, validators and limits. Changes to the four RockVolume samples trigger
 * recalculation, and validation or mapping changes on the inputs call DistributionUpdated or set
 * RockVolume.DistributionUpdated. Most of these reactions are skipped while
 * VolumetricsUiHelpers.Is_MC_Running is set. Oil proportion percentiles are pushed to the zone
 * from several subscriptions, and SetOilProp fixes the oil proportion from the zone's primary
 * products. Every subscription is disposed with the activation scope.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV
{
    public partial class CalculatedNRVView
    {
        public CalculatedNRVView()
        {
            InitializeComponent();
            // All wiring runs inside WhenActivated, so ViewModel is read at activation rather than
            // in the constructor, and each subscription is tied to the disposables of that
            // activation.
            this.WhenActivated(disposables =>
            {
                // Making the view model the DataContext lets the XAML bindings resolve against it.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Takes the first prospect correlation that has some parameter whose DataPath
                // contains this zone's Guid and some parameter whose CodeName contains "NRV"; the
                // two tests may be met by different parameters, and "as Correlation" gives null
                // for a match of another type.
                var correlation =
                    ViewModel.Zone.Prospect.Correlations.Where(y =>
                            y.Parameters.Any(dp => dp.DataPath.Contains(ViewModel.Zone.Guid.ToString())))
                        .Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("NRV")))
                        .FirstOrDefault() as Correlation;

                if (correlation != null && correlation.Definitions.Count > 0)
                {
                    // The primary of the first definition supplies a DataPathPattern whose format
                    // placeholder is filled with the zone Guid, giving the path of the family to
                    // deactivate.
                    var path = string.Format(
                        ParameterService.Current.TryGetInfo(correlation.Definitions.First().Primary).Item2
                            .DataPathPattern,
                        ViewModel.Zone.Guid.ToString());
                    CorrelationService.Current.DeactivateFamily(path);
                }

                // Called once here so the oil proportion input starts in the state matching the
                // current products; the Products subscription below calls it again on each change.
                SetOilProp();

                // One single-value observable of the configured view type, passed to all four
                // inputs.
                var viewType =
                    Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                // WhenAnyValue also emits the current values on subscribe, so the unit labels are
                // set at activation and then refreshed whenever any of the four unit settings
                // changes.
                this.WhenAnyValue(x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.DepthAndThicknessUnits,
                        x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.AreaUnits,
                        x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.EquivalentResource,
                        x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.RockVolumeUnits)
                    .Subscribe(_ => { SetUnits(); }).DisposeWith(disposables);

                // "N0" shows the volume rounded with group separators, e.g. 1234567.8 becomes
                // "1,234,568" in an en-US culture; ObserveOnDispatcher delivers the text updates
                // on the dispatcher.
                this.WhenAnyValue(v => v.ViewModel.RockVolume.GrossRockVolume,
                        v => v.ViewModel.RockVolume.NetRockVolume)
                    .ObserveOnDispatcher()
                    .Subscribe(x =>
                    {
                        CurrentGRV.Text = ViewModel.RockVolume.GrossRockVolume.ToString("N0");
                        CurrentNRV.Text = ViewModel.RockVolume.NetRockVolume.ToString("N0");
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.Products)
                    .Subscribe(_ => { SetOilProp(); }).DisposeWith(disposables);

                // Gross rock volume is shown with "N2" through NumericConverter and must be at
                // least 0.01; the data path is rebuilt from Zone whenever Zone changes.
                this.BindProbabilisticInput(
                        "RockVolume.NRV.GrossRockVolume",
                        ViewModel,
                        vm => vm.Zone.Volume.NetRockVolume.GrossRockVolumeSample,
                        v => v.GrossRockVolumeInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone,
                            zone => DataPathHelper.To(zone, "Volume",
                                "NetRockVolume",
                                "GrossRockVolumeSample")),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "N2",
                        NumericConverter.Instance,
                        NumericConverter.Instance,
                        viewType,
                        null, null,
                        x => ValidationHelper.Initialize(x)
                            .IsGreaterThanOrEqualTo(0.01, null, "N0")
                            .Validate()
                    )
                    .DisposeWith(disposables);
                // Input limits match the validator: at least 0.01, with no upper bound.
                GrossRockVolumeInput.SetLimits(0.01, double.PositiveInfinity);

                // Net-to-gross is stored as a fraction and shown with "P1", so 0.35 displays as
                // 35.0 %; the validator keeps it between 0 and 1.
                this.BindProbabilisticInput(
                        "RockVolume.NRV.NetToGross",
                        ViewModel,
                        vm => vm.Zone.Volume.NetRockVolume.NetToGrossRatioSample,
                        v => v.NetToGrossRatioInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone,
                            zone => DataPathHelper.To(zone, "Volume",
                                "NetRockVolume",
                                "NetToGrossRatioSample")),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        viewType,
                        null, null,
                        x => ValidationHelper.Initialize(x)
                            .IsGreaterThanOrEqualTo(0.0, "Must be ≥ 0%", "N0")
                            .IsLessThanOrEqualTo(1.0, "Must be ≤ 100%", "N0")
                            .Validate()
                    )
                    .DisposeWith(disposables);
                NetToGrossRatioInput.SetLimits(0, 1);

                // Percent fill is validated only against the lower bound of 0.
                this.BindProbabilisticInput(
                        "RockVolume.NRV.PercentFill",
                        ViewModel,
                        vm => vm.Zone.Volume.NetRockVolume.PercentFillSample,
                        v => v.PercentFillInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone,
                            zone => DataPathHelper.To(zone, "Volume",
                                "NetRockVolume",
                                "PercentFillSample")),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        viewType,
                        null, null,
                        x => ValidationHelper.Initialize(x)
                            .IsGreaterThanOrEqualTo(0.0, "Must be ≥ 0%", "N0")
                            .Validate()
                    )
                    .DisposeWith(disposables);
                // The upper bound of 1 for percent fill comes only from these limits, since its
                // validator checks just the lower bound.
                PercentFillInput.SetLimits(0, 1);

                // Oil proportion is a fraction between 0 and 1, shown as a percentage.
                this.BindProbabilisticInput(
                        "RockVolume.NRV.OilProportionPercent",
                        ViewModel,
                        vm => vm.Zone.Volume.NetRockVolume.OilProportionPercentSample,
                        v => v.OilProportionInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone,
                            zone => DataPathHelper.To(zone, "Volume",
                                "NetRockVolume",
                                "OilProportionPercentSample")),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        viewType,
                        null, null,
                        x => ValidationHelper.Initialize(x)
                            .IsGreaterThanOrEqualTo(0.0, "Must be ≥ 0%", "N0")
                            .IsLessThanOrEqualTo(1.0, "Must be ≤ 100%", "N0")
                            .Validate()
                    )
                    .DisposeWith(disposables);
                OilProportionInput.SetLimits(0, 1);

                // Any change to one of the four samples, including the initial emission at
                // activation, refreshes ComplexTrapVM's P99/P10 when it exists and then
                // recalculates, unless Is_MC_Running is set.
                this.WhenAnyValue(x => x.ViewModel.RockVolume.GrossRockVolumeSample,
                        x => x.ViewModel.RockVolume.OilProportionPercentSample,
                        x => x.ViewModel.RockVolume.NetToGrossRatioSample,
                        x => x.ViewModel.RockVolume.PercentFillSample)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.ComplexTrapVM?.SetP99P10();
                            ViewModel.RockVolume.Calculate();
                        }
                    })
                    .DisposeWith(disposables);

                // The complex trap panel is shown only for ComplexTrap1 or ComplexTrap2; every
                // other option collapses it.
                this.WhenAnyValue(x => x.ViewModel.RockVolume.ComplexTrap.Option).Subscribe(_ =>
                    {
                        if (ViewModel.RockVolume.ComplexTrap.Option ==
                            RockVolumeOption.ComplexTrap1 || ViewModel.RockVolume.ComplexTrap.Option ==
                            RockVolumeOption.ComplexTrap2)
                            ComplexTrapPanel.Visibility = System.Windows.Visibility.Visible;
                        else
                            ComplexTrapPanel.Visibility = System.Windows.Visibility.Collapsed;
                    })
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                        vm => vm.ComplexTrapVM,
                        v => v.ComplexTrapViewHost.ViewModel)
                    .DisposeWith(disposables);

                // Initial push of oil proportion percentiles; Mapping may still be null here,
                // hence the null-conditional access.
                VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone,
                    OilProportionInput.ViewModel.SelectedDistributionInfo?.Mapping);

                // The selector maps each ValidationResult to its Success flag; the first two
                // emissions are dropped, after which the percentiles are refreshed unless
                // Is_MC_Running is set, and DistributionUpdated is called either way.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.ValidationResult,
                        a => a.Success).Skip(2)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone,
                                OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }

                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);
                // Same pattern for the other three inputs, without the percentile refresh.
                this.WhenAnyValue(x => x.PercentFillInput.ViewModel.ValidationResult,
                        a => a.Success).Skip(2)
                    .Subscribe(_ => { ViewModel.DistributionUpdated(); })
                    .DisposeWith(disposables);
                this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.ValidationResult,
                        a => a.Success).Skip(2)
                    .Subscribe(_ => { ViewModel.DistributionUpdated(); })
                    .DisposeWith(disposables);
                this.WhenAnyValue(x => x.GrossRockVolumeInput.ViewModel.ValidationResult,
                        a => a.Success).Skip(2)
                    .Subscribe(_ => { ViewModel.DistributionUpdated(); })
                    .DisposeWith(disposables);
                // After the initial value, toggling the oil mapping's IsEnabled refreshes
                // percentiles and calls DistributionUpdated; SetOilProp setting IsEnabled to false
                // also reaches this handler when the value changes.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone,
                                OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }

                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);
                // The same IsEnabled reaction applies to the other three inputs, again without the
                // percentile refresh.
                this.WhenAnyValue(x => x.PercentFillInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ => { ViewModel.DistributionUpdated(); })
                    .DisposeWith(disposables);
                this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ => { ViewModel.DistributionUpdated(); })
                    .DisposeWith(disposables);
                this.WhenAnyValue(x => x.GrossRockVolumeInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ => { ViewModel.DistributionUpdated(); })
                    .DisposeWith(disposables);

                // Combines the oil sample and its mapping into a flag that is true when the
                // mapping is null, emitting when either changes; after the first value it
                // refreshes percentiles unless Is_MC_Running is set, and it sets the
                // DistributionUpdated flag even while that is set.
                this.WhenAnyValue(x => x.ViewModel.RockVolume.OilProportionPercentSample,
                        x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .ObserveOnDispatcher()
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone,
                                OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }

                        ViewModel.RockVolume.DistributionUpdated = true;
                    })
                    .DisposeWith(disposables);

                // Take(1) handles only the initial value that the Skip(1) subscription above
                // drops, setting the percentiles once at activation.
                this.WhenAnyValue(x => x.ViewModel.RockVolume.OilProportionPercentSample,
                        x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone,
                                OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }
                    })
                    .DisposeWith(disposables);

                // Later changes to the percent fill sample or mapping set the DistributionUpdated
                // flag, but only when Is_MC_Running is not set.
                this.WhenAnyValue(x => x.ViewModel.RockVolume.PercentFillSample,
                        x => x.PercentFillInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.RockVolume.DistributionUpdated = true;
                        }
                    })
                    .DisposeWith(disposables);

                // Pairs NetRockVolumeSample with the net-to-gross mapping; after the first value,
                // changes set the DistributionUpdated flag unless Is_MC_Running is set.
                this.WhenAnyValue(x => x.ViewModel.RockVolume.NetRockVolumeSample,
                        x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.RockVolume.DistributionUpdated = true;
                        }
                    })
                    .DisposeWith(disposables);

                // Same as above for the gross rock volume sample and its mapping.
                this.WhenAnyValue(x => x.ViewModel.RockVolume.GrossRockVolumeSample,
                        x => x.GrossRockVolumeInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.RockVolume.DistributionUpdated = true;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Both result labels show the plain rock volume unit string, while the gross rock volume
        /// input shows it wrapped in parentheses.
        /// </summary>
        private void SetUnits()
        {
            GRVUnit.Text = ViewModel.RockVolume.GlobalOptions.RockVolumeUnitsString;
            NRVUnit.Text = ViewModel.RockVolume.GlobalOptions.RockVolumeUnitsString;
            GrossRockVolumeInput.UnitText = "(" + ViewModel.RockVolume.GlobalOptions.RockVolumeUnitsString + ")";
        }

        /// <summary>
        /// Oil-only products force the oil proportion to 1.0, gas-only or CO2-only products force
        /// it to 0.0, each with the checkbox set deterministic, the mapping disabled, the input
        /// hidden and a message shown; oil and gas shows the input again, and other product sets
        /// leave everything as it was.
        /// </summary>
        public void SetOilProp()
        {
            if (ViewModel.Zone.ProductIdentification.Products.IsPrimaryOilOnly())
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                ViewModel.Zone.Volume.NetRockVolume.OilProportionPercentSample = 1.0;
                // The mapping is disabled only when the input's view model chain is already
                // populated.
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                OilProportionInput.Visibility = System.Windows.Visibility.Collapsed;
                OilPropMessage.Visibility = System.Windows.Visibility.Visible;
                OilPropMessage.Content = "Primary product is oil. Oil Proportion set to 100%.";
            }

            // This test is separate from the oil-only test above, while CO2-only is checked only
            // when gas-only does not hold.
            if (ViewModel.Zone.ProductIdentification.Products.IsPrimaryGasOnly())
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                ViewModel.Zone.Volume.NetRockVolume.OilProportionPercentSample = 0.0;
                OilProportionInput.Visibility = System.Windows.Visibility.Collapsed;
                OilPropMessage.Visibility = System.Windows.Visibility.Visible;
                OilPropMessage.Content = "Primary product is gas. Oil Proportion set to 0%.";
            }
            else if (ViewModel.Zone.ProductIdentification.Products.IsCO2Only())
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                ViewModel.Zone.Volume.NetRockVolume.OilProportionPercentSample = 0.0;
                OilProportionInput.Visibility = System.Windows.Visibility.Collapsed;
                OilPropMessage.Visibility = System.Windows.Visibility.Visible;
                OilPropMessage.Content = "Primary product is CO₂. Oil Proportion set to 0%.";
            }

            // The only branch that makes the input visible again, so switching from a single
            // product to oil and gas restores it.
            if (ViewModel.Zone.ProductIdentification.Products.IsPrimaryOilAndGas())
            {
                OilProportionInput.Visibility = System.Windows.Visibility.Visible;
                OilPropMessage.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
