/*
 * Code-behind for the AvD rock volume options view, which wires four probabilistic inputs
 * (oil-water contact, column height percent, gross interval and net-to-gross) to the zone's AvD
 * samples and keeps the gross and net rock volume readouts current. Everything is set up inside
 * WhenActivated, so each subscription and binding is disposed when the view deactivates. On
 * activation it deactivates one correlation family tied to the zone and disables the correlation
 * pairs of four AvD sample paths. Changes to samples, validation results or distribution mappings
 * then trigger recalculation or mark the distribution as updated. Most of these reactions are
 * skipped while VolumetricsUiHelpers.Is_MC_Running is set.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using static ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes;
using ZenmeTix.Volumetrics.Wpf.Converters;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Utility;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Extensions;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    /// <summary>
    /// Interaction logic for OptionWaterContactColumnHeight.xaml
    /// </summary>
    public partial class OptionWaterContactColumnHeight : OptionWaterContactColumnHeightBase
    {
        #region Properties
        public double MaxSpillPointDepth { get; set; } = 9.999999999E+09;
        public double CrestalDepth { get; set; } = -9.99999999E+08;

        #endregion


        #region Constructors
        /// <summary>
        /// The view must be activated with a ViewModel whose Zone and Zone.Prospect are set,
        /// because the activation block dereferences them directly before any null check.
        /// </summary>
        public OptionWaterContactColumnHeight()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                #region ViewModel
                // Pushes each ViewModel into DataContext, so the XAML bindings and these code
                // bindings see the same instance.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Picks the first correlation that has a parameter whose DataPath contains this
                // zone's Guid and a parameter whose CodeName contains "AvD". The two conditions
                // may be met by different parameters. The "as" cast yields null if the match is
                // not a Correlation.
                var correlation = ((IMonteCarloPortfolio)ViewModel.Zone.Prospect).Correlations.Where(y => y.Parameters.Any(dp => dp.DataPath.Contains(ViewModel.Zone.Guid.ToString()))).Where(l => l.Parameters.Any(lp => lp.CodeName.Contains("AvD"))).FirstOrDefault() as Correlation;
                // Definitions.First() below would throw on an empty list, so a correlation with no
                // definitions is left alone.
                if (correlation != null && correlation.Definitions.Count > 0)
                {
                    string key = correlation.Definitions.First().Primary;
                    // The pattern is a format string filled with the zone Guid, so the family
                    // deactivated is this zone's instance of the first definition's primary
                    // parameter.
                    string pattern = ParameterService.Current.TryGetInfo(key).Item2.DataPathPattern;
                    string dataPath = string.Format(pattern, ViewModel.Zone.Guid.ToString());
                    CorrelationService.Current.DeactivateFamily(dataPath, null);
                }
                #endregion

                #region ZenmeTixApp Settings

                // Observable.Return captures the configured view type once, at activation. A later
                // change to UiConfig reaches these inputs only after the view is activated again.
                IObservable<DistributionParameterViewType> distributionParameterViewType = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                IObservable<DistributionLimitOptions> distributionLimitOptions = Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00);

                // Gross interval is entered only under the AvDTopDepth evaluation method; the panel is
                // hidden for any other method.
                if (ViewModel.Zone.Volume.RockVolumeEvaluationMethod != VolumeEvaluationMethod.AvDTopDepth)
                {
                    GrossIntervalInputPanel.Visibility = Visibility.Collapsed;
                }

                // WhenAnyValue emits once on subscription, so the unit labels are filled on
                // activation and again whenever any of the four unit settings changes.
                this.WhenAnyValue(x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.DepthAndThicknessUnits, x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.AreaUnits, x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.EquivalentResource, x => x.ViewModel.Zone.Prospect.Config.ProspectUnits.RockVolumeUnits)
                .Subscribe(_ =>
                {
                    SetUnits();
                })
                .DisposeWith(disposables);
                #endregion
                #region Binding

                // The volumes may change off the UI thread, so text updates are marshalled to the
                // dispatcher. N0 rounds to whole numbers with group separators, for example
                // 1234567.8 shows as 1,234,568.
                this.WhenAnyValue(v => v.ViewModel.RockVolumeModel.GrossRockVolume, v => v.ViewModel.RockVolumeModel.NetRockVolume)
                    .ObserveOnDispatcher()
                    .Subscribe(_ =>
                    {
                        CurrentGRV.Text = ViewModel.RockVolumeModel.GrossRockVolume.ToString("N0");
                        CurrentNRV.Text = ViewModel.RockVolumeModel.NetRockVolume.ToString("N0");
                    })
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    x => x.RockVolumeModel.MaxSpillPointDepth,
                    v => v.MaxContactDepth.Text)
                    .DisposeWith(disposables);

                // The contact input is displayed as an absolute value, so its maximum is compared
                // with the rounded magnitude of the spill point depth. For example, a spill point
                // of -2500.4 gives 2500, so a maximum of 2501 shows the warning and 2500 does not.
                this.WhenAnyValue(x => x.OilWaterInput.ViewModel.DistributionViewModel.Distribution.Maximum)
                    .Subscribe(a => {
                        if (a > Math.Round(Math.Abs(ViewModel.RockVolumeModel.MaxSpillPointDepth)))
                        {
                            SetMaxWaterContactWarning(true);
                        }
                        else
                        {
                            SetMaxWaterContactWarning(false);
                        }
                    })
                    .DisposeWith(disposables);
               
                // On each non-null zone, correlation view models are rebuilt first, so the pairs
                // disabled next are the ones present after the rebuild. Subscribe() has no handler
                // because all the work happens in the Do steps.
                this.WhenAnyValue(x => x.ViewModel.Zone)
                    .WhereNotNull()
                    .Do(_ =>
                    {
                        CorrelationService.Current.RebuildViewModels();
                    })
                    .Do(zone =>
                    {
                        // The disabled sample paths are gross rock volume, column height, gross
                        // interval and productive area. Correlation pairs touching any of them are
                        // switched off for this zone.
                        var samples = new string[]
                        {
                            DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.GrossRockVolumeSample),
                        DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.ColumnHeightSample),
                        DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.GrossIntervalSample),
                        DataPathHelper.To<double>(zone, z => z.Volume.AvDRockVolume.ProductiveAreaSample)
                        };

                        foreach (var sample in samples)
                        {
                            CorrelationService.Current
                                .GetPairsFor(sample)
                                .ForEach(x => x.IsEnabled = false);
                        }
                    })
                    .Subscribe()
                    .DisposeWith(disposables);
                #region Oil Water Contact

                // The data path is recomputed whenever Zone changes, so the input always addresses
                // the current zone's OilWaterContactSample. AbsoluteValueConverter is used in both
                // directions, so the input works with the contact's magnitude.
                this
                   .BindProbabilisticInput(
                       variableId: "RockVolume.AvD.OilWaterContact",
                       instance: ViewModel,
                       propertySelector: vm => vm.RockVolumeModel.OilWaterContactSample,
                       inputSelector: v => v.OilWaterInput,
                       dataPathObservable: this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To(zone, "Volume", "AvDRockVolume", "OilWaterContactSample")),
                       blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                       conversionHint: "N0",
                       vmToViewConverterOverride: AbsoluteValueConverter.Instance,
                       viewToVmConverterOverride: AbsoluteValueConverter.Instance,
                       viewTypeSignal: distributionParameterViewType
                   )
                   .DisposeWith(disposables);

                // The lower limit of 0 matches the absolute-value display; there is no upper
                // limit.
                OilWaterInput.SetLimits(0, double.PositiveInfinity);

                #endregion

                #region Column Height Percent
                // The sample is stored as a fraction and shown as a percentage. For example, 0.25
                // is displayed as 25.0% under P1, and the validator rejects anything below 0 or
                // above 1.
                this
                   .BindProbabilisticInput(
                       variableId: "RockVolume.AvD.ColumnHeightPercent",
                       instance: ViewModel,
                       propertySelector: vm => vm.RockVolumeModel.ColumnHeightPercentSample,
                       inputSelector: v => v.ColumnHeightPercentInput,
                       dataPathObservable: this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To(zone, "Volume", "AvDRockVolume", "ColumnHeightPercentSample")),
                       blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                       conversionHint: "P1",
                       vmToViewConverterOverride: PercentageConverter.Instance,
                       viewToVmConverterOverride: PercentageConverter.Instance,
                       viewTypeSignal: distributionParameterViewType,
                       validator: x =>
                           x.Initialize()
                           .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                           .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                           .Validate()
                   )
                   .DisposeWith(disposables);

                ColumnHeightPercentInput.SetLimits(0, 1);
                ColumnHeightPercentInput.SetLimits(0, 1);

                #endregion

                #region Gross Interval
                // Unlike the other three inputs, this property selector and data path go through
                // Zone.Volume.AvDRockVolume rather than RockVolumeModel. The validator rejects
                // values below 0.1.
                this
                    .BindProbabilisticInput(
                        variableId: "RockVolume.AvD.GrossInterval",
                        instance: ViewModel,
                        propertySelector: vm => vm.Zone.Volume.AvDRockVolume.GrossIntervalSample,
                        inputSelector: v => v.GrossIntervalInput,
                        dataPathObservable: this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To<double>(zone, x => x.Volume.AvDRockVolume.GrossIntervalSample)),
                        blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                        conversionHint: "N2",
                        vmToViewConverterOverride: NumericConverter.Instance,
                        viewToVmConverterOverride: NumericConverter.Instance,
                        viewTypeSignal: distributionParameterViewType,
                        validator: x =>
                            x.Initialize()
                            .IsGreaterThanOrEqualTo(0.1, limitFormat: "N0")
                            .Validate()
                    )
                    .DisposeWith(disposables);

                // The lower limit of 0.10 matches the validator minimum, so the input limits and
                // validation agree.
                GrossIntervalInput.SetLimits(0.10, double.PositiveInfinity);
                #endregion

                #region Net to Gross
                // Net-to-gross uses the same fraction storage, percent display and 0 to 1
                // validation as column height percent.
                this
                        .BindProbabilisticInput(
                            variableId: "RockVolume.AvD.NetToGross",
                            instance: ViewModel,
                            propertySelector: vm => vm.RockVolumeModel.NetToGrossSample,
                            inputSelector: v => v.NetToGrossRatioInput,
                            dataPathObservable: this.WhenAnyValue(v => v.ViewModel.Zone).Select(zone => DataPathHelper.To(zone, "Volume", "AvDRockVolume", "NetToGrossSample")),
                            blockViewUpdatesSignal: ViewModel.DisableProbabalisticInputsUpdate,
                            conversionHint: "P1",
                            vmToViewConverterOverride: PercentageConverter.Instance,
                            viewToVmConverterOverride: PercentageConverter.Instance,
                            viewTypeSignal: distributionParameterViewType,
                             validator: x =>
                                x.Initialize()
                                .IsGreaterThanOrEqualTo(0, "Must be ≥ 0%", "N0")
                                .IsLessThanOrEqualTo(1, "Must be ≤ 100%", "N0")
                                .Validate()
                        )
                    .DisposeWith(disposables);

                NetToGrossRatioInput.SetLimits(0, 1);
                #endregion


                // Only the four AvD samples named here trigger a recalculation. The combined flag
                // is true only when all four are non-zero, but the subscriber ignores it, so any
                // change recalculates. Skip(1) drops the value emitted on subscription so
                // activating the view does not recalculate.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AvDRockVolume.OilWaterContactSample,
                                  x => x.ViewModel.Zone.Volume.AvDRockVolume.NetToGrossSample,
                                  x => x.ViewModel.Zone.Volume.AvDRockVolume.ColumnHeightPercentSample,
                                  x => x.ViewModel.Zone.Volume.AvDRockVolume.GrossIntervalSample,
                                  (a, b, c, d) => { return (a != 0 && b != 0 && c != 0 && d != 0); })
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        // Recalculation is suppressed while a Monte Carlo run is in progress.
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.Zone.Volume.AvDRockVolume.Calculate();
                    })
                    .DisposeWith(disposables);



                // The combined success flag is computed but not used, so every change in any of
                // the four validation results calls DistributionUpdated. The first two emissions
                // are dropped by Skip(2).
                this.WhenAnyValue(x => x.NetToGrossRatioInput.ViewModel.ValidationResult,
                                  x => x.OilWaterInput.ViewModel.ValidationResult,
                                  x => x.ColumnHeightPercentInput.ViewModel.ValidationResult,
                                  x => x.GrossIntervalInput.ViewModel.ValidationResult,
                                  (a, b, c, d) => { return a.Success && b.Success && c.Success && d.Success; })
                   .ObserveOnDispatcher()
                   .Skip(2)
                   .Subscribe(_ =>
                   {
                       ViewModel.DistributionUpdated();
                   })
                   .DisposeWith(disposables);

                // Turning a correlation mapping on or off for any of the four inputs also counts
                // as a distribution update. Skip(1) drops the initial value emitted on
                // subscription.
                this.WhenAnyValue(x => x.OilWaterInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled,
                                  x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled,
                                  x => x.ColumnHeightPercentInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled,
                                  x => x.GrossIntervalInput.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled)
                    .ObserveOnDispatcher()
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        ViewModel.DistributionUpdated();
                    })
                    .DisposeWith(disposables);


                // This and the next three subscriptions each pair one sample with its input's
                // selected mapping. The b == null result is ignored, so any change to either value
                // sets RockVolumeModel.DistributionUpdated, except during a Monte Carlo run.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.OilWaterContactSample, x => x.OilWaterInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null)
                    .ObserveOnDispatcher()
                    .Skip(1)
                    .Subscribe(_ => {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.RockVolumeModel.DistributionUpdated = true;
                    })
                    .DisposeWith(disposables);

                // Same as the contact subscription above, for the net-to-gross sample and its
                // mapping.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.NetToGrossSample, x => x.NetToGrossRatioInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null)
                    .ObserveOnDispatcher()
                    .Skip(1)
                    .Subscribe(_ => {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.RockVolumeModel.DistributionUpdated = true;
                    })
                    .DisposeWith(disposables);

                // Same pattern for the column height percent sample and its mapping.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.ColumnHeightPercentSample, x => x.ColumnHeightPercentInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null)
                    .ObserveOnDispatcher()
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        if (!VolumetricsUiHelpers.Is_MC_Running)
                            ViewModel.RockVolumeModel.DistributionUpdated = true;
                    })
                    .DisposeWith(disposables);

                // This watches RockVolumeModel.GrossIntervalSample, while the gross interval input
                // itself is bound through Zone.Volume.AvDRockVolume.
                this.WhenAnyValue(x => x.ViewModel.RockVolumeModel.GrossIntervalSample, x => x.GrossIntervalInput.ViewModel.SelectedDistributionInfo.Mapping, (a, b) => b == null)
                   .ObserveOnDispatcher()
                   .Skip(1)
                   .Subscribe(_ => {
                       if (!VolumetricsUiHelpers.Is_MC_Running)
                           ViewModel.RockVolumeModel.DistributionUpdated = true;
                   })
                   .DisposeWith(disposables);
                #endregion

            });
        }

        /// <summary>
        /// A true argument colours the max contact depth label red and shows the truncation notice.
        /// False restores black text and clears the notice, so the call can be repeated on every
        /// change of the distribution maximum.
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


        /// <summary>
        /// Rock volume labels take their units string from AvDRockVolume.GlobalOptions, and the
        /// thickness labels take theirs from RockVolumeModel.GlobalOptions. Thickness units are
        /// lower-cased and wrapped in parentheses; for example, "Feet" becomes "(feet)".
        /// </summary>
        private void SetUnits()
        {
            GRVUnit.Text = ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString;
            NRVUnit.Text = ViewModel.Zone.Volume.AvDRockVolume.GlobalOptions.RockVolumeUnitsString;
            GrossIntervalInput.UnitText = "(" + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
            OWUnits.Text = "(" + ViewModel.RockVolumeModel.GlobalOptions.DepthAndThicknessUnitsString.ToLower() + ")";
        }
        #endregion
    }
}
