/*
 * Code-behind for a yield page that connects a zone's view model to oil, gas and CO₂ yield
 * controls through ReactiveUI. The constructor reads unit labels from the active prospect's
 * config. Inside WhenActivated it sets up bindings, probabilistic surface-loss inputs, live
 * current-yield readouts and commands, and deactivates correlation families tied to this zone.
 * After that, SetCorrelations decides which correlation pairs stay enabled whenever the product
 * identification changes, and SetHCYieldOptions reshapes labels and panel visibility whenever the
 * product set changes. Both helpers read ViewModel.Zone directly, so they only work once the view
 * is activated with a view model.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Yield;
using ZenmeTix.Volumetrics.Wpf.Views.Controls;
using ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views;
using ZenmeTix.Volumetrics.Wpf.Views.Yield.Gas_Views;
using ZenmeTix.Volumetrics.Wpf.Views.Yield.Oil_Views;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield {
    /// <summary>
    /// Interaction logic for YieldView.xaml
    /// </summary>
    public partial class YieldView {
        /// <summary>
        /// The unit reads here run outside WhenActivated, so the unit labels reflect the prospect
        /// that was active when the view was constructed, not when it is later re-activated.
        /// </summary>
        public YieldView() {
            InitializeComponent();

            var productlist = Lookup.ActiveProspect()?.Data.Products;
            var iprospect = Lookup.ActiveProspect()?.Config;
            string mcfName = "MCF";
            string bblName = "BBL";
            var rockUnit = iprospect.ProspectUnits.RockVolumeUnitsString;

            // Each unit label is wrapped as " (abbr)"; for an abbreviation "abc" the text becomes
            // " (abc)", which sits after the caption in the XAML.
            OilYieldUnit.Text = " (" + iprospect.ProspectUnits
                .YieldUnitString_OilAbrv + ")";
            GasYieldUnit.Text = " (" + iprospect.ProspectUnits
                .YieldUnitString_GasAbrv + ")";

            string GasFactorUnit = " (" + iprospect.ProspectUnits
                .YieldUnitString_FVF + ")";
            string OilFactorUnit = " (" + iprospect.ProspectUnits
                .YieldUnitString_GEF + ")";

            // Everything registered with DisposeWith(disposables) is torn down on deactivation and
            // registered again on the next activation, so each activation repeats the correlation
            // deactivation and the initial emissions below.
            this.WhenActivated(disposables => {
                // Pushing ViewModel into DataContext lets plain XAML bindings resolve against the
                // same object the ReactiveUI bindings use.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Observable.Return emits the config value once per subscription, so later edits
                // to the UI config reach these inputs only after the view is re-activated.
                IObservable<DistributionParameterViewType>
                    distributionViewType = Observable.Return(
                        ZenmeTixApp.UiConfig.DistributionParameterViewType);
                IObservable<DistributionLimitOptions>
                    distributionLimitOptions = Observable.Return(
                        ZenmeTixApp.UiConfig
                            .DistributionLimitsAutoCalculationOption);

                // The oil stats child view model can be assigned after activation, so ShowPmean is
                // turned off each time a non-null one appears rather than once up front.
                this.WhenAnyValue(x => x.OilStatsOneLine.ViewModel)
                    .WhereNotNull()
                    .Subscribe(_ => {
                        OilStatsOneLine.ViewModel.ShowPmean = false;
                    })
                    .DisposeWith(disposables);

                // WhenAnyValue over the four oil samples fires once at activation and again when
                // any of them changes. While the Monte Carlo flag is set the handler returns early
                // and the previous text stays. Otherwise it shows Recoverable formatted N0, e.g.
                // 12345.6 becomes "12,346" in an en-US culture, or "NA" when the zone has no
                // primary oil.
                this.WhenAnyValue(v => v.ViewModel.Zone.Yield.OilYield
                        .RecoveryEfficiencySample,
                    v => v.ViewModel.Zone.Yield.OilYield
                        .FormationVolumeFactorSample,
                    v => v.ViewModel.Zone.Yield.OilYield
                        .SaturationSample,
                    v => v.ViewModel.Zone.Yield.OilYield
                        .PorositySample)
                    .Subscribe(_ => {
                        if (VolumetricsUiHelpers.Is_MC_Running)
                            return;
                        CurrentOilYield.Text = ViewModel.Zone.ProductIdentification.Products.HasPrimaryOil()
                            ? ViewModel.Zone.Yield.OilYield.Recoverable.ToString("N0")
                            : "NA";
                    }).DisposeWith(disposables);

                // Same pattern as the oil readout, except that saturation is taken from the
                // zone-level Yield.SaturationSample rather than from GasYield.
                this.WhenAnyValue(v => v.ViewModel.Zone.Yield.GasYield
                        .RecoveryEfficiencySample,
                    v => v.ViewModel.Zone.Yield.GasYield
                        .GasExpansionFactorSample,
                    v => v.ViewModel.Zone.Yield.GasYield
                        .PorositySample,
                    v => v.ViewModel.Zone.Yield
                        .SaturationSample)
                    .Subscribe(_ => {
                        if (VolumetricsUiHelpers.Is_MC_Running)
                            return;
                        CurrentGasYield.Text =
                            ViewModel.Zone.ProductIdentification.Products.HasPrimaryGas()
                                ? ViewModel.Zone.Yield.GasYield.Recoverable.ToString("N0")
                                : "NA";
                    }).DisposeWith(disposables);

                // Unlike the oil and gas readouts, this one is not gated on the product set, and
                // it uses N2, so 0.456 shows as "0.46".
                this.WhenAnyValue(v => v.ViewModel.Zone.Yield.CO2Yield
                        .CO2StorageYield)
                    .Subscribe(_ => {
                        if (VolumetricsUiHelpers.Is_MC_Running)
                            return;
                        CurrentCO2StorageYield.Text =
                            ViewModel.Zone.Yield.CO2Yield.CO2StorageYield.ToString("N2");
                    }).DisposeWith(disposables);

                // BindCommand wires the button to ShowYieldHelp; the next subscription reacts to
                // each execution and opens a new help window every time, using the units of
                // whichever prospect is active at that moment.
                this.BindCommand(this.ViewModel,
                    vm => vm.ShowYieldHelp, v => v.YieldInfoPopUpButton)
                    .DisposeWith(disposables);
                this.WhenAnyObservable(v => v.ViewModel.ShowYieldHelp)
                    .Subscribe(_ =>
                        DialogHelpers.ShowViewInNewWindow(
                            this,
                            new _HelpViews.YieldInformationView(Lookup.ActiveProspect().Config.ProspectUnits),
                            "Yield Information")
                    ).DisposeWith(disposables);

                // deactivation of correlations
                var yieldcorrx = ViewModel.Zone.Prospect.Correlations
                    .Where(y => y.Parameters
                        .Any(dp => dp.DataPath
                            .Contains(this.ViewModel.Zone.Guid.ToString())))
                    .FirstOrDefault(l => l.Parameters.Any(lp => lp.CodeName.Contains("Yield"))) as Correlation;
                // Each of these three searches takes the first correlation that has a parameter
                // whose DataPath contains this zone's Guid and a parameter whose CodeName contains
                // the fragment; the two conditions may be met by different parameters. The as-cast
                // yields null for results that are not Correlation.
                var co2corrx = ViewModel.Zone.Prospect.Correlations
                    .Where(y => y.Parameters
                        .Any(dp => dp.DataPath
                            .Contains(this.ViewModel.Zone.Guid.ToString())))
                    .FirstOrDefault(l => l.Parameters.Any(lp => lp.CodeName.Contains("CO2"))) as Correlation;
                var rprcorrx = ViewModel.Zone.Prospect.Correlations
                    .Where(y => y.Parameters
                        .Any(dp => dp.DataPath
                            .Contains(this.ViewModel.Zone.Guid.ToString())))
                    .FirstOrDefault(l => l.Parameters
                        .Any(lp => lp.CodeName.Contains("ReservoirProperties"))) as Correlation;

                // Only the first definition's Primary is used. Its DataPathPattern is a format
                // string whose placeholder is filled with the zone Guid to give the concrete path
                // handed to DeactivateFamily. This runs before the product-identification
                // subscription below, which then sets IsEnabled on individual pairs.
                if (rprcorrx != null && rprcorrx.Definitions.Count > 0)
                {
                    var primaryDataPath = String.Format(ParameterService.Current.TryGetInfo(
                            rprcorrx.Definitions.First().Primary).Item2.DataPathPattern,
                        this.ViewModel.Zone.Guid.ToString());
                    CorrelationService.Current.DeactivateFamily(primaryDataPath);
                }

                if (yieldcorrx != null && yieldcorrx.Definitions.Count > 0)
                {
                    var primaryDataPath = String.Format(ParameterService.Current.TryGetInfo(
                            yieldcorrx.Definitions.First().Primary).Item2.DataPathPattern,
                        this.ViewModel.Zone.Guid.ToString());
                    CorrelationService.Current.DeactivateFamily(primaryDataPath);
                }

                if (co2corrx != null && co2corrx.Definitions.Count > 0)
                {
                    var primaryDataPath = String.Format(ParameterService.Current.TryGetInfo(
                            co2corrx.Definitions.First().Primary).Item2.DataPathPattern,
                        this.ViewModel.Zone.Guid.ToString());
                    CorrelationService.Current.DeactivateFamily(primaryDataPath);
                }

                // Select plus Switch follows whichever ProductIdentification object is current.
                // StartWith makes SetCorrelations run immediately on activation, Changed makes it
                // run again on every property change of that object, and Switch drops the old
                // object's stream when it is replaced.
                this.WhenAnyValue(v => v.ViewModel.Zone.ProductIdentification)
                    .Where(x => x != null)
                    .Select(x => x.Changed().Select(_ => x).StartWith(x))
                    .Switch()
                    .Do(pi => {
                        SetCorrelations();
                    })
                    .Subscribe()
                    .DisposeWith(disposables);

                // Each child view model is pushed into its host control, and the host follows it
                // if the property is later replaced.
                this.OneWayBind(ViewModel, vm => vm.ReservoirPropertiesVM,
                        v => v.ReservoirPropertiesVMVH.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.CO2ReservoirParametersVM,
                        v => v.CO2ReservoirPropertiesVMVH.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.CO2InjectionVM,
                        v => v.CO2VMVH.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.OilYieldVM,
                        v => v.OilVMVH.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.GasYieldVM,
                        v => v.GasVMVH.ViewModel)
                    .DisposeWith(disposables);

                // The fuel/flared input panel is shown only while the zone's SurfaceLossFuelFlared
                // flag is true.
                this.OneWayBind(ViewModel,
                        x => x.Zone.ProductIdentification.SurfaceLossFuelFlared,
                        v => v.SurfaceLossFuelFlaredPanel.Visibility,
                        z => z
                            ? Visibility.Visible
                            : Visibility.Collapsed)
                    .DisposeWith(disposables);

                // The data path is recomputed from the current zone with To(...), so the input
                // follows a zone swap. Values are stored as fractions, shown with P2 through the
                // percentage converter, and the validator allows 0 to 1 inclusive, so 0.15 passes
                // and 1.2 fails with "Must be ≤ 100%".
                this.BindProbabilisticInput(
                        "Yield.SurfaceLossFuelFlared",
                        ViewModel,
                        vm =>
                            vm.Zone.Yield.GasYield.SurfaceLossFlaredSample,
                        v => v.SurfaceLossFuelFlared,
                        this.WhenAnyValue(v => v.ViewModel.Zone)
                            .Select(zone => zone.To(
                                z => z.Yield.GasYield.SurfaceLossFlaredSample)),
                        null,
                        "P2",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        distributionViewType,
                        null,
                        null,
                        x =>
                            ValidationHelper.Initialize(x)
                            .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                            .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                            .Validate())
                    .DisposeWith(disposables);

                // The control limits match the 0 to 1 range enforced by the validator above.
                SurfaceLossFuelFlared.SetLimits(0.0, 1.0);

                // inert gas
                this.OneWayBind(ViewModel,
                        x => x.Zone.ProductIdentification,
                        v => v.SurfaceLossNotModeled.Visibility,
                        x => x.SurfaceLossFuelFlared == false &&
                             x.SurfaceLossInerts == false
                            ? Visibility.Visible
                            : Visibility.Collapsed)
                    .DisposeWith(disposables);

                // This panel follows SurfaceLossInerts the same way the flared panel follows its
                // flag; the preceding binding shows the "not modeled" notice only when both flags
                // are false.
                this.OneWayBind(ViewModel,
                        x => x.Zone.ProductIdentification.SurfaceLossInerts,
                        v => v.SurfaceLossInertsPanel.Visibility,
                        z => z
                            ? Visibility.Visible
                            : Visibility.Collapsed)
                    .DisposeWith(disposables);

                // This input is configured like the flared input, with the same fraction range and
                // messages, but it targets SurfaceLossNonHCSample.
                this.BindProbabilisticInput(
                        "Yield.SurfaceLossInerts",
                        ViewModel,
                        vm =>
                            vm.Zone.Yield.GasYield.SurfaceLossNonHCSample,
                        v => v.SurfaceLossInerts,
                        this.WhenAnyValue(v => v.ViewModel.Zone)
                            .Select(zone => zone.To(
                                z => z.Yield.GasYield.SurfaceLossNonHCSample)),
                        null,
                        "P2",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        distributionViewType,
                        null,
                        null,
                        x =>
                            ValidationHelper.Initialize(x)
                            .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                            .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                            .Validate())
                    .DisposeWith(disposables);
                SurfaceLossInerts.SetLimits(0.0, 1.0);

                // SetHCYieldOptions reruns for each non-null Products value, including the current
                // value emitted at activation.
                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.Products)
                    .WhereNotNull()
                    .Subscribe(_ => {
                        SetHCYieldOptions();
                    })
                    .DisposeWith(disposables);

                // FirstAsync takes only the first value, so this path triggers the mini-sim build
                // at most once per activation; InvokeCommand still skips the call if the command
                // cannot execute at that moment.
                this.WhenAnyObservable(x => x.ViewModel.CanBuildHCYieldMiniSimViewModel)
                    .FirstAsync()
                    .ToUnit()
                    .InvokeCommand(this.ViewModel, x => x.BuildHCYieldMiniSim)
                    .DisposeWith(disposables);

                // WhereNotNull keeps an already shown mini-sim view model in place if the property
                // is set back to null.
                this.WhenAnyValue(x => x.ViewModel.HCYieldMiniSimViewModel)
                    .WhereNotNull()
                    .BindTo(this, x => x.HCYieldMiniSimView.ViewModel)
                    .DisposeWith(disposables);

                // oil output
                this.OneWayBind(ViewModel,
                        vm => vm.RockVolumeModel.OilPropP01,
                        v => v.OilStatsOneLine.ViewModel.P01)
                    .DisposeWith(disposables);

                // Each RockVolumeModel oil statistic is pushed into the matching property of the
                // stats line's own view model.
                this.OneWayBind(ViewModel,
                        vm => vm.RockVolumeModel.OilPropP10,
                        v => v.OilStatsOneLine.ViewModel.P10)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                        vm => vm.RockVolumeModel.OilPropP50,
                        v => v.OilStatsOneLine.ViewModel.P50)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                        vm => vm.RockVolumeModel.OilPropP90,
                        v => v.OilStatsOneLine.ViewModel.P90)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                        vm => vm.RockVolumeModel.OilPropP99,
                        v => v.OilStatsOneLine.ViewModel.P99)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                        vm => vm.RockVolumeModel.OilPropMean,
                        v => v.OilStatsOneLine.ViewModel.Mean)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                        vm => vm.RockVolumeModel.OilPropP10P90Ratio,
                        v => v.OilStatsOneLine.ViewModel.P10P90Ratio)
                    .DisposeWith(disposables);
                this.WhenAnyValue(x => x.OilStatsOneLine.ViewModel)
                    .WhereNotNull()
                    .Subscribe(_ => {
                        // Converts the stats values to whole-number percent text, so 0.42 displays
                        // as "42%" in an en-US culture.
                        OilStatsOneLine.ViewModel.InstanceToViewConversion = x => $"{x:P0}"; // to show fractions as percentages
                    })
                    .DisposeWith(disposables);
                // This only marks distributions inactive and only runs when the zone is not
                // primary oil and gas together, so an oil-and-gas zone skips every check inside,
                // including the condensate and surface-loss ones. This subscription is not added
                // to disposables.
                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.Products)
                    .Subscribe(_ => {
                        if (!Products.IsPrimaryOilAndGas(this.ViewModel.Zone.ProductIdentification.Products))
                        {
                            if (Products.IsPrimaryOilOnly(this.ViewModel.Zone.ProductIdentification.Products))
                            {
                                // In an oil-only zone, the gas expansion and gas recovery
                                // distributions for this zone are marked inactive so they no
                                // longer take part.
                                this.ViewModel.Zone.Guid.MakeYieldDistributionInactive("GasYield.GasExpansionFactorSample");
                                this.ViewModel.Zone.Guid.MakeYieldDistributionInactive("GasYield.RecoveryEfficiencySample");
                            }

                            if (Products.IsPrimaryGasOnly(this.ViewModel.Zone.ProductIdentification.Products))
                            {
                                this.ViewModel.Zone.Guid.MakeYieldDistributionInactive("OilYield.FormationVolumeFactorSample");
                                this.ViewModel.Zone.Guid.MakeYieldDistributionInactive("OilYield.RecoveryEfficiencySample");
                            }

                            // Each missing secondary product disables the distributions that only
                            // matter when that product is present.
                            if (!ViewModel.Zone.ProductIdentification.Products.Contains(Products.CondensateFromFreeGas))
                            {
                                this.ViewModel.Zone.Guid.MakeYieldDistributionInactive("GasYield.CondensateSample");
                                this.ViewModel.Zone.Guid.MakeYieldDistributionInactive("GasYield.CondensateRecoveryEfficiencySample");
                                this.ViewModel.Zone.Guid.MakeYieldDistributionInactive("GasYield.FreeGasShrinkageSample");
                            }

                            if (!ViewModel.Zone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas))
                            {
                                this.ViewModel.Zone.Guid.MakeYieldDistributionInactive("OilYield.CondensateSample");
                                this.ViewModel.Zone.Guid.MakeYieldDistributionInactive("OilYield.SolutionGasShrinkageSample");
                            }

                            if (!ViewModel.Zone.ProductIdentification.Products.Contains(Products.SolutionGas))
                            {
                                this.ViewModel.Zone.Guid.MakeYieldDistributionInactive("OilYield.SolutionGasGORSample");
                                this.ViewModel.Zone.Guid.MakeYieldDistributionInactive("OilYield.SolutionGasRecoveryEfficiencySample");
                            }

                            // Surface-loss distributions are made inactive when their flag is off,
                            // matching the collapsed input panels above.
                            if (ViewModel.Zone.ProductIdentification.SurfaceLossFuelFlared == false)
                                this.ViewModel.Zone.Guid
                                    .MakeYieldDistributionInactive(
                                        $"GasYield.SurfaceLossFlaredSample");

                            if (ViewModel.Zone.ProductIdentification.SurfaceLossInerts == false)
                                this.ViewModel.Zone.Guid
                                    .MakeYieldDistributionInactive(
                                        $"GasYield.SurfaceLossNonHCSample");
                        }
                    });

                // Skip(1) drops the initial value WhenAnyValue emits at activation, so a
                // recalculation happens only on a real method change. The rebuild button appears
                // and the now-stale mini-sim view is hidden until the user rebuilds it.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.StorageEfficiencyMethod)
                    .Skip(1)
                    .Subscribe(_ => {
                        ViewModel.Zone.Yield.CO2Yield.Calculate();
                        RebuildMiniSimButton.Visibility = Visibility.Visible;
                        HCYieldMiniSimView.Visibility = Visibility.Collapsed;
                    });
                // Same handling as the storage method change above, for the other CO₂ efficiency
                // method.
                this.WhenAnyValue(x => x.ViewModel.Zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod)
                    .Skip(1)
                    .Subscribe(_ => {
                        ViewModel.Zone.Yield.CO2Yield.Calculate();
                        RebuildMiniSimButton.Visibility = Visibility.Visible;
                        HCYieldMiniSimView.Visibility = Visibility.Collapsed;
                    });
                // A click hides the button, shows the mini-sim view again, and then runs
                // BuildHCYieldMiniSim on whatever view model is current, since the command is
                // resolved through the path on this.
                RebuildMiniSimButton.Events().Click
                    .ToUnit()
                    .Do(_ => {
                        RebuildMiniSimButton.Visibility = Visibility.Collapsed;
                    })
                    .Do(_ => {
                        HCYieldMiniSimView.Visibility = Visibility.Visible;
                    })
                    .InvokeCommand(this,
                        x => x.ViewModel.BuildHCYieldMiniSim)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Builds a table of this page's input data paths, each paired with whether the current
        /// products make that input meaningful; porosity and saturation are always enabled. Each
        /// correlation pair touching any of these paths is enabled only when both of its ends are
        /// enabled. A pair whose other end is not in the table gets the default tuple from
        /// FirstOrDefault, whose Item2 is false, so it is disabled. For example, in an oil-only
        /// zone a porosity and gas-recovery pair is disabled because the gas flag is false.
        /// </summary>
        private void SetCorrelations()
        {
            var products = this.ViewModel.Zone.ProductIdentification;
            var zone = this.ViewModel.Zone;

            var primaryDataPaths = new (string DataPath, bool Enabled)[]
            {
                (zone.To(z => z.Yield.PorositySample), true),
                (zone.To(z => z.Yield.SaturationSample), true),
                (zone.To(z => z.Yield.OilYield.RecoveryEfficiencySample),
                    products.Products.HasPrimaryOil()),
                (zone.To(z => z.Yield.GasYield.RecoveryEfficiencySample),
                    products.Products.HasPrimaryGas()),
                (zone.To(z => z.Yield.OilYield
                    .FormationVolumeFactorSample), products.Products.HasPrimaryOil()),
                (zone.To(z => z.Yield.OilYield.SolutionGasGORSample),
                    products.Products.HasPrimaryOil() &&
                    products.Products.Contains(Products.SolutionGas)),
                (zone.To(z => z.Yield.OilYield
                    .SolutionGasRecoveryEfficiencySample),
                    products.Products.HasPrimaryOil() &&
                    products.Products.Contains(Products.SolutionGas)),
                (zone.To(z => z.Yield.OilYield
                        .CondensateRecoveryEfficiencySample),
                    products.Products.HasPrimaryOil() &&
                    products.Products.Contains(Products.SolutionGas) &&
                    products.Products.Contains(Products
                        .CondensateFromSolutionGas)),
                (zone.To(z => z.Yield.GasYield
                        .CondensateRecoveryEfficiencySample),
                    products.Products.HasPrimaryGas() &&
                    products.Products.Contains(
                        Products.CondensateFromFreeGas)),
                (zone.To(z => z.Yield.GasYield.CondensateSample),
                    products.Products.HasPrimaryGas() &&
                    products.Products.Contains(
                        Products.CondensateFromFreeGas)),
                (zone.To(z => z.Yield.GasYield.FreeGasShrinkageSample),
                    products.Products.HasPrimaryGas() &&
                    products.Products.Contains(
                        Products.CondensateFromFreeGas)),
                (zone.To(z => z.Yield.OilYield.CondensateSample),
                    products.Products.HasPrimaryOil() &&
                    products.Products.Contains(Products.SolutionGas) &&
                    products.Products.Contains(
                        Products.CondensateFromSolutionGas)),
                (zone.To(z => z.Yield.OilYield.SolutionGasShrinkageSample),
                    products.Products.HasPrimaryOil() &&
                    products.Products.Contains(Products.SolutionGas) &&
                    products.Products.Contains(
                        Products.CondensateFromSolutionGas)),
            };

            // A pair linking two paths in the table is returned for both of them, so Distinct
            // collapses such duplicates before IsEnabled is set, using the pair type's default
            // equality.
            var allPairsForPrimaryDataPaths =
                primaryDataPaths.SelectMany(x =>
                    CorrelationService.Current.GetPairsFor(x.DataPath));

            var pairsOnThisPage = allPairsForPrimaryDataPaths.Distinct()
                .ToArray();

            foreach (var pair in pairsOnThisPage)
            {
                var primaryEnabled = primaryDataPaths
                    .FirstOrDefault(
                        x => x.DataPath == pair.PrimaryDataPath).Item2;
                var secondaryEnabled = primaryDataPaths
                    .FirstOrDefault(
                        x => x.DataPath == pair.SecondaryDataPath).Item2;
                pair.IsEnabled = primaryEnabled && secondaryEnabled;
            }
        }

        /// <summary>
        /// Rebuilds the product summary labels and shows or hides panels for the zone's current
        /// product set; it runs again on each product change.
        /// </summary>
        public void SetHCYieldOptions()
        {
            // The oil proportion stats line is shown when the zone has either primary oil or
            // primary gas.
            if (this.ViewModel.Zone.ProductIdentification.Products.HasPrimaryGas() || this.ViewModel.Zone.ProductIdentification.Products.HasPrimaryOil())
            {
                this.OilProportionStatsLinePanel.Visibility = Visibility.Visible;
            }
            else
                this.OilProportionStatsLinePanel.Visibility = Visibility.Collapsed;

            // The expander state is reset from app config on every call, overriding any expand or
            // collapse the user made by hand.
            if (Lookup.GetAppConfig().ShowCO2Formulas)
                CO2StorageYieldEquationExpander.IsExpanded = true;
            else
                CO2StorageYieldEquationExpander.IsExpanded = false;
            // The checks run in order and the last match wins: oil, then gas, then both, so a zone
            // with oil and gas ends up with "Oil & Gas".
            if (this.ViewModel.Zone.ProductIdentification.Products.HasPrimaryOil())
            {
                PrimaryProductsLabel.Text = "Oil";
            }

            if (this.ViewModel.Zone.ProductIdentification.Products.HasPrimaryGas())
            {
                PrimaryProductsLabel.Text = "Gas";
            }

            if (this.ViewModel.Zone.ProductIdentification.Products.IsPrimaryOilAndGas())
            {
                PrimaryProductsLabel.Text = "Oil & Gas";
            }

            // The CO₂ suffix is appended after the primary text, e.g. "Oil" becomes "Oil, CO₂";
            // the two trims then strip a leading comma and spaces when nothing came before it.
            if (this.ViewModel.Zone.ProductIdentification.Products.HasCO2())
            {
                PrimaryProductsLabel.Text += ", CO₂";
            }

            PrimaryProductsLabel.Text = PrimaryProductsLabel.Text.Trim(',');
            PrimaryProductsLabel.Text = PrimaryProductsLabel.Text.Trim(' ');

            // The secondary label is cleared first, set to "N/A" for CO₂ zones or when none of the
            // three secondary products exist, and then has each present product appended with a
            // comma separator; TrimStart removes a leading comma.
            SecondaryProductsLabel.Text = "";
            if (this.ViewModel.Zone.ProductIdentification.Products.HasCO2())
            {
                SecondaryProductsLabel.Text = "N/A";
            }

            if (!this.ViewModel.Zone.ProductIdentification.Products.Contains(Products.SolutionGas) && !this.ViewModel.Zone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas) && !this.ViewModel.Zone.ProductIdentification.Products.Contains(Products.CondensateFromFreeGas))
            {
                SecondaryProductsLabel.Text = "N/A";
            }

            if (this.ViewModel.Zone.ProductIdentification.Products.Contains(Products.SolutionGas))
            {
                SecondaryProductsLabel.Text += "Solution Gas";
            }

            if (this.ViewModel.Zone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas))
            {
                SecondaryProductsLabel.Text += ", Cond from SG";
            }

            if (this.ViewModel.Zone.ProductIdentification.Products.Contains(Products.CondensateFromFreeGas))
            {
                SecondaryProductsLabel.Text += ", Condensate";
            }

            SecondaryProductsLabel.Text =
                SecondaryProductsLabel.Text.TrimStart(',');

            // When the condition holds, a line break is inserted right after the last comma, so
            // "Solution Gas, Condensate" becomes "Solution Gas," with " Condensate" on the next
            // line.
            if (this.ViewModel.Zone.ProductIdentification.Products.Contains(
                    Products.SolutionGas) &&
                this.ViewModel.Zone.ProductIdentification.Products.Contains(
                    Products.CondensateFromFreeGas) &&
                this.ViewModel.Zone.ProductIdentification.Products.Contains(
                    Products.CondensateFromFreeGas))
            {
                SecondaryProductsLabel.Text =
                    SecondaryProductsLabel.Text.Insert(SecondaryProductsLabel.Text.LastIndexOf(',') + 1, Environment.NewLine);
            }

            // A CO₂ zone hides the surface-loss section and help button and shows the CO₂ readout
            // and info panels, filling the method name, its LaTeX formula and the storage-yield
            // unit from the active prospect.
            if (this.ViewModel.Zone.ProductIdentification.Products.HasCO2())
            {
                SurfaceLossSection.Visibility = Visibility.Collapsed;
                YieldInfoPopUpButton.Visibility = Visibility.Collapsed;
                CurrentCO2StorageYieldPanel.Visibility = Visibility.Visible;
                CO2InfoPanel.Visibility = Visibility.Visible;
                CO2MethodLabel.Text = ViewModel.Zone.Yield.CO2Yield
                    .CO2_Method_String;
                CO2StorageYieldEquation.Formula = ViewModel.Zone.Yield.CO2Yield
                    .CO2_Method_Equation_LaTeX;
                CO2StorageYieldUnit.Text = " (" + Lookup.ActiveProspect().Config
                    .ProspectUnits.CO2UnitString_CO2StorageYieldStr + ")";
            }
            else
            {
                CurrentCO2StorageYieldPanel.Visibility = Visibility.Collapsed;
                CO2InfoPanel.Visibility = Visibility.Collapsed;
            }

            // Each current-yield readout panel is visible only when the matching primary product
            // is present, which matches the "NA" fallback in the readout subscriptions.
            CurrentOilYieldPanel.Visibility = this.ViewModel.Zone.ProductIdentification
                .Products.HasPrimaryOil()
                ? Visibility.Visible
                : Visibility.Collapsed;
            CurrentGasYieldPanel.Visibility = this.ViewModel.Zone.ProductIdentification
                .Products.HasPrimaryGas()
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
