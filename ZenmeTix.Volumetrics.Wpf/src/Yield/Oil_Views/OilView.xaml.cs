/*
 * Builds the oil yield panel of a volumetrics input screen and keeps it in step with the zone's
 * product list, formation volume factor (FVF) method, solution gas recovery type and correlation
 * settings. The constructor sets fixed styling, then registers every binding and subscription
 * inside WhenActivated, so all of them are disposed together when the view deactivates. Five of
 * the numeric inputs are probabilistic controls bound to the zone's oil yield samples, each with
 * its own format, converter and validation range. SetHCYieldOptions shows or hides panels from the
 * product list, and SetSolutionGasRecovery maps the chosen recovery type onto the efficiency input
 * and the model.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Charting;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;
using System;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ReactiveUI.Legacy;
using ZenmeTix.Wpf.Converters;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.Oil_Views
{
    /// <summary>
    /// Interaction logic for OilView.xaml
    /// </summary>
    public partial class OilView : OilViewBase
    {

        public OilView()
        {
            // InitializeComponent must run first, because every statement after it refers to named
            // elements created from the XAML.
            InitializeComponent();
            // BrushConverter parses a hex colour string into a Brush; the result is cast because
            // ConvertFromString returns object.
            var ReactiveUIConverter = new System.Windows.Media.BrushConverter();
            OilSecondaryProductsBorder.Background = (Brush)ReactiveUIConverter.ConvertFromString("#F5FAFA");
            FVFBorder.Background = (Brush)ReactiveUIConverter.ConvertFromString("#eef4ee");
            // This selects the second entry of that list before activation, so it is already
            // selected when the view first appears.
            SolutionGasShrinkageList.SelectedIndex = 1;
            this.WhenActivated(disposables =>
            {
                // Binding ViewModel to DataContext lets plain XAML bindings in the markup resolve
                // against the same view model that the code below uses.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);
                // Observable.Return wraps each app-wide setting as a one-value observable, which
                // is the form BindProbabilisticInput takes; the setting is read once per
                // activation.
                var distributionParameterViewType = Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                var autoCalculateOverride = Observable.Return(ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption);
                var prospectConfig = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active?.Config;
                // The FVF unit text is the prospect's unit string in parentheses with a leading
                // space.
                var yieldInputDistributionUnitsFormatString = $" ({prospectConfig.ProspectUnits.YieldUnitString_FVF})";

                // The ComboBox items are declared in enum order (PressureSupport, PressureDepletion), so
                // the list index doubles as the enum value. Reordering the XAML items or the enum
                // members would map selections to the wrong type.
                this.Bind(ViewModel,
                        vm => (int)vm.SelectedSolutionGasRecoveryType,
                        v => v.SolutionGasRecoveryList.SelectedIndex)
                    .DisposeWith(disposables);

                // This is one of two routes into SetSolutionGasRecovery; the SelectionChanged
                // handler below is the other. Repeated calls for the same selection leave the same
                // state.
                this.WhenAnyValue(x => x.SolutionGasRecoveryList.SelectedItem)
                    .Subscribe(_ =>
                    {
                        SetSolutionGasRecovery();
                    }).DisposeWith(disposables);
                // This flag and SetHCYieldOptions both set the visibility of the shrinkage panel,
                // so whichever runs last decides whether it shows.
                this.WhenAnyValue(x => x.ViewModel.Zone.ProductIdentification.CondensateShrinkage)
                .Subscribe(_ =>
                {
                    CondensateSolutionGasShrinkagePanel.Visibility = ViewModel.Zone.ProductIdentification.CondensateShrinkage ? Visibility.Visible : Visibility.Collapsed;
                }).DisposeWith(disposables);
                // The oil panel is shown only while the product list contains primary oil.
                this.OneWayBind(ViewModel,
                        vm => vm.Zone.ProductIdentification.Products,
                        v => v.OilPanel.Visibility,
                        a => Products.HasPrimaryOil(a) ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel,
                       vm => vm.FVFMethods,
                       v => v.FVFMethodList.ItemsSource)
                   .DisposeWith(disposables);
                // This binding is two-way, so picking a method in the list writes FVFMethod back
                // to the view model.
                this.Bind(ViewModel,
                        vm => vm.FVFMethod,
                        v => v.FVFMethodList.SelectedItem)
                    .DisposeWith(disposables);
                // Each non-null FVFMethod triggers the same panel change as the collapse button.
                // The subscription is marshalled to the dispatcher because it changes UI element
                // visibility. The handler ignores its arguments, so passing nulls is harmless.
                this.WhenAnyValue(x => x.ViewModel.FVFMethod)
                    .ObserveOnDispatcher()
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        FVFVisable_Click(null, null);
                    }).DisposeWith(disposables);
                FormationVolumeFactor.UnitText = yieldInputDistributionUnitsFormatString;
                // The FVF input shows values to four decimals and accepts only values from 1 to 4.
                // It is the only input here that receives the auto-calculation override.
                this.BindProbabilisticInput(
                        "Yield.FormationVolumeFactor",
                        ViewModel,
                        vm => vm.Zone.Yield.OilYield.FormationVolumeFactorSample,
                        v => v.FormationVolumeFactor,
                        this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(x => x.Yield.OilYield.FormationVolumeFactorSample)),
                        null,
                        "N4",
                        NumericConverter.Instance,
                        NumericConverter.Instance,
                        distributionParameterViewType,
                        autoCalculateOverride,
                        null,
                        x => x.Initialize().IsGreaterThanOrEqualTo(1).IsLessThanOrEqualTo(4).Validate())
                    .DisposeWith(disposables);

                // SetLimits repeats the 1 to 4 range on the control itself, so the control and the
                // validator agree.
                FormationVolumeFactor.SetLimits(1, 4);

                // Tooltip histogram bounds for FVF are rounded to the nearest whole number.
                FormationVolumeFactor.ToolTipHistogramBoundsRoundingMethod = HistogramBoundsRoundingMethod.ClosestWholeNumber;

                // Recovery efficiency is stored as a fraction and shown as a percentage; with P1
                // and the percentage converter, a stored 0.25 displays as 25.0 percent. The
                // messages therefore speak in percent while the bounds are 0 and 1.
                this.BindProbabilisticInput(
                        "Yield.OilRecoveryEfficiency",
                        ViewModel,
                        vm => vm.Zone.Yield.OilYield.RecoveryEfficiencySample,
                        v => v.RecoveryEfficiency,
                        this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.OilYield.RecoveryEfficiencySample)),
                        null,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        distributionParameterViewType,
                        null,
                        null,
                        x => x.Initialize().IsGreaterThanOrEqualTo(0, "Must be ≥ 0%").IsLessThanOrEqualTo(1, "Must be ≤ 100%").Validate())
                    .DisposeWith(disposables);

                RecoveryEfficiency.SetLimits(0, 1);

                // This unit text comes from the view model's zone prospect, not from the active
                // prospect used for FVF.
                SolutionGasGOR.UnitText = $"({ViewModel.Zone.Prospect.Config.ProspectUnits.YieldUnitString_SolutionGas})";

                // GOR has only a lower bound of 0 and no SetLimits call, so large values pass
                // validation.
                this.BindProbabilisticInput(
                        "Yield.SolutionGasGOR",
                        ViewModel,
                        vm => vm.Zone.Yield.OilYield.SolutionGasGORSample,
                        v => v.SolutionGasGOR,
                        this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.OilYield.SolutionGasGORSample)),
                        null,
                        "N1",
                        NumericConverter.Instance,
                        NumericConverter.Instance,
                        distributionParameterViewType,
                        null,
                        null,
                        x => x.Initialize().IsGreaterThanOrEqualTo(0).Validate())
                    .DisposeWith(disposables);

                // Same fraction-to-percent scheme and 0 to 1 range as oil recovery efficiency;
                // SetSolutionGasRecovery may later disable this control and pin its value.
                this.BindProbabilisticInput(
                        "Yield.SolutionGasRecoveryEfficiency",
                        ViewModel,
                        vm => vm.Zone.Yield.OilYield.SolutionGasRecoveryEfficiencySample,
                        v => v.SolutionGasRecoveryEfficiency,
                        this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.OilYield.SolutionGasRecoveryEfficiencySample)),
                        null,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        distributionParameterViewType,
                        null,
                        null,
                        x => x.Initialize().IsGreaterThanOrEqualTo(0, "Must be ≥ 0%").IsLessThanOrEqualTo(1, "Must be ≤ 100%").Validate())
                    .DisposeWith(disposables);

                SolutionGasRecoveryEfficiency.SetLimits(0, 1);

                // Condensate is shown as a whole number (N0) with no upper bound.
                CondensateFromSolutionGas.UnitText = $"({ViewModel.Zone.Prospect.Config.ProspectUnits.YieldUnitString_Cond})";
                this.BindProbabilisticInput(
                        "Yield.CondensateFromSolutionGas",
                        ViewModel,
                        vm => vm.Zone.Yield.OilYield.CondensateSample,
                        v => v.CondensateFromSolutionGas,
                        this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.OilYield.CondensateSample)),
                        null,
                        "N0",
                        NumericConverter.Instance,
                        NumericConverter.Instance,
                        distributionParameterViewType,
                        null,
                        null,
                        x => x.Initialize().IsGreaterThanOrEqualTo(0).Validate())
                    .DisposeWith(disposables);

                // Shrinkage follows the same 0 to 1 fraction, percent display scheme as the
                // efficiency inputs.
                this.BindProbabilisticInput(
                        "Yield.CondensateSolutionGasShrinkage",
                        ViewModel,
                        vm => vm.Zone.Yield.OilYield.SolutionGasShrinkageSample,
                        v => v.CondensateSolutionGasShrinkage,
                        this.WhenAnyValue(v => v.ViewModel.Zone, zone => zone.To(z => z.Yield.OilYield.SolutionGasShrinkageSample)),
                        null,
                        "P1",
                        PercentageConverter.Instance,
                        PercentageConverter.Instance,
                        distributionParameterViewType,
                        null,
                        null,
                        x => x.Initialize().IsGreaterThanOrEqualTo(0, "Must be ≥ 0%").IsLessThanOrEqualTo(1, "Must be ≤ 100%").Validate())
                    .DisposeWith(disposables);
                CondensateSolutionGasShrinkage.SetLimits(0, 1);
                // CombineLatest emits only after both the zone and the correlation reset stream
                // have produced a value, then again whenever either one fires, and the selector
                // passes on just the zone. The pair pruning below therefore reruns after every
                // correlation reset.
                this.WhenAnyValue(x => x.ViewModel.Zone)
                        .WhereNotNull()
                        .CombineLatest(CorrelationService.Current.Reset, (a, b) => a)
                        .Do(zone =>
                        {
                            // When solution gas is among the products, existing correlations are
                            // left untouched.
                            var solutionGasChecked = ViewModel.Zone.ProductIdentification.Products.Contains(Products.SolutionGas);
                            if (solutionGasChecked)
                            {
                                return;
                            }
                            var correlatedPairsAZ = CorrelationService.Current.GetPairsFor(zone.To(z => z.Yield.OilYield.SolutionGasGORSample), CorrelatedPairDataPathCardinality.Either, null).ToList();
                            // Every correlation pair that links the GOR sample with the FVF
                            // sample, in either direction, is disabled.
                            CorrelationService.Current.GetPairsFor(zone.To(z => z.Yield.OilYield.SolutionGasGORSample), CorrelatedPairDataPathCardinality.Either, null)
                          .Where(x => x.SecondaryDataPath == zone.To(z => z.Yield.OilYield.FormationVolumeFactorSample) || x.PrimaryDataPath == zone.To(z => z.Yield.OilYield.FormationVolumeFactorSample))
                          .ForEach(x => x.IsEnabled = false);
                        }).Subscribe().DisposeWith(disposables);
                // Within this view, panel visibility is recomputed only when the ViewModel
                // reference changes to a non-null value.
                this.WhenAnyValue(x => x.ViewModel)
                        .WhereNotNull()
                        .Subscribe(_ =>
                        {
                            SetHCYieldOptions();
                        })
                        .DisposeWith(disposables);
            });
        }
        /// <summary>
        /// These two handlers swap which of FVFVisable and FVFCollapsed is visible, so one is shown
        /// and the other collapsed.
        /// </summary>
        private void FVFVisable_Click(object sender, RoutedEventArgs e)
        {
            FVFVisable.Visibility = Visibility.Collapsed;
            FVFCollapsed.Visibility = Visibility.Visible;
        }
        private void FVFCollapsed_Click(object sender, RoutedEventArgs e)
        {
            FVFCollapsed.Visibility = Visibility.Collapsed;
            FVFVisable.Visibility = Visibility.Visible;
        }

        private void FVFButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the FVF calculator in its own window, owned by this view, with 1d passed to
            // its constructor.
            DialogHelpers.ShowViewInNewWindow(this, new GEFFVFCalcView(1d), "FVF Calculator", null);
        }

        private void SolutionGasRecoveryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetSolutionGasRecovery();
        }
        public void SetHCYieldOptions()
        {
            // The secondary products panel shows if either condensate from solution gas or
            // solution gas is a product. The GOR and solution gas efficiency panels follow
            // solution gas, and both condensate panels follow condensate from solution gas.
            OilSecondaryProductsPanel.Visibility = (ViewModel.Zone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas) || ViewModel.Zone.ProductIdentification.Products.Contains(Products.SolutionGas)) ? Visibility.Visible : Visibility.Collapsed;
            SolutionGasGORPanel.Visibility = ViewModel.Zone.ProductIdentification.Products.Contains(Products.SolutionGas) ? Visibility.Visible : Visibility.Collapsed;
            SolutionGasRecoveryEfficiencyPanel.Visibility = ViewModel.Zone.ProductIdentification.Products.Contains(Products.SolutionGas) ? Visibility.Visible : Visibility.Collapsed;
            CondensateFromSolutionGasPanel.Visibility = ViewModel.Zone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas) ? Visibility.Visible : Visibility.Collapsed;
            CondensateSolutionGasShrinkagePanel.Visibility = ViewModel.Zone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas) ? Visibility.Visible : Visibility.Collapsed;
            // The OilNotModeled notice shows only for a gas-only primary product. It is collapsed
            // for oil only or oil and gas, and left as it is when none of the three checks match.
            if (ViewModel.Zone.ProductIdentification.Products.IsPrimaryOilOnly())
            {
                OilNotModeled.Visibility = Visibility.Collapsed;
            }
            if (ViewModel.Zone.ProductIdentification.Products.IsPrimaryGasOnly())
            {
                OilNotModeled.Visibility = Visibility.Visible;
            }
            if (ViewModel.Zone.ProductIdentification.Products.IsPrimaryOilAndGas())
            {
                OilNotModeled.Visibility = Visibility.Collapsed;
            }
            // CO2 enhanced oil recovery collapses the recovery-efficiency panel. Nothing here makes
            // it visible again, so it stays hidden for the lifetime of this view.
            if (ViewModel.Zone.ProductIdentification.Products.HasCO2() && ViewModel.Zone.Yield.CO2Yield.CO2_Method == Volumetrics.Models.Options.ProductTypes.CO2InjectionStorageMethod.CO2EnhancedOilRecovery)
            {
                RecoveryEfficiencyPanel.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// The selected item is cast straight to SolutionGasRecoveryType, so the list's items must
        /// be values of that enum.
        /// </summary>
        public void SetSolutionGasRecovery()
        {
            // This guard covers both a missing list and an empty selection; in either case nothing
            // is changed.
            if (SolutionGasRecoveryList?.SelectedItem == null)
            {
                return;
            }

            // PressureSupport pins the recovery efficiency to 1 and forces the input to a
            // deterministic value with its distribution mapping disabled, so no sampled value can
            // replace the fixed one.
            if ((SolutionGasRecoveryType)SolutionGasRecoveryList.SelectedItem == SolutionGasRecoveryType.PressureSupport)
            {
                SolutionGasRecoveryEfficiency.IsEnabled = false;
                SolutionGasRecoveryEfficiency.IsDeterministicCheckBox.IsChecked = true;
                // The distribution info or its mapping may not exist yet, so the mapping is
                // disabled only when it is present.
                if (SolutionGasRecoveryEfficiency.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    SolutionGasRecoveryEfficiency.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }


                // The fixed value and the recovery type are written to the model, so the model
                // records the choice.
                ViewModel.Zone.Yield.OilYield.SolutionGasRecoveryEfficiencySample = 1d;
                ViewModel.Zone.Yield.OilYield.SolutionGasRecoveryType = SolutionGasRecoveryType.PressureSupport;

            }
            // PressureDepletion re-enables the input but does not reset the value of 1 left by an
            // earlier PressureSupport choice; the analyst has to enter a new value.
            if ((SolutionGasRecoveryType)SolutionGasRecoveryList.SelectedItem == SolutionGasRecoveryType.PressureDepletion)
            {
                // This panel is made visible whatever the product list says, even if
                // SetHCYieldOptions collapsed it.
                SolutionGasRecoveryEfficiencyPanel.Visibility = Visibility.Visible;
                SolutionGasRecoveryEfficiency.IsEnabled = true;
                ViewModel.Zone.Yield.OilYield.SolutionGasRecoveryType = SolutionGasRecoveryType.PressureDepletion;
            }
        }
    }
}
