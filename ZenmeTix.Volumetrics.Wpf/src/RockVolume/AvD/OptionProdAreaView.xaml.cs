/*
 * Drives the productive-area rock volume input form for a zone, using the AvD rock volume model on
 * the view model. Each time the view is activated it sets the data context, switches correlation
 * pairs on or off for the zone, and hides inputs that the current method or product mix does not
 * use. It then binds four probabilistic inputs (net-to-gross, gross interval, productive area, oil
 * proportion) with converters, validators and limits. Its subscriptions recalculate the model when
 * samples change, report distribution and mapping changes back to the view model, and refresh unit
 * labels, GRV/NRV totals and the max productive area warning. SetOilProp and
 * SetProbabilisticInputs share one piece of state, the oil proportion mapping's IsEnabled flag,
 * and the subscriptions also watch that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    /// <summary>
    ///   Interaction logic for RockVolume AvD View
    /// </summary>
    public partial class OptionProdArea
    {

        /// <summary>
        ///     Initializes a new instance of the <see cref="OptionProdArea" /> class.
        /// </summary>
        public OptionProdArea()
        {
            // Creates the named XAML controls, such as the inputs, panels and text blocks, that
            // the activation block below reads and writes.
            InitializeComponent();

            // The block runs on every activation. Each subscription is added to disposables, so it
            // is removed on deactivation and created again on the next activation. The one-off
            // steps in the block, such as deactivating the correlation family, collapsing panels
            // and calling SetLimits, also run again each time.
            this.WhenActivated(disposables =>
            {
                // Mirrors the view model into DataContext so the XAML bindings see the same
                // object. The next lines read this.ViewModel.Zone with no null check, so the view
                // model must already be set when the view is activated.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                // Takes the first correlation that has a parameter whose data path contains the
                // zone Guid string and a parameter whose code name contains "AvD". Both tests are
                // substring matches. The as cast gives null when the found item is not a
                // Correlation.
                var c = this.ViewModel.Zone.Prospect.Correlations.Where(y => y.Parameters.Any(dp => dp.DataPath.Contains(this.ViewModel.Zone.Guid.ToString()))).Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("AvD"))).FirstOrDefault() as Correlation;

                // Both guards are needed: with no match c is null, and First() below would throw
                // if Definitions were empty.
                if (c != null && c.Definitions.Count > 0)
                {
                    // Gets the primary parameter's DataPathPattern from the tuple's Item2 and
                    // fills its first format placeholder with the zone Guid. This gives the family
                    // path for this zone only.
                    var familyDataPath = String.Format(ParameterService.Current.TryGetInfo(c.Definitions.First().Primary).Item2.DataPathPattern, this.ViewModel.Zone.Guid.ToString());

                    CorrelationService.Current.DeactivateFamily(familyDataPath);
                }

                // Holds one value, read from the UI config at activation. It is passed as
                // viewTypeSignal to the gross interval, productive area and oil proportion inputs,
                // but not to net-to-gross.
                var distributionParameterViewType = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);

                // The gross interval input is used only by the AvDTopDepth method, so for other
                // methods it is hidden.
                if (this.ViewModel.Zone.Volume.AvDRockVolume.MainMethod != VolumeEvaluationMethod.AvDTopDepth)
                {
                    // This view only ever collapses the panel. A later change of MainMethod back
                    // to AvDTopDepth does not make it visible again within this activation.
                    this.GrossIntervalInputPanel.Visibility = Visibility.Collapsed;
                }

                // Applies the product-based oil proportion lock before the input bindings are set
                // up. The Products subscription further down also fires at once with the current
                // value, so SetOilProp runs twice on activation.
                SetOilProp();

                // WhenAnyValue emits the current values on subscribe, so the unit labels are set
                // at activation and again whenever any of the four prospect unit settings changes.
                this.WhenAnyValue(x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.DepthAndThicknessUnits, x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.AreaUnits, x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.EquivalentResource, x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.RockVolumeUnits).Subscribe(_ =>
                {
                    this.SetUnits();
                }).DisposeWith(disposables);

                // ObserveOnDispatcher moves the text writes onto the UI thread, whatever thread
                // raised the change. "N0" rounds to whole numbers with group separators; for
                // example, 1234567.8 shows as 1,234,568 in an en-US culture.
                this.WhenAnyValue(v => v.ViewModel.RockVolumeModel.GrossRockVolume, v => v.ViewModel.RockVolumeModel.NetRockVolume).ObserveOnDispatcher().Subscribe(_ =>
                {
                    this.CurrentGRV.Text = this.ViewModel.RockVolumeModel.GrossRockVolume.ToString("N0");
                    this.CurrentNRV.Text = this.ViewModel.RockVolumeModel.NetRockVolume.ToString("N0");

                }).DisposeWith(disposables);

                // recalculate nav tree as soon as zone has changed.
                this.WhenAnyValue(x => x.ViewModel.Zone).WhereNotNull().Do(_ =>
                {
                    // Rebuilds the correlation view models first, so that GetPairsFor in the next
                    // step finds the pairs for the zone that just arrived.
                    CorrelationService.Current.RebuildViewModels();
                }).Do(zone =>
                {

                    // Builds string data paths for the zone's sample properties. They are compared
                    // by equality with each pair's PrimaryDataPath and SecondaryDataPath below.
                    var prodAreaPath = DataPathHelper.To<double>(zone,
                        z => z.Volume.AvDRockVolume.ProductiveAreaSample);

                    var net2GrossPath = DataPathHelper.To<double>(zone,
                        z => z.Volume.AvDRockVolume.NetToGrossSample);

                    var gIntervalPath = DataPathHelper.To<double>(zone,
                        z => z.Volume.AvDRockVolume.GrossIntervalSample);

                    var gRockVolumePath = DataPathHelper.To<double>(zone,
                        z => z.Volume.AvDRockVolume.GrossRockVolumeSample);

                    var colHeightPath = DataPathHelper.To<double>(zone,
                        z => z.Volume.AvDRockVolume.ColumnHeightSample);

                    // Pairs that involve GRV or column height are always switched off in this
                    // view.
                    List<string> rockVolumeComponents = new List<string>()
                    {
                        gRockVolumePath,
                        colHeightPath
                    };

                    // Disables every pair touching either path, whatever the other side of the
                    // pair is.
                    foreach (var citem in rockVolumeComponents)
                    {
                        CorrelationService.Current.GetPairsFor(citem).ForEach(y => y.IsEnabled = false);
                    }

                    // Enables only the productive area / net-to-gross pair. Other pairs on
                    // productive area keep whatever state they had.
                    CorrelationService.Current.GetPairsFor(prodAreaPath).Where(x => x.SecondaryDataPath == net2GrossPath || x.PrimaryDataPath == net2GrossPath).ForEach(x => x.IsEnabled = true);

                    // Gross interval is only shown for the AvDTopDepth method, so its pairs are
                    // enabled only when the zone's rock volume method is AvDTopDepth.
                    CorrelationService.Current.GetPairsFor(gIntervalPath).Where(x => x.SecondaryDataPath == net2GrossPath || x.PrimaryDataPath == net2GrossPath).ForEach(x => x.IsEnabled = this.ViewModel.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth);

                    CorrelationService.Current.GetPairsFor(gIntervalPath).Where(x => x.SecondaryDataPath == prodAreaPath || x.PrimaryDataPath == prodAreaPath).ForEach(x => x.IsEnabled = true);

                    // Acts on the same pairs as the line above and runs after it, so this value is
                    // the one that remains. The gross interval / productive area pairs end up
                    // enabled only when RockVolumeEvaluationMethod is AvDTopDepth.
                    CorrelationService.Current.GetPairsFor(gIntervalPath).Where(x => x.SecondaryDataPath == prodAreaPath || x.PrimaryDataPath == prodAreaPath).ForEach(x => x.IsEnabled = this.ViewModel.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth);
                }).Subscribe().DisposeWith(disposables);

                //Net to Gross Ratio
                this.BindProbabilisticInput<OptionProdArea, OptionProdAreaViewModel>("RockVolume.AvD.NetToGross", this.ViewModel,
                    vm => vm.RockVolumeModel.NetToGrossSample,
                    v => v.NetToGrossRatioInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To(zone, "Volume", "AvDRockVolume", "NetToGrossSample")),
                    blockViewUpdatesSignal: this.ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "P1",
                    vmToViewConverterOverride: PercentageConverter.Instance,
                    viewToVmConverterOverride: PercentageConverter.Instance,
                    validator: new Validator<double>(x => ValidationHelper.Initialize(x)
                        .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                        .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                        .Validate()
                    )).DisposeWith(disposables);
                // Net-to-gross is stored as a fraction and shown as a percentage through
                // PercentageConverter with the "P1" hint; for example, 0.25 displays as about
                // 25.0%. These limits match the validator's 0 to 1 range.
                this.NetToGrossRatioInput.SetLimits(0, 1);

                //Gross Interval
                this.BindProbabilisticInput<OptionProdArea, OptionProdAreaViewModel>("RockVolume.AvD.GrossInterval", this.ViewModel,
                    vm => vm.RockVolumeModel.GrossIntervalSample,
                    v => v.GrossIntervalInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To<double>(zone, x => x.Volume.AvDRockVolume.GrossIntervalSample)),
                    blockViewUpdatesSignal: this.ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "N2",
                    vmToViewConverterOverride: NumericConverter.Instance,
                    viewToVmConverterOverride: NumericConverter.Instance,
                    viewTypeSignal: distributionParameterViewType,
                    validator: new Validator<double>(x => ValidationHelper.Initialize(x)
                        .IsGreaterThanOrEqualTo(0.1, null, "N0")
                        .Validate()
                    )).DisposeWith(disposables);
                // Gross interval has a floor of 0.1, in depth/thickness units, and no upper bound.
                // This matches the validator, which has no custom message.
                this.GrossIntervalInput.SetLimits(0.1, Double.PositiveInfinity);

                // Productive area Input
                this.BindProbabilisticInput<OptionProdArea, OptionProdAreaViewModel>("RockVolume.AvD.ProductiveArea", this.ViewModel,
                    vm => vm.RockVolumeModel.ProductiveAreaSample,
                    v => v.ProdAreaInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To<double>(zone, x => x.Volume.AvDRockVolume.ProductiveAreaSample)),
                    blockViewUpdatesSignal: this.ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "N2",
                    vmToViewConverterOverride: NumericConverter.Instance,
                    viewToVmConverterOverride: NumericConverter.Instance,
                    viewTypeSignal: distributionParameterViewType,
                    validator: new Validator<double>(x => ValidationHelper.Initialize(x)
                        .IsGreaterThanOrEqualTo(0.01, null, "N0")
                        .Validate()
                    )).DisposeWith(disposables);
                // Productive area has a floor of 0.01, in area units, and no upper bound, matching
                // its validator.
                this.ProdAreaInput.SetLimits(0.01, Double.PositiveInfinity);

                // Oil proportion Input
                this.BindProbabilisticInput<OptionProdArea, OptionProdAreaViewModel>("RockVolume.AvD.OilProportionPercent", this.ViewModel,
                    vm => vm.RockVolumeModel.OilProportionPercentSample,
                    v => v.OilProportionInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To(zone, "Volume", "AvDRockVolume", "OilProportionPercentSample")),
                    blockViewUpdatesSignal: this.ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "P1",
                    vmToViewConverterOverride: PercentageConverter.Instance,
                    viewToVmConverterOverride: PercentageConverter.Instance,
                    viewTypeSignal: distributionParameterViewType,
                    validator: new Validator<double>(x => ValidationHelper.Initialize(x)
                        .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                        .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                        .Validate()
                    )).DisposeWith(disposables);
                // Oil proportion uses the same 0 to 1 fraction range and percentage display as
                // net-to-gross.
                this.OilProportionInput.SetLimits(0, 1);

                // Applies the oil proportion lock again whenever the zone's product list is
                // replaced.
                this.WhenAnyValue(v => v.ViewModel.Zone.ProductIdentification.Products).Subscribe(_ =>
                {
                    this.SetOilProp();
                }).DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GlobalOptions.AreaUnits).Subscribe(_ =>
                {
                    // Wraps the lowercased area unit string in parentheses next to the productive
                    // area input.
                    this.ProdAreaInput.UnitText = "(" +  ViewModel.RockVolumeModel.GlobalOptions.AreaUnitsString.ToLower() + ")";
                }).DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnits).Subscribe(_ =>
                {
                    // Shows the lowercased depth/thickness unit string in parentheses next to the
                    // gross interval input. SetUnits writes the same label.
                    this.GrossIntervalInput.UnitText = "(" + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
                }).DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GlobalOptions.YieldUnits).Subscribe(_ =>
                {
                    // A change to YieldUnits also rewrites the gross interval label from the
                    // depth/thickness units string.
                    this.GrossIntervalInput.UnitText = "(" + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
                }).DisposeWith(disposables);

                // The selector reduces the sample to a != 0, and the handler ignores that value
                // and only recalculates. CheckAccess makes Calculate run only when the change is
                // raised on the view's dispatcher thread. A change raised on another thread is
                // dropped, not marshalled.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample, (a) => a != 0).Subscribe(_ =>
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        this.ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                    }
                }).DisposeWith(disposables);

                // Recalculates on a net-to-gross change unless a Monte Carlo run is flagged.
                // Changes made during a run do not trigger a recalculation here.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.NetToGrossSample, (a) => a != 0).Subscribe(_ =>
                {
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        this.ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                    }
                }).DisposeWith(disposables);

                // Same rule as net-to-gross, applied to the productive area sample.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.ProductiveAreaSample, (a) => a != 0).Subscribe(_ =>
                {
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        this.ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                    }
                }).DisposeWith(disposables);

                // Same rule again, applied to the gross interval sample.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GrossIntervalSample, (a) => a != 0).Subscribe(_ =>
                {
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        this.ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                    }
                }).DisposeWith(disposables);

                // Oil proportion can only be correlated when the water contact sample is ProdArea. This
                // re-applies that rule each time the contact option changes.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.Options.WaterContactSample).Subscribe(_ =>
                {
                    // Also fires once on subscribe, so the oil proportion mapping is set for the
                    // current contact option at activation.
                    this.SetProbabilisticInputs();
                }).DisposeWith(disposables);

                // The complex trap panel is visible only for the ComplexTrap1 and ComplexTrap2 options.
                // For every other option it is collapsed.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.ComplexTrap.Option).Subscribe(_ =>
                {
                    if (this.ViewModel.RockVolumeModel.ComplexTrap.Option == RockVolumeOption.ComplexTrap1 || this.ViewModel.RockVolumeModel.ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
                    {
                        this.ComplexTrapPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.ComplexTrapPanel.Visibility = Visibility.Collapsed;
                    }

                }).DisposeWith(disposables);

                // Hosts the complex trap view model in the nested view host, one way, so the host
                // follows when ComplexTrapVM is replaced.
                this.OneWayBind(ViewModel, x => x.ComplexTrapVM, v => v.ComplexTrapViewHost.ViewModel).DisposeWith(disposables);

                // Seeds the oil proportion percentiles once at activation. The ?. passes null as
                // the mapping when no distribution is selected yet.
                VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo?.Mapping);

                // Skip(1) drops the value emitted on subscribe, so the handler reacts only to
                // later validation results. It shows the absolute spill point area; for example,
                // -1520.4 becomes "1,520" plus the area unit string. The complex trap is updated
                // only while its panel is visible.
                this.WhenAnyValue(v => v.ProdAreaInput.ViewModel.ValidationResult)
                    .Select(a => a.Success)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        MaxProdArea.Text = Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointArea).ToString("N0") + " " +
                                           ViewModel.RockVolumeModel.GlobalOptions.AreaUnitsString;
                        if (ComplexTrapPanel.Visibility == Visibility.Visible)
                        {
                            ViewModel.DistributionUpdated();
                            ViewModel.ComplexTrapVM?.SetP99P10();
                        }
                    }).DisposeWith(disposables);

                // Skip(2) drops the first two emissions, so the handler runs from the third
                // onward. Percentiles are recomputed only outside a Monte Carlo run, but the view
                // model is always told that a distribution changed.
                this.WhenAnyValue(v => v.OilProportionInput.ViewModel.ValidationResult)
                    .Select(a => a.Success)
                    .Skip(2)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone,
                                this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }

                        ViewModel.DistributionUpdated();

                    }).DisposeWith(disposables);

                // Same Skip(2) rule as oil proportion. A later net-to-gross validation result only
                // notifies the view model.
                this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.ValidationResult)
                    .Select(a => a.Success)
                    .Skip(2)
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    }).DisposeWith(disposables);

                // Same Skip(2) rule for gross interval validation results.
                this.WhenAnyValue(x => x.GrossIntervalInput.ViewModel.ValidationResult)
                    .Select(a => a.Success)
                    .Skip(2)
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    }).DisposeWith(disposables);

                // Fires when the oil proportion correlation mapping is switched on or off, after
                // the initial value. SetOilProp and SetProbabilisticInputs both write this flag,
                // so their changes arrive here too.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if(!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }
                        ViewModel.DistributionUpdated();
                    }).DisposeWith(disposables);

                // A later toggle of the productive area mapping only notifies the view model.
                this.WhenAnyValue(x => x.ProdAreaInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    }).DisposeWith(disposables);

                // A later toggle of the net-to-gross mapping only notifies the view model.
                this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    }).DisposeWith(disposables);

                // A later toggle of the gross interval mapping only notifies the view model.
                this.WhenAnyValue(x => x.GrossIntervalInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    }).DisposeWith(disposables);

                // Fires when either the sample or the selected mapping changes. The b == null
                // selector result is not used. Outside a Monte Carlo run it recomputes percentiles
                // and sets the model's DistributionUpdated flag, which is a property distinct from
                // the view model's DistributionUpdated() method.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.OilProportionPercentSample, x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).Skip(1).Subscribe(_ =>
                {
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        this.ViewModel.RockVolumeModel.DistributionUpdated = true;
                    }
                }).DisposeWith(disposables);

                // Take(1) handles only the value emitted on subscribe, and the subscription above
                // skips exactly that one. Together each emission is handled once: the first by
                // this handler, all later ones by the one above. This handler does not set the
                // flag.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.OilProportionPercentSample, x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).Take(1).Subscribe(_ =>
                {
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                    }
                }).DisposeWith(disposables);

                // A later change to the productive area sample or its mapping refreshes the max
                // area text and flags the model, except during a Monte Carlo run.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.ProductiveAreaSample, x => x.ProdAreaInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).Skip(1).Subscribe(_ =>
                {
                    if (!VolumetricsUiHelpers.Is_MC_Running)
                    {
                        this.MaxProdArea.Text = Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointArea).ToString("N0") + " " +
                                           ViewModel.RockVolumeModel.GlobalOptions.AreaUnitsString;
                        this.ViewModel.RockVolumeModel.DistributionUpdated = true;
                    }
                }).DisposeWith(disposables);

                // A later net-to-gross sample or mapping change only flags the model outside a
                // Monte Carlo run.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.NetToGrossSample, x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.RockVolumeModel.DistributionUpdated = true;
                        }
                    })
                    .DisposeWith(disposables);

                // Same rule for the gross interval sample or mapping.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GrossIntervalSample, x => x.GrossIntervalInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.RockVolumeModel.DistributionUpdated = true;
                        }
                    })
                    .DisposeWith(disposables);

                // The warning turns red only when the distribution maximum is above the rounded
                // absolute spill point area. For example, a maximum of 1500.6 against a spill area
                // of -1500.4, which rounds to 1500, gives red, while 1500 exactly gives black. The
                // check also runs once on subscribe.
                this.WhenAnyValue(x => x.ProdAreaInput.ViewModel.DistributionViewModel.Distribution.Maximum).Subscribe(x =>
                {
                    if (x > Math.Round(Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointArea)))
                    {
                        this.MaxProdAreaWarning.Foreground = Brushes.Red;
                    }
                    else
                    {
                        this.MaxProdAreaWarning.Foreground = Brushes.Black;
                    }
                }).DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Called from the unit subscription at activation and on every unit change. GRV and NRV
        /// read the rock volume units from the zone's AvDRockVolume options, while the two input
        /// labels read from RockVolumeModel's options.
        /// </summary>
        private void SetUnits()
        {
            this.GRVUnit.Text = ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString;
            this.NRVUnit.Text = ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString;
            this.GrossIntervalInput.UnitText = "(" + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
            this.ProdAreaInput.UnitText = "(" + ViewModel.RockVolumeModel.GlobalOptions.AreaUnitsString.ToLower() + ")";
        }

        /// <summary>
        ///     if primary product is an oil product then locks prod for dependents to 100%, else it's 0%
        /// </summary>
        public void SetOilProp()
        {
            // The product checks run in order (oil only, gas only, CO2 only, oil and gas) and the
            // first match wins. If none matches, the input's visibility and the message stay as
            // they were.
            if (Products.IsPrimaryOilOnly(this.ViewModel.Zone.ProductIdentification.Products))
            {
                // Forces the input to deterministic mode before the fixed value is written.
                this.OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                // Writing the sample is seen by the oil proportion subscriptions in the activation
                // block, which may recalculate the model and flag a distribution update.
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 1.0d;
                if (this.OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    // Switching the mapping off also triggers the IsEnabled subscription, after
                    // its first emission. The null-conditional chain skips this step when no
                    // distribution is selected.
                    this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                this.OilProportionInput.Visibility = Visibility.Collapsed;
                this.OilPropMessage.Visibility = Visibility.Visible;
                // Shows this fixed message in place of the collapsed input.
                this.OilPropMessage.Content = "Primary product is oil. Oil Proportion set to 100%.";
            }
            else if (Products.IsPrimaryGasOnly(this.ViewModel.Zone.ProductIdentification.Products))
            {
                this.OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (this.OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                // Gas-only zones fix the proportion at 0. Here the mapping is disabled before the
                // sample is written, the reverse of the oil branch.
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 0.0d;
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
                // CO2-only zones are treated like gas-only zones, with the proportion fixed at 0.
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 0.0d;
                this.OilProportionInput.Visibility = Visibility.Collapsed;
                this.OilPropMessage.Visibility = Visibility.Visible;
                this.OilPropMessage.Content = "Primary product is CO₂. Oil Proportion set to 0%.";
            }
            else if (Products.IsPrimaryOilAndGas(this.ViewModel.Zone.ProductIdentification.Products))
            {
                // Shows the input again but leaves the deterministic checkbox and the mapping flag
                // as an earlier branch set them.
                this.OilProportionInput.Visibility = Visibility.Visible;
                this.OilPropMessage.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Turns the oil proportion correlation on only for the ProdArea water contact sample. It does nothing
        /// when no mapping is selected.
        /// </summary>
        public void SetProbabilisticInputs()
        {
            // Only SelectedDistributionInfo is null-checked, so OilProportionInput.ViewModel
            // itself must already exist when this runs.
            if (this.OilProportionInput.ViewModel.SelectedDistributionInfo?.Mapping == null)
            {
                return;
            }

            // Any contact option other than ProdArea turns the oil proportion correlation off.
            if (ViewModel.Zone.Volume.AvDRockVolume.Options.WaterContactSample !=
                Models.Options.AvDOptionsTypes.WaterContactSample.ProdArea)
            {
                this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                 return;
            }

             // Runs whatever product lock SetOilProp applied, so with ProdArea selected the flag
             // is set back to true.
             this.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = true;
        }

    }
}
