/*
 * Connects the area-times-net-pay rock volume panel to its view model. It binds a maximum interval
 * thickness field and checkbox, plus three probabilistic inputs (net pay, oil proportion, number
 * of pay zones), each with its own converters, validator and control limits. Every binding and
 * subscription is created inside WhenActivated and added to the activation disposables, so all of
 * them are dropped when the view deactivates. While VolumetricsUiHelpers.Is_MC_Running is false,
 * sample changes trigger a deterministic recalculation and oil-proportion percentile refreshes.
 * Product changes go through SetOilProp, which can pin the oil proportion and hide its input.
 */
#region

using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

#endregion

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    public partial class OptionNetPayDirect : OptionNetPayDirectBase
    {
        #region Constructors

        /// <summary>
        /// The constructor does nothing beyond loading the XAML; the handler passed to
        /// WhenActivated runs again on each activation and rebuilds every binding against the
        /// current ViewModel.
        /// </summary>
        public OptionNetPayDirect()
        {
            this.InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Pushing ViewModel into DataContext lets plain XAML bindings resolve against the
                // same object the typed ReactiveUI bindings below use.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Observable.Return emits the configured view type once and completes, so each
                // input gets the value read at activation time.
                var distributionViewType = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);

                // The unit label is written once per activation from the active prospect's config;
                // unlike NetPayInput.UnitText below, it has no subscription that refreshes it.
                MaxIntervalThicknessUnit.Text = $"({Lookup.ActiveProspect().Config.ProspectUnits.DepthAndThicknessUnitsStringAbrv})";

                this.Bind(ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.MaximumIntervalThickness, v => v.MaxIntervalThickness.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness, v => v.MaxIntervalThicknessCheckbox.IsChecked)
                    .DisposeWith(disposables);


                // Both the thickness box and its unit label follow the checkbox: true maps to
                // Visible, false to Collapsed, which also frees their layout space.
                this.OneWayBind(ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness, v => v.MaxIntervalThickness.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness, v => v.MaxIntervalThicknessUnit.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                // On every unit change, including the first emission at subscription, the
                // lowercased unit string is wrapped in parentheses, e.g. "Ft" becomes "(ft)".
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnits)
                    .Subscribe(_ =>
                    {
                        NetPayInput.UnitText = $"({ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnitsString.ToLower()})";
                    })
                    .DisposeWith(disposables);


                // The data-path argument is recomputed from the current Zone on every Zone change,
                // so the control always addresses the active zone's NetPaySampleArray; values
                // display with two decimals and must be at least 0.1.
                this.BindProbabilisticInput("RockVolume.AxNP.NetPay",
                    this.ViewModel,
                    x => x.Zone.Volume.AreaXNetPayRockVolume.NetPaySample,
                    v => v.NetPayInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => zone.To(z => z.Volume.AreaXNetPayRockVolume.NetPaySampleArray)),
                    blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "N2",
                    vmToViewConverterOverride: NumericConverter.Instance,
                    viewToVmConverterOverride: NumericConverter.Instance,
                    viewTypeSignal: distributionViewType, validator: x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0.1).Validate())
                    .DisposeWith(disposables);

                // The control limits match the validator's lower bound of 0.1 and leave the upper
                // end unbounded.
                NetPayInput.SetLimits(0.1, double.PositiveInfinity);

                // This is a two-way link, so toggling the distribution mapping in the control also
                // writes isNetPaySampled, and the reverse holds too.
                this.Bind(ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.isNetPaySampled, v => v.NetPayInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .DisposeWith(disposables);

                // The sample is stored as a fraction and shown as a percentage through
                // PercentageConverter with format P1, so 0.25 appears as 25.0 %.
                this.BindProbabilisticInput("RockVolume.AxNP.OilProportionPercent",
                        this.ViewModel,
                        x => x.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample,
                        x => x.OilProportionInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => zone.To("Volume", "AreaXNetPayRockVolume", "OilProportionPercentSample")),
                        blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                        conversionHint: "P1",
                        vmToViewConverterOverride: PercentageConverter.Instance,
                        viewToVmConverterOverride: PercentageConverter.Instance,
                        viewTypeSignal: distributionViewType,
                        validator: x =>
                        {
                            // The bounds are fractions (0 and 1), while the messages are written
                            // in percent to match what the user sees.
                            return ValidationHelper.Initialize(x)
                                    .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                                    .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                                    .Validate();
                        })
                    .DisposeWith(disposables);

                // The limits use fraction units, the same as the validator: 0 to 1 means 0 % to
                // 100 %.
                OilProportionInput.SetLimits(0, 1);

                // The maximum is read once per activation and captured by both the validator and
                // SetLimits below, so a config change takes effect only on the next activation.
                var mazPayZones = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.MaxPayZones;

                // Values are shown as whole numbers (N0) and are valid from 1 up to the configured
                // maximum.
                this.BindProbabilisticInput("RockVolume.AxNP.NumberOfPayZones",
                           this.ViewModel,
                           x => x.Zone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample,
                           x => x.NumberOfPayZonesInput,
                           this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => zone.To("Volume", "AreaXNetPayRockVolume", "NumberOfPayZonesSample")),
                           blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                           conversionHint: "N0",
                           vmToViewConverterOverride: NumericConverter.Instance,
                           viewToVmConverterOverride: NumericConverter.Instance,
                           viewTypeSignal: distributionViewType,
                           validator: x => ValidationHelper.Initialize(x)
                                                  .IsGreaterThanOrEqualTo(1)
                                                  .IsLessThanOrEqualTo(mazPayZones)
                                                  .Validate())
                                              .DisposeWith(disposables);

                NumberOfPayZonesInput.SetLimits(1, mazPayZones);

                // For each non-null zone, this fetches the correlation pairs that touch the net
                // pay array path on either side. It keeps the pairs whose other end is the
                // number-of-pay-zones sample, compared by path string, and enables them. Do plus
                // an empty Subscribe runs this purely as a side effect.
                this.WhenAnyValue(x => x.ViewModel.Zone)
                    .WhereNotNull()
                    .Do(zone =>
                    {
                        var pairs = CorrelationService.Current
                                                           .GetPairsFor(
                                                                zone.To(x => x.Volume.AreaXNetPayRockVolume.NetPaySampleArray),
                                                                CorrelatedPairDataPathCardinality.Either)
                                                           .Where(x => x.SecondaryDataPath == zone.To(z =>
                                                                    z.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample)
                                                                    || x.PrimaryDataPath == zone.To(z =>
                                                                    z.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample))
                                                           .ToList();

                        pairs.ForEach(x => x.IsEnabled = true);
                    })
                    .Subscribe()
                    .DisposeWith(disposables);

                // This first percentile computation runs once at activation. The ?. passes a null
                // mapping when no distribution info is selected yet.
                VolumetricsUiHelpers.SetOilPropPercentiles(this.ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo?.Mapping);

                // Skip(1) drops the value WhenAnyValue emits on subscription, because the call
                // just above already covered the initial state; only later changes in validation
                // success recompute the percentiles.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.ValidationResult, result => result.Success)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(this.ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }
                    })
                    .DisposeWith(disposables);

                // Enabling or disabling the oil proportion distribution mapping also recomputes
                // the percentiles, again skipping the initial emission.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(this.ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }
                    })
                    .DisposeWith(disposables);

                // The selector's boolean is ignored; any emission from a change to the sample or
                // the mapping triggers a recompute. ObserveOnDispatcher moves the work onto the UI
                // thread, and Skip(1) leaves the first emission to the subscription below.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample,
                                  x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                                  (sample, mapping) => mapping == null)
                    .ObserveOnDispatcher()
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(this.ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }
                    })
                    .DisposeWith(disposables);

                // Take(1) handles only the first emission, which the dispatcher-bound subscription
                // above skips, and then completes.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample,
                                  x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                                  (sample, mapping) => mapping == null)
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(this.ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }
                    })
                    .DisposeWith(disposables);

                // Any change to one of the three samples, including the initial emission at
                // subscription, reruns the deterministic calculation unless a run flagged by
                // Is_MC_Running is in progress.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.NetPaySample,
                                  x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample,
                                  x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            this.ViewModel.Zone.Volume.AreaXNetPayRockVolume.CalculateAsDeteriministic();
                        }
                    })
                    .DisposeWith(disposables);

                // This also fires immediately on activation, so SetOilProp applies the current
                // product rules before the user touches anything.
                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.Products)
                    .Subscribe(_ => SetOilProp())
                    .DisposeWith(disposables);

                // Turning number of pay zones on activates correlation for its sample path and
                // shows its panel; turning it off deactivates the path and collapses the panel.
                // The path is rebuilt from the current Zone on each toggle.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones)
                    .Subscribe(usePZ =>
                    {
                        string detailPath = this.ViewModel.Zone.To(x => x.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample);

                        if (usePZ)
                        {
                            CorrelationService.Current.Activate(detailPath);
                            this.NumOfPayZonesPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            CorrelationService.Current.Deactivate(detailPath);
                            this.NumOfPayZonesPanel.Visibility = Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Forces the oil proportion for zones that carry a single primary product. The oil check
        /// is an independent if, gas and CO₂ form an if/else-if chain, and the oil-and-gas check is
        /// another independent if. In each single-product branch the input becomes deterministic,
        /// its mapping is disabled when one exists, the sample is fixed, the input is hidden and a
        /// message is shown. If no check matches, visibility stays as the previous call left it.
        /// </summary>
        public void SetOilProp()
        {
            if (Products.IsPrimaryOilOnly(this.ViewModel.Zone.ProductIdentification.Products))
            {
                this.OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                // 1.0 is the fraction form of 100 %, matching the 0 to 1 range used by the
                // validator and PercentageConverter.
                this.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 1.0;
                // The chain is null-checked because a distribution info or mapping may not be
                // selected yet.
                if (this.OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                this.OilProportionInput.Visibility = Visibility.Collapsed;
                this.OilPropMessage.Visibility = Visibility.Visible;
                this.OilPropMessage.Content = "Primary product is oil. Oil Proportion set to 100%.";
            }

            if (Products.IsPrimaryGasOnly(this.ViewModel.Zone.ProductIdentification.Products))
            {
                this.OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (this.OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                // 0.0 is the fraction form of 0 %.
                this.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 0.0;
                this.OilProportionInput.Visibility = Visibility.Collapsed;
                this.OilPropMessage.Visibility = Visibility.Visible;
                this.OilPropMessage.Content = "Primary product is gas. Oil Proportion set to 0%.";
            }
            else if (Products.IsCO2Only(this.ViewModel.Zone.ProductIdentification.Products))
            {
                this.OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (this.OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                this.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 0.0;
                this.OilProportionInput.Visibility = Visibility.Collapsed;
                this.OilPropMessage.Visibility = Visibility.Visible;
                this.OilPropMessage.Content = "Primary product is CO₂. Oil Proportion set to 0%.";
            }

            // Mixed oil and gas only restores visibility; the sample value and the deterministic
            // checkbox keep whatever an earlier single-product branch set.
            if (Products.IsPrimaryOilAndGas(this.ViewModel.Zone.ProductIdentification.Products))
            {
                this.OilProportionInput.Visibility = Visibility.Visible;
                this.OilPropMessage.Visibility = Visibility.Collapsed;
            }
        }

        #endregion
    }
}
