/*
 * Runs the view for the area-vs-depth rock volume option, where users enter net-to-gross, gross
 * rock volume and oil proportion as probabilistic inputs bound to the zone's AvD rock volume
 * samples. It also shows the current gross and net rock volume. All wiring happens inside
 * WhenActivated, so every subscription is tied to the activation's disposables and released on
 * deactivation. On activation it deactivates a stale correlation family, turns off correlation
 * pairs on the AvD samples except gross-rock-volume to net-to-gross, and locks oil proportion when
 * the products allow only one value. Later sample edits rerun the AvD calculation unless a Monte
 * Carlo run is active, and validation or mapping changes tell the view model its distributions
 * changed.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using static ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using MathNet.Numerics.Distributions;
using Microsoft.Win32;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    /// <summary>
    /// Interaction logic for OptionGRVView.xaml
    /// </summary>
    public partial class OptionGRV : OptionGRVViewBase
    {
        /// <summary>
        /// Backing field for MaxGRV, filled by the one-way binding from RockVolumeModel.MaxGRV set
        /// up in the constructor.
        /// </summary>
        private double _maxGRV;

        public double MaxGRV
        {
            get { return _maxGRV; }
            set { _maxGRV = value; }
        }

        /// <summary>
        /// Refreshes the two volume labels and the GRV input's unit suffix, and runs whenever one
        /// of the four prospect unit settings changes. "N0" rounds to a whole number with group
        /// separators, so 1234567.8 is shown as "1,234,568". The suffix is the lower-cased
        /// abbreviation in parentheses, so an abbreviation "AB" becomes "(ab)".
        /// </summary>
        private void SetUnits()
        {
            CurrentGRV.Text = ViewModel.RockVolumeModel.GrossRockVolume.ToString("N0");
            CurrentNRV.Text = ViewModel.RockVolumeModel.NetRockVolume.ToString("N0");

            GRVInput.UnitText = "(" + ViewModel.RockVolumeModel.GlobalOptions.RockVolumeUnitsStringAbrv.ToLower() + ")";
        }

        /// <summary>
        /// Sets the oil proportion input from the zone's product set. Oil-only forces a
        /// deterministic sample of 1 (100%), and gas-only or CO2-only forces 0. In each forced case
        /// it disables the distribution mapping, collapses the input and shows a message instead.
        /// Oil-and-gas shows the input again and hides the message. If no check matches, visibility
        /// is left as it was.
        /// </summary>
        public void SetOilProp()
        {
            if (Products.IsPrimaryOilOnly(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 1;
                // The mapping can be absent, so it is only disabled when the whole chain is
                // non-null; the sample and checkbox are set either way.
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                OilProportionInput.Visibility = Visibility.Collapsed;

                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = "Primary product is oil. Oil Proportion set to 100%.";
            }

            // The gas and CO2 checks form one if/else-if chain apart from the oil check above, so
            // CO2-only is tested only when the products are not gas-only.
            if (Products.IsPrimaryGasOnly(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 0;
                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = "Primary product is gas. Oil Proportion set to 0%.";
            }

            else if (Products.IsCO2Only(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.IsDeterministicCheckBox.IsChecked = true;
                if (OilProportionInput.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                    OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample = 0;
                OilProportionInput.Visibility = Visibility.Collapsed;
                OilPropMessage.Visibility = Visibility.Visible;
                OilPropMessage.Content = "Primary product is CO₂. Oil Proportion set to 0%.";
            }

            // Only visibility is restored here; the deterministic checkbox, the disabled mapping
            // and the forced sample value from an earlier branch are left unchanged.
            if (Products.IsPrimaryOilAndGas(ViewModel.Zone.ProductIdentification.Products))
            {
                OilProportionInput.Visibility = Visibility.Visible;
                OilPropMessage.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds the view, then defers all bindings to activation, when ViewModel and the child
        /// input controls' view models are available.
        /// </summary>
        public OptionGRV()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // Mirrors ViewModel into DataContext so the XAML bindings resolve against the same
                // view model the code-behind uses.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                //Modified properties when all correlations are updated after product/zone change/then removes stale manual section added by AvD
                Correlation correlation = ViewModel.Zone.Prospect.Correlations
                                            .Where(y => y.Parameters.Any(dp => dp.DataPath.Contains(ViewModel.Zone.Guid.ToString())))
                                            .Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("AvD")))
                                            .FirstOrDefault() as Correlation;

                // The query above takes the first correlation whose parameters include a data path
                // containing this zone's Guid and a code name containing "AvD". The first
                // definition's primary parameter gives a DataPathPattern whose format placeholder
                // is filled with the zone Guid. This rebuilds the concrete path whose correlation
                // family is then deactivated. With no matching correlation, or one with no
                // definitions, nothing is deactivated.
                if (correlation != null && correlation.Definitions.Count > 0)
                {
                    string StalePath = string.Format(ParameterService.Current.TryGetInfo(correlation.Definitions.First().Primary).Item2.DataPathPattern, ViewModel.Zone.Guid.ToString());

                    CorrelationService.Current.DeactivateFamily(StalePath);

                }

                //Hide new distribution mapping input
                IObservable<DistributionParameterViewType> view = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);

                // WhenAnyValue also emits the current values on subscription, so the unit labels
                // are set once at activation and again after any later unit change.
                this.WhenAnyValue(x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.DepthAndThicknessUnits,
                                  x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.AreaUnits,
                                  x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.EquivalentResource,
                                  x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.RockVolumeUnits)
                    .Subscribe(_ =>
                    {
                        SetUnits();
                    })
                    .DisposeWith(disposables);

                // ObserveOnDispatcher makes sure the label writes happen on the UI thread even if
                // the model raises the change from another thread.
                this.WhenAnyValue(v => v.ViewModel.RockVolumeModel.GrossRockVolume, v => v.ViewModel.RockVolumeModel.NetRockVolume)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        CurrentGRV.Text = ViewModel.RockVolumeModel.GrossRockVolume.ToString("N0");
                        CurrentNRV.Text = ViewModel.RockVolumeModel.NetRockVolume.ToString("N0");
                    })
                    .DisposeWith(disposables);

                // MaxGRV follows the model one way; edits to the view property never flow back.
                this.OneWayBind(ViewModel,
                                vm => vm.RockVolumeModel.MaxGRV,
                                v => v.MaxGRV)
                    .DisposeWith(disposables);

                // For each non-null zone, the correlation view models are rebuilt first (through
                // Do), and then the pair states below are applied to the rebuilt set.
                this.WhenAnyValue(x => x.ViewModel.Zone)
                    .WhereNotNull()
                    .Do(_ => CorrelationService.Current.RebuildViewModels(null)) // Reload when open
                    .Subscribe(async zone =>
                    {
                        // The four AvD sample paths whose correlation pairs are turned off for
                        // this option, matched on either side of each pair.
                        string[] mcDataPath = new[]
                        {
                        DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.GrossRockVolumeSample),
                        DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.ColumnHeightSample),
                        DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.GrossIntervalSample),
                        DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.ProductiveAreaSample)
                    };


                        foreach (var path in mcDataPath)
                        {
                            CorrelationService.Current.GetPairsFor(path, CorrelatedPairDataPathCardinality.Either, null)
                                .ForEach(x => x.IsEnabled = false);
                        }

                        // Runs after the disable loop so that only gross-rock-volume pairs whose
                        // other end is the net-to-gross sample, in either direction, end up
                        // enabled. Reversing the two steps would switch these pairs off again.
                        CorrelationService.Current.GetPairsFor(DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.GrossRockVolumeSample), CorrelatedPairDataPathCardinality.Either, null)
                            .Where(x => x.SecondaryDataPath == DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.NetToGrossSample) || x.PrimaryDataPath == DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.NetToGrossSample))
                            .ForEach(x => x.IsEnabled = true);
                    })
                    .DisposeWith(disposables);

                // Net-to-gross is stored as a fraction and shown as a percentage:
                // PercentageConverter converts both ways, and "P0" gives whole percent. The
                // validator accepts only 0 to 1, so an entry of 105% (1.05) fails with "Must be ≤
                // 100%". The data path observable follows zone changes, so the input always points
                // at the current zone's sample.
                this.BindProbabilisticInput(
                        "RockVolume.AvD.NetToGross",
                        ViewModel,
                        vm => vm.Zone.Volume.AvDRockVolume.NetToGrossSample,
                        v => v.NetToGrossRatioInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.NetToGrossSample)),
                        blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                        conversionHint: "P0",
                        vmToViewConverterOverride: PercentageConverter.Instance,
                        viewToVmConverterOverride: PercentageConverter.Instance,
                        viewTypeSignal: view,
                        validator: _ =>
                            _.Initialize()
                             .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                             .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                             .Validate())
                    .DisposeWith(disposables);

                // Control limits match the validator's 0–1 range.
                this.NetToGrossRatioInput.SetLimits(0, 1);

                // Gross rock volume uses plain numeric conversion with two decimals and must be at
                // least 0.01, so 0 or a negative volume fails validation.
                this.BindProbabilisticInput(
                        "RockVolume.AvD.GrossRockVolume",
                        ViewModel,
                        vm => vm.Zone.Volume.AvDRockVolume.GrossRockVolumeSample,
                        v => v.GRVInput,
                        this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.GrossRockVolumeSample)),
                        blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                        conversionHint: "N2",
                        vmToViewConverterOverride: NumericConverter.Instance,
                        viewToVmConverterOverride: NumericConverter.Instance,
                        viewTypeSignal: view,
                        validator: _ =>
                            _.Initialize()
                             .IsGreaterThanOrEqualTo(0.01, limitFormat: "N0")
                             .Validate())
                    .DisposeWith(disposables);

                // No upper bound; only the 0.01 floor from the validator is enforced on the
                // control.
                this.GRVInput.SetLimits(0.01, double.PositiveInfinity);

                // Oil proportion uses the same percentage handling as net-to-gross, but with one
                // decimal ("P1"). Its data path is built from property names rather than an
                // expression.
                this.BindProbabilisticInput(
                    "RockVolume.AvD.OilProportionPercent",
                    ViewModel,
                    vm => vm.Zone.Volume.AvDRockVolume.OilProportionPercentSample,
                    v => v.OilProportionInput,
                    this.WhenAnyValue(v => v.ViewModel.Zone, zone =>
                    DataPathHelper.To(zone, nameof(IZone.Volume), nameof(VolumeModel.AvDRockVolume),
                        nameof(AreaVsDepthRockVolumeModel.OilProportionPercentSample))),
                    blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                    conversionHint: "P1",
                    vmToViewConverterOverride: PercentageConverter.Instance,
                    viewToVmConverterOverride: PercentageConverter.Instance,
                    viewTypeSignal: view,
                    validator: _ =>
                        _.Initialize()
                         .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                         .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                         .Validate())
               .DisposeWith(disposables);

                this.OilProportionInput.SetLimits(0, 1);

                //Callout text if Oil only 100% Oil prop
                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.Products)
                .Subscribe(_ =>
                {
                    // Reapplies the product rules on subscription and whenever the zone's product
                    // list changes.
                    SetOilProp();
                })
                .DisposeWith(disposables);

                // The selector only turns the sample into a bool, which the handler ignores. Each
                // emission recalculates the AvD rock volume, except while a Monte Carlo run is in
                // progress. The two handlers below do the same for net-to-gross and gross rock
                // volume.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.OilProportionPercentSample, a => a != 0)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.NetToGrossSample, a => a != 0)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.GrossRockVolumeSample, a => a != 0)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                    })
                    .DisposeWith(disposables);

                // Applies the product rules again once all three inputs are bound, right before
                // the oil percentiles are seeded from the oil mapping.
                SetOilProp();

                // The mapping is read with a null-conditional, so a null mapping is passed on as
                // null.
                VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo?.Mapping);

                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.ValidationResult, a => a.Success)
                    .Skip(2) // need to fire off twice, once for user input, fires twice but user input double fire catch by opilprop do not remove
                    .Subscribe(_ =>
                    {
                        // Percentiles are refreshed only outside a Monte Carlo run, but
                        // DistributionUpdated is called in every case.
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.GRVInput.ViewModel.ValidationResult, a => a.Success)
                    .Skip(2) // need to fire off twice, once for user input, fires twice but user input double fire catch by opilprop do not remove
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.ValidationResult, a => a.Success)
                    .Skip(2) // need to fire off twice, once for user input, fires twice but user input double fire catch by opilprop do not remove
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);

                // Toggling the oil mapping, for example between deterministic and probabilistic,
                // re-seeds the oil percentiles outside a Monte Carlo run and notifies the view
                // model.
                this.WhenAnyValue(x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                                .Skip(1) // need to fire off once for user change or deterministic/probalistic toggle, ignore zone change
                                .Subscribe(_ =>
                                {
                                    if (!VolumetricsUiHelpers.Is_MC_Running)
                                        VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                                    ViewModel.DistributionUpdated();
                                })
                                .DisposeWith(disposables);

                // The gross rock volume and net-to-gross mapping toggles only notify the view
                // model; they have no percentile step.
                this.WhenAnyValue(x => x.GRVInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                                .Skip(1) // need to fire off once for user change or deterministic/probalistic toggle, ignore zone change
                                .Subscribe(_ =>
                                {
                                    ViewModel.DistributionUpdated();
                                })
                                .DisposeWith(disposables);

                this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                                .Skip(1) // need to fire off once for user change or deterministic/probalistic toggle, ignore zone change
                                .Subscribe(_ =>
                                {
                                    ViewModel.DistributionUpdated();
                                })
                                .DisposeWith(disposables);

                // Emits when either the model's oil sample or the oil mapping changes, with a bool
                // for "mapping is null" that the handler ignores. After the first emission is
                // skipped, each change re-seeds the percentiles and sets the model's
                // DistributionUpdated flag, which is a property here rather than the view model's
                // method.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.OilProportionPercentSample,
                                x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                                (a, b) => b == null)
                           .Skip(1)
                           .Subscribe(_ =>
                           {
                               if (!VolumetricsUiHelpers.Is_MC_Running)
                               {
                                   VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                                   ViewModel.RockVolumeModel.DistributionUpdated = true;
                               }
                           })
                           .DisposeWith(disposables);

                // Handles only that first emission, which the subscription above skips. It seeds
                // the percentiles once at activation without setting the DistributionUpdated flag.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.OilProportionPercentSample,
                                x => x.OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping,
                                (a, b) => b == null)
                           .Take(1)
                           .Subscribe(_ =>
                           {
                               if (!VolumetricsUiHelpers.Is_MC_Running)
                                   VolumetricsUiHelpers.SetOilPropPercentiles(ViewModel.Zone, OilProportionInput.ViewModel.SelectedDistributionInfo.Mapping);
                           })
                           .DisposeWith(disposables);

                // Like the oil case, but for gross rock volume: after the initial emission,
                // changes to the sample or its mapping only set the DistributionUpdated flag
                // outside a Monte Carlo run.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GrossRockVolumeSample,
                                x => x.GRVInput.ViewModel.SelectedDistributionInfo.Mapping,
                                (a, b) => b == null)
                           .Skip(1)
                           .Subscribe(_ =>
                           {
                               if (!VolumetricsUiHelpers.Is_MC_Running)
                                   ViewModel.RockVolumeModel.DistributionUpdated = true;
                           })
                           .DisposeWith(disposables);

                // Net-to-gross counterpart: sample or mapping changes after activation set the
                // DistributionUpdated flag unless a Monte Carlo run is active.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.NetToGrossSample,
                                 x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping,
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
    }
}
