/*
 * Drives a ReactiveUI WPF view that edits the depth-based rock volume inputs of a zone: gross
 * interval, net-to-gross, column height and oil proportion. Each time the view activates, it binds
 * these four probabilistic inputs to the zone's AvDRockVolume samples with validators and limits,
 * and adjusts the correlation pairs between them. It also keeps the GRV, NRV, unit and maximum
 * column height labels in step with RockVolumeModel. A changed sample reruns
 * AvDRockVolume.Calculate, and a changed distribution calls ViewModel.DistributionUpdated or sets
 * RockVolumeModel.DistributionUpdated, but most of these handlers do nothing while
 * VolumetricsUiHelpers.Is_MC_Running is true. SetOilProp fixes or reveals the oil proportion input
 * according to the zone's product types, and every subscription is disposed when the view
 * deactivates.
 */
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Utility;
using DynamicData;
using System.Linq;
using VolumeEvaluationMethod = ZenmeTix.Volumetrics.Models.Volume.VolumeEvaluationMethod;
using RockVolumeOption = ZenmeTix.Volumetrics.Models.Volume.RockVolumeOption;
using WaterContactSample = ZenmeTix.Volumetrics.Models.Options.AvDOptionsTypes.WaterContactSample;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    /// <summary>
    /// Interaction logic for OptionColumnHeightView.xaml
    /// </summary>
    public partial class OptionColumnHeight : OptionColumnHeightViewBase
    {
        /// <summary>
        /// Holds the absolute maximum spill column height cast to int, which truncates, so -87.9
        /// becomes 87; it is a plain auto-property, so assigning it raises no change notification.
        /// </summary>
        public int MaxColumnHeightInt { get; set; }

        /// <summary>
        /// InitializeComponent runs first because the activation block reads named controls such as
        /// MaxColumnHeight and the four inputs.
        /// </summary>
        public OptionColumnHeight()
        {
            InitializeComponent();

            // The block runs on every activation, and its disposables are released on
            // deactivation, so the correlation deactivation, SetOilProp and all the subscriptions
            // below are set up again each time the view comes back.
            this.WhenActivated(disposables =>
            {
                // Feeding ViewModel into DataContext lets the plain XAML bindings resolve against
                // the same view model that the reactive code uses.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                //if there is a correllation, remove it when the tab is loaded.
                var corr = ((IMonteCarloPortfolio)ViewModel.Zone.Prospect).Correlations
                    .Where(y => y.Parameters.Any(dp => dp.DataPath.Contains(ViewModel.Zone.Guid.ToString()))) //only those with this volumetricReport
                    .Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("AvD")))//only those with this correlation
                    .FirstOrDefault() as Correlation;

                // avg depth is tied to probablistic thickness
                if (corr != null && corr.Definitions.Count > 0)
                {
                    // The pattern comes from the parameter info of the first definition's Primary
                    // and is formatted with the zone Guid, so DeactivateFamily acts only on this
                    // zone's family of the matched correlation; the matched correlation is the
                    // first one whose parameters include this zone's Guid in a DataPath and "AvD"
                    // in a CodeName.
                    var dpPattern = string.Format(ParameterService.Current.TryGetInfo(corr.Definitions.First().Primary).Item2.DataPathPattern, ViewModel.Zone.Guid.ToString());
                    CorrelationService.Current.DeactivateFamily(dpPattern);
                }

                // Update Max Column Height Line
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.InputListUpdated)
                    .Subscribe(_ =>
                    {
                        // Runs on each InputListUpdated change and also once at subscription,
                        // because WhenAnyValue emits the current value first; N0 adds thousands
                        // separators, so 12345 shows as "12,345" followed by the units string.
                        MaxColumnHeightInt = (int)Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointColumnHeight);
                        MaxColumnHeight.Text = MaxColumnHeightInt.ToString("N0") + " " + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString;
                    })
                    .DisposeWith(disposables);


                // Checked once per activation only: when the evaluation method is anything other
                // than AvDTopDepth, the gross interval panel stays collapsed for the life of this
                // activation.
                if (ViewModel.Zone.Volume.RockVolumeEvaluationMethod != VolumeEvaluationMethod.AvDTopDepth)
                {
                    GrossIntervalInputPanel.Visibility = System.Windows.Visibility.Collapsed;
                }

                // A single-value observable of the configured distribution view type, handed to
                // each BindProbabilisticInput call below; inside this lambda the name refers to
                // this local, not to the test method.
                var test = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);

                // Fires when any of the four prospect unit settings changes, and once at
                // subscription, so the unit labels are filled as soon as the view activates.
                this.WhenAnyValue(x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.DepthAndThicknessUnits,
                        x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.AreaUnits,
                        x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.EquivalentResource,
                        x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.RockVolumeUnits)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        SetUnits();
                    })
                    .DisposeWith(disposables);

                // ObserveOnDispatcher moves the TextBlock writes onto the UI thread, since either
                // volume may be set from a calculation running elsewhere.
                this.WhenAnyValue(v => v.ViewModel.RockVolumeModel.GrossRockVolume,
                        v => v.ViewModel.RockVolumeModel.NetRockVolume)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        CurrentGRV.Text = ViewModel.RockVolumeModel.GrossRockVolume.ToString("N0");
                        CurrentNRV.Text = ViewModel.RockVolumeModel.NetRockVolume.ToString("N0");
                    })
                    .DisposeWith(disposables);


                // Updates only the integer property; the MaxColumnHeight text is refreshed by the
                // other handlers, not by this one.
                this.WhenAnyValue(v => v.ViewModel.RockVolumeModel.MaxSpillPointDepth)
                    .Subscribe(_ =>
                    {
                        MaxColumnHeightInt = (int)Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointColumnHeight);
                    })
                    .DisposeWith(disposables);

                // The Do steps do all the work here; the empty Subscribe only drives them.
                // RebuildViewModels comes first, then every correlation pair on four sample paths
                // is disabled, then chosen pairs are switched back on. That order matters:
                // enabling before the blanket disable would be undone by it.
                this.WhenAnyValue(x => x.ViewModel.Zone)
                    .WhereNotNull()
                    .Do(_ => CorrelationService.Current.RebuildViewModels()) // this gets us our combodrop items populated
                    .Do(zone =>
                    {
                        var columnHeightPath = DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.ColumnHeightSample);
                        var net2GrossPath = DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.NetToGrossSample);
                        var grossIntervalPath = DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.GrossIntervalSample);

                        new[]
                    {
                        DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.GrossRockVolumeSample),
                        DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.ColumnHeightSample),
                        DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.GrossIntervalSample),
                        DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.ProductiveAreaSample)
                    }.ForEach(x =>
                    {
                        // Switches off every correlation pair attached to gross rock volume,
                        // column height, gross interval and productive area, giving the selective
                        // re-enabling below a known starting state.
                        CorrelationService.Current.GetPairsFor(x).ForEach(y => y.IsEnabled = false);
                    });

                        // For a method other than AvDTopDepth, only the column height and
                        // net-to-gross pair ends up enabled. For AvDTopDepth, the two pairs that
                        // involve gross interval are enabled as well.
                        var isAvDTop = ViewModel.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth;
                        CorrelationService.Current.GetPairsFor(columnHeightPath)
                            .Where(x => x.SecondaryDataPath == net2GrossPath || x.PrimaryDataPath == net2GrossPath)
                            .ForEach(x => x.IsEnabled = true);
                        CorrelationService.Current.GetPairsFor(grossIntervalPath)
                            .Where(x => x.SecondaryDataPath == net2GrossPath || x.PrimaryDataPath == net2GrossPath)
                            .ForEach(x => x.IsEnabled = isAvDTop);
                        CorrelationService.Current.GetPairsFor(grossIntervalPath)
                            .Where(x => x.SecondaryDataPath == columnHeightPath || x.PrimaryDataPath == columnHeightPath)
                            .ForEach(x => x.IsEnabled = isAvDTop);
                    })
                    .Subscribe()
                    .DisposeWith(disposables);

                #region TheInput

                // Each input binding takes a key, the view model, the model sample, the control,
                // an observable data path that follows Zone, the update-disable switch, a display
                // format, two converters, the distribution view type, two nulls and a validator;
                // the gross interval must be at least 0.1, so 0.05 fails and 0.1 passes.
                this.BindProbabilisticInput(
            "RockVolume.AvD.GrossInterval",
            ViewModel,
            vm => vm.Zone.Volume.AvDRockVolume.GrossIntervalSample,
            v => v.GrossIntervalInput,
            this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To<double>(zone, x => x.Volume.AvDRockVolume.GrossIntervalSample)),
            ViewModel.DisableProbabalisticInputsUpdate,
            "N2",
            NumericConverter.Instance,
            NumericConverter.Instance,
            test,
            null,
            null,
            new Validator<double>(x => ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), .1).Validate())
        ).DisposeWith(disposables);
                // The control limits match the validator's lower bound of 0.1 and leave no upper
                // bound.
                GrossIntervalInput.SetLimits(.1, double.PositiveInfinity);

                // P1 together with PercentageConverter shows a stored fraction as a percentage
                // with one decimal, so 0.35 appears as 35.0%; the validator keeps the fraction
                // between 0 and 1.
                this.BindProbabilisticInput(
     "RockVolume.AvD.NetToGross",
     ViewModel,
     vm => vm.Zone.Volume.AvDRockVolume.NetToGrossSample,
     v => v.NetToGrossRatioInput,
     this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To<double>(zone, x => x.Volume.AvDRockVolume.NetToGrossSample)),
     ViewModel.DisableProbabalisticInputsUpdate,
     "P1",
     PercentageConverter.Instance,
     PercentageConverter.Instance,
     test,
     null,
     null,
     new Validator<double>(x => ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0, "Must be ≥ 0%")
                                              .IsLessThanOrEqualTo(1, "Must be ≤ 100%").Validate())
 ).DisposeWith(disposables);
                // Limits of 0.0 to 1.0 are fractions, matching the 0% to 100% range the validator
                // enforces.
                NetToGrossRatioInput.SetLimits(0.0, 1.0);


                // The validator tests the absolute value, so -0.3 passes and 0.2 fails the 0.25
                // minimum; N0 shows whole units.
                this.BindProbabilisticInput(
    "RockVolume.AvD.ColumnHeight",
    ViewModel,
    vm => vm.Zone.Volume.AvDRockVolume.ColumnHeightSample,
    v => v.ColumnHeightInput,
    this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To<double>(zone, x => x.Volume.AvDRockVolume.ColumnHeightSample)),
    ViewModel.DisableProbabalisticInputsUpdate,
    "N0",
    NumericConverter.Instance,
    NumericConverter.Instance,
    test,
    null,
    null,
    new Validator<double>(x => ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(Math.Abs(x)), .25).Validate())
).DisposeWith(disposables);

                // The control limits start at 0.25 and have no upper bound; the spill-point
                // maximum is handled by the warning text at the end of activation, not by these
                // limits.
                ColumnHeightInput.SetLimits(.25, double.PositiveInfinity);

                // The data path here is built from property name strings rather than a lambda, but
                // it names the same OilProportionPercentSample as the model expression above it.
                this.BindProbabilisticInput(
    "RockVolume.AvD.OilProportionPercent",
    ViewModel,
    vm => vm.Zone.Volume.AvDRockVolume.OilProportionPercentSample,
    v => v.OilProportionInput,
    this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To(zone, "Volume", "AvDRockVolume", "OilProportionPercentSample")),
    ViewModel.DisableProbabalisticInputsUpdate,
    "P1",
    PercentageConverter.Instance,
    PercentageConverter.Instance,
    test,
    null,
    null,
    new Validator<double>(x => ValidationHelper.IsGreaterThanOrEqualTo(ValidationHelper.Initialize(x), 0, "Must be ≥ 0%")
                                             .IsLessThanOrEqualTo(1, "Must be ≤ 100%").Validate())
).DisposeWith(disposables);

                // Percentage limits as fractions, the same as net-to-gross.
                OilProportionInput.SetLimits(0.0, 1.0);

                #endregion TheInput

                // change text of oil proportion and related stuff when it comes back from the model
                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.Products)
                    .Subscribe(_ =>
                    {
                        // Reapplies the product-dependent oil proportion state whenever the
                        // product list object is replaced, and once at subscription.
                        SetOilProp();
                    })
                    .DisposeWith(disposables);



                #region responses to UI changes

                // The bool from the selector is discarded; any notification about the oil
                // proportion sample reruns the AvD calculation, except while a Monte Carlo run is
                // flagged.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample,
                        a => a != 0)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                        }
                    })
                    .DisposeWith(disposables);

                // Same recalculation rule for net-to-gross.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.NetToGrossSample,
                        a => a != 0)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                        }
                    })
                    .DisposeWith(disposables);

                // Same recalculation rule for column height.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.ColumnHeightSample,
                        a => a != 0)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                        }
                    })
                    .DisposeWith(disposables);

                // Same recalculation rule for gross interval.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GrossIntervalSample,
                        a => a != 0)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                        }
                    })
                    .DisposeWith(disposables);

                #endregion responses to UI changes

                // Applied directly as well as through the Products subscription, so the oil
                // proportion input is already hidden or shown when activation finishes.
                SetOilProp();



                // ObserveOnDispatcher keeps the Visibility changes on the UI thread.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.ComplexTrap.Option)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {

                    // The complex trap panel is shown only for the ComplexTrap1 and ComplexTrap2 options.
                    // Every other option hides it.
                    if (ViewModel.RockVolumeModel.ComplexTrap.Option == RockVolumeOption.ComplexTrap1 ||
                    ViewModel.RockVolumeModel.ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
                        {
                            ComplexTrapPanel.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ComplexTrapPanel.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposables);


                // bind the model
                this.OneWayBind(this.ViewModel,
                        vm => vm.ComplexTrapVM,
                        v => v.ComplexTrapViewHost.ViewModel)
                    .DisposeWith(disposables);

                // to update the oil proportion level percentiles on window load
                VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping);

                //for when the distribution changes
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.ValidationResult, a => a.Success)
                    .Skip(2)
                    .Subscribe(_ =>
                    {
                        // Skip(2) drops the value WhenAnyValue emits at subscription and the next
                        // notification; after that, each change in validation success recomputes
                        // the oil proportion percentiles from the current mapping and then
                        // refreshes the graph.
                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);

                        //for the graph
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);

                // ObserveOnDispatcher comes before Skip(1), and the one skipped value is the
                // initial one. The max height text is recomputed with int truncation. The graph
                // refresh happens only while the complex trap panel is shown.
                this.WhenAnyValue(x => x.ColumnHeightInput.ViewModel.ValidationResult, a => a.Success)
                    .ObserveOnDispatcher()
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        MaxColumnHeight.Text = ((int)Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointColumnHeight)).ToString("N0") + " " + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString;

                        //for the graph
                        if (ComplexTrapPanel.Visibility == System.Windows.Visibility.Visible)
                        {
                            ViewModel.DistributionUpdated();
                        }
                    })
                    .DisposeWith(disposables);

                // The net-to-gross validation result drives a graph refresh, with the first two
                // notifications skipped in the same way as for oil proportion.
                this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.ValidationResult, a => a.Success)
                    .Skip(2)
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);


                // Same graph refresh rule for the gross interval validation result.
                this.WhenAnyValue(x => x.GrossIntervalInput.ViewModel.ValidationResult, a => a.Success)
                    .Skip(2)
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);


                // Skip(1) ignores the current IsEnabled value; toggling the oil proportion mapping
                // then recomputes the percentiles before it refreshes the graph.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);

                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);

                // Toggling the column height mapping refreshes the graph, and the initial value is
                // skipped.
                this.WhenAnyValue(x => x.ColumnHeightInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);

                // Same rule for the net-to-gross mapping toggle.
                this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);

                // Same rule for the gross interval mapping toggle.
                this.WhenAnyValue(x => x.GrossIntervalInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);

                // Reacts when either the model's oil proportion sample or the input's mapping
                // changes, skipping the initial emission. Unlike the handlers above, it sets the
                // model's DistributionUpdated flag rather than calling the view model method.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.OilProportionPercentSample,
                x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        // Nothing is recomputed during a Monte Carlo run, so the percentiles and
                        // the flag keep their values until the run ends and a later change
                        // arrives.
                        if (VolumetricsUiHelpers.Is_MC_Running)
                        {
                            return;
                        }

                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);

                        ViewModel.RockVolumeModel.DistributionUpdated = true;
                    })
                    .DisposeWith(disposables);


                // Take(1) keeps only the emission made at subscription, so this fills the oil
                // proportion percentiles once per activation, and the handler at 382 skips that
                // same first emission.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.OilProportionPercentSample,
                        x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Take(1) // hacky way to get oil prop percentiles on load-in
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        }

                    })
                    .DisposeWith(disposables);

                // Column height or mapping changes outside a Monte Carlo run refresh both the max
                // column height text and the integer, then flag the distribution as updated.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.ColumnHeightSample,
                        x => x.ColumnHeightInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running)
                        {
                            return;
                        }

                        // Formatting the absolute double with N0 rounds it, so 120.7 shows as
                        // "121", while the cast on the next line stores 120.
                        MaxColumnHeight.Text = Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointColumnHeight).ToString("N0") + " " + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString;
                        MaxColumnHeightInt = (int)Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointColumnHeight);

                        ViewModel.RockVolumeModel.DistributionUpdated = true;
                    })
                    .DisposeWith(disposables);


                // Net-to-gross sample or mapping changes only set the DistributionUpdated flag,
                // and are skipped during a Monte Carlo run.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.NetToGrossSample,
                        x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running)
                        {
                            return;
                        }

                        ViewModel.RockVolumeModel.DistributionUpdated = true;
                    })
                    .DisposeWith(disposables);


                // Same rule for the gross interval sample or mapping.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GrossIntervalSample,
                        x => x.GrossIntervalInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (VolumetricsUiHelpers.Is_MC_Running)
                        {
                            return;
                        }

                        ViewModel.RockVolumeModel.DistributionUpdated = true;
                    })
                    .DisposeWith(disposables);

                //to keep the red text if the user sets it up above the max column height from the spill depth.
                this.WhenAnyValue(v => v.ColumnHeightInput.ViewModel.DistributionViewModel.Distribution.Maximum)
                    .Subscribe(a =>
                    {
                        // Compares the distribution maximum with the rounded absolute spill column
                        // height: with a spill height of -150.6 the limit is 151, so a maximum of
                        // 152 turns the warning red and shows the truncation text, and 151 does
                        // not.
                        if (a > Math.Round(Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointColumnHeight)))
                        {
                            MaxColumnHeightWarning.Foreground = Brushes.Red;

                            MaxColumnHeightTruncationWarning.Text = "Any sampled values greater than the maximum Column Height will be truncated.";
                        }
                        else
                        {
                            MaxColumnHeightWarning.Foreground = Brushes.Black;

                            MaxColumnHeightTruncationWarning.Text = "";
                        }

                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Returns true when |x| exceeds the rounded absolute spill column height: with -120.4 the
        /// limit is 120, so 121 gives true and 120 gives false.
        /// </summary>
        bool test(double x)
        {
            return Math.Abs(x) > Math.Round(Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointColumnHeight));
        }

        /// <summary>
        /// The GRV and NRV unit labels read AvDRockVolume.GlobalOptions, while the two thickness
        /// inputs read RockVolumeModel.GlobalOptions; the depth units string is lower-cased and
        /// wrapped in parentheses.
        /// </summary>
        private void SetUnits()
        {
            GRVUnit.Text = ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString;
            NRVUnit.Text = ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString;
            GrossIntervalInput.UnitText = "(" + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
            ColumnHeightInput.UnitText = "(" + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
        }

        /// <summary>
        /// CO2 needs 0 oil proportion.
        /// </summary>
        public void SetOilProp()
        {
            // Primary oil only - set proportion to 1
            if (ViewModel.Zone.ProductIdentification.Products.IsPrimaryOilOnly())
            {
                // The oil-only check stands apart from the gas and CO₂ chain that follows, so each
                // product test is evaluated on its own; if no test matches, the visibility of the
                // input and the message stays as it was.
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                // Fixes the fraction at 1, which the percentage input would display as 100%.
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 1;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    // The null-conditional guard covers an input whose view model or distribution
                    // mapping does not exist yet, such as during the first call at activation.
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                OilProportionInput.Visibility = System.Windows.Visibility.Collapsed;
                OilPropMessage.Visibility = System.Windows.Visibility.Visible;
                OilPropMessage.Content = "Primary product is oil. Oil Proportion set to 100%.";
            }

            // Primary gas only - set proportion to 0
            if (ViewModel.Zone.ProductIdentification.Products.IsPrimaryGasOnly())
            {
                // The CO₂ branch is reached only when the gas-only test is false; both branches
                // tick the deterministic box, disable the mapping and fix the fraction at 0.
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 0;
                OilProportionInput.Visibility = System.Windows.Visibility.Collapsed;
                OilPropMessage.Visibility = System.Windows.Visibility.Visible;
                OilPropMessage.Content = "Primary product is gas. Oil Proportion set to 0%.";
            }
            // Primary co-2 only - set proportion to 0
            else if (ViewModel.Zone.ProductIdentification.Products.IsCO2Only())
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 0;
                OilProportionInput.Visibility = System.Windows.Visibility.Collapsed;
                OilPropMessage.Visibility = System.Windows.Visibility.Visible;
                OilPropMessage.Content = "Primary product is CO₂. Oil Proportion set to 0%.";
            }

            // Primary oil and gas - show the oil proportion input
            if (ViewModel.Zone.ProductIdentification.Products.IsPrimaryOilAndGas())
            {
                // Only the mixed oil and gas case shows the editable input and hides the
                // fixed-value message.
                OilProportionInput.Visibility = System.Windows.Visibility.Visible;
                OilPropMessage.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Returns without doing anything when the column height mapping is missing; otherwise the
        /// mapping is enabled only when the water contact sample option is ColumnHeight and
        /// disabled for any other option.
        /// </summary>
        public void SetProbabilisticInputs()
        {
            if (ColumnHeightInput.ViewModel?.SelectedDistributionInfo?.Mapping == null)
            {
                return;
            }

            if (ViewModel.Zone.Volume.AvDRockVolume.Options.WaterContactSample != WaterContactSample.ColumnHeight)
            {
                ColumnHeightInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
            }
            else
            {
                ColumnHeightInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = true;
            }
        }
    }
}
