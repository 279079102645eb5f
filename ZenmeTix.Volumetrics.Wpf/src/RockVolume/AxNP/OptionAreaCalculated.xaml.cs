/*
 * Code-behind for a WPF view that edits the closed area and percent fill inputs of an
 * area-times-net-pay rock volume and shows the resulting gross and net rock volumes and AreaP01.
 * All wiring happens inside WhenActivated. Most subscriptions are tied to the activation's
 * disposables. Each of the two probabilistic input controls pushes its sample into the view model.
 * When not in an MC run, sample changes trigger a deterministic recalculation. Validation results,
 * distribution toggles and mapping changes raise the RockVolume.DistributionUpdated counter and
 * call ViewModel.SetAreaP01. Volume changes are reformatted into text blocks on the dispatcher.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    public partial class OptionAreaCalculated : OptionAreaCalculatedBase
    {
        public OptionAreaCalculated()
        {
            // InitializeComponent creates the named XAML controls (GRVUnit, ClosedAreaInput,
            // ComplexTrapPanel and others) that the activation block reads and writes.
            InitializeComponent();

            // The body runs on each activation, and disposables collects the subscriptions it adds
            // so they end on deactivation.
            this.WhenActivated(disposables =>
            {
                // Keeps DataContext equal to ViewModel so plain XAML bindings resolve against the
                // same object the reactive bindings use.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // A single-value observable of the app-wide distribution parameter view type, read
                // once per activation and shared by both probabilistic inputs.
                var dpvt = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);

                this.OneWayBind(ViewModel, vm => vm.RockVolume.GlobalOptions.RockVolumeUnitsString, v => v.GRVUnit.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.RockVolume.GlobalOptions.RockVolumeUnitsString, v => v.NRVUnit.Text)
                    .DisposeWith(disposables);

                // Fires when either volume on AreaXNetPayRockVolume changes, but the displayed
                // numbers are read from ViewModel.RockVolume. ObserveOnDispatcher moves the text
                // updates onto the UI thread whatever thread raised the change.
                this.WhenAnyValue(v => v.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GrossRockVolume,
                        v => v.ViewModel.Zone.Volume.AreaXNetPayRockVolume.NetRockVolume)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        // With the Direct net pay method, gross rock volume is shown as "NA",
                        // while net rock volume is always shown.
                        if (ViewModel.RockVolume.NetPayMethod == Models.Volume.NetPayMethods.Direct)
                        {
                            CurrentGRV.Text = "NA";
                        }
                        else
                        {
                            // "N0" rounds to whole numbers with group separators, e.g. 1234567.8
                            // becomes "1,234,568" under an en-US culture.
                            CurrentGRV.Text = ViewModel.RockVolume.GrossRockVolume.ToString("N0");
                        }
                        CurrentNRV.Text = ViewModel.RockVolume.NetRockVolume.ToString("N0");
                    })
                    .DisposeWith(disposables);

                // Either sample changing recomputes the deterministic result. The Is_MC_Running
                // check keeps sample changes during an MC run from starting that recalculation.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.ClosedAreaSample,
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.PercentFillSample)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.Zone.Volume.AreaXNetPayRockVolume.CalculateAsDeteriministic();
                        }
                    })
                    .DisposeWith(disposables);

                // WhenAnyValue emits the current values on subscription, so SetUnits runs once at
                // activation and again on every unit change.
                this.WhenAnyValue(
                        x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.DepthAndThicknessUnits,
                        x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.AreaUnits,
                        x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.EquivalentResource)
                    .Subscribe(_ =>
                    {
                        SetUnits();
                    })
                    .DisposeWith(disposables);

                // Lower-cased and wrapped in parentheses, e.g. an AreaUnitsString of "KM2" is
                // shown as "(km2)".
                ClosedAreaInput.UnitText = "(" + ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.AreaUnitsString.ToLower() + ")";

                // Binds RockVolume.ClosedAreaSample to the closed area control and points it at
                // the zone's ClosedAreaSampleArray path. View updates are held back while
                // DisableProbabalisticInputsUpdate signals. Values display with two decimals
                // ("N2"). The validator rejects values below 1.
                this.BindProbabilisticInput("RockVolume.AxNP.ClosedArea", ViewModel,
                        vm => vm.RockVolume.ClosedAreaSample,
                        v => v.ClosedAreaInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone,
                            zone => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "ClosedAreaSampleArray")),
                        blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                        conversionHint: "N2",
                        vmToViewConverterOverride: NumericConverter.Instance,
                        viewToVmConverterOverride: NumericConverter.Instance,
                        viewTypeSignal: dpvt,
                        validator: x => ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 1, null, "N0").Validate())
                    .DisposeWith(disposables);

                // The limits start at 1, the same minimum the validator enforces, and have no
                // upper bound.
                ClosedAreaInput.SetLimits(1, double.PositiveInfinity);

                // Two-way: turning the control's distribution on or off sets isClosedAreaSampled,
                // and setting the flag in the view model toggles the control.
                this.Bind(ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.isClosedAreaSampled, v => v.ClosedAreaInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .DisposeWith(disposables);

                // Percent fill is held as a fraction and shown through PercentageConverter with
                // "P1", e.g. 0.255 displays as about 25.5%. The validator rejects negative values
                // with the message "Must be ≥ 0%".
                this.BindProbabilisticInput("RockVolume.AxNP.PercentFill", ViewModel,
                        vm => vm.Zone.Volume.AreaXNetPayRockVolume.PercentFillSample,
                        v => v.PercentFillInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone,
                            zone => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "PercentFillSampleArray")),
                        blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                        conversionHint: "P1",
                        vmToViewConverterOverride: PercentageConverter.Instance,
                        viewToVmConverterOverride: PercentageConverter.Instance,
                        viewTypeSignal: dpvt,
                        validator: x => ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0, "Must be ≥ 0%", "N0").Validate())
                    .DisposeWith(disposables);

                // The limits are the fraction range 0 to 1, i.e. 0% to 100%, while the validator
                // above checks only the lower bound.
                PercentFillInput.SetLimits(0, 1);

                this.Bind(ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.isPercentFillSampled, v => v.PercentFillInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .DisposeWith(disposables);

                // Copies the selected mapping into ViewModel.ClosedAreaMap. WhereNotNull skips a
                // cleared selection, so the view model keeps the last non-null map.
                this.WhenAnyValue(x => x.ClosedAreaInput.ViewModel.SelectedDistributionInfo)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        ViewModel.ClosedAreaMap = ClosedAreaInput.ViewModel.SelectedDistributionInfo.Mapping;
                    })
                    .DisposeWith(disposables);

                // Same as above for percent fill, feeding ViewModel.PercentFillMap.
                this.WhenAnyValue(x => x.PercentFillInput.ViewModel.SelectedDistributionInfo)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        ViewModel.PercentFillMap = PercentFillInput.ViewModel.SelectedDistributionInfo.Mapping;
                    })
                    .DisposeWith(disposables);

                //Complex Trap UI controls
                //Toggle's visibility
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option)
                    .Subscribe(_ =>
                    {
                        // The complex trap panel is shown only when the option is ComplexTrap1 or
                        // ComplexTrap2.
                        if (ViewModel.Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option ==
                            Models.Volume.RockVolumeOption.ComplexTrap1 ||
                            ViewModel.Zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option ==
                            Models.Volume.RockVolumeOption.ComplexTrap2
                           )
                        {
                            ComplexTrapPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ComplexTrapPanel.Visibility = Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposables);

                //Renders the childview depending on the selected option
                this.OneWayBind(ViewModel,
                    vm => vm.ComplexTrapVM,
                    v => v.ComplexTrapViewHost.ViewModel)
                    .DisposeWith(disposables);



                // Skip(1) drops the value WhenAnyValue emits on subscription so activation does
                // not count as an update. The Success value is not deduplicated, so every new
                // ValidationResult raises the counter once.
                this.WhenAnyValue(x => x.PercentFillInput.ViewModel.ValidationResult)
                    .Select(a => a.Success)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        // DistributionUpdated works as a change counter: raising it from, say, 3
                        // to 4 is what observers react to.
                        ViewModel.RockVolume.DistributionUpdated += 1;
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ClosedAreaInput.ViewModel.ValidationResult)
                    .Select(a => a.Success)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        ViewModel.RockVolume.DistributionUpdated += 1;
                    })
                    .DisposeWith(disposables);

                // Each toggle of the closed area distribution raises the counter. The handler
                // further down also recomputes AreaP01 on the same toggle.
                this.WhenAnyValue(x => x.ClosedAreaInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        ViewModel.RockVolume.DistributionUpdated += 1;
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.PercentFillInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        ViewModel.RockVolume.DistributionUpdated += 1;
                    })
                    .DisposeWith(disposables);

                // While MC is running, do not issue distribution updated
                this.WhenAnyValue(x => x.ViewModel.RockVolume.ClosedAreaSample, x => x.ClosedAreaInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        // The combined (a, b) => b == null value is ignored. Any change to the
                        // sample or the mapping reaches here, and the counter is raised only
                        // outside an MC run.
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.RockVolume.DistributionUpdated += 1;
                        }
                    })
                    .DisposeWith(disposables);

                // Same as above for percent fill.
                this.WhenAnyValue(x => x.ViewModel.RockVolume.PercentFillSample, x => x.PercentFillInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.RockVolume.DistributionUpdated += 1;
                        }
                    })
                    .DisposeWith(disposables);

                // Only a successful validation recomputes AreaP01, so invalid distribution
                // parameters leave the previous AreaP01 on screen.
                ClosedAreaInput.ViewModel.ValidateDistributionParameters.Subscribe(_ =>
                {
                    if (ClosedAreaInput.ViewModel.ValidationResult.Success)
                    {
                        ViewModel.SetAreaP01();
                    }
                });

                // Same as above for percent fill.
                PercentFillInput.ViewModel.ValidateDistributionParameters.Subscribe(_ =>
                {
                    if (PercentFillInput.ViewModel.ValidationResult.Success)
                    {
                        ViewModel.SetAreaP01();
                    }
                });

                // Recomputes AreaP01 on each distribution toggle after the initial value.
                this.WhenAnyValue(x => x.ClosedAreaInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(enabled =>
                    {
                        ViewModel.SetAreaP01();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.PercentFillInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(enabled =>
                    {
                        ViewModel.SetAreaP01();
                    })
                    .DisposeWith(disposables);

                // When MC is not running
                // When (using distribution) or (using nominal) and distribution is toggled, update AreaP01
                // Note: this is triggered when the distribution button is toggled OR when the user updated the distribution option
                this.WhenAnyValue(x => x.ViewModel.RockVolume.ClosedAreaSample, x => x.ClosedAreaInput.ViewModel.SelectedDistributionInfo.Mapping)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        // Outside an MC run, AreaP01 is recomputed here only when no mapping is
                        // selected (a null SelectedDistributionInfo also counts). With a mapping
                        // selected, the validation and toggle handlers above update it instead.
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            if (ClosedAreaInput.ViewModel.SelectedDistributionInfo?.Mapping == null)
                            {
                                ViewModel.SetAreaP01();
                            }
                        }
                    })
                    .DisposeWith(disposables);

                // When MC is not running
                // When (using distribution) or (using nominal) and distribution is toggled, update AreaP01
                // Note: this is triggered when the distribution button is toggled OR when the user updated the distribution option
                this.WhenAnyValue(x => x.ViewModel.RockVolume.PercentFillSample, x => x.PercentFillInput.ViewModel.SelectedDistributionInfo.Mapping)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            // Same rule as for closed area: only the nominal, mapping-free case
                            // recomputes here.
                            if (PercentFillInput.ViewModel.SelectedDistributionInfo?.Mapping == null)
                            {
                                ViewModel.SetAreaP01();
                            }
                        }
                    })
                    .DisposeWith(disposables);

                // One-way display of whatever SetAreaP01 last stored in RockVolume.AreaP01.
                this.OneWayBind(ViewModel, vm => vm.RockVolume.AreaP01, v => v.AreaP01.Text)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Refreshes the three unit labels from the GlobalOptions strings, not from the
        /// ProspectUnits properties whose changes trigger it. It runs at activation and on each
        /// prospect unit change.
        /// </summary>
        private void SetUnits()
        {
            ClosedAreaInput.UnitText = "(" + ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.AreaUnitsString.ToLower() + ")";
            GRVUnit.Text = ViewModel.RockVolume.GlobalOptions.RockVolumeUnitsString;
            NRVUnit.Text = ViewModel.RockVolume.GlobalOptions.RockVolumeUnitsString;
        }
    }
}
