/*
 * Code-behind for a WPF view where the user enters probabilistic inputs for one zone's AvD rock
 * volume: gross interval, net-to-gross ratio and the gas-water, gas-oil and oil-water contacts,
 * with the current gross and net rock volumes shown alongside. All wiring happens inside
 * WhenActivated, and every subscription is disposed when the view deactivates. Model changes flow
 * into the view as unit labels, volume text, panel visibility and contact warnings. User edits
 * flow back through BindProbabilisticInput, which triggers recalculation, distribution-update
 * notifications and correlation-pair switching on CorrelationService. The private helpers only
 * write to named XAML elements, so they must run after InitializeComponent.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using ZenmeTix.Utility;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using MathNet.Numerics;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Volumetrics.Models.Volume;
using static ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes;
using System.Windows.Controls.Primitives;
using ZenmeTix.Volumetrics.Wpf.Converters;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Telerik.Windows.Controls;
using ZenmeTix.Extensions;
using WpfMath.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public partial class OptionWaterContactsView : OptionWaterContactsViewBase
    {
        /// <summary>
        /// Starts at a fixed default and is overwritten by the one-way binding from
        /// RockVolumeModel.MaxSpillPointDepth once the view activates.
        /// </summary>
        public double MaxSpillPointDepth { get; set; } = 9.999999999E9;
        

        /// <summary>
        /// Starts at a fixed default and is overwritten by the one-way binding from
        /// RockVolumeModel.ExtrapolatedTopDepth once the view activates.
        /// </summary>
        public double CrestalDepth { get; set; } = -999999999.0;

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public OptionWaterContactsView()
        {
            // Must run before WhenActivated fires, because the activation block and the helper
            // methods reference named elements created here, such as GasWaterInput and CurrentGRV.
            InitializeComponent();

            // Bind to the ViewModel
            this.WhenActivated(
                disposables =>
                {
                    // Mirrors ViewModel into DataContext so that plain XAML bindings see the same
                    // object that the ReactiveUI bindings below use.
                    this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                    
                    #region HERE COMES THE HACK

                    // Picks the first correlation that has a parameter whose data path contains
                    // this zone's Guid, and also a parameter whose code name contains "AvD". The
                    // "as" cast yields null for a non-Correlation match, and FirstOrDefault yields
                    // null when nothing matches; both cases skip the block.
                    var distributionCorrelation = ViewModel.Zone.Prospect.Correlations
                        .Where(c => c.Parameters.Any(dp => dp.DataPath.Contains(ViewModel.Zone.Guid.ToString())))
                        .Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("AvD"))).FirstOrDefault() as Correlation;
                    // Definitions.First would throw on an empty list, so the count check guards
                    // it.
                    if (distributionCorrelation != null && distributionCorrelation.Definitions.Count > 0)
                    {
                        // TryGetInfo returns a tuple whose second item carries a DataPathPattern.
                        // The pattern is filled with the zone's Guid through string.Format to
                        // build the family name, and that family is then deactivated before any
                        // pair is rebuilt further down.
                        var distirbutionFamily = string.Format(ParameterService.Current.TryGetInfo(distributionCorrelation.Definitions.First().Primary).Item2.DataPathPattern, ViewModel.Zone.Guid.ToString());
                        CorrelationService.Current.DeactivateFamily(distirbutionFamily);
                    }

                    #endregion

                    // A single-value observable holding the application-wide default view type. It
                    // is passed to every BindProbabilisticInput call so that all five inputs start
                    // from the same configured layout.
                    IObservable<DistributionParameterViewType> distTypeDefault = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);

                    // show the gross interval input only for the unitized method
                    this.OneWayBind(ViewModel, x => x.Zone.Volume.AvDRockVolume.MainMethod, v => v.GrossIntervalInputPanel.Visibility, a => a == VolumeEvaluationMethod.AvDTopDepth ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

                    // These checks are independent and only ever collapse panels; nothing here
                    // makes a panel visible again. Oil-and-gas hides only gas-water. Oil-only
                    // hides gas-water and gas-oil, leaving oil-water. Gas-only hides gas-oil and
                    // oil-water, leaving gas-water.
                    if (Products.IsPrimaryOilAndGas(ViewModel.Zone.ProductIdentification.Products))
                    {
                        GasWaterInputPanel.Visibility = Visibility.Collapsed;
                    }
                    if (Products.IsPrimaryOilOnly(ViewModel.Zone.ProductIdentification.Products))
                    {
                        GasWaterInputPanel.Visibility = Visibility.Collapsed;
                        GasOilInputPanel.Visibility = Visibility.Collapsed;
                    }
                    if (Products.IsPrimaryGasOnly(ViewModel.Zone.ProductIdentification.Products))
                    {
                        GasOilInputPanel.Visibility = Visibility.Collapsed;
                        OilWaterInputPanel.Visibility = Visibility.Collapsed;
                    }

                    // update units
                    this.WhenAnyValue(x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.DepthAndThicknessUnits, x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.AreaUnits, x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.EquivalentResource, x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.RockVolumeUnits).Subscribe(_ => SetUnits()).DisposeWith(disposables);

                    // update volumes
                    this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GrossRockVolume, x => x.ViewModel.RockVolumeModel.NetRockVolume).ObserveOnDispatcher().Subscribe(_ => {
                        // ObserveOnDispatcher above keeps these writes on the UI thread. N0 gives
                        // whole numbers with group separators, so 1234567.6 displays as 1,234,568
                        // under a comma-grouping culture.
                        CurrentGRV.Text = ViewModel.RockVolumeModel.GrossRockVolume.ToString("N0");
                        CurrentNRV.Text = ViewModel.RockVolumeModel.NetRockVolume.ToString("N0");
                    }).DisposeWith(disposables);

                    // These two view properties copy the model values. The warnings below still
                    // read RockVolumeModel directly rather than these properties.
                    this.OneWayBind(ViewModel, x => x.RockVolumeModel.MaxSpillPointDepth, v => v.MaxSpillPointDepth).DisposeWith(disposables);
                    this.OneWayBind(ViewModel, x => x.RockVolumeModel.ExtrapolatedTopDepth, v => v.CrestalDepth).DisposeWith(disposables);

                    // Shows the spill point depth exactly as the model holds it, with no rounding
                    // or absolute value, unlike the comparison used for the warnings.
                    this.OneWayBind(ViewModel, x => x.RockVolumeModel.MaxSpillPointDepth, v => v.MaxContactDepth.Text).DisposeWith(disposables);

                    // Rebuild the correlation view models and enable only the pairs that apply
                    this
                       .WhenAnyValue(x => x.ViewModel.Zone)
                       .WhereNotNull()
                       .Do((_) =>
                       {
                           // Rebuilding comes first, so the IsEnabled flags set in the next step
                           // land on the freshly built pair view models rather than on ones about
                           // to be replaced.
                           CorrelationService.Current.RebuildViewModels();
                       })
                       .Do((zone) =>
                       {
                           // Full data-path strings for this zone's samples. Pairs are matched
                           // against their PrimaryDataPath and SecondaryDataPath by exact string
                           // equality, so these must match the form DataPathHelper produces.
                           string GWPath = DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.GasWaterContactSample);
                           string GOPath = DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.GasOilContactSample);
                           string OWPath = DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.OilWaterContactSample);
                           string net2GrossPath = DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.NetToGrossSample);
                           string GRVPath = DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.GrossIntervalSample);
                           // The four paths whose pairs are all switched off before selected
                           // gross-interval pairs are switched back on.
                           string[] zeroOnePaths = {
                                DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.GrossRockVolumeSample),
                                DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.ColumnHeightSample),
                                DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.GrossIntervalSample),
                                DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.ProductiveAreaSample)
                            };
                           // Every two-variable pair touching these paths is disabled first. The
                           // gross interval path appears here too, so its pairs are switched off
                           // here and then re-enabled below only when the method is AvDTopDepth.
                           foreach (string path in zeroOnePaths)
                           {
                               // Sets IsEnabled on every pair returned for the path. A pair
                               // reached through two of these paths is simply disabled twice.
                               CorrelationService.Current.GetPairsFor(path, CorrelatedPairDataPathCardinality.Either)
                                   .ForEach(x => { x.IsEnabled = false; });
                           }
                           /*
                            * Pairs of the gross interval with the net:gross ratio,
                            * the OW, GO and GW contacts are enabled only in the Unitized method.
                            */ 
                           CorrelationService.Current.GetPairsFor(GRVPath, CorrelatedPairDataPathCardinality.Either)
                               .Where(x => x.SecondaryDataPath == net2GrossPath || x.PrimaryDataPath == net2GrossPath)
                               .ForEach(x => { x.IsEnabled = ViewModel.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth; });
                           // Each of these blocks sets the same condition on a different partner
                           // path. The method is read only when Zone emits, so a later change of
                           // RockVolumeEvaluationMethod does not re-run this step unless Zone
                           // itself changes.
                           CorrelationService.Current.GetPairsFor(GRVPath, CorrelatedPairDataPathCardinality.Either)
                               .Where(x => x.SecondaryDataPath == OWPath || x.PrimaryDataPath == OWPath)
                               .ForEach(x => { x.IsEnabled = ViewModel.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth; });
                           CorrelationService.Current.GetPairsFor(GRVPath, CorrelatedPairDataPathCardinality.Either)
                               .Where(x => x.SecondaryDataPath == GOPath || x.PrimaryDataPath == GOPath)
                               .ForEach(x => { x.IsEnabled = ViewModel.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth; });
                           CorrelationService.Current.GetPairsFor(GRVPath, CorrelatedPairDataPathCardinality.Either)
                               .Where(x => x.SecondaryDataPath == GWPath || x.PrimaryDataPath == GWPath)
                               .ForEach(x => { x.IsEnabled = ViewModel.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth; });
                       })
                       .Subscribe()
                       .DisposeWith(disposables);

                    #region ProbabilisticInput views
                    // Lower bound 0.1 in the validator matches the SetLimits call below. An entry
                    // of 0.05 fails validation, while 0.1 passes. N2 shows two decimals.
                    this.BindProbabilisticInput("RockVolume.AvD.GrossInterval", ViewModel, x => x.RockVolumeModel.GrossIntervalSample, v => v.GrossIntervalInput, this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To(zone, "Volume", "AvDRockVolume", "GrossIntervalSample")), ViewModel.DisableProbabalisticInputsUpdate, "N2", NumericConverter.Instance, NumericConverter.Instance, distTypeDefault, validator: x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0.1).Validate()).DisposeWith(disposables);
                    GrossIntervalInput.SetLimits(0.1, double.PositiveInfinity);

                    // Stored as a fraction and shown as a percentage with P1. For example, 0.25
                    // appears as 25.0%, and the validator accepts 0 to 1, which is 0% to 100%.
                    this.BindProbabilisticInput("RockVolume.AvD.NetToGross", ViewModel, x => x.RockVolumeModel.NetToGrossSample, v => v.NetToGrossRatioInput, this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To(zone, "Volume", "AvDRockVolume", "NetToGrossSample")), ViewModel.DisableProbabalisticInputsUpdate, "P1", PercentageConverter.Instance, PercentageConverter.Instance, distTypeDefault, validator: x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0, "Must be ≥ 0%").IsLessThanOrEqualTo(1, "Must be ≤ 100%").Validate()).DisposeWith(disposables);
                    NetToGrossRatioInput.SetLimits(0, 1);

                    // The contact inputs use AbsoluteValueConverter in both directions and have no
                    // validator. SetLimits bounds them to zero and above, and the same pattern
                    // repeats for gas-oil and oil-water.
                    this.BindProbabilisticInput("RockVolume.AvD.GasWaterContact", ViewModel, x => x.RockVolumeModel.GasWaterContactSample, v => v.GasWaterInput, this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To(zone, "Volume", "AvDRockVolume", "GasWaterContactSample")), ViewModel.DisableProbabalisticInputsUpdate, "N0", AbsoluteValueConverter.Instance, AbsoluteValueConverter.Instance, distTypeDefault).DisposeWith(disposables);
                    GasWaterInput.SetLimits(0, double.PositiveInfinity);

                    this.BindProbabilisticInput("RockVolume.AvD.GasOilContact", ViewModel, x => x.RockVolumeModel.GasOilContactSample, v => v.GasOilInput, this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To(zone, "Volume", "AvDRockVolume", "GasOilContactSample")), ViewModel.DisableProbabalisticInputsUpdate, "N0", AbsoluteValueConverter.Instance, AbsoluteValueConverter.Instance, distTypeDefault).DisposeWith(disposables);
                    GasOilInput.SetLimits(0, double.PositiveInfinity);

                    this.BindProbabilisticInput("RockVolume.AvD.OilWaterContact", ViewModel, x => x.RockVolumeModel.OilWaterContactSample, v => v.OilWaterInput, this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To(zone, "Volume", "AvDRockVolume", "OilWaterContactSample")), ViewModel.DisableProbabalisticInputsUpdate, "N0", AbsoluteValueConverter.Instance, AbsoluteValueConverter.Instance, distTypeDefault).DisposeWith(disposables);
                    OilWaterInput.SetLimits(0, double.PositiveInfinity);

                    #endregion

                    // Only the gas-oil input copies its distribution parameters back to the zone
                    // model. The handler re-reads the property on the main thread instead of using
                    // the emitted value.
                    this.WhenAnyValue(x => x.GasOilInput.ViewModel.DistributionParametersViewModel.DistributionParameters)
                        .WhereNotNull()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe((map) => { ViewModel.Zone.Volume.AvDRockVolume.GasOilContactParameters = GasOilInput.ViewModel.DistributionParametersViewModel.DistributionParameters; })
                        .DisposeWith(disposables);

                    // Compares the distribution maximum with the spill point, taken as an absolute
                    // value and rounded. With a spill point of -2450.4 the threshold is 2450, so a
                    // maximum of 2451 sets the warning and 2450 clears it.
                    this.WhenAnyValue(x => x.OilWaterInput.ViewModel.DistributionViewModel.Distribution.Maximum)
                        .Subscribe((a) =>
                        {
                            if (a > Math.Round(Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointDepth)))
                                SetMaxWaterContactWarning(true);
                            else
                                SetMaxWaterContactWarning(false);
                        })
                        .DisposeWith(disposables);

                    // This handler and the other two drive the same warning, so its state follows
                    // whichever of the three contact maxima changed last.
                    this.WhenAnyValue(x => x.GasWaterInput.ViewModel.DistributionViewModel.Distribution.Maximum)
                        .Subscribe((a) =>
                        {
                            if (a > Math.Round(Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointDepth)))
                                SetMaxWaterContactWarning(true);
                            else
                                SetMaxWaterContactWarning(false);
                        })
                        .DisposeWith(disposables);

                    this.WhenAnyValue(x => x.GasOilInput.ViewModel.DistributionViewModel.Distribution.Maximum)
                       .Subscribe((a) =>
                       {
                           if (a > Math.Round(Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointDepth)))
                               SetMaxWaterContactWarning(true);
                           else
                               SetMaxWaterContactWarning(false);
                       })
                        .DisposeWith(disposables);

                    // When the spill point or the top depth moves, the current parameters are
                    // validated again against the new bounds. WhereNotNull skips controls with no
                    // parameters yet. The command object is read once, when this line runs, so the
                    // control's ViewModel must already exist at that point.
                    this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.MaxSpillPointDepth, x => x.ViewModel.RockVolumeModel.ExtrapolatedTopDepth)
                    .Select(_ => this.GasWaterInput.ViewModel?.DistributionParametersViewModel?.DistributionParameters)
                    .WhereNotNull().InvokeCommand(this.GasWaterInput.ViewModel.ValidateDistributionParameters).DisposeWith(disposables);

                    this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.MaxSpillPointDepth, x => x.ViewModel.RockVolumeModel.ExtrapolatedTopDepth)
                   .Select(_ => this.OilWaterInput.ViewModel?.DistributionParametersViewModel?.DistributionParameters)
                   .WhereNotNull().InvokeCommand(this.OilWaterInput.ViewModel.ValidateDistributionParameters).DisposeWith(disposables);

                    this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.MaxSpillPointDepth, x => x.ViewModel.RockVolumeModel.ExtrapolatedTopDepth)
                    .Select(_ => this.GasOilInput.ViewModel?.DistributionParametersViewModel?.DistributionParameters)
                    .WhereNotNull().InvokeCommand(this.GasOilInput.ViewModel.ValidateDistributionParameters).DisposeWith(disposables);

                    // Refreshes the three current-value labels whenever the spill point or top
                    // depth changes. The emitted pair of depths is not used by the handler.
                    this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.MaxSpillPointDepth, x => x.ViewModel.RockVolumeModel.ExtrapolatedTopDepth).Subscribe(UpdateCurrentContactValues).DisposeWith(disposables);

                    //*********  Hide MC and Update RV, esp. used for statistical weighting   **********************
                    this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.NetToGrossSample, v => v != 0)
                            .Skip(1).Subscribe((_) =>
                            {
                                // don't recalculate if in MC, it already does it for us
                                if (!VolumetricsUiHelpers.Is_MC_Running)
                                    ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                            })
                            .DisposeWith(disposables);

                    // Like the net-to-gross subscription above it, Skip(1) drops the value
                    // WhenAnyValue emits on subscription, so Calculate runs only on later changes.
                    // The first two subscriptions have no ObserveOnDispatcher and run Calculate on
                    // the thread that raised the change. The contact subscriptions below hop to
                    // the dispatcher first.
                    this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GrossIntervalSample, v => v != 0)
                            .Skip(1).Subscribe((_) =>
                            {
                                // don't recalculate if in MC, it already does it for us
                                if (!VolumetricsUiHelpers.Is_MC_Running)
                                    ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                            })
                            .DisposeWith(disposables);

                    this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GasOilContactSample, v => v != 0).ObserveOnDispatcher()
                            .Skip(1).Subscribe((_) =>
                            {
                                // don't recalculate if in MC, it already does it for us
                                if (!VolumetricsUiHelpers.Is_MC_Running)
                                    ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                            })
                            .DisposeWith(disposables);

                    this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GasWaterContactSample, v => v != 0).ObserveOnDispatcher()
                            .Skip(1).Subscribe((_) =>
                            {
                                // don't recalculate if in MC, it already does it for us
                                if (!VolumetricsUiHelpers.Is_MC_Running)
                                    ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                            })
                            .DisposeWith(disposables);

                    this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.OilWaterContactSample, v => v != 0).ObserveOnDispatcher()
                            .Skip(1).Subscribe((_) =>
                            {
                                // don't recalculate if in MC, it already does it for us
                                if (!VolumetricsUiHelpers.Is_MC_Running)
                                    ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                            })
                            .DisposeWith(disposables);
                    // *******************  useful for numerically weighted analysis    *******************

                    //update the distribution mapping
                    this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.ValidationResult, r => r.Success).ObserveOnDispatcher()
                        .Skip(2).Subscribe((_) =>
                        {
                            // Skip(2) drops the first two Success values, so DistributionUpdated
                            // fires only once validation results start changing after the input
                            // has settled.
                            ViewModel.DistributionUpdated();
                        })
                        .DisposeWith(disposables);
                    this.WhenAnyValue(x => x.GrossIntervalInput.ViewModel.ValidationResult, r => r.Success).ObserveOnDispatcher()
                        .Skip(2).Subscribe((_) =>
                        {
                            ViewModel.DistributionUpdated();
                        })
                        .DisposeWith(disposables);
                    // Toggling a mapping on or off for any of the five inputs notifies the view
                    // model. Skip(1) ignores the initial state read on subscription.
                    this.WhenAnyValue(x => x.GasWaterInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled).ObserveOnDispatcher()
                        .Skip(1).Subscribe((_) =>
                        {
                            ViewModel.DistributionUpdated();
                        })
                        .DisposeWith(disposables);
                    this.WhenAnyValue(x => x.GasOilInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled).ObserveOnDispatcher()
                        .Skip(1).Subscribe((_) =>
                        {
                            ViewModel.DistributionUpdated();
                        })
                        .DisposeWith(disposables);
                    this.WhenAnyValue(x => x.OilWaterInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled).ObserveOnDispatcher()
                        .Skip(1).Subscribe((_) =>
                        {
                            ViewModel.DistributionUpdated();
                        })
                        .DisposeWith(disposables);
                    this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled).ObserveOnDispatcher()
                        .Skip(1).Subscribe((_) =>
                        {
                            ViewModel.DistributionUpdated();
                        })
                        .DisposeWith(disposables);
                    this.WhenAnyValue(x => x.GrossIntervalInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled).ObserveOnDispatcher()
                        .Skip(1).Subscribe((_) =>
                        {
                            ViewModel.DistributionUpdated();
                        })
                         .DisposeWith(disposables);

                    // This is for main circularity checking
                    this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GasWaterContactSample, x => x.GasWaterInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).ObserveOnDispatcher()
                        .Skip(1).Subscribe((_) =>
                        {
                            // don't recalculate if in MC, it already does it for us
                            if (!VolumetricsUiHelpers.Is_MC_Running)
                                ViewModel.RockVolumeModel.DistributionUpdated = true;
                        })
                         .DisposeWith(disposables);
                    // Fires when either the sample or the mapping object changes. Outside a Monte
                    // Carlo run it only raises the model's DistributionUpdated flag and does not
                    // recalculate; the same pattern applies to oil-water, net-to-gross and gross
                    // interval.
                    this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GasOilContactSample, x => x.GasOilInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).ObserveOnDispatcher()
                        .Skip(1).Subscribe((_) =>
                        {
                            // don't recalculate if in MC, it already does it for us
                            if (!VolumetricsUiHelpers.Is_MC_Running)
                                ViewModel.RockVolumeModel.DistributionUpdated = true;
                        })
                         .DisposeWith(disposables);
                    this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.OilWaterContactSample, x => x.OilWaterInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).ObserveOnDispatcher()
                        .Skip(1).Subscribe((_) =>
                        {
                            // don't recalculate if in MC, it already does it for us
                            if (!VolumetricsUiHelpers.Is_MC_Running)
                                ViewModel.RockVolumeModel.DistributionUpdated = true;
                        })
                         .DisposeWith(disposables);
                    this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.NetToGrossSample, x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).ObserveOnDispatcher()
                        .Skip(1).Subscribe((_) =>
                        {
                            // don't recalculate if in MC, it already does it for us
                            if (!VolumetricsUiHelpers.Is_MC_Running)
                                ViewModel.RockVolumeModel.DistributionUpdated = true;
                        })
                         .DisposeWith(disposables);
                    this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GrossIntervalSample, x => x.GrossIntervalInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null).ObserveOnDispatcher()
                        .Skip(1).Subscribe((_) =>
                        {
                            // don't recalculate if in MC, it already does it for us
                            if (!VolumetricsUiHelpers.Is_MC_Running)
                                ViewModel.RockVolumeModel.DistributionUpdated = true;
                        })
                         .DisposeWith(disposables);
                });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Any contact handler above that passes true turns the label red and shows the truncation
        /// message. Passing false turns it black and clears the message to an empty string.
        /// </summary>
        public void SetMaxWaterContactWarning(bool truncate)
        {
            if (truncate)
            {
                MaxContactDepthWarning.Foreground = Brushes.Red;
                MaxContactDepthTruncationWarning.Text = "Any sampled values greater than the maximum Spill Point will be truncated.";
            }
            else
            {
                MaxContactDepthWarning.Foreground = Brushes.Black;
                MaxContactDepthTruncationWarning.Text = "";
            }
        }

        private void SetUnits()
        {
            // Both rock-volume labels share one units string, read through the zone's
            // AvDRockVolume options, while the contact units below are read through
            // RockVolumeModel.
            GRVUnit.Text = ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString;
            NRVUnit.Text = ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString;

            // Depth units are lower-cased and wrapped in parentheses, so a units string "M"
            // becomes "(m)". NetToGrossRatioInput gets no unit text because it is a ratio.
            GrossIntervalInput.UnitText = "(" + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
            GasOilInput.UnitText = "(" + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
            GasWaterInput.UnitText = "(" + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
            OilWaterInput.UnitText = "(" + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
        }

        private void UpdateCurrentContactValues((double, double) depths)
        {
            // With a null control ViewModel, the null-conditional sets Text to null. CurrentValue
            // uses default ToString formatting, not the N0 used for the volumes.
            OilWaterInput.Current.Text = OilWaterInput.ViewModel?.CurrentValue.ToString();
            GasOilInput.Current.Text = GasOilInput.ViewModel?.CurrentValue.ToString();
            GasWaterInput.Current.Text = GasWaterInput.ViewModel?.CurrentValue.ToString();

        }

        #endregion
    }
}
