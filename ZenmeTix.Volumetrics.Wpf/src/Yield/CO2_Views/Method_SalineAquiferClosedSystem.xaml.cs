/*
 * Binds five probabilistic CO2 inputs of the saline-aquifer closed-system method to the zone's CO2
 * yield samples, and recalculates the yield when any of them changes. All wiring happens in
 * WhenActivated. There the view model is pushed into DataContext, and each input gets a unit
 * label, a binding to its sample and a lower limit of 0. A final subscription then calls
 * Calculate. Every binding and subscription is added to the activation's disposables, so
 * deactivating the view tears them all down and the next activation builds them again.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive;
using ZenmeTix.Volumetrics.Wpf.Views.Yield;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Volumetrics.Models.Yield;
using ZenmeTix.Volumetrics.Models;
using Serilog;
using ZenmeTix.Wpf;
using MathNet.Numerics.LinearAlgebra;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    /// <summary>
    /// Interaction logic for Method_SalineAquiferClosedSystemView.xaml
    /// </summary>
    public partial class MethodSalineAquiferClosedSystemView : MethodSalineAquiferClosedSystemViewBase
    {
        public MethodSalineAquiferClosedSystemView()
        {
            // InitializeComponent creates the named controls, such as CO2DensityInput, that the
            // activation callback uses.
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Putting the view model into DataContext lets the XAML bindings resolve against
                // it, and the binding updates DataContext again whenever ViewModel is replaced.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Observable.Return wraps the app-wide distribution parameter view setting as a
                // one-value stream. It is read once per activation and shared by all five
                // bindings.
                var distParamView = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                var distAutoOptions = Observable.Return(ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption);


                // The unit label is read from the prospect's unit configuration once per
                // activation and wrapped in parentheses, so a unit string X shows as (X).
                CO2DensityInput.UnitText = "(" + ViewModel.Zone.Prospect.Config.ProspectUnits.CO2UnitString_CO2DensityStr + ")";
                // Arguments in order are: a key string, the view model, the sample to write, the
                // target control, a stream of the current zone mapped to that sample, the view
                // model's disable signal, the N2 format string, and NumericConverter.Instance for
                // both converter arguments. These are followed by the parameter view setting, no
                // limit auto-calculation or auto-update option, and a validator chain that checks
                // the value against a lower bound of 0.
                this.BindProbabilisticInput(
                    "CO2.CO2Density",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.CO2DensitySample,
                    v => v.CO2DensityInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To<double>(z => z.Yield.CO2Yield.CO2DensitySample)),
                    this.ViewModel.DisableProbabalisticInputsUpdate,
                    "N2",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    distParamView,
                    limitAutoCalculationOptionSignal: null,
                    currentInputAutoUpdateOption: null,
                    (value) => value.Initialize().IsGreaterThanOrEqualTo(0, null, "N0").Validate()).DisposeWith(disposables);
                // The limits match the validator's floor of 0 and give the control no upper bound.
                CO2DensityInput.SetLimits(0, double.PositiveInfinity);

                // Water and bulk-rock compressibility share the CompressibilityUnitStr label.
                WaterCompressibilityInput.UnitText = "(" + ViewModel.Zone.Prospect.Config.ProspectUnits.CompressibilityUnitStr + ")";
                // This binding follows the CO2 density pattern, and only the key, sample and
                // control differ; the same holds for the three bindings below.
                this.BindProbabilisticInput(
                    "CO2.WaterCompressibility",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.WaterCompressibilitySample,
                    v => v.WaterCompressibilityInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To<double>(z => z.Yield.CO2Yield.WaterCompressibilitySample)),
                    this.ViewModel.DisableProbabalisticInputsUpdate,
                    "N2",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    distParamView,
                    limitAutoCalculationOptionSignal: null,
                    currentInputAutoUpdateOption: null,
                    (value) => value.Initialize().IsGreaterThanOrEqualTo(0, null, "N0").Validate()).DisposeWith(disposables);
                WaterCompressibilityInput.SetLimits(0, double.PositiveInfinity);

                BulkRockCompressibilityInput.UnitText = "(" + ViewModel.Zone.Prospect.Config.ProspectUnits.CompressibilityUnitStr + ")";
                this.BindProbabilisticInput(
                    "CO2.BulkRockCompressibility",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.BulkRockCompressibilitySample,
                    v => v.BulkRockCompressibilityInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To<double>(z => z.Yield.CO2Yield.BulkRockCompressibilitySample)),
                    this.ViewModel.DisableProbabalisticInputsUpdate,
                    "N2",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    distParamView,
                    limitAutoCalculationOptionSignal: null,
                    currentInputAutoUpdateOption: null,
                    (value) => value.Initialize().IsGreaterThanOrEqualTo(0, null, "N0").Validate()).DisposeWith(disposables);
                BulkRockCompressibilityInput.SetLimits(0, double.PositiveInfinity);

                // Initial and final reservoir pressure both use PressureUnitStr.
                InitialReservoirPressureInput.UnitText = "(" + ViewModel.Zone.Prospect.Config.ProspectUnits.PressureUnitStr + ")";
                this.BindProbabilisticInput(
                    "CO2.InitialReservoirPressure",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.InitialReservoirPressureSample,
                    v => v.InitialReservoirPressureInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To<double>(z => z.Yield.CO2Yield.InitialReservoirPressureSample)),
                    this.ViewModel.DisableProbabalisticInputsUpdate,
                    "N2",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    distParamView,
                    limitAutoCalculationOptionSignal: null,
                    currentInputAutoUpdateOption: null,
                    (value) => value.Initialize().IsGreaterThanOrEqualTo(0, null, "N0").Validate()).DisposeWith(disposables);
                InitialReservoirPressureInput.SetLimits(0, double.PositiveInfinity);

                FinalReservoirPressureInput.UnitText = "(" + ViewModel.Zone.Prospect.Config.ProspectUnits.PressureUnitStr + ")";
                this.BindProbabilisticInput(
                    "CO2.FinalReservoirPressure",
                    ViewModel,
                    vm => vm.Zone.Yield.CO2Yield.FinalReservoirPressureSample,
                    v => v.FinalReservoirPressureInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To<double>(z => z.Yield.CO2Yield.FinalReservoirPressureSample)),
                    this.ViewModel.DisableProbabalisticInputsUpdate,
                    "N2",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    distParamView,
                    limitAutoCalculationOptionSignal: null,
                    currentInputAutoUpdateOption: null,
                    (value) => value.Initialize().IsGreaterThanOrEqualTo(0, null, "N0").Validate()).DisposeWith(disposables);
                // All five inputs end up with the same range, 0 to positive infinity.
                FinalReservoirPressureInput.SetLimits(0, double.PositiveInfinity);

                // This watch list matches the inputs bound above, so edits to any of them
                // trigger this recalculation.
                this.WhenAnyValue(
                x => x.ViewModel.Zone.Yield.CO2Yield.CO2DensitySample,
                x => x.ViewModel.Zone.Yield.CO2Yield.WaterCompressibilitySample,
                x => x.ViewModel.Zone.Yield.CO2Yield.BulkRockCompressibilitySample,
                x => x.ViewModel.Zone.Yield.CO2Yield.InitialReservoirPressureSample,
                x => x.ViewModel.Zone.Yield.CO2Yield.FinalReservoirPressureSample)
                .ObserveOnDispatcher()
                .Subscribe(_ =>
                {
                    // WhenAnyValue emits the current five values as soon as it is subscribed, so
                    // this also runs once on each activation. ObserveOnDispatcher delivers each
                    // change on the WPF dispatcher thread before this check.
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        // Calculate is skipped while VolumetricsUiHelpers.Is_MC_Running is set, so
                        // sample changes made during that run trigger no recalculation from here.
                        ViewModel.Zone.Yield.CO2Yield.Calculate();
                    }
                }).DisposeWith(disposables);
            });
        }
    }
}
