/*
 * Binds the four probabilistic inputs of an area-versus-depth rock volume model (gross interval,
 * net-to-gross, percent fill and oil proportion) to the view model, and shows the current gross
 * and net rock volume. When the view is activated it first deactivates the zone's AvD correlation
 * family and rebuilds and enables or disables correlation pairs. It then binds and limits each
 * input and subscribes to changes. Changes to samples, validation results and correlation mappings
 * lead to recalculation, DistributionUpdated calls or the DistributionUpdated flag, each gated on
 * VolumetricsUiHelpers.Is_MC_Running where checked. All subscriptions go into the activation's
 * disposables, so they end when the view is deactivated.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    /// <summary>
    /// Interaction logic for OptionPercentFillView.xaml
    /// </summary>
    public partial class OptionPercentFill
    {
        /// <summary>
        /// All wiring happens inside WhenActivated, so it is set up again on each activation and
        /// torn down on each deactivation.
        /// </summary>
        public OptionPercentFill()
        {
            // Must come first, because the activation block reads named XAML controls such as
            // GrossIntervalInputPanel and CurrentGRV.
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Mirrors ViewModel into DataContext, so plain XAML bindings resolve against the
                // same object the reactive bindings use.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Picks the first prospect correlation that has a parameter whose data path
                // contains this zone's GUID and a parameter whose code name contains "AvD". The
                // two conditions may be met by different parameters. The result is null if nothing
                // matches or the match is not a Correlation.
                var c =
                    ViewModel.Zone.Prospect.Correlations
                    .Where(y => y.Parameters.Any(dp => dp.DataPath.Contains(ViewModel.Zone.Guid.ToString())))
                    .Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("AvD")))
                    .FirstOrDefault() as Correlation;

                // The Count check guards First() below, which would throw on an empty definition
                // list.
                if (c != null && c.Definitions.Count > 0)
                {
                    // Takes the data path pattern from the second tuple item of TryGetInfo for the
                    // first definition's primary, and formats the zone GUID into its placeholder.
                    var dp = string.Format(ParameterService.Current.TryGetInfo(c.Definitions.First().Primary).Item2.DataPathPattern, ViewModel.Zone.Guid.ToString());

                    CorrelationService.Current.DeactivateFamily(dp);
                }

                // Observable.Return captures the configured view type once, at activation, and all
                // four inputs below share it. A later change to the setting is only picked up on
                // the next activation.
                IObservable<DistributionParameterViewType> distParamViewType = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                // The gross interval input is shown only for the top-depth (AvDTopDepth) method. With any
                // other method it is hidden for as long as this view is active.
                if (ViewModel.Zone.Volume.RockVolumeEvaluationMethod != VolumeEvaluationMethod.AvDTopDepth)
                    GrossIntervalInputPanel.Visibility = Visibility.Collapsed;

                // WhenAnyValue also emits the current values, so the unit labels are filled at
                // activation as well as whenever any of the four unit settings changes.
                this.WhenAnyValue(x =>
                        x.ViewModel.Zone.Prospect.Config.ProspectUnits.DepthAndThicknessUnits,
                        x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.AreaUnits,
                        x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.EquivalentResource,
                        x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.RockVolumeUnits)
                    .Subscribe(_ => SetUnits())
                    .DisposeWith(disposables);

                // Marshals to the dispatcher before writing TextBlocks, because the volumes may
                // change off the UI thread. "N0" rounds to a whole number with group separators,
                // e.g. 1234567.8 shows as 1,234,568 under an en-US culture.
                this.WhenAnyValue(v => v.ViewModel.RockVolumeModel.GrossRockVolume, v => v.ViewModel.RockVolumeModel.NetRockVolume)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        // Both labels are rewritten whichever of the two volumes changed.
                        CurrentGRV.Text = ViewModel.RockVolumeModel.GrossRockVolume.ToString("N0");
                        CurrentNRV.Text = ViewModel.RockVolumeModel.NetRockVolume.ToString("N0");
                    })
                    .DisposeWith(disposables);

                // All work happens in the Do steps, and the empty Subscribe only activates the
                // chain. It reruns for each non-null Zone the view model exposes.
                this
                    .WhenAnyValue(x => x.ViewModel.Zone)
                    .WhereNotNull()
                    .Do(_ => CorrelationService.Current.RebuildViewModels())
                    .Do(zone =>
                    {
                        // These three paths identify the pairs that are turned back on below for
                        // the AvDTopDepth method.
                        var pctFillPath = DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.PercentFillSample);
                        var net2GrossPath = DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.NetToGrossSample);
                        var grossInt = DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.GrossIntervalSample);

                        // Every correlation pair touching any of these four samples is disabled.
                        // This includes the gross interval, so only the explicit re-enables below
                        // can turn its pairs back on.
                        var disableDP = new string[]
                        {
                            DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.GrossRockVolumeSample),
                            DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.ColumnHeightSample),
                            DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.GrossIntervalSample),
                            DataPathHelper.To(zone, z => z.Volume.AvDRockVolume.ProductiveAreaSample)
                        };

                        foreach (var dp in disableDP)
                        {
                            // Either cardinality matches pairs where the path is the primary or
                            // the secondary side.
                            CorrelationService.Current.GetPairsFor(dp, CorrelatedPairDataPathCardinality.Either).ForEach(x => x.IsEnabled = false);
                        }

                        // This must run after the loop above. The loop disabled every gross
                        // interval pair, and this turns the gross interval and net-to-gross pairs
                        // back on only for the AvDTopDepth method.
                        CorrelationService.Current.GetPairsFor(grossInt, CorrelatedPairDataPathCardinality.Either)
                            .Where(x => x.SecondaryDataPath == net2GrossPath || x.PrimaryDataPath == net2GrossPath)
                            .ForEach(x => x.IsEnabled = ViewModel.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth);

                        // Same rule for gross interval pairs whose other side is percent fill:
                        // they are enabled only for the AvDTopDepth method. Pairs between gross
                        // interval and any other sample stay disabled.
                        CorrelationService.Current.GetPairsFor(grossInt, CorrelatedPairDataPathCardinality.Either)
                            .Where(x => x.SecondaryDataPath == pctFillPath || x.PrimaryDataPath == pctFillPath)
                            .ForEach(x => x.IsEnabled = ViewModel.Zone.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth);
                    })
                    .Subscribe()
                    .DisposeWith(disposables);

                // The data path observable recomputes the gross interval path whenever Zone
                // changes, so the input follows a zone swap. Values show with two decimals, and
                // validation rejects anything below 0.1.
                this
                    .BindProbabilisticInput("RockVolume.AvD.GrossInterval",
                    ViewModel,
                    vm => vm.RockVolumeModel.GrossIntervalSample,
                    v => v.GrossIntervalInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone,
                    zone => DataPathHelper.To(zone, nameof(IZone.Volume), "AvDRockVolume", nameof(AreaVsDepthRockVolumeModel.GrossIntervalSample))),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "N2",
                    NumericConverter.Instance,
                    NumericConverter.Instance,
                    distParamViewType,
                    null,
                    null,
                    x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0.1, null, "N0").Validate())
                    .DisposeWith(disposables);

                // Sets the input's limits to match the validator: at least 0.1 and no upper bound.
                GrossIntervalInput.SetLimits(0.1, double.PositiveInfinity);

                // Net-to-gross is stored as a fraction and shown as a percentage with one decimal
                // through PercentageConverter. For example 0.255 shows as 25.5 %, and validation
                // keeps the fraction between 0 and 1.
                this
                    .BindProbabilisticInput("RockVolume.AvD.NetToGross",
                    ViewModel,
                    vm => vm.RockVolumeModel.NetToGrossSample,
                    v => v.NetToGrossRatioInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone,
                    zone => DataPathHelper.To(zone, nameof(IZone.Volume), "AvDRockVolume", nameof(AreaVsDepthRockVolumeModel.NetToGrossSample))),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P1",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    distParamViewType,
                    null,
                    null,
                    x => ValidationHelper.Initialize(x)
                    .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                    .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                    .Validate())
                    .DisposeWith(disposables);

                // Limits match the validator's 0 to 1 fraction range, i.e. 0% to 100%.
                NetToGrossRatioInput.SetLimits(0, 1);

                // Percent fill uses two decimals in percent form. Its validator checks only the
                // lower bound of 0.
                this
                    .BindProbabilisticInput("RockVolume.AvD.PercentFill",
                    ViewModel,
                    vm => vm.RockVolumeModel.PercentFillSample,
                    v => v.PercentFillInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone,
                    zone => DataPathHelper.To(zone, nameof(IZone.Volume), "AvDRockVolume", nameof(AreaVsDepthRockVolumeModel.PercentFillSample))),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P2",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    distParamViewType,
                    null,
                    null,
                    x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0").Validate())
                    .DisposeWith(disposables);

                // Sets the input's limits for percent fill to the 0 to 1 fraction range.
                PercentFillInput.SetLimits(0, 1);

                // Oil proportion has the same 0 to 1 fraction range and one-decimal percent format
                // as net-to-gross.
                this
                    .BindProbabilisticInput(
                    "RockVolume.AvD.OilProportionPercent",
                    ViewModel,
                    vm => vm.RockVolumeModel.OilProportionPercentSample,
                    v => v.OilProportionInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone,
                        zone => DataPathHelper.To(zone, nameof(IZone.Volume), "AvDRockVolume", nameof(AreaVsDepthRockVolumeModel.OilProportionPercentSample))),
                    ViewModel.DisableProbabalisticInputsUpdate,
                    "P1",
                    PercentageConverter.Instance,
                    PercentageConverter.Instance,
                    distParamViewType,
                    null,
                    null,
                    x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                    .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                    .Validate())
                    .DisposeWith(disposables);

                // SetOilProp may later hide this input and force the value to 0 or 1 depending on
                // the zone's products.
                OilProportionInput.SetLimits(0, 1);

                // Reapplies the product-based oil proportion rule whenever the zone's product list
                // changes.
                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.Products)
                    .Subscribe(_ => SetOilProp())
                    .DisposeWith(disposables);

                // The a != 0 result is not used; the subscription only serves to rerun Calculate
                // on the emissions it reports. Calculate is skipped while a Monte Carlo run is
                // active.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample, a => a != 0)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                    })
                    .DisposeWith(disposables);

                // Same recalculation trigger as above, for the net-to-gross sample.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.NetToGrossSample, a => a != 0)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                    })
                    .DisposeWith(disposables);

                // Same recalculation trigger, for the percent fill sample.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.PercentFillSample, a => a != 0)
                    .Subscribe(_ =>
                    {
                        if(!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                    })
                    .DisposeWith(disposables);

                // Same recalculation trigger, for the gross interval sample.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GrossIntervalSample, a => a != 0)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                    })
                    .DisposeWith(disposables);

                // Called directly so the product rule is applied now that the oil proportion input
                // is bound.
                SetOilProp();

                // The complex trap panel is visible only for the ComplexTrap1 and ComplexTrap2
                // options, and collapsed for every other option.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.ComplexTrap.Option)
                    .Subscribe(_ =>
                    {
                        if (ViewModel.RockVolumeModel.ComplexTrap.Option == RockVolumeOption.ComplexTrap1 || ViewModel.RockVolumeModel.ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
                        {
                            ComplexTrapPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ComplexTrapPanel.Visibility = Visibility.Collapsed;
                        }
                    })
                    .DisposeWith(disposables);

                // Hands the complex trap view model to the hosted view.
                this.OneWayBind(ViewModel,
                    vm => vm.ComplexTrapVM,
                    v => v.ComplexTrapViewHost.ViewModel)
                    .DisposeWith(disposables);

                // Initial percentile sync. The null-conditional passes a null mapping when no
                // distribution is selected yet.
                VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo?.Mapping);

                // Skip(2) drops the first two emissions of the success flag, so only later
                // validation changes act. The percentile sync is skipped during a Monte Carlo run,
                // but DistributionUpdated is called either way.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.ValidationResult, a => a.Success)
                    .Skip(2)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);

                // Reacts only while the complex trap panel is shown. DistributionUpdated runs
                // before SetP99P10, so the complex trap values are set after the distribution
                // update.
                this.WhenAnyValue(x => x.PercentFillInput.ViewModel.ValidationResult, a => a.Success)
                    .Skip(2)
                    .Subscribe(_ =>
                    {
                        if (ComplexTrapPanel.Visibility == Visibility.Visible)
                        {
                            ViewModel.DistributionUpdated();

                            ViewModel.ComplexTrapVM.SetP99P10();
                        }
                    })
                    .DisposeWith(disposables);

                // Net-to-gross and gross interval validation changes only notify the view model,
                // after the same two skipped emissions.
                this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.ValidationResult, a => a.Success)
                    .Skip(2)
                    .Subscribe(_ => ViewModel.DistributionUpdated())
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.GrossIntervalInput.ViewModel.ValidationResult, a => a.Success)
                    .Skip(2)
                    .Subscribe(_ => ViewModel.DistributionUpdated())
                    .DisposeWith(disposables);

                // Skip(1) drops the current IsEnabled value, so only a later toggle of the
                // correlation mapping triggers the percentile sync and the update.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);

                // Percent fill mapping toggles only notify the view model, with no percentile
                // sync.
                this.WhenAnyValue(x => x.PercentFillInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);

                // Same notification for toggles of the net-to-gross mapping.
                this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ => ViewModel.DistributionUpdated())
                    .DisposeWith(disposables);

                // Same notification for toggles of the gross interval mapping.
                this.WhenAnyValue(x => x.GrossIntervalInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .Skip(1)
                    .Subscribe(_ => ViewModel.DistributionUpdated())
                    .DisposeWith(disposables);

                // Fires when either the oil proportion sample or its mapping object changes; the
                // (a, b) result is not used. Skip(1) leaves the first emission to the Take(1)
                // subscription below, so this one only handles later changes and raises the
                // DistributionUpdated flag.
                this
                    .WhenAnyValue(x => x.ViewModel.RockVolumeModel.OilProportionPercentSample,
                        x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .ObserveOnDispatcher()
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                        {
                            // Percentiles are synced before the flag is raised.
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);

                            ViewModel.RockVolumeModel.DistributionUpdated = true;
                        }
                    })
                    .DisposeWith(disposables);

                // Take(1) handles only the first emission and then completes. It syncs percentiles
                // without raising the DistributionUpdated flag, so activation alone does not mark
                // the distribution as changed.
                this
                    .WhenAnyValue(x => x.ViewModel.RockVolumeModel.OilProportionPercentSample,
                        x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                    })
                    .DisposeWith(disposables);

                // After the first emission, a change to the percent fill sample or its mapping
                // raises the DistributionUpdated flag, unless a Monte Carlo run is active.
                this
                    .WhenAnyValue(x => x.ViewModel.RockVolumeModel.PercentFillSample,
                        x => x.PercentFillInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.RockVolumeModel.DistributionUpdated = true;
                    })
                    .DisposeWith(disposables);

                // Same flag rule for the net-to-gross sample and its mapping. The constant false
                // selector only serves to combine the two sources.
                this
                    .WhenAnyValue(x => x.ViewModel.RockVolumeModel.NetToGrossSample,
                        x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => false)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.RockVolumeModel.DistributionUpdated = true;
                    })
                    .DisposeWith(disposables);

                // Same flag rule for the gross interval sample and its mapping.
                this
                    .WhenAnyValue(x => x.ViewModel.RockVolumeModel.GrossIntervalSample,
                        x => x.GrossIntervalInput.ViewModel.SelectedDistributionInfo.Mapping,
                        (a, b) => b == null)
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.RockVolumeModel.DistributionUpdated = true;
                    })
                    .DisposeWith(disposables);
                
            });
        }

        /// <summary>
        /// Both volume labels use the rock volume unit string. The thickness unit is lowercased and
        /// wrapped in parentheses, e.g. "M" becomes "(m)".
        /// </summary>
        void SetUnits()
        {
            GRVUnit.Text = ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString;
            NRVUnit.Text = ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString;

            GrossIntervalInput.UnitText = $"({ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString.ToLower()})";
        }

        /// <summary>
        /// Sets the oil proportion from the zone's products: oil-only gives 1, gas-only or CO₂-only
        /// gives 0, and in each of these cases the input is hidden behind a message. Oil-and-gas
        /// shows the input again. Any other product mix leaves the visibility and value as they
        /// are.
        /// </summary>
        public void SetOilProp()
        {
            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilOnly(ViewModel.Zone.ProductIdentification.Products))
            {
                // The deterministic box is checked before the sample is forced, so the input holds
                // a single value rather than a distribution.
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 1;

                // Disables the correlation mapping so a correlation cannot move the forced value;
                // skipped when no view model, distribution or mapping exists yet.
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;

                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;

                OilPropMessage.Content = $"Primary product is oil. Oil Proportion set to 100%."; 
            }

            // This is a separate if from the oil check, and the CO₂ branch below is its else.
            if (ZenmeTix.Volumetrics.Products.IsPrimaryGasOnly(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if(OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 0;

                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = $"Primary product is gas. Oil Proportion set to 0%."; 
            }
            else if (ZenmeTix.Volumetrics.Products.IsCO2Only(ViewModel.Zone.ProductIdentification.Products))
            {
                // Same forcing as the gas branch: deterministic, mapping disabled and the value
                // set to 0.
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 0;

                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = $"Primary product is CO₂. Oil Proportion set to 0%.";
            }

            // Oil-and-gas reveals the input again and hides the message. The current value and
            // deterministic setting are left as they are.
            if (ZenmeTix.Volumetrics.Products.IsPrimaryOilAndGas(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.Visibility = Visibility.Visible;
                OilPropMessage.Visibility = Visibility.Collapsed;
            }
        }
    }
}
