/*
 * Builds the input form for the rock volume of one zone (Zone.Volume.AreaXNetPayRockVolume). When
 * activated, it binds the view model's values to a max-interval-thickness box, a trap style list
 * and six probabilistic inputs: gross interval, oil proportion, net to gross, crestal depth, max
 * spill point and number of pay zones. Each probabilistic input gets a correlation data path,
 * converters, a display format, a validator and matching limits. Reactive subscriptions then
 * recompute the deterministic volume, refresh oil-proportion percentiles, keep unit labels in step
 * and toggle correlations, all skipping work while a Monte Carlo run is active. SetOilProp and
 * SetTrapStyle apply product-driven and trap-driven changes, and every subscription is disposed
 * with the activation.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Volumetrics.Models;
using static ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Extensions;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    /// <summary>
    /// Interaction logic for OptionNetPayAvDGCF.xaml
    /// </summary>
    public partial class OptionNetPayAvDGCF : OptionNetPayAvDGCFBase
    {
        #region Constructor

        /// <summary>
        /// All wiring happens inside WhenActivated, so nothing here touches ViewModel until the
        /// view is activated with one set.
        /// </summary>
        public OptionNetPayAvDGCF()
        {
            InitializeComponent();

            // Each activation rebuilds every binding and subscription and reruns the one-off
            // assignments (unit label, list index, limits); deactivation disposes them all through
            // disposables.
            this.WhenActivated(disposables =>
            {
                // Pushing ViewModel into DataContext lets the XAML's own bindings resolve against
                // the same object the code-behind binds to.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.ShowTrapHelp, v => v.ShowTrapHelp)
                    .DisposeWith(disposables);

                // Opens a new "Help" window with a fresh TrapStyleHelpView each time the command
                // bound above executes; WhenAnyObservable moves to the new command if ViewModel is
                // replaced.
                this.WhenAnyObservable(v => v.ViewModel.ShowTrapHelp)
                    .Subscribe(_ =>
                    {
                        this.ShowViewInNewWindow(new TrapStyleHelpView(), "Help");
                    })
                    .DisposeWith(disposables);

                // A single-value observable of the app-wide parameter view type, read once per
                // activation and passed as viewTypeSignal to all six inputs.
                var mode = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);

                // Taken from the active prospect's configuration once per activation; unlike the
                // gross interval, crestal depth and spill point labels, the DepthAndThicknessUnits
                // subscriptions below do not update it.
                MaxIntervalThicknessUnit.Text = "(" + Lookup.ActiveProspect().Config.ProspectUnits.DepthAndThicknessUnitsStringAbrv + ")";

                this.Bind(ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.MaximumIntervalThickness,
                    v => v.MaxIntervalThickness.Text)
                    .DisposeWith(disposables);

                // Two-way, so ticking the checkbox writes UseMaxIntervalThickness and the two
                // visibility bindings below react to it.
                this.Bind(ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness,
                    v => v.MaxIntervalThicknessCheckbox.IsChecked)
                    .DisposeWith(disposables);

                // Collapsed rather than Hidden, so the unit label frees its layout space when the
                // max thickness is not used.
                this
                    .OneWayBind(ViewModel,
                        vm => vm.Zone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness,
                        v => v.MaxIntervalThicknessUnit.Visibility,
                        x => x == true ? System.Windows.Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel,
                        vm => vm.Zone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness,
                        v => v.MaxIntervalThickness.Visibility,
                        x => x == true ? System.Windows.Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                // The list order must match the TrapStyle enum ordinals and the switch in
                // SetTrapStyle, since the index and the enum are cast into each other.
                TrapStyleOptionsList.SelectedIndex = (int)ViewModel.Zone.Volume.AreaXNetPayRockVolume.TrapStyle;

                // Fires once on subscribe and again whenever the units option changes; a units
                // string "M" would give the label "(m)".
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnits)
                    .Subscribe(_ =>
                    {
                        GrossIntervalInput.UnitText = "(" + ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
                    })
                    .DisposeWith(disposables);

                // The key names the input, the lambda pair binds the sample value to the control,
                // and the WhenAnyValue yields a correlation data path that is rebuilt whenever
                // Zone changes. Values are shown with two decimals, and the validator requires at
                // least 0.1.
                this.BindProbabilisticInput(
                    "RockVolume.AxNP.GrossInterval",
                    ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.GrossIntervalSample,
                    v => v.GrossIntervalInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone,
                        (IZone zone) => DataPathHelper.To(zone, (IZone z) => z.Volume.AreaXNetPayRockVolume.GrossIntervalSampleArray)),
                    blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "N2",
                    viewToVmConverterOverride: NumericConverter.Instance, vmToViewConverterOverride: NumericConverter.Instance,
                    viewTypeSignal: mode, validator: x
                    => x.Initialize()
                        .IsGreaterThanOrEqualTo(0.1)
                        .Validate())
                .DisposeWith(disposables);

                // Two-way link between the model's sampled flag and the enabled state of the
                // control's selected distribution mapping.
                this.Bind(ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.isGrossIntervalSampled,
                    v => v.GrossIntervalInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .DisposeWith(disposables);

                // Kept equal to the validator's lower bound of 0.1 with no upper limit.
                GrossIntervalInput.SetLimits(0.1, double.PositiveInfinity);

                // The oil proportion is stored as a fraction from 0 to 1 and displayed as a
                // percentage with "P1", so 0.253 shows as 25.3%. The validator messages are
                // phrased in percent to match.
                this.BindProbabilisticInput(
                    "RockVolume.AxNP.OilProportionPercent",
                    ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample,
                    v => v.OilProportionInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone,
                        (IZone zone) => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "OilProportionPercentSample")),
                    blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "P1",
                    viewToVmConverterOverride: PercentageConverter.Instance, vmToViewConverterOverride: PercentageConverter.Instance,
                    viewTypeSignal: mode, validator: x =>
                    x.Initialize()
                        .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%")
                        .IsLessThanOrEqualTo(1, "Must be ≤ 100%")
                        .Validate())
                .DisposeWith(disposables);

                // Limits stay in fraction units (0 to 1) to match the stored value, not the
                // displayed percentage.
                OilProportionInput.SetLimits(0, 1);

                // Net to gross is also a 0–1 fraction shown in percent; limitFormat "N0" prints
                // the bounds in validation messages as whole numbers, 0 and 1.
                this.BindProbabilisticInput(
                    "RockVolume.AxNP.NetToGross",
                    ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.NetToGrossSample,
                    v => v.NetToGrossRatioInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone,
                        (IZone zone) => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "NetToGrossSampleArray")),
                    blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "P1",
                    viewToVmConverterOverride: PercentageConverter.Instance, vmToViewConverterOverride: PercentageConverter.Instance,
                    viewTypeSignal: mode, validator: x =>
                    x.Initialize()
                        .IsGreaterThanOrEqualTo(0, limitFormat: "N0")
                        .IsLessThanOrEqualTo(1, limitFormat: "N0")
                        .Validate())
                .DisposeWith(disposables);

                NetToGrossRatioInput.SetLimits(0, 1);

                this.Bind(ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.isNetToGrossSampled,
                    v => v.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .DisposeWith(disposables);

                // Same unit-label refresh pattern as for the gross interval, applied to the
                // crestal depth input.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnits)
                    .Subscribe(_ =>
                    {
                        CrestalDepthInput.UnitText = "(" + ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
                    })
                    .DisposeWith(disposables);

                // Crestal depth is shown as a whole number ("N0") and must be strictly greater
                // than zero.
                this.BindProbabilisticInput(
                    "RockVolume.AxNP.CrestalDepth",
                    ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.CrestalDepthSample,
                    v => v.CrestalDepthInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone,
                        (IZone zone) => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "CrestalDepthSampleArray")),
                    blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "N0",
                    viewToVmConverterOverride: NumericConverter.Instance, vmToViewConverterOverride: NumericConverter.Instance,
                    viewTypeSignal: mode,
                    validator: x
                    => x.Initialize().IsGreaterThan(0).Validate())
                    .DisposeWith(disposables);

                CrestalDepthInput.SetLimits(0, double.PositiveInfinity);

                this.Bind(ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.isCrestalDepthSampled,
                    v => v.CrestalDepthInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .DisposeWith(disposables);

                // Same unit-label refresh pattern, applied to the max spill point input.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnits)
                    .Subscribe(_ =>
                    {
                        MaxSpillPointInput.UnitText = "(" + ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
                    })
                    .DisposeWith(disposables);

                // Same shape as the crestal depth binding: whole-number display and a strictly
                // positive validator.
                this.BindProbabilisticInput(
                    "RockVolume.AxNP.MaxSpillPoint",
                    ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.MaximumSpillPointSample,
                    v => v.MaxSpillPointInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone,
                        (IZone zone) => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "MaximumSpillPointSampleArray")),
                    blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "N0",
                    viewToVmConverterOverride: NumericConverter.Instance, vmToViewConverterOverride: NumericConverter.Instance,
                    viewTypeSignal: mode,
                    validator: x
                    => x.Initialize()
                        .IsGreaterThan(0)
                        .Validate())
                    .DisposeWith(disposables);

                MaxSpillPointInput.SetLimits(0, double.PositiveInfinity);

                this.Bind(ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.isMaxSpillPointSampled,
                    v => v.MaxSpillPointInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .DisposeWith(disposables);

                // Read once per activation; the same value caps both the validator and the control
                // limits below.
                var mazPayZones = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.MaxPayZones;
                
                // Pay zones are shown as whole numbers and must lie from 1 to the configured
                // maximum. The data path is NumberOfPayZonesSample, the same path used by the
                // correlation code further down.
                this.BindProbabilisticInput(
                    "RockVolume.AxNP.NumberOfPayZones",
                    ViewModel,
                    vm => vm.Zone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample,
                    v => v.NumberOfPayZonesInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone,
                        (IZone zone) => DataPathHelper.To(zone, "Volume", "AreaXNetPayRockVolume", "NumberOfPayZonesSample")),
                    blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "N0",
                    viewToVmConverterOverride: NumericConverter.Instance, vmToViewConverterOverride: NumericConverter.Instance,
                    viewTypeSignal: mode,
                    validator: x
                    => x.Initialize()
                        .IsGreaterThanOrEqualTo(1, limitFormat: "N0")
                        .IsLessThanOrEqualTo(mazPayZones, limitFormat: "N0")
                        .Validate())
                    .DisposeWith(disposables);
                
                NumberOfPayZonesInput.SetLimits(1, mazPayZones);

                // Seeds the oil-proportion percentiles at activation; the null-conditional lets a
                // missing SelectedDistributionInfo pass a null mapping instead of throwing.
                VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo?.Mapping);

                // Skip(1) drops the value emitted on subscribe, so percentiles are recomputed only
                // when the validation result actually changes, and never during a Monte Carlo run.
                this.WhenAnyValue(
                    x => x.OilProportionInput.ViewModel.ValidationResult,
                        (ZenmeTix.Utility.ValidationResult a) => a.Success)
                        .Skip(1)
                        .Subscribe(_ =>
                        {
                            if (!VolumetricsUiHelpers.Is_MC_Running)
                                VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        })
                        .DisposeWith(disposables);

                // Same refresh, triggered when the oil-proportion mapping is enabled or disabled
                // after activation.
                this.WhenAnyValue(
                    x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                        .Skip(1)
                        .Subscribe(_ =>
                        {
                            if (!VolumetricsUiHelpers.Is_MC_Running)
                                VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        })
                        .DisposeWith(disposables);

                // Emits when either the sample or the mapping changes. ObserveOnDispatcher moves
                // the handler onto the UI thread, and Skip(1) leaves the first emission to the
                // Take(1) subscription below.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample, x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null)
                    .ObserveOnDispatcher()
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                    })
                    .DisposeWith(disposables);

                // Handles only the first emission, which arrives on subscribe, so the two
                // subscriptions together cover initial and later changes without overlap.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample, x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null)
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                    })
                    .DisposeWith(disposables);

                // For each non-null zone, finds the correlation pairs that involve the gross
                // interval path and re-enables those whose other end is the number-of-pay-zones
                // path. Do carries the side effect, and the empty Subscribe starts it.
                this.WhenAnyValue(x => x.ViewModel.Zone)
                    .WhereNotNull()
                    .Do(zone =>
                    {
                        CorrelationService.Current.GetPairsFor(DataPathHelper.To(zone, (IZone z) => z.Volume.AreaXNetPayRockVolume.GrossIntervalSampleArray), CorrelatedPairDataPathCardinality.Either)
                            .Where(x => x.SecondaryDataPath == DataPathHelper.To(zone, (IZone z) => z.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample) ||
                            x.PrimaryDataPath == DataPathHelper.To(zone, (IZone z) => z.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample))
                        .ForEach(x => x.IsEnabled = true);
                    })
                    .Subscribe()
                    .DisposeWith(disposables);
                    
                // WhenAnyValue emits once on subscribe and again when any of the seven values
                // changes. Each emission reruns the deterministic calculation unless a Monte Carlo
                // run is in progress. Because TrapStyle is included, SetTrapStyle's write also
                // triggers a recalculation.
                this.WhenAnyValue(
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GrossIntervalSample,
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample,
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.NetToGrossSample,
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.CrestalDepthSample,
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.MaximumSpillPointSample,
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample,
                        x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.TrapStyle
                    )
                    .Subscribe(_ =>
                 {
                     if (!VolumetricsUiHelpers.Is_MC_Running)
                     {
                         ViewModel.Zone.Volume.AreaXNetPayRockVolume.CalculateAsDeteriministic();
                     }
                 })
                .DisposeWith(disposables);

                // Also emits the current index on subscribe, so SetTrapStyle runs once at
                // activation and loads the image for the index set above.
                this.WhenAnyValue(v => v.TrapStyleOptionsList.SelectedIndex)
                    .Subscribe(_ =>
                    {
                        SetTrapStyle();
                    })
                    .DisposeWith(disposables);

                // Reapplies the oil-proportion rules whenever the zone's product list is replaced,
                // including once at activation.
                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.Products)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            SetOilProp();
                        }
                    })
                    .DisposeWith(disposables);

                // Turning pay zones on activates correlation for the NumberOfPayZonesSample path
                // and shows its panel; turning it off deactivates that path and collapses the
                // panel. The path is built from the Zone current at each emission.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones)
                .Subscribe(usePZ =>
                {
                    var path = DataPathHelper.To(ViewModel.Zone, (IZone x) => x.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample);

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

        #endregion

        #region Methods

        /// <summary>
        /// Fixes the oil proportion from the primary product. Oil-only gives 1, while gas-only or
        /// CO2-only gives 0. In each of these cases the input becomes deterministic, its mapping is
        /// disabled, the input is hidden and a message is shown. Only oil-and-gas shows the input
        /// again, so a product set matching none of the four checks leaves visibility unchanged.
        /// </summary>
        public void SetOilProp()
        {
            if(Products.IsPrimaryOilOnly(ViewModel.Zone.ProductIdentification.Products))
            {
                // Switching the input to deterministic makes the fixed value below the single
                // value used, rather than a distribution.
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                // 1 is the fraction form of 100%, matching the 0–1 storage used by the
                // PercentageConverter binding; the assignment also triggers the recalculation and
                // percentile subscriptions.
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 1;
                // The mapping can be absent, so it is disabled only when the whole chain exists.
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = "Primary product is oil. Oil Proportion set to 100%.";
            }

            // This is a separate if, not an else-if, so it is checked even after the oil-only
            // branch ran; the CO2 test below runs only when this gas test is false.
            if (Products.IsPrimaryGasOnly(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;

                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }

                ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 0;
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

                ViewModel.Zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 0;
                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = "Primary product is CO₂. Oil Proportion set to 0%.";
            }

            // The only branch that makes the input visible again; it hides the message but leaves
            // the deterministic checkbox and the mapping state as previous branches set them.
            if(Products.IsPrimaryOilAndGas(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.Visibility = Visibility.Visible;
                OilPropMessage.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Writes the selected index into the model as a TrapStyle, then shows the matching
        /// diagram, using the same index-to-enum mapping the constructor relies on.
        /// </summary>
        public void SetTrapStyle()
        {
            // The cast does no range check, so an index of -1 (nothing selected) becomes TrapStyle
            // value -1.
            ViewModel.Zone.Volume.AreaXNetPayRockVolume.TrapStyle = (TrapStyle)this.TrapStyleOptionsList.SelectedIndex;

            // Stays empty when the index falls outside 0–4, because no case matches.
            string trap = "";

            switch (TrapStyleOptionsList.SelectedIndex)
            {
                case 0:
                    trap = @"/Views/Images/TrapStyles/Steepening.png";
                    break;

                case 1:
                    trap = @"/Views/Images/TrapStyles/FaultBlock.png";
                    break;

                case 2:
                    trap = @"/Views/Images/TrapStyles/Anticline.png";
                    break;

                case 3:
                    trap = @"/Views/Images/TrapStyles/HorstBlock.png";
                    break;

                case 4:
                    trap = @"/Views/Images/TrapStyles/TruncatedHorst.png";
                    break;
            }

            // A new BitmapImage is created on every call and replaces the previous source.
            TrapStyleImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(trap, UriKind.Relative));
        }

        #endregion
         
    }
}
