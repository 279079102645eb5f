/*
 * Builds the input form for the CO₂ EOR yield method and wires it to the view model each time the
 * view is activated. Each probabilistic input is bound to one sample on the zone's CO2Yield,
 * OilYield or Yield, with a display format, a converter and a validator, and most inputs also get
 * matching entry limits. The view also shows the method's equations as HTML, disables some
 * correlation pairs for the current zone, and recalculates the CO₂ yield when any of seven samples
 * changes. Every subscription is added to the activation's disposables, so all of them end when
 * the view deactivates.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using ZenmeTix.Volumetrics.Models.Yield;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
  /// <summary>
  /// Interaction logic for Method_CO2EORView.xaml
  /// </summary>
  public partial class Method_CO2EORView : Method_CO2EORViewBase
  {
    public Method_CO2EORView()
    {
      // Creates the named controls that the activation block below reads and writes, so it has to
      // run before any activation.
      InitializeComponent();

      // The block runs again on each activation. Because every subscription goes into disposables,
      // subscriptions are not stacked up across repeated activations.
      this
        .WhenActivated(disposables =>
        {
          // Keeps DataContext equal to ViewModel, so XAML bindings and the code-behind bindings
          // work on the same object.
          this
            .WhenAnyValue(v => v.ViewModel)
            .BindTo(this, v => v.DataContext)
            .DisposeWith(disposables);

          // Observable.Return emits the configured view type once and then completes. Every input
          // receives the value read at this moment, so a later change to UiConfig is only seen
          // after the view is activated again.
          var distributionParameterViewTypeSet = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);

          // Equation for CO₂ held as a free phase in the pores. Subscripts are drawn as font size
          // 10 inside sub tags.
          CO2TrappedInPores_Equation.HTML =
            "S<sub><font size=\"10\">" + "CO₂f" + "</font></sub> × ρ<sub><font size=\"10\">" + "CO₂r" + "</font></sub>"
            ;

          // The oil term defines the final oil saturation Sof as Soi × SF and reduces it by the
          // incremental recovery ΔRE.
          CO2DissolvedInOil_Equation.HTML =
            "(S<sub><font size=\"10\">" + "oi" + "</font></sub> × SF) × (1 - ΔRE) × R<sub><font size=\"10\">" + "Cof" + "</font></sub> " +
            "where S<sub><font size=\"10\">" + "of" + "</font></sub>=(S<sub><font size=\"10\">oi</font></sub> × SF)"
            ;

          // The brine term uses the pore fraction left after the oil and free CO₂ saturations. It
          // reuses the Sof defined in the oil equation.
          CO2DissolvedInBrine_Equation.HTML =
            "(1 - S<sub><font size=\"10\">" + "of" + "</font></sub> - S<sub><font size=\"10\">" + "CO₂f" + "</font></sub>) × R<sub><font size=\"10\">" + "Cwf" + "</font></sub>"
            ;


          // Redraws the efficiency equation whenever the method changes. Only oneParameter and
          // threeParameters are matched, so any other value keeps the HTML already shown.
          this
            .WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod)
            .Subscribe(_ =>
            {
              if (ViewModel.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod == VolumetricAndDisplacementEfficiencyType.oneParameter)
              {
                VolumetricAndDisplacementEfficiency_Equation.HTML =
                  "E<sub><font size=\"10\">" + "V" + "</font></sub>";
              }
              if (ViewModel.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod == VolumetricAndDisplacementEfficiencyType.threeParameters)
              {
                VolumetricAndDisplacementEfficiency_Equation.HTML =
                  "E<sub><font size=\"10\">" + "V" + "</font></sub> " +
                  "=E<sub><font size=\"10\">" + "h" + "</font></sub> " +
                  "× E<sub><font size=\"10\">" + "v" + "</font></sub> " +
                  "× E<sub><font size=\"10\">" + "a" + "</font></sub>";
              }

            })
            .DisposeWith(disposables);


          // The unit text is read once from the zone's prospect config, cast to the portfolio
          // interface. It is not refreshed if Zone changes while the view stays active.
          CO2DensityInput.UnitText = $"({ ((IMonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>)ViewModel.Zone.Prospect).Config.ProspectUnits.CO2UnitString_CO2DensityStr})";

          // The call receives a key string, the sample selector, the target control, an observable
          // that rebuilds the data path whenever Zone changes, the update-disable flag, the "N2"
          // format, the converters, the view-type stream and a validator. Here the validator
          // rejects values below 0.
          this
            .BindProbabilisticInput(
              "CO2.CO2Density",
              ViewModel,

              vm => vm.Zone.Yield.CO2Yield.CO2DensitySample,
              v => v.CO2DensityInput,

              this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To<double>(zone, z => z.Yield.CO2Yield.CO2DensitySample)),
              ViewModel.DisableProbabalisticInputsUpdate,

              "N2",
              NumericConverter.Instance,
              NumericConverter.Instance,
              distributionParameterViewTypeSet,
              null,
              null,
              new Validator<double>(x =>
                  ValidationHelper.Initialize(x)
                  .IsGreaterThanOrEqualTo(0, null, "N0")
                  .Validate()
                )
              )
            .DisposeWith(disposables);

          // The limits match the validator: zero upward, with no upper bound.
          CO2DensityInput.SetLimits(0, double.PositiveInfinity);


          // Runs only once the efficiency sub-view model is non-null. Each new value builds a
          // fresh combo-box view model for the current zone, while the inner host gets the view
          // model's existing instance.
          this
              .WhenAnyValue(x => x.ViewModel.VolumetricAndDisplacementEfficiencyVM)
              .WhereNotNull()
              .Subscribe(_ =>
              {
                VolumetricAndDisplacementEfficiencySelectionVMVH.ViewModel = new VolumetricAndDisplacementEfficiencyComboBoxViewModel(ViewModel.Zone);
                VolumetricAndDisplacementEfficiencyVMVH.ViewModel = ViewModel.VolumetricAndDisplacementEfficiencyVM;
              })
              .DisposeWith(disposables);

          // Percentage inputs keep a fraction from 0 to 1 in the sample. With the "P1" format,
          // 0.25 is shown as about 25.0 %, and the validator bounds 0 and 1 mean 0 % and 100 %.
          FinalCO2SaturationInput.UnitText = "(%)";

          this
            .BindProbabilisticInput(
              "CO2.FinalCO2Saturation",
              ViewModel,

              vm => vm.Zone.Yield.CO2Yield.FinalCO2SaturationSample,
              v => v.FinalCO2SaturationInput,

              this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To<double>(zone, z => z.Yield.CO2Yield.FinalCO2SaturationSample)),
              ViewModel.DisableProbabalisticInputsUpdate,

              "P1",
              PercentageConverter.Instance,
              PercentageConverter.Instance,
              distributionParameterViewTypeSet,
              null,
              null,
              new Validator<double>(x =>
                  ValidationHelper.Initialize(x)
                  .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                  .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                  .Validate()
                )
              )
            .DisposeWith(disposables);

          FinalCO2SaturationInput.SetLimits(0, 1);

          // This input is bound to the zone-level Yield.SaturationSample under the
          // "CO2.InitialOilSaturation" key, not to a sample on CO2Yield.
          InitialAverageResidualOilSaturationInput.UnitText = "(%)";

          this
            .BindProbabilisticInput(
              "CO2.InitialOilSaturation",
              ViewModel,

              vm => vm.Zone.Yield.SaturationSample,
              v => v.InitialAverageResidualOilSaturationInput,

              this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To<double>(zone, z => z.Yield.SaturationSample)),
              ViewModel.DisableProbabalisticInputsUpdate,

              "P1",
              PercentageConverter.Instance,
              PercentageConverter.Instance,
              distributionParameterViewTypeSet,
              null,
              null,
              new Validator<double>(x =>
                  ValidationHelper.Initialize(x)
                  .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                  .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                  .Validate()
                )
              )
            .DisposeWith(disposables);

          // The limits match the 0 to 1 range checked by the validator.
          InitialAverageResidualOilSaturationInput.SetLimits(0, 1);

          // The swelling factor is a plain ratio shown with four decimals. Both the validator and
          // SetLimits keep it between 1 and 4.
          OilSwellingFactorInput.UnitText = "(m³/m³)";

          this
            .BindProbabilisticInput(
              "CO2.SwellingFactor",
              ViewModel,

              vm => vm.Zone.Yield.CO2Yield.OilSwellingFactorSample,
              v => v.OilSwellingFactorInput,

              this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To<double>(zone, z => z.Yield.CO2Yield.OilSwellingFactorSample)),
              ViewModel.DisableProbabalisticInputsUpdate,

              "N4",
              NumericConverter.Instance,
              NumericConverter.Instance,
              distributionParameterViewTypeSet,
              null,
              null,
              new Validator<double>(x =>
                  ValidationHelper.Initialize(x)
                  .IsGreaterThanOrEqualTo(1, "Must be ≥ 1", "N0")
                  .IsLessThanOrEqualTo(4, "Must be ≤ 4", "N0")
                  .Validate()
                )
              )
            .DisposeWith(disposables);

          OilSwellingFactorInput.SetLimits(1, 4);

          // ΔRE is stored in OilYield.RecoveryEfficiencySample. That same path is also matched in
          // the correlation pairs that are disabled below.
          IncrementalOilRecoveryEfficiencyInput.LabelText = "Incremental Oil Recovery Efficiency during CO₂ Injection, ΔRE";

          IncrementalOilRecoveryEfficiencyInput.UnitText = "(%)";

          this
            .BindProbabilisticInput(
              "CO2.IncrementalOilRecoveryEfficiency",
              ViewModel,

              vm => vm.Zone.Yield.OilYield.RecoveryEfficiencySample,
              v => v.IncrementalOilRecoveryEfficiencyInput,

              this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To<double>(zone, z => z.Yield.OilYield.RecoveryEfficiencySample)),
              ViewModel.DisableProbabalisticInputsUpdate,

              "P1",
              PercentageConverter.Instance,
              PercentageConverter.Instance,
              distributionParameterViewTypeSet,
              null,
              null,
              new Validator<double>(x =>
                  ValidationHelper.Initialize(x)
                  .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                  .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                  .Validate()
                )
              )
            .DisposeWith(disposables);

          IncrementalOilRecoveryEfficiencyInput.SetLimits(0, 1);


          // Unlike the density unit above, this unit string comes from Lookup.ActiveProspect()
          // cast to the concrete portfolio class, not from the zone's own prospect.
          var yieldUnitString = $" ({ ((MonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>)Lookup.ActiveProspect()).Config.ProspectUnits.YieldUnitString_FVF})";

          FormationVolumeFactorInput.LabelText = "Formation Volume Factor, FVF";
          FormationVolumeFactorInput.UnitText = yieldUnitString;

          // The FVF sample also lives on OilYield. Its validator accepts values from 1 to 4, shown
          // with four decimals.
          this
            .BindProbabilisticInput(
              "CO2.FormationVolumeFactor",
              ViewModel,

              vm => vm.Zone.Yield.OilYield.FormationVolumeFactorSample,
              v => v.FormationVolumeFactorInput,

              this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To<double>(zone, z => z.Yield.OilYield.FormationVolumeFactorSample)),
              ViewModel.DisableProbabalisticInputsUpdate,

              "N4",
              NumericConverter.Instance,
              NumericConverter.Instance,
              distributionParameterViewTypeSet,
              null,
              null,
              new Validator<double>(x =>
                  ValidationHelper.Initialize(x)
                  .IsGreaterThanOrEqualTo(1, "Must be ≥ 1", "N0")
                  .IsLessThanOrEqualTo(4, "Must be ≤ 4", "N0")
                  .Validate()
                )
              )
            .DisposeWith(disposables);


          // Concentration inputs use one decimal and only need to be non-negative.
          FinalBrineCO2ConcentrationInput.UnitText = "(kg/m³)";

          this
            .BindProbabilisticInput(
              "CO2.FinalBrineCO2Concentration",
              ViewModel,

              vm => vm.Zone.Yield.CO2Yield.FinalBrineCO2ConcentrationSample,
              v => v.FinalBrineCO2ConcentrationInput,

              this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To<double>(zone, z => z.Yield.CO2Yield.FinalBrineCO2ConcentrationSample)),
              ViewModel.DisableProbabalisticInputsUpdate,

              "N1",
              NumericConverter.Instance,
              NumericConverter.Instance,
              distributionParameterViewTypeSet,
              null,
              null,
              new Validator<double>(x =>
                  ValidationHelper.Initialize(x)
                  .IsGreaterThanOrEqualTo(0, "Must be ≥ 0", "N0")
                  .Validate()
                )
              )
            .DisposeWith(disposables);

          // There is no upper limit, so any concentration of 0 or more can be entered.
          FinalBrineCO2ConcentrationInput.SetLimits(0, double.PositiveInfinity);

          FinalOilCO2ConcentrationInput.UnitText = "(kg/m³)";

          this
            .BindProbabilisticInput(
              "CO2.FinalOilCO2Concentration",
              ViewModel,

              vm => vm.Zone.Yield.CO2Yield.FinalOilCO2ConcentrationSample,
              v => v.FinalOilCO2ConcentrationInput,

              this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To<double>(zone, z => z.Yield.CO2Yield.FinalOilCO2ConcentrationSample)),
              ViewModel.DisableProbabalisticInputsUpdate,

              "N1",
              NumericConverter.Instance,
              NumericConverter.Instance,
              distributionParameterViewTypeSet,
              null,
              null,
              new Validator<double>(x =>
                  ValidationHelper.Initialize(x)
                  .IsGreaterThanOrEqualTo(0, "Must be ≥ 0", "N0")
                  .Validate()
                )
              )
            .DisposeWith(disposables);

          FinalOilCO2ConcentrationInput.SetLimits(0, double.PositiveInfinity);

          // CombineLatest emits only after both the zone and the correlation Reset stream have
          // produced a value. After that, each new zone or reset passes the zone on, and Do runs
          // the disabling pass again, so disabled pairs stay disabled after a reset. The bare
          // Subscribe() is what starts the chain.
          this
            .WhenAnyValue(x => x.ViewModel.Zone)
            .WhereNotNull()
            .CombineLatest(
              CorrelationService.Current.Reset,
              (a, b) => a)
            .Do(zone =>
            {
              // From the pairs found for solution gas GOR, disables only those whose other side
              // (primary or secondary) is the FVF sample.
              CorrelationService
                .Current
                .GetPairsFor(
                  DataPathHelper.To<double>(zone, z => z.Yield.OilYield.SolutionGasGORSample),
                  CorrelatedPairDataPathCardinality.Either)
                .Where(x =>
                  x.SecondaryDataPath == DataPathHelper.To<double>(zone, z => z.Yield.OilYield.FormationVolumeFactorSample) ||
                  x.PrimaryDataPath == DataPathHelper.To<double>(zone, z => z.Yield.OilYield.FormationVolumeFactorSample)
                )
              .ForEach(x =>
                {
                  x.IsEnabled = false;
                });

              // Disables pairs between the gas recovery efficiency and the oil recovery efficiency
              // sample, which this view uses to hold ΔRE.
              CorrelationService
                .Current
                .GetPairsFor(
                  DataPathHelper.To<double>(zone, z => z.Yield.GasYield.RecoveryEfficiencySample),
                  CorrelatedPairDataPathCardinality.Either)
                .Where(x =>
                  x.SecondaryDataPath == DataPathHelper.To<double>(zone, z => z.Yield.OilYield.RecoveryEfficiencySample) ||
                  x.PrimaryDataPath == DataPathHelper.To<double>(zone, z => z.Yield.OilYield.RecoveryEfficiencySample)
                )
              .ForEach(x =>
                {
                  x.IsEnabled = false;
                });

              // The same filter for solution-gas recovery efficiency paired with the oil recovery
              // efficiency sample.
              CorrelationService
                .Current
                .GetPairsFor(
                  DataPathHelper.To<double>(zone, z => z.Yield.OilYield.SolutionGasRecoveryEfficiencySample),
                  CorrelatedPairDataPathCardinality.Either)
                .Where(x =>
                  x.SecondaryDataPath == DataPathHelper.To<double>(zone, z => z.Yield.OilYield.RecoveryEfficiencySample) ||
                  x.PrimaryDataPath == DataPathHelper.To<double>(zone, z => z.Yield.OilYield.RecoveryEfficiencySample)
                )
              .ForEach(x =>
                {
                  x.IsEnabled = false;
                });

              // No Where filter is applied here, so every pair returned for the porosity sample is
              // disabled.
              CorrelationService
                .Current
                .GetPairsFor(
                  DataPathHelper.To<double>(zone, z => z.Yield.PorositySample),
                  CorrelatedPairDataPathCardinality.Either)
              .ForEach(x =>
                {
                  x.IsEnabled = false;
                });
            })
            .Subscribe()
            .DisposeWith(disposables);

          // Watches seven samples across CO2Yield and OilYield. ReactiveUI's WhenAnyValue also
          // emits the current values when subscribed, so Calculate can also run once on
          // activation. ObserveOnDispatcher moves the handler onto the UI thread.
          this
            .WhenAnyValue(
              vm => vm.ViewModel.Zone.Yield.CO2Yield.CO2DensitySample,
              vm => vm.ViewModel.Zone.Yield.CO2Yield.FinalCO2SaturationSample,
              vm => vm.ViewModel.Zone.Yield.CO2Yield.InitialOilSaturationSample,
              vm => vm.ViewModel.Zone.Yield.CO2Yield.OilSwellingFactorSample,
              vm => vm.ViewModel.Zone.Yield.OilYield.RecoveryEfficiencySample,
              vm => vm.ViewModel.Zone.Yield.CO2Yield.FinalBrineCO2ConcentrationSample,
              vm => vm.ViewModel.Zone.Yield.CO2Yield.FinalOilCO2ConcentrationSample
              )
            .ObserveOnDispatcher()
            .Subscribe(_ =>
            {
              // While a Monte Carlo run is in progress, sample changes do not trigger a
              // recalculation. A change made during the run is only picked up by the next change
              // to one of these samples.
              if (!VolumetricsUiHelpers.Is_MC_Running)
                ViewModel.Zone.Yield.CO2Yield.Calculate();
            })
            .DisposeWith(disposables);
        });
    }
  }
}
