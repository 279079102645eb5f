/*
 * This is the code-behind for a WPF view that edits the area-times-net-pay rock volume inputs of a
 * zone: gross interval, geometric correction factor, net-to-gross, oil proportion and number of
 * pay zones. On activation it binds each probabilistic input control to a zone sample and its
 * correlation data path, and sets validation ranges and limits. It also wires reactive
 * subscriptions that keep derived values (GCF P10/P90, oil-proportion percentiles, the
 * deterministic result) current while no Monte Carlo run is active. It adjusts correlation pairs
 * when the zone changes and shows or hides panels to match the chosen options. Every binding and
 * subscription is tied to the activation disposables, and SetOilProp forces the oil proportion
 * from the zone's product list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using static ZenmeTix.MonteCarlo.Distributions.UniformParameters.WithPercentiles;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using static ZenmeTix.Volumetrics.Wpf.Lookup;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    // ReSharper disable once RedundantExtendsListEntry
    /// <summary>
    /// Interaction logic for OptionNetPayGCFLegacy.xaml
    /// </summary>
    public partial class OptionNetPayGCFLegacy : OptionNetPayGCFLegacyBase
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public OptionNetPayGCFLegacy()
        {
            // Creates the named controls from the XAML; the activation block below reads and binds
            // those fields.
            InitializeComponent();

            // Runs on each activation; everything added to disposables is disposed on
            // deactivation, so bindings are not stacked up across repeated activations.
            this.WhenActivated(disposables =>
            {
                // Makes the XAML bindings see the same view model object that the ReactiveUI
                // bindings below use.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // A one-shot observable holding the app-wide default parameter view type, passed
                // to all five probabilistic inputs.
                var defaultParameterViewType = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);

                // Assigned once per activation from the active prospect, so a later unit change is
                // not reflected until the view activates again.
                MaxIntervalThicknessUnit.Text = $"({Lookup.ActiveProspect().Config.ProspectUnits.DepthAndThicknessUnitsStringAbrv})";
                
                // Two-way binding; the text box edits the maximum interval thickness directly.
                this.Bind(ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.MaximumIntervalThickness,
                    v => v.MaxIntervalThickness.Text)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness,
                    v => v.MaxIntervalThicknessCheckbox.IsChecked)
                    .DisposeWith(disposables);

                // The checkbox flag drives visibility: false gives Collapsed, which removes the
                // box from layout instead of just hiding it.
                this.OneWayBind(ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness,
                    v => v.MaxIntervalThickness.Visibility,
                    x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                // Same rule for the unit label, so value and unit appear and disappear together.
                this.OneWayBind(ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness,
                    v => v.MaxIntervalThicknessUnit.Visibility,
                    x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                //GFC 
                this.WhenAnyValue(x => x.GFCInput.ViewModel.ValidationResult, a => a.Success)
                    .Subscribe(this.GCF_P10_Changed)
                    .DisposeWith(disposables);

                // This and the preceding subscription both fire when the GFC input's validation
                // success flag changes, and once on subscribing. The flag value itself is ignored,
                // because each handler re-reads its percentile from the selected distribution.
                this.WhenAnyValue(x => x.GFCInput.ViewModel.ValidationResult, a => a.Success)
                    .Subscribe(this.GCF_P90_Changed)
                    .DisposeWith(disposables);

                // Rebuilds the gross interval unit label, lowercased and in parentheses, whenever
                // the global depth/thickness unit changes, and also once when the subscription
                // starts.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnits)
                    .Subscribe((_) => GrossIntervalInput.UnitText = $"({ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnitsString.ToLower()})")
                    .DisposeWith(disposables);

                //GrossInterval
                this.BindProbabilisticInput(
                        "RockVolume.AxNP.GrossInterval",
                        ViewModel,
                        vm => vm.Zone.Volume.AreaXNetPayRockVolume.GrossIntervalSample,
                        v => v.GrossIntervalInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "GrossIntervalSampleArray")),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "#,##0.###",
                        NumericConverter.Instance,
                        NumericConverter.Instance,
                        defaultParameterViewType,
                        null,
                        null,
                        (Validator<double>)(x => x.Initialize().IsGreaterThan(0).Validate()))
                        .DisposeWith(disposables);

                // Lower limit 0.1 with no upper bound (positive infinity); the validator above
                // only requires the value to be greater than 0.
                GrossIntervalInput.ViewModel.SetLimits(0.1, double.PositiveInfinity);

                // One-way only: enabling or disabling the gross interval distribution tells the
                // model whether that value is sampled. The GCF and net-to-gross flags below use
                // two-way Bind instead.
                this.WhenAnyValue(vm => vm.GrossIntervalInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .BindTo(this, v => v.ViewModel.Zone.Volume.AreaXNetPayRockVolume.isGrossIntervalSampled)
                    .DisposeWith(disposables);

                // Gives the GFC input its limit auto-calculation option from three sources. A
                // change to the app-wide setting is passed on. Later changes on the GFC view model
                // re-read that setting, but the first four Changed notifications after the switch
                // are dropped. Picking a distribution whose parameters limit on P90/P10 always
                // forces ReadOnlyMinMaxAndLimitToP90andP10.
                var autoUpdateOption = Observable.Merge(
                    ZenmeTixApp.UiConfig?.Changed(x => x.DistributionLimitsAutoCalculationOption),
                    this.WhenAnyValue(x => x.GFCInput.ViewModel)
                        .Select(x => x.Changed)
                        .Switch()
                        .Skip(4)
                        .Select(x => ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption),
                    this.WhenAnyValue(x => x.GFCInput.ViewModel.SelectedDistributionInfo)
                        .Where(x => x?.Mapping?.Parameters is ILimitingContinuousDistributionParameters<P90P10>)
                        .Select(x => DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10));

                //GFC
                this.BindProbabilisticInput(
                        "RockVolume.AxNP.GeometricCorrection_Legacy",
                        ViewModel,
                        vm => vm.Zone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSample,
                        v => v.GFCInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => zone.To(z => z.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSampleArray)),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        defaultParameterViewType,
                        autoUpdateOption,
                        validator: (Validator<double>)(x => x.Initialize().IsGreaterThanOrEqualTo(0.2, messageOverride: "Must be ≥ 20%").IsLessThanOrEqualTo(1, messageOverride: "Must be ≤ 100%").Validate()))
                        .DisposeWith(disposables);

                // Limits 0.20 to 1 match the validator's 20% to 100% range; values are fractions,
                // so 0.2 means 20%.
                GFCInput.SetLimits(0.20, 1);

                // Two-way: the model flag can switch the GFC distribution on or off, and toggling
                // it in the control updates the model.
                this.Bind(ViewModel,
                        vm => vm.Zone.Volume.AreaXNetPayRockVolume.isGeometricCorrectionFactorSampled,
                        v => v.GFCInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .DisposeWith(disposables);

                // Net-to-gross is stored as a fraction from 0 to 1, shown through the percentage
                // converter, so 1 appears as 100% in the validator message.
                this.BindProbabilisticInput(
                        "RockVolume.AxNP.NetToGross",
                        ViewModel,
                        vm => vm.Zone.Volume.AreaXNetPayRockVolume.NetToGrossSample,
                        v => v.NetToGrossRatioInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "NetToGrossSampleArray")),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        defaultParameterViewType,
                        validator: (Validator<double>)(x =>
                            x.Initialize().IsGreaterThanOrEqualTo(0, messageOverride: "Must be ≥ 0%").IsLessThanOrEqualTo(1, messageOverride: "Must be ≤ 100%").Validate()))
                        .DisposeWith(disposables);

                // Limits match the validator range of 0 to 1 (0% to 100%).
                NetToGrossRatioInput.SetLimits(0, 1);

                // Two-way, like the GCF flag above.
                this.Bind(ViewModel,
                        vm => vm.Zone.Volume.AreaXNetPayRockVolume.isNetToGrossSampled,
                        v => v.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .DisposeWith(disposables);

                // This correlation data path ends at the sample property itself, as does the
                // pay-zone count's path below; the gross interval, GCF and net-to-gross paths end
                // at a SampleArray member.
                this.BindProbabilisticInput(
                        "RockVolume.AxNP.OilProportionPercent",
                        ViewModel,
                        vm => vm.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample,
                        v => v.OilProportionInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "OilProportionPercentSample")),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        defaultParameterViewType,
                        validator: (Validator<double>)(x =>
                            x.Initialize().IsGreaterThanOrEqualTo(0, messageOverride: "Must be ≥ 0%").IsLessThanOrEqualTo(1, messageOverride: "Must be ≤ 100%").Validate()))
                        .DisposeWith(disposables);

                OilProportionInput.SetLimits(0, 1);

                // Read once per activation from the app config and cast to double so it can feed
                // both the double validator and SetLimits.
                var maxPayZones = (double)ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Config.MaxPayZones;

                // Allowed range is 1 to maxPayZones. The N0 limit format shows the bounds as whole
                // numbers in validation messages, e.g. a maximum of 10 displays as 10, not 10.000.
                this.BindProbabilisticInput("RockVolume.AxNP.NumberOfPayZones",
                        ViewModel,
                        vm => vm.Zone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample,
                        v => v.NumberOfPayZonesInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone, (IZone zone) => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "NumberOfPayZonesSample")),
                        ViewModel.DisableProbabalisticInputsUpdate,
                        "N0",
                        NumericConverter.Instance,
                        NumericConverter.Instance,
                        defaultParameterViewType,
                        validator: (Validator<double>)(x => x.Initialize().IsGreaterThanOrEqualTo(1, messageOverride: null, limitFormat: "N0").IsLessThanOrEqualTo(maxPayZones, messageOverride: null, limitFormat: "N0").Validate()))
                    .DisposeWith(disposables);

                // Control limits mirror the validator bounds exactly.
                NumberOfPayZonesInput.SetLimits(1, maxPayZones);


                // Pushes the oil-proportion percentiles once at activation; if no distribution is
                // selected, the null-conditional passes a null mapping.
                VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo?.Mapping);

                // Skip(1) drops the initial emission, since the line above has just done the same
                // work; only later changes to the success flag recompute.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.ValidationResult, a => a.Success)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        // While a Monte Carlo run is flagged, the recompute is skipped, and it is
                        // not replayed after the run ends.
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }
                    })
                    .DisposeWith(disposables);


                // Also recomputes when the oil-proportion distribution is switched on or off;
                // Skip(1) again drops the initial value.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }
                    })
                    .DisposeWith(disposables);

                // Fires when either the sample value or the mapping reference changes. The
                // selector's null test is discarded. ObserveOnDispatcher moves the handler onto
                // the UI thread and comes before Skip(1), so only the first emission is skipped.
                this.WhenAnyValue(
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample,
                        x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .ObserveOnDispatcher()
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }
                    })
                    .DisposeWith(disposables);

                // Take(1) handles just the first emission that the subscription above skips,
                // running synchronously on subscribe and then completing; together the two
                // subscriptions cover the initial state and every later change.
                this.WhenAnyValue(
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample,
                        x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }
                    })
                    .DisposeWith(disposables);

                // For each non-null zone, the two Do steps run in order: correlation view models
                // are rebuilt first, then pair enable flags are set.
                this.WhenAnyValue(x => x.ViewModel.Zone)
                    .WhereNotNull()
                    .Do((_) =>
                    {
                        CorrelationService.Current.RebuildViewModels();
                    })
                    .Do((_) =>
                    {

                        var zone = ViewModel.Zone;
                        // Data path string for the zone's average net thickness array; it is the
                        // only entry in the list, so the loop runs once.
                        var A = zone.To(z => z.Volume.AreaXNetPayRockVolume.AverageNetThicknessSampleArray);
                        List<string> dataPaths = new List<string>()
                    {
                        A
                    };
                        foreach (var data in dataPaths)
                        {
                            var list = CorrelationService.Current.GetPairsFor(data,
                                CorrelatedPairDataPathCardinality.Either).ToList();
                            // Either cardinality matches pairs where the path is primary or
                            // secondary, and every such pair is disabled.
                            CorrelationService.Current.GetPairsFor(data,
                                CorrelatedPairDataPathCardinality.Either).ForEach(x => x.IsEnabled = false);

                        }

                        // Of the gross interval's pairs, only those whose other side is the
                        // pay-zone count sample, in either position, are enabled. A gross interval
                        // / pay zones pair is enabled, while a gross interval / net-to-gross pair
                        // is left unchanged.
                        CorrelationService.Current.GetPairsFor(zone.To(z => z.Volume.AreaXNetPayRockVolume.GrossIntervalSampleArray), CorrelatedPairDataPathCardinality.Either).Where(
                        x => x.SecondaryDataPath == zone.To(z => z.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample)
                        || x.PrimaryDataPath == zone.To(z => z.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample))
                        .ForEach(x => x.IsEnabled = true);


                    })
                    .Subscribe()
                    .DisposeWith(disposables);



                // Any change to the five samples, and the first emission on subscribe, reruns the
                // deterministic calculation unless a Monte Carlo run is flagged.
                this.WhenAnyValue(
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSample,
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.NetToGrossSample,
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample,
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GrossIntervalSample,
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample
                        )
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.Zone.Volume.AreaXNetPayRockVolume.CalculateAsDeteriministic();
                        }
                    })
                    .DisposeWith(disposables);

                // Reapplies the oil-proportion rules when the product list changes, and once on
                // activation.
                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.Products)
                    .Subscribe(_ =>
                    {
                        SetOilProp();
                    })
                    .DisposeWith(disposables);

                // Turns correlation for the pay-zone count sample on or off together with its
                // panel; any value other than true takes the else branch.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones)
                    .Subscribe(usePZ =>
                    {
                        if (usePZ == true)
                        {
                            CorrelationService.Current.Activate(this.ViewModel.Zone.To(x => x.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample));
                            this.NumOfPayZonesPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            CorrelationService.Current.Deactivate(this.ViewModel.Zone.To(x => x.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample));
                            this.NumOfPayZonesPanel.Visibility = Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Sets the oil proportion from the zone's product class: oil only gives 1 (100%), and gas
        /// only or CO2 only gives 0. Each forced case ticks the deterministic checkbox, disables
        /// the distribution if one is mapped, hides the input and shows a message. The oil check
        /// and the oil-and-gas check are standalone ifs, while the gas and CO2 checks form one
        /// if/else pair. If no check matches, visibility stays as it was.
        /// </summary>
        public void SetOilProp()
        {
            // Force Oil Proportion to 100% when primary product is Oil only
            if (Products.IsPrimaryOilOnly(ViewModel.Zone.ProductIdentification.Products))
            {
                this.OilProportionInput.IsDeterministicCheckBox.IsChecked = true; 
                // The value is a fraction, so 1 is 100%; writing it also triggers the percentile
                // and deterministic subscriptions set up above.
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 1;
                
                // also disable the distribution explicitly
                if (this.OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    // Clearing IsEnabled also fires the subscription that watches this flag, which
                    // recomputes percentiles when no run is active.
                    this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                // Collapsed removes the input from layout, and the message label appears in its
                // place.
                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = "Primary product is oil. Oil Proportion set to 100%.";
            }
            if (Products.IsPrimaryGasOnly(ViewModel.Zone.ProductIdentification.Products))
            {
                this.OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (this.OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                // Zero as a fraction means no oil; here the distribution is disabled before the
                // value is written, in the reverse order of the oil branch.
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 0;
                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = "Primary product is gas. Oil Proportion set to 0%.";
            }
            else if(Products.IsCO2Only(ViewModel.Zone.ProductIdentification.Products))
            {
                this.OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (this.OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                // Same forced zero as the gas branch, reached only when the gas-only check fails.
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 0;
                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = "Primary product is CO₂. Oil Proportion set to 0%.";
            }
            // Only visibility is restored; the deterministic checkbox and the disabled
            // distribution stay as an earlier forced case left them.
            if (Products.IsPrimaryOilAndGas(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.Visibility = Visibility.Visible;
                OilPropMessage.Visibility = Visibility.Collapsed;
            }

        }


        /// <summary>
        /// The bool argument is ignored. Stores the 10th percentile (0.1) of the selected GCF
        /// distribution, or 0 if the view model, distribution info or mapping is null. Nothing is
        /// written during a Monte Carlo run.
        /// </summary>
        private void GCF_P10_Changed(bool a)
        {
            if (!VolumetricsUiHelpers.Is_MC_Running)
            {
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.GCF_P10 =
                    GFCInput.ViewModel?.SelectedDistributionInfo?.Mapping?.GetPercentileValue(0.1) ?? 0;
            }
        }

        /// <summary>
        /// Same as the P10 handler but reads the 90th percentile (0.9) into GCF_P90.
        /// </summary>
        private void GCF_P90_Changed(bool a)
        {
            if (!VolumetricsUiHelpers.Is_MC_Running)
            {
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.GCF_P90 =
                    GFCInput.ViewModel?.SelectedDistributionInfo?.Mapping?.GetPercentileValue(0.9) ?? 0;
            }
        }
    }
}
