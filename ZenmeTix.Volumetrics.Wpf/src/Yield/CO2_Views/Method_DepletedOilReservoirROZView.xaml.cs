/*
 * Code-behind for a ReactiveUI user control that edits a zone's CO2 yield inputs and shows the
 * formulas behind them. On each activation it mirrors the view model into DataContext and fills
 * the equation labels. It then binds six probabilistic input controls to sample properties reached
 * through ViewModel.Zone, each with its own format hint, converter, validator and matching limits.
 * One subscription recalculates the CO2 yield when any watched sample is replaced, unless a run
 * flag is set. Another disables some correlation pairs whenever the zone is set or the correlation
 * service resets. Every subscription is added to the activation's disposables, so deactivation
 * releases it.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Yield;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;


namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    /// <summary>
    /// XAML cannot name a generic base type directly, so the partial view derives from this closed
    /// ReactiveUserControl type instead.
    /// </summary>
    public class Method_DepletedOilReservoirROZViewBase : ReactiveUserControl<Method_DepletedOilReservoirROZViewModel>
    {
        public Method_DepletedOilReservoirROZViewBase()
        {
        }
    }

    public partial class Method_DepletedOilReservoirROZView : Method_DepletedOilReservoirROZViewBase
    {
        public Method_DepletedOilReservoirROZView()
        {
            // Must run before WhenActivated uses the named controls, because those fields are
            // created from the XAML here.
            this.InitializeComponent();
            this.WhenActivated(disposables =>
              {
                  // Copying ViewModel into DataContext lets the XAML bindings resolve against the
                  // same view model the code-behind uses, including when it is replaced.
                  this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                  // Observable.Return emits the config value once per subscription. A config
                  // change made while the view is active reaches the inputs only on the next
                  // activation.
                  var distributionParameterViewType = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                  var distributionLimitOptions = Observable.Return(ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption);

                  // These formula labels are fixed HTML strings using sub and font tags for
                  // subscripts. They are rewritten with the same text on every activation.
                  CO2TrappedInPores_Equation.HTML = "S<sub><font size=\"10\">CO₂f</font></sub> × ρ<sub><font size=\"10\">CO₂r</font></sub>";
                  CO2DissolvedInOil_Equation.HTML = "(S<sub><font size=\"10\">oi</font></sub> × SF) × R<sub><font size=\"10\">Cof</font></sub> where S<sub><font size=\"10\">of</font></sub>=(S<sub><font size=\"10\">oi</font></sub> × SF)";
                  CO2DissolvedInBrine_Equation.HTML = "(1 - S<sub><font size=\"10\">of</font></sub> - S<sub><font size=\"10\">CO₂f</font></sub>) × R<sub><font size=\"10\">Cwf</font></sub>";

                  // WhenAnyValue emits the current method at activation and again on each change,
                  // so the label is correct from the start. A method other than the two handled
                  // here leaves the previous label text in place.
                  this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod)
                  .Subscribe(_ =>
                  {
                      if (ViewModel.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod == VolumetricAndDisplacementEfficiencyType.oneParameter)
                      {
                          VolumetricAndDisplacementEfficiency_Equation.HTML = "E<sub><font size=\"10\">V</font></sub>";
                      }
                      if (ViewModel.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod == VolumetricAndDisplacementEfficiencyType.threeParameters)
                      {
                          VolumetricAndDisplacementEfficiency_Equation.HTML = "E<sub><font size=\"10\">V</font></sub> =E<sub><font size=\"10\">h</font></sub> × E<sub><font size=\"10\">v</font></sub> × E<sub><font size=\"10\">a</font></sub>";
                      }
                  })
                  .DisposeWith(disposables);

                  // The unit string is read once from the prospect config per activation. It is
                  // not refreshed if the config changes while the view is active.
                  CO2DensityInput.UnitText = $"({ViewModel.Zone.Prospect.Config.ProspectUnits.CO2UnitString_CO2DensityStr})";
                  // The observable built from ViewModel.Zone yields a new path to CO2DensitySample
                  // whenever the zone is replaced, so the control follows the new zone. The
                  // validator rejects values below 0, and the N2 hint requests two decimals.
                  this
                        .BindProbabilisticInput(
                                "CO2.CO2Density",
                                ViewModel,
                                vm => vm.Zone.Yield.CO2Yield.CO2DensitySample,
                                v => v.CO2DensityInput,
                                this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => zone!.To(z => z.Yield.CO2Yield.CO2DensitySample)),
                                ViewModel.DisableProbabalisticInputsUpdate,
                                conversionHint: "N2",
                                vmToViewConverterOverride: NumericConverter.Instance,
                                viewToVmConverterOverride: NumericConverter.Instance,
                                viewTypeSignal: distributionParameterViewType,
                                null,
                                null,
                                x => ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0d, null, "N0").Validate()
                            ).DisposeWith(disposables);
                  // These limits match the validator: a lower bound of 0 and no upper bound.
                  CO2DensityInput.SetLimits(0, double.PositiveInfinity);

                  // WhereNotNull skips a null child view model. Each non-null value creates a
                  // fresh combo box view model for the current Zone and hands both view hosts
                  // their view models together.
                  this.WhenAnyValue(x => x.ViewModel.VolumetricAndDisplacementEfficiencyVM)
                        .WhereNotNull()
                        .Subscribe(_ =>
                        {
                            VolumetricAndDisplacementEfficiencySelectionVMVH.ViewModel = new VolumetricAndDisplacementEfficiencyComboBoxViewModel(ViewModel.Zone);
                            VolumetricAndDisplacementEfficiencyVMVH.ViewModel = ViewModel.VolumetricAndDisplacementEfficiencyVM;
                        }
                        ).DisposeWith(disposables);

                  // Saturation is stored as a fraction and shown as a percentage through
                  // PercentageConverter. For example, a stored 0.35 displays as 35.0% under the P1
                  // hint. The validator checks 0 to 1 but reports the bounds in percent.
                  FinalCO2SaturationInput.UnitText = $"(%)";
                  this
                        .BindProbabilisticInput(
                                "CO2.FinalCO2Saturation",
                                ViewModel,
                                vm => vm.Zone.Yield.CO2Yield.FinalCO2SaturationSample,
                                v => v.FinalCO2SaturationInput,
                                this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => zone!.To(z => z.Yield.CO2Yield.FinalCO2SaturationSample)),
                                ViewModel.DisableProbabalisticInputsUpdate,
                                conversionHint: "P1",
                                vmToViewConverterOverride: PercentageConverter.Instance,
                                viewToVmConverterOverride: PercentageConverter.Instance,
                                viewTypeSignal: distributionParameterViewType,
                                null,
                                null,
                                x => ValidationHelper.IsLessThanOrEqualTo(
                                        ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0d, "Must be ≥ 0%", "N0"),
                                        1d, "Must be ≤ 100%", "N0").Validate()
                            ).DisposeWith(disposables);
                    // The 0 to 1 limits are fractions, matching the validator's 0d and 1d bounds,
                    // which display as 0% and 100%.
                    FinalCO2SaturationInput.SetLimits(0, 1);

                InitialAverageResidualOilSaturationInput.UnitText = $"(%)";
                // Unlike the other inputs, this one binds the zone-level Yield.SaturationSample
                // rather than a CO2Yield sample. It uses the same fraction-as-percent handling,
                // with limits from 0 to 1.
                this
                        .BindProbabilisticInput(
                                "CO2.InitialOilSaturation",
                                ViewModel,
                                vm => vm.Zone.Yield.SaturationSample,
                                v => v.InitialAverageResidualOilSaturationInput,
                                this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => zone!.To(z => z.Yield.SaturationSample)),
                                ViewModel.DisableProbabalisticInputsUpdate,
                                conversionHint: "P1",
                                vmToViewConverterOverride: PercentageConverter.Instance,
                                viewToVmConverterOverride: PercentageConverter.Instance,
                                viewTypeSignal: distributionParameterViewType,
                                null,
                                null,
                                x => ValidationHelper.IsLessThanOrEqualTo(
                                        ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0d, "Must be ≥ 0%", "N0"),
                                        1d, "Must be ≤ 100%", "N0").Validate()
                            ).DisposeWith(disposables);
                InitialAverageResidualOilSaturationInput.SetLimits(0, 1);

                OilSwellingFactorInput.UnitText = $"(m³/m³)";
                // The swelling factor must lie between 1 and 4 inclusive, so a value of 0.9 or 4.5
                // fails validation. N4 shows four decimals.
                this
                        .BindProbabilisticInput(
                                "CO2.SwellingFactor",
                                ViewModel,
                                vm => vm.Zone.Yield.CO2Yield.OilSwellingFactorSample,
                                v => v.OilSwellingFactorInput,
                                this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => zone!.To(z => z.Yield.CO2Yield.OilSwellingFactorSample)),
                                ViewModel.DisableProbabalisticInputsUpdate,
                                conversionHint: "N4",
                                vmToViewConverterOverride: NumericConverter.Instance,
                                viewToVmConverterOverride: NumericConverter.Instance,
                                viewTypeSignal: distributionParameterViewType,
                                null,
                                null,
                                x => ValidationHelper.IsLessThanOrEqualTo(
                                        ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 1d, "Must be ≥ 1", "N0"),
                                        4d, "Must be ≤ 4", "N0").Validate()
                            ).DisposeWith(disposables);
                OilSwellingFactorInput.SetLimits(1, 4);

                FinalBrineCO2ConcentrationInput.UnitText = $"(kg/m³)";
                // The brine and oil concentration inputs share the same setup: the N1 hint, a
                // validator that rejects values below 0, and no upper limit.
                this
                        .BindProbabilisticInput(
                                "CO2.FinalBrineCO2Concentration",
                                ViewModel,
                                vm => vm.Zone.Yield.CO2Yield.FinalBrineCO2ConcentrationSample,
                                v => v.FinalBrineCO2ConcentrationInput,
                                this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => zone!.To(z => z.Yield.CO2Yield.FinalBrineCO2ConcentrationSample)),
                                ViewModel.DisableProbabalisticInputsUpdate,
                                conversionHint: "N1",
                                vmToViewConverterOverride: NumericConverter.Instance,
                                viewToVmConverterOverride: NumericConverter.Instance,
                                viewTypeSignal: distributionParameterViewType,
                                null,
                                null,
                                x => ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0d, "Must be ≥ 0", "N0").Validate()
                            ).DisposeWith(disposables);
                FinalBrineCO2ConcentrationInput.SetLimits(0, double.PositiveInfinity);

                FinalOilCO2ConcentrationInput.UnitText = $"(kg/m³)";
                this
                        .BindProbabilisticInput(
                                "CO2.FinalOilCO2Concentration",
                                ViewModel,
                                vm => vm.Zone.Yield.CO2Yield.FinalOilCO2ConcentrationSample,
                                v => v.FinalOilCO2ConcentrationInput,
                                this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => zone!.To(z => z.Yield.CO2Yield.FinalOilCO2ConcentrationSample)),
                                ViewModel.DisableProbabalisticInputsUpdate,
                                conversionHint: "N1",
                                vmToViewConverterOverride: NumericConverter.Instance,
                                viewToVmConverterOverride: NumericConverter.Instance,
                                viewTypeSignal: distributionParameterViewType,
                                null,
                                null,
                                x => ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0d, "Must be ≥ 0", "N0").Validate()
                            ).DisposeWith(disposables);
                FinalOilCO2ConcentrationInput.SetLimits(0, double.PositiveInfinity);
                // Fires once at activation and again whenever any of the six sample properties is
                // replaced on the current zone. ObserveOnDispatcher moves the handler onto the UI
                // dispatcher before Calculate runs.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.CO2DensitySample,
                                            x => x.ViewModel.Zone.Yield.CO2Yield.FinalCO2SaturationSample,
                                            x => x.ViewModel.Zone.Yield.CO2Yield.InitialOilSaturationSample,
                                            x => x.ViewModel.Zone.Yield.CO2Yield.OilSwellingFactorSample,
                                            x => x.ViewModel.Zone.Yield.CO2Yield.FinalBrineCO2ConcentrationSample,
                                            x => x.ViewModel.Zone.Yield.CO2Yield.FinalOilCO2ConcentrationSample)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        // While VolumetricsUiHelpers.Is_MC_Running is true, the emission is
                        // dropped rather than queued. A sample replaced during that time triggers
                        // no recalculation until another of these samples changes.
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.Zone.Yield.CO2Yield.Calculate();
                        }
                    })
                    .DisposeWith(disposables);

                // Correlations
                this.WhenAnyValue(x => x.ViewModel.Zone)
                .WhereNotNull()
                .CombineLatest(CorrelationService.Current.Reset, (a, b) => a)
                .Do(zone =>
                {
                    // CombineLatest waits until both the non-null zone and
                    // CorrelationService.Current.Reset have emitted, then runs again on each new
                    // value from either.
                    var correlationViewModelsToBindTo = CorrelationService.Current.GetPairsFor(zone.To(z => z.Yield.PorositySample), CorrelatedPairDataPathCardinality.AsSecondary).ToList();
                    // Every pair whose secondary side is the zone's porosity sample gets IsEnabled
                    // set to false, and this repeats after each reset or zone change.
                    CorrelationService.Current.GetPairsFor(zone.To(z => z.Yield.PorositySample), CorrelatedPairDataPathCardinality.AsSecondary)
                                                  .ForEach(x => x.IsEnabled = false);
                }
                )
                .Subscribe()
                .DisposeWith(disposables);
              });
        }
    }
}
