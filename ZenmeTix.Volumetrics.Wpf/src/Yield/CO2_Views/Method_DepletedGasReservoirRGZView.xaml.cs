/*
 * Binds a CO2 yield input form to the current zone's CO2 yield model. On activation it sets the
 * view model as DataContext. For each of eight inputs it then sets a unit label from the
 * prospect's unit configuration, binds the control to the matching sample on Zone.Yield.CO2Yield
 * with a format, converters and a validator, and sets the control's limits. A pair of view hosts
 * is filled whenever the efficiency view model becomes non-null. Two subscriptions watch the eight
 * samples and rerun CO2Yield.Calculate on the dispatcher unless a Monte Carlo run is in progress;
 * every subscription is disposed on deactivation.
 */
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
    {
    public partial class Method_DepletedGasReservoirRGZView : Method_DepletedGasReservoirRGZViewBase
        {

        /// <summary>
        /// All wiring is deferred to WhenActivated, so the constructor only builds the XAML tree;
        /// the named input controls used below exist only after InitializeComponent.
        /// </summary>
        public Method_DepletedGasReservoirRGZView()
            {
            InitializeComponent();

            // The block runs on each activation, and everything added to disposables is torn down
            // on deactivation, so bindings never outlive the visible view.
            this.WhenActivated(disposables =>
                {
                // Pushing ViewModel into DataContext lets plain XAML bindings resolve against the
                // same object the code-behind binds to.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                /* inputs */
                var distributionParameterViewType = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                var limitsAutoCalculationOption = Observable.Return(ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption);

                /* CO2 density */
                CO2DensityInput.UnitText = "(" + ViewModel.Zone.Prospect.Config.ProspectUnits.CO2UnitString_CO2DensityStr + ")";
                // The unit label just above dereferences ViewModel.Zone directly, so this block
                // expects ViewModel and its Zone to be set when activation runs. The call passes a
                // key string, the sample selector, the target control, an observable that re-reads
                // the sample whenever Zone changes, the view model's update-disable flag, the "N2"
                // format (two decimals, e.g. 1.5 shows as 1.50) and the same converter in both
                // directions.
                this.BindProbabilisticInput<Method_DepletedGasReservoirRGZView, Method_DepletedGasReservoirRGZViewModel>(
                    "CO2.CO2Density",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.CO2DensitySample,
                    v => v.CO2DensityInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.CO2Yield.CO2DensitySample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "N2",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    distributionParameterViewType,
                    validator: x => x.Initialize().IsGreaterThanOrEqualTo(0).Validate()
                ).DisposeWith(disposables);
                // The lower bound 0 matches the validator's rule that density must be ≥ 0, and
                // there is no upper bound.
                CO2DensityInput.SetLimits(0, double.PositiveInfinity);

                /* VolumetricAndDisplacementEfficiency selection */
                this.WhenAnyValue(x => x.ViewModel.VolumetricAndDisplacementEfficiencyVM).WhereNotNull()
                    .Subscribe(_ =>
                        {
                        // A new combo box view model is built from the current Zone each time the
                        // efficiency view model changes, so the selection list reflects the zone
                        // in force at that moment.
                        VolumetricAndDisplacementEfficiencySelectionVMVH.ViewModel = new VolumetricAndDisplacementEfficiencyComboBoxViewModel(ViewModel.Zone);
                        // The detail host gets the efficiency view model itself; WhereNotNull
                        // above keeps a null from being assigned here.
                        VolumetricAndDisplacementEfficiencyVMVH.ViewModel = ViewModel.VolumetricAndDisplacementEfficiencyVM;
                        }).DisposeWith(disposables);

                /* CO2CompressibilityFactorSample */
                CO2CompressibilityFactorInput.UnitText = "(" + ViewModel.Zone.Prospect.Config.ProspectUnits.CompressibilityUnitStr + ")";
                // Same binding pattern as density, but no distribution parameter view type
                // argument is passed here.
                this.BindProbabilisticInput<Method_DepletedGasReservoirRGZView, Method_DepletedGasReservoirRGZViewModel>(
                    "CO2.CO2CompressibilityFactor",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.CO2CompressibilityFactorSample,
                    v => v.CO2CompressibilityFactorInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.CO2Yield.CO2CompressibilityFactorSample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "N2",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    validator: x => x.Initialize().IsGreaterThanOrEqualTo(0, "Must be ≥ 0").Validate()
                ).DisposeWith(disposables);
                // The range 0 to infinity matches the validator's "Must be ≥ 0" rule for the
                // compressibility factor.
                CO2CompressibilityFactorInput.SetLimits(0, double.PositiveInfinity);

                /* OriginalGasCompressibilityFactor */
                OriginalGasCompressibilityFactorInput.UnitText = "(" + ViewModel.Zone.Prospect.Config.ProspectUnits.CompressibilityUnitStr + ")";
                // Binds the original gas compressibility factor with the same format, converters
                // and non-negative rule as the CO2 factor above.
                this.BindProbabilisticInput<Method_DepletedGasReservoirRGZView, Method_DepletedGasReservoirRGZViewModel>(
                    "CO2.OriginalGasCompressibilityFactor",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.OriginalGasCompressibilityFactorSample,
                    v => v.OriginalGasCompressibilityFactorInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.CO2Yield.OriginalGasCompressibilityFactorSample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "N2",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    validator: x => x.Initialize().IsGreaterThanOrEqualTo(0, "Must be ≥ 0").Validate()
                ).DisposeWith(disposables);
                // The limits mirror the validator, a lower bound of 0 with no upper bound.
                OriginalGasCompressibilityFactorInput.SetLimits(0, double.PositiveInfinity);

                /* Pf */
                FinalReservoirPressureInput.UnitText = "(" + ViewModel.Zone.Prospect.Config.ProspectUnits.PressureUnitStr + ")";
                // The final pressure uses the prospect's pressure unit for its label, and like the
                // other pressure and compressibility inputs it passes no distribution parameter
                // view type.
                this.BindProbabilisticInput<Method_DepletedGasReservoirRGZView, Method_DepletedGasReservoirRGZViewModel>(
                    "CO2.FinalReservoirPressure",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.FinalReservoirPressureSample,
                    v => v.FinalReservoirPressureInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.CO2Yield.FinalReservoirPressureSample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "N2",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    validator: x => x.Initialize().IsGreaterThanOrEqualTo(0, "Must be ≥ 0").Validate()
                ).DisposeWith(disposables);
                // Pressure may be zero but never negative.
                FinalReservoirPressureInput.SetLimits(0, double.PositiveInfinity);

                /* Pi */
                OriginalReservoirPressureInput.UnitText = "(" + ViewModel.Zone.Prospect.Config.ProspectUnits.PressureUnitStr + ")";
                // The key string says InitialReservoirPressure while the control is named
                // OriginalReservoirPressureInput; both refer to the same sample.
                this.BindProbabilisticInput<Method_DepletedGasReservoirRGZView, Method_DepletedGasReservoirRGZViewModel>(
                    "CO2.InitialReservoirPressure",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.InitialReservoirPressureSample,
                    v => v.OriginalReservoirPressureInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.CO2Yield.InitialReservoirPressureSample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "N2",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    validator: x => x.Initialize().IsGreaterThanOrEqualTo(0, "Must be ≥ 0").Validate()
                ).DisposeWith(disposables);
                // The same non-negative range as the final pressure.
                OriginalReservoirPressureInput.SetLimits(0, double.PositiveInfinity);

                /* CO2 Sf */
                FinalCO2SaturationInput.UnitText = "(%)";
                // The saturation is held as a fraction and shown with "P1", which multiplies by
                // 100 and keeps one decimal, so a stored 0.35 is shown as 35.0%. That is why the
                // validator bounds are 0 and 1 while its messages say 0% and 100%.
                this.BindProbabilisticInput<Method_DepletedGasReservoirRGZView, Method_DepletedGasReservoirRGZViewModel>(
                    "CO2.FinalCO2Saturation",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.FinalCO2SaturationSample,
                    v => v.FinalCO2SaturationInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.CO2Yield.FinalCO2SaturationSample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P1",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    distributionParameterViewType,
                    validator: x => x.Initialize().IsGreaterThanOrEqualTo(0, "Must be ≥ 0%").IsLessThanOrEqualTo(1, "Must be ≤ 100%").Validate()
                ).DisposeWith(disposables);
                // The limits 0 and 1 are the fractional form of 0% to 100%, matching the
                // validator.
                FinalCO2SaturationInput.SetLimits(0, 1);

                /* Gas Saturation */
                FinalGasSaturationInput.UnitText = "(%)";
                // The gas saturation follows the same fraction-to-percent handling as the CO2
                // saturation above.
                this.BindProbabilisticInput<Method_DepletedGasReservoirRGZView, Method_DepletedGasReservoirRGZViewModel>(
                    "CO2.FinalGasSaturation",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.FinalGasSaturationSample,
                    v => v.FinalGasSaturationInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.CO2Yield.FinalGasSaturationSample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P1",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    distributionParameterViewType,
                    validator: x => x.Initialize().IsGreaterThanOrEqualTo(0, "Must be ≥ 0%").IsLessThanOrEqualTo(1, "Must be ≤ 100%").Validate()
                ).DisposeWith(disposables);
                // The control limits are again 0 to 1 in fractional form.
                FinalGasSaturationInput.SetLimits(0, 1);

                /* Dissolved CO2 concentration in free brine */
                FinalBrineCO2ConcentrationInput.UnitText = "(kg/m³)";
                // The concentration has a fixed kg/m³ label rather than a configured unit and is
                // shown with "N1", one decimal place.
                this.BindProbabilisticInput<Method_DepletedGasReservoirRGZView, Method_DepletedGasReservoirRGZViewModel>(
                    "CO2.FinalBrineCO2Concentration",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.FinalBrineCO2ConcentrationSample,
                    v => v.FinalBrineCO2ConcentrationInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.CO2Yield.FinalBrineCO2ConcentrationSample)),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "N1",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    distributionParameterViewType,
                    validator: x => x.Initialize().IsGreaterThanOrEqualTo(0, "Must be ≥ 0").Validate()
                ).DisposeWith(disposables);
                // Only the lower bound is enforced, matching the validator.
                FinalBrineCO2ConcentrationInput.SetLimits(0, double.PositiveInfinity);

                /* update when the probabilty distribution inputs are updated */
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.CO2DensitySample, x => x.ViewModel.Zone.Yield.CO2Yield.FinalGasSaturationSample,
                                  x => x.ViewModel.Zone.Yield.CO2Yield.FinalCO2SaturationSample, x => x.ViewModel.Zone.Yield.CO2Yield.FinalBrineCO2ConcentrationSample)
                                   .ObserveOnDispatcher().Subscribe(_ =>
                    {
                    // WhenAnyValue emits the current values on subscription and again whenever any
                    // of the four samples changes, and ObserveOnDispatcher moves Calculate onto
                    // the UI thread. Calculate is skipped while Is_MC_Running is set.
                    if (!VolumetricsUiHelpers.Is_MC_Running) ViewModel.Zone.Yield.CO2Yield.Calculate();
                    }).DisposeWith(disposables);
                // The second group covers the other four samples, so between the two subscriptions
                // all eight bound inputs trigger a recalculation. On activation each group emits
                // once, so Calculate can run twice.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.OriginalGasCompressibilityFactorSample, x => x.ViewModel.Zone.Yield.CO2Yield.CO2CompressibilityFactorSample,
                                  x => x.ViewModel.Zone.Yield.CO2Yield.FinalReservoirPressureSample, x => x.ViewModel.Zone.Yield.CO2Yield.InitialReservoirPressureSample)
                                   .ObserveOnDispatcher().Subscribe(_ =>
                    {
                    // This uses the same Monte Carlo guard as the first group, so edits made
                    // during a run do not start a recalculation.
                    if (!VolumetricsUiHelpers.Is_MC_Running) ViewModel.Zone.Yield.CO2Yield.Calculate();
                    }).DisposeWith(disposables);
                });
            }
        }
    }
