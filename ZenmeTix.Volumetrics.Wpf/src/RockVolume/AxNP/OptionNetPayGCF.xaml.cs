/*
 * Code-behind for a ReactiveUI user control that edits a zone's area-times-net-pay rock volume
 * inputs: average net thickness, geometric correction factor (GCF), oil proportion, number of pay
 * zones and an optional maximum interval thickness. On activation it binds each probabilistic
 * input control to its view model sample and correlation data path, and sets validators and hard
 * limits. It also wires observables that copy GCF percentiles, refresh oil proportion percentiles,
 * adjust correlated pairs and rerun the deterministic calculation when a sample changes. SetUnits
 * and SetOilProp are called from these subscriptions when units or products change. Every
 * subscription goes into the activation's disposables, so it ends when the control is deactivated.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using static ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    /// <summary>
    /// Interaction logic for OptionNetPayGCF.xaml
    /// </summary>
    public partial class OptionNetPayGCF : OptionNetPayGCFBase
    {

        /// <summary>
        /// Only InitializeComponent runs at construction; all bindings are created per activation,
        /// so controls from the XAML exist before any binding refers to them.
        /// </summary>
        public OptionNetPayGCF()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // DataContext mirrors ViewModel so plain XAML bindings see the same object as the
                // typed bindings below.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Observable.Return emits the config value once and completes, so later changes to
                // the setting are not passed to the inputs bound in this activation.
                IObservable<DistributionParameterViewType> distributionParameterConfigObservable = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                // The label is read once from the active prospect, not from ViewModel.Zone, and
                // SetUnits does not refresh it.
                MaxIntervalThicknessUnit.Text = $"({Lookup.ActiveProspect().Config.ProspectUnits.DepthAndThicknessUnitsStringAbrv})";
                this
                    .Bind(ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.MaximumIntervalThickness, v => v.MaxIntervalThickness.Text)
                    .DisposeWith(disposables);

                this
                    .Bind(ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness, v => v.MaxIntervalThicknessCheckbox.IsChecked)
                    .DisposeWith(disposables);

                // The thickness box and its unit label collapse together whenever
                // UseMaxIntervalThickness is false; the checkbox itself stays visible so the
                // option can be switched back on.
                this
                    .OneWayBind(ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness, v => v.MaxIntervalThickness.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness, v => v.MaxIntervalThicknessUnit.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);


                // Each change in the GCF input's validation success copies percentiles from the
                // selected distribution into the model.
                this.WhenAnyValue(x => x.GFCInput.ViewModel.ValidationResult, a => a.Success)
                    .Subscribe(_ =>
                    {
                        // The handler does nothing while Is_MC_Running is true, which leaves the
                        // stored percentiles unchanged during that time.
                        if (VolumetricsUiHelpers.Is_MC_Running) return;

                        if (GFCInput.ViewModel.SelectedDistributionInfo != null)
                        {
                            // GCF_P10 receives the mapping's value at percentile 0.1 and GCF_P90
                            // the value at 0.9; if no distribution is selected, both keep their
                            // previous values.
                            ViewModel.Zone.Volume.AreaXNetPayRockVolume.GCF_P10 = GFCInput.ViewModel.SelectedDistributionInfo.Mapping.GetPercentileValue(percentile: .1);
                            ViewModel.Zone.Volume.AreaXNetPayRockVolume.GCF_P90 = GFCInput.ViewModel.SelectedDistributionInfo.Mapping.GetPercentileValue(percentile: .9);
                        }
                    })
                    .DisposeWith(disposables);



                // A change to any of the three unit properties calls SetUnits, although only the
                // depth and thickness unit affects the text it sets.
                this.WhenAnyValue(v => v.ViewModel.Zone.Prospect.Config.ProspectUnits.DepthAndThicknessUnits,
                                            v => v.ViewModel.Zone.Prospect.Config.ProspectUnits.AreaUnits,
                                            v => v.ViewModel.Zone.Prospect.Config.ProspectUnits.EquivalentResource)
                    .Subscribe(_ =>
                    {
                        SetUnits();
                    })
                    .DisposeWith(disposables);

                // Three sources that trigger an auto-update of the GCF limits: a change to the
                // app-wide auto-calc option, any change on the GCF input's view model, and
                // selection of a P90/P10 uniform distribution. The uniform case always forces
                // ReadOnlyMinMaxAndLimitToP90andP10.
                var distributionLimitsAutoUpdateBasedOnAutoCalcChanges =
                    new IObservable<DistributionLimitOptions>[]
                    {
                            ZenmeTixApp.UiConfig?.Changed(x => x.DistributionLimitsAutoCalculationOption),
                            this.WhenAnyValue(x => x.GFCInput.ViewModel)
                                .Select(x => x.Changed)
                                .Switch()
                                .Skip(4)
                                .Select(x => ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption),
                            this.WhenAnyValue(x => x.GFCInput.ViewModel.SelectedDistributionInfo)
                                .Where(x => x?.Mapping?.Parameters is ILimitingContinuousDistributionParameters<UniformParameters.WithPercentiles.P90P10>)
                                .Select(x => DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10)
                    };

                // The merged stream is passed only to the GCF input as its limit auto-calculation
                // signal. In the view-model source, Skip(4) counts across Switch, so the first
                // four Changed notifications are dropped in total, not four per view model.
                var distributionLimitsAutoUpdateBasedOnAutoCalcChangesObservable =
                    Observable.Merge(distributionLimitsAutoUpdateBasedOnAutoCalcChanges);

                // Sets the initial unit text; SetUnits repeats this exact assignment on later unit
                // changes.
                AvgNetThicknessInput.UnitText = $"({ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnitsString.ToLower()})";
                // Average net thickness uses NumericConverter with two decimals, is blocked from
                // view updates by DisableProbabalisticInputsUpdate, and is correlated through
                // AverageNetThicknessSampleArray.
                this.BindProbabilisticInput("RockVolume.AxNP.AvgNetThickness", ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.AverageNetThicknessSample, v => v.AvgNetThicknessInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "AverageNetThicknessSampleArray")),
                    blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "N2",
                    viewToVmConverterOverride: NumericConverter.Instance,
                    vmToViewConverterOverride: NumericConverter.Instance,
                    viewTypeSignal: distributionParameterConfigObservable,
                    validator: x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0, null, "N0").Validate()).DisposeWith(disposables);

                // Hard limits match the validator: any value from 0 upward, with no upper bound.
                AvgNetThicknessInput.SetLimits(0, double.PositiveInfinity);

                // Two-way binding, so toggling the mapping's IsEnabled sets
                // isAverageNetThicknessSampled and the reverse also holds.
                this.Bind(ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.isAverageNetThicknessSampled, v => v.AvgNetThicknessInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled).DisposeWith(disposables);

                // GCF values are fractions shown as percentages (format P1), so the 0.2 to 1
                // validator range appears as 20.0% to 100.0%.
                this.BindProbabilisticInput("RockVolume.AxNP.GeometricCorrection_Legacy", ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSample, v => v.GFCInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To(zone, (IZone z) => z.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSampleArray)),
                    conversionHint: "P1",
                    viewToVmConverterOverride: PercentageConverter.Instance,
                    vmToViewConverterOverride: PercentageConverter.Instance,
                    limitAutoCalculationOptionSignal: distributionLimitsAutoUpdateBasedOnAutoCalcChangesObservable,
                    viewTypeSignal: distributionParameterConfigObservable,
                    validator: x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(.2, null, "N0").IsLessThanOrEqualTo(1, null, "N0").Validate()).DisposeWith(disposables);

                // Hard limits repeat the validator range so the control cannot go below 0.2 or
                // above 1.
                GFCInput.SetLimits(0.2, 1);

                // Unlike average net thickness, this link is one-way, from the mapping's IsEnabled
                // to isGeometricCorrectionFactorSampled.
                this.WhenAnyValue(x => x.GFCInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .BindTo(this, v => v.ViewModel.Zone.Volume.AreaXNetPayRockVolume.isGeometricCorrectionFactorSampled)
                    .DisposeWith(disposables);

                // The correlation path here names OilProportionPercentSample directly, not an
                // array property as the thickness and GCF paths do.
                this.BindProbabilisticInput("RockVolume.AxNP.OilProportionPercent", ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample, v => v.OilProportionInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "OilProportionPercentSample")),
                    conversionHint: "P1",
                    viewToVmConverterOverride: PercentageConverter.Instance,
                    vmToViewConverterOverride: PercentageConverter.Instance,
                    viewTypeSignal: distributionParameterConfigObservable,
                    validator: x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0").IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0").Validate()).DisposeWith(disposables);

                OilProportionInput.SetLimits(0, 1);

                // The maximum is read once per activation and used by both the validator and
                // SetLimits, so the two always agree.
                var maxPayZonesFromConfig = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Config.MaxPayZones;
                this.BindProbabilisticInput("RockVolume.AxNP.NumberOfPayZones", ViewModel, vm => vm.Zone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample, v => v.NumberOfPayZonesInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "NumberOfPayZonesSample")),
                    blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "N0",
                    viewToVmConverterOverride: NumericConverter.Instance,
                    vmToViewConverterOverride: NumericConverter.Instance,
                    viewTypeSignal: distributionParameterConfigObservable,
                    validator: x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(1, null, "N0").IsLessThanOrEqualTo(maxPayZonesFromConfig, null, "N0").Validate()).DisposeWith(disposables);

                // With MaxPayZones of 5, for example, both the validator and the control accept
                // only 1 to 5.
                NumberOfPayZonesInput.SetLimits(1, maxPayZonesFromConfig);

                #region CorrelatedPairs

                // For each non-null zone, the correlation view models are rebuilt first, so the
                // enable flags set below apply to the pairs that exist after the rebuild.
                this.WhenAnyValue(x => x.ViewModel.Zone)
                    .WhereNotNull()
                    .Do(_ => CorrelationService.Current.RebuildViewModels())
                    .Do(zone =>
                    {
                        var paths = new[]
                        {
                            DataPathHelper.To(zone, (IZone z) => z.Volume.AreaXNetPayRockVolume.GrossIntervalSampleArray),
                        };

                        // Every pair that has the gross interval array on either side is disabled.
                        foreach (var path in paths)
                        {
                            CorrelationService.Current.GetPairsFor(path,
                                    CorrelatedPairDataPathCardinality.Either)
                                .ForEach(x => x.IsEnabled = false);
                        }

                        // Enabled again are the pairs linking the average net thickness array and
                        // the number of pay zones sample, whichever side holds each path.
                        CorrelationService.Current.GetPairsFor(DataPathHelper.To(zone, (IZone z) => z.Volume.AreaXNetPayRockVolume.AverageNetThicknessSampleArray), CorrelatedPairDataPathCardinality.Either)
                                    .Where(x => x.SecondaryDataPath == DataPathHelper.To(zone, (IZone z) => z.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample) ||
                                    x.PrimaryDataPath == DataPathHelper.To(zone, (IZone z) => z.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample))
                                .ForEach(x => x.IsEnabled = true);
                    })
                    .Subscribe()
                    .DisposeWith(disposables);

                #endregion CorrelatedPairs

                // Runs once at activation; the null-conditional passes a null mapping when no
                // distribution is selected yet.
                VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo?.Mapping);


                // Skip(1) drops the value WhenAnyValue emits on subscription, since the call above
                // has already set the percentiles.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.ValidationResult, a => a.Success)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running) return;

                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                    })
                    .DisposeWith(disposables);

                // Enabling or disabling the oil proportion distribution also refreshes the
                // percentiles, again skipping the initial value.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running) return;

                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                    })
                    .DisposeWith(disposables);

                // Emits when the sample or the mapping changes; handling on the dispatcher lets
                // the mapping update first. Skip(1) leaves the initial emission to the Take(1)
                // subscription below.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample, x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                    (a, b) => b == null).ObserveOnDispatcher().Skip(1)
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running) return;

                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                    })
                    .DisposeWith(disposables);

                // Take(1) handles only the initial emission, synchronously and outside the
                // dispatcher queue, and then completes.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample, x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                    (a, b) => b == null).Take(1)
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running) return;

                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                    }).DisposeWith(disposables);



                #region Deterministic IIP Calculation

                // Any change to one of the four samples reruns the deterministic calculation
                // unless Is_MC_Running is set.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.AverageNetThicknessSample,
                                            x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSample,
                                            x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample,
                                            x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample)
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running) return;

                        ViewModel.Zone.Volume.AreaXNetPayRockVolume.CalculateAsDeteriministic();
                    })
                    .DisposeWith(disposables);
                #endregion Deterministic IIP Calculation

                // Each change to the zone's product list reapplies the oil proportion rules in
                // SetOilProp.
                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.Products)
                    .Subscribe(_ => { SetOilProp(); })
                    .DisposeWith(disposables);

                // The pay zone count path takes part in correlation only while UseNumOfPayZones is
                // true, and its panel is shown only then.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones)
                    .Subscribe(usePZ =>
                    {
                        var path = DataPathHelper.To(ViewModel.Zone,
                                    (IZone a) => a.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample);

                        if (usePZ)
                        {
                            CorrelationService.Current.Activate(path);
                            NumOfPayZonesPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            CorrelationService.Current.Deactivate(path);
                            NumOfPayZonesPanel.Visibility = Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Only the average net thickness unit is updated; the maximum interval thickness label
        /// keeps the value set at activation.
        /// </summary>
        private void SetUnits()
        {
            AvgNetThicknessInput.UnitText = $"({ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnitsString.ToLower()})";
        }

        /// <summary>
        /// Applies oil proportion rules from the zone's products. If no check matches, visibility
        /// and message are left as an earlier call set them.
        /// </summary>
        public void SetOilProp()
        {
            // Oil-only forces a deterministic 100%, shown as the fraction 1 because the input uses
            // PercentageConverter, and hides the input behind a message.
            if (Products.IsPrimaryOilOnly(ViewModel.Zone.ProductIdentification.Products))
            {

                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 1;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                OilProportionInput.Visibility = System.Windows.Visibility.Collapsed;
                OilPropMessage.Visibility = System.Windows.Visibility.Visible;
                OilPropMessage.Content = "Primary product is oil. Oil Proportion set to 100%.";
            }

            // This is a separate if, not an else-if of the oil check, so both conditions are
            // always evaluated.
            if (Products.IsPrimaryGasOnly(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 0;
                OilProportionInput.Visibility = System.Windows.Visibility.Collapsed;
                OilPropMessage.Visibility = System.Windows.Visibility.Visible;
                OilPropMessage.Content = "Primary product is gas. Oil Proportion set to 0%.";
            }
            else if (Products.IsCO2Only(ViewModel.Zone.ProductIdentification.Products))
            {
                // CO₂-only is reached only when the gas-only check fails, and it is handled like
                // gas: deterministic 0% with the input hidden.
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 0;
                OilProportionInput.Visibility = System.Windows.Visibility.Collapsed;
                OilPropMessage.Visibility = System.Windows.Visibility.Visible;
                OilPropMessage.Content = "Primary product is CO₂. Oil Proportion set to 0%.";
            }


            // Oil and gas together show the input again and hide the message, but they leave the
            // deterministic checkbox and the mapping's IsEnabled as they were.
            if (Products.IsPrimaryOilAndGas(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.Visibility = System.Windows.Visibility.Visible;
                OilPropMessage.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// Closes the generic ReactiveUserControl over OptionNetPayGCFViewModel, so the partial class
    /// and its XAML can share one non-generic base type.
    /// </summary>
    public abstract class OptionNetPayGCFBase : ReactiveUserControl<OptionNetPayGCFViewModel> { }
}
