/*
 * Builds a gas-yield editing panel and ties its controls to the view model through ReactiveUI
 * bindings. These bindings are created each time the view activates and are disposed when it
 * deactivates. On activation it binds the condensate recovery type, the GEF method list, panel
 * visibility from the zone's products, and five probabilistic inputs, each with its own converter,
 * display format, validator and limits. Condensate recovery choices reach SetCondensateRecovery
 * from both a reactive subscription and the SelectionChanged handler, which either locks the
 * recovery efficiency at 1 or makes it editable. When the zone has no primary oil, correlation
 * pairs touching oil recovery efficiency are disabled.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.Gas_Views
{
    using System;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ZenmeTix.Extensions;
    using ZenmeTix.Utility;
    using ZenmeTix.Volumetrics.Models;
    using ZenmeTix.Wpf;
    using ZenmeTix.Wpf.Controls;
    using ZenmeTix.Wpf.Converters;
    using ReactiveUI;

    /// <summary>Interaction logic for GasView.xaml</summary>
    public partial class GasView : GasViewBase
    {
        #region Initialization

        /// <inheritdoc />
        public GasView()
        {
            // Must run first, because every following line touches named elements that the XAML
            // creates here.
            InitializeComponent();

            // ConvertFromString returns object, so each parsed colour is cast to Brush before it
            // is assigned as a background.
            BrushConverter bc = new BrushConverter();
            GasSecondaryProductsBorder.Background = (Brush)bc.ConvertFromString("#F5FAFA");
            GEFBorder.Background = (Brush)bc.ConvertFromString("#eef4ee");

            // Selects the second entry of the free gas shrinkage list at construction, before any
            // binding exists, so this start value is not driven by the view model.
            FreeGasShrinkageList.SelectedIndex = 1;

            // The body runs on every activation, and everything added to disposables is torn down
            // on deactivation, so bindings never outlive the visible view.
            this.WhenActivated(
                disposables =>
                {
                    // Pushing ViewModel into DataContext lets plain XAML bindings resolve against
                    // the same view model that the typed bindings use.
                    this.WhenAnyValue(v => v.ViewModel)
                        .BindTo(this, v => v.DataContext)  // Allows [using types views instead of inside view]
                        .DisposeWith(disposables);

                    // Observable.Return emits the configured value once and completes, so a later
                    // change to UiConfig does not reach inputs bound in this activation.
                    var distributionParamViewType =
                        Observable.Return(ZenmeTixApp.UiConfig.DistributionParameterViewType);
                    var distributionLimitOptions =
                        Observable.Return(ZenmeTixApp.UiConfig.DistributionLimitsAutoCalculationOption);

                    // The unit label for the GEF input is read from the active prospect's config
                    // once per activation.
                    var thisConfig = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active?.Config;
                    string unit = " (" + thisConfig.ProspectUnits.YieldUnitString_GEF + ")";

                    // The enum is cast to int, so the list index equals the enum's numeric value.
                    // The order of items in CondensateRecoveryList must therefore match the enum
                    // order.
                    this.Bind(
                            ViewModel,
                            vm => (int)vm.SelectedCondensateRecoveryType,
                            v => v.CondensateRecoveryList.SelectedIndex)
                        .DisposeWith(disposables);

                    // Only way I can determine what's updating the source for CondensateRecoveryList.SelectedItem
                    this.WhenAnyValue(v => v.CondensateRecoveryList.SelectedItem)
                        .Subscribe(_ => { SetCondensateRecovery(); })
                        .DisposeWith(disposables);


                    // Visibility //

                    GasSecondaryProductsPanel.Visibility = ViewModel.Zone.ProductIdentification.Products
                                                                     .Contains(Products.CondensateFromFreeGas)
                                                               ? Visibility.Visible
                                                               : Visibility.Collapsed;

                    // GasPanel is shown only when HasPrimaryGas accepts the product collection,
                    // and it updates whenever that collection property changes.
                    this.OneWayBind(ViewModel, vm => vm.Zone.ProductIdentification.Products, v => v.GasPanel.Visibility,
                            a => Products.HasPrimaryGas(a) ? Visibility.Visible : Visibility.Collapsed)
                        .DisposeWith(disposables);


                    // GEF Methods //
                    this.OneWayBind(ViewModel, vm => vm.GEFMethods, v => v.GEFMethodList.ItemsSource)
                        .DisposeWith(disposables);

                    // Two-way, so picking an item in GEFMethodList writes GEFMethod back to the
                    // view model.
                    this.Bind(ViewModel, vm => vm.GEFMethod, v => v.GEFMethodList.SelectedItem)
                        .DisposeWith(disposables);

                    // The calculation rows come from SelectedGEFMethod, a different property from
                    // the GEFMethod bound to the list's selection.
                    this.OneWayBind(ViewModel, vm => vm.SelectedGEFMethod, v => v.GEFCalculations.ItemsSource)
                        .DisposeWith(disposables);

                    // Each non-null GEFMethod expands the calculations area on the dispatcher.
                    // Passing null arguments works because GEFVisable_Click ignores them.
                    this.WhenAnyValue(x => x.ViewModel.GEFMethod)
                        .ObserveOnDispatcher()
                        .WhereNotNull()
                        .Subscribe(_ => { GEFVisable_Click(null, null); })
                        .DisposeWith(disposables);


                    // Gas //

                    GasExpansionFactor.UnitText = unit;
                    // The arguments are a key, the sample property, the target control, a data
                    // path that is recomputed whenever Zone changes, the display format,
                    // converters, the view-type signal and a validator. The validator accepts 25
                    // through 750 inclusive, so 24 fails and 750 passes.
                    this.BindProbabilisticInput("Yield.GasExpansionFactor", ViewModel,
                                vm => vm.Zone.Yield.GasYield.GasExpansionFactorSample,
                                v => v.GasExpansionFactor,
                                this.WhenAnyValue(v => v.ViewModel.Zone,
                                    zone => DataPathHelper.To(zone, z => z.Yield.GasYield.GasExpansionFactorSample)),
                                conversionHint: "N1",
                                vmToViewConverterOverride: NumericConverter.Instance,
                                viewToVmConverterOverride: NumericConverter.Instance,
                                viewTypeSignal: distributionParamViewType,
                                validator: x => ValidationHelper.Initialize(x)
                                                                .IsGreaterThanOrEqualTo(25d, limitFormat: "N0")
                                                                .IsLessThanOrEqualTo(750d, limitFormat: "N0")
                                                                .Validate())
                            .DisposeWith(disposables);
                    // These limits repeat the validator's bounds, so both places must change
                    // together if the range changes.
                    GasExpansionFactor.SetLimits(
                        25, 750);

                    // Efficiency is stored as a fraction with PercentageConverter, so P1 shows
                    // 0.355 as 35.5 %. The checks compare fractions (0 to 1) while their messages
                    // speak in percent.
                    this.BindProbabilisticInput("Yield.GasRecoveryEfficiency", ViewModel,
                                vm => vm.Zone.Yield.GasYield.RecoveryEfficiencySample,
                                v => v.GasRecoveryEfficiency,
                                this.WhenAnyValue(v => v.ViewModel.Zone,
                                    zone => DataPathHelper.To(zone, z => z.Yield.GasYield.RecoveryEfficiencySample)),
                                conversionHint: "P1",
                                vmToViewConverterOverride: PercentageConverter.Instance,
                                viewToVmConverterOverride: PercentageConverter.Instance,
                                viewTypeSignal: distributionParamViewType,
                                validator: x => ValidationHelper.Initialize(x)
                                                                .IsGreaterThanOrEqualTo(0, messageOverride: "Must be ≥ 0%", limitFormat: "N0")
                                                                .IsLessThanOrEqualTo(1, messageOverride: "Must be ≤ 100%", limitFormat: "N0")
                                                                .Validate())
                            .DisposeWith(disposables);
                    // Same 0 to 1 fraction range as the validator above.
                    GasRecoveryEfficiency.SetLimits(0, 1);


                    // Condensate From Free Gas //

                    CondensateYield.UnitText = "(" + ViewModel.Zone.Prospect.Config.ProspectUnits.YieldUnitString_Cond + ")";
                    // The only check is a lower bound of 0, and no SetLimits call follows, so
                    // condensate yield has no upper limit here.
                    this.BindProbabilisticInput("Yield.CondensateYield", ViewModel,
                                vm => vm.Zone.Yield.GasYield.CondensateSample,
                                v => v.CondensateYield,
                                this.WhenAnyValue(v => v.ViewModel.Zone, zone => DataPathHelper.To(zone, z => z.Yield.GasYield.CondensateSample)),
                                conversionHint: "N0",
                                vmToViewConverterOverride: NumericConverter.Instance,
                                viewToVmConverterOverride: NumericConverter.Instance,
                                viewTypeSignal: distributionParamViewType,
                                validator: x => ValidationHelper.Initialize(x).IsGreaterThanOrEqualTo(0d, limitFormat: "N0").Validate())
                            .DisposeWith(disposables);

                    // SetCondensateRecovery can overwrite this sample with 1 and disable the
                    // control when NonRetrograde is chosen.
                    this.BindProbabilisticInput("Yield.CondensateRecoveryEfficiency", ViewModel,
                                vm => vm.Zone.Yield.GasYield.CondensateRecoveryEfficiencySample,
                                v => v.CondensateRecoveryEfficiency,
                                this.WhenAnyValue(v => v.ViewModel.Zone,
                                    zone => DataPathHelper.To(zone, z => z.Yield.GasYield.CondensateRecoveryEfficiencySample)),
                                conversionHint: "P1",
                                vmToViewConverterOverride: PercentageConverter.Instance,
                                viewToVmConverterOverride: PercentageConverter.Instance,
                                viewTypeSignal: distributionParamViewType,
                                validator: x => ValidationHelper.Initialize(x)
                                                                .IsGreaterThanOrEqualTo(0, messageOverride: "Must be ≥ 0%", limitFormat: "N0")
                                                                .IsLessThanOrEqualTo(1, messageOverride: "Must be ≤ 100%", limitFormat: "N0")
                                                                .Validate())
                            .DisposeWith(disposables);
                    // Same fractional range as the validator above.
                    CondensateRecoveryEfficiency.SetLimits(0, 1);

                    this.BindProbabilisticInput("Yield.CondensateFreeGasShrinkage", ViewModel,
                                vm => vm.Zone.Yield.GasYield.FreeGasShrinkageSample,
                                v => v.CondensateFreeGasShrinkage,
                                this.WhenAnyValue(v => v.ViewModel.Zone,
                                    zone => DataPathHelper.To(zone, z => z.Yield.GasYield.FreeGasShrinkageSample)),
                                conversionHint: "P2",
                                vmToViewConverterOverride: PercentageConverter.Instance,
                                viewToVmConverterOverride: PercentageConverter.Instance,
                                viewTypeSignal: distributionParamViewType,
                                validator: x => ValidationHelper.Initialize(x)
                                                                .IsGreaterThanOrEqualTo(0, messageOverride: "Must be ≥ 0%", limitFormat: "N0")
                                                                .IsLessThanOrEqualTo(1, messageOverride: "Must be ≤ 100%", limitFormat: "N0")
                                                                .Validate())
                            .DisposeWith(disposables);
                    // The fractional range matches its validator; P2 shows 0.1234 as 12.34 %.
                    CondensateFreeGasShrinkage.SetLimits(0, 1);


                    // Correlations
                    this.WhenAnyValue(x => x.ViewModel.Zone)
                        .WhereNotNull()
                        .Do(zone =>
                        {
                            // A zone with primary oil returns here and leaves every correlation
                            // pair unchanged.
                            bool primaryOil = ViewModel.Zone.ProductIdentification.Products.Contains(Products.PrimaryOil);
                            if (primaryOil)
                            {
                                return;
                            }

                            // Gets the pairs linked to the zone's oil recovery efficiency path on
                            // either side. The following filter keeps pairs whose primary or
                            // secondary path equals that path and sets them disabled. This view
                            // never sets them enabled again, even if the zone later gains primary
                            // oil.
                            var correlationsForOil = CorrelationService.Current.GetPairsFor(DataPathHelper.To(zone, z => z.Yield.OilYield.RecoveryEfficiencySample), CorrelatedPairDataPathCardinality.Either).ToList();
                            //everything that is using the oil recovery efficiency dp

                            var allCorrelationPairs = CorrelationService.Current.GetPairsFor(DataPathHelper.To(zone, z => z.Yield.OilYield.RecoveryEfficiencySample), CorrelatedPairDataPathCardinality.Either);

                            // all pairs that include Oil
                            allCorrelationPairs
                                .Where(x => x.SecondaryDataPath == DataPathHelper.To(zone, z => z.Yield.OilYield.RecoveryEfficiencySample)
                                         || x.PrimaryDataPath == DataPathHelper.To(zone, z => z.Yield.OilYield.RecoveryEfficiencySample))
                                // Set them false
                                .ForEach(x => { x.IsEnabled = false; });
                        })
                        .Subscribe()
                        .DisposeWith(disposables);
                });
        }
        #endregion Initialization

        #region Events

        /// <summary>
        /// Opens the GEF calculator in its own window, with this view passed as the first argument.
        /// </summary>
        private void GEFButton_Click(object sender, RoutedEventArgs e)
        {
            // The constructor argument 2 is passed through unchanged.
            DialogHelpers.ShowViewInNewWindow(this, new GEFFVFCalcView(2), "GEF Calculator");
        }

        /// <summary>
        /// Expands the calculations: hides the expand button and shows the rows and the collapse
        /// button. It reads neither argument, which is what lets the GEFMethod subscription call it
        /// with nulls.
        /// </summary>
        private void GEFVisable_Click(object sender, RoutedEventArgs e)
        {
            GEFVisable.Visibility = Visibility.Collapsed;
            GEFCalculations.Visibility = Visibility.Visible;
            GEFCollapsed.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Exact inverse of GEFVisable_Click, restoring the collapsed state.
        /// </summary>
        private void GEFCollapsed_Click(object sender, RoutedEventArgs e)
        {
            GEFCollapsed.Visibility = Visibility.Collapsed;
            GEFCalculations.Visibility = Visibility.Collapsed;
            GEFVisable.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The WhenAnyValue subscription on SelectedItem also calls SetCondensateRecovery, so one
        /// selection change can run it twice. Repeating it gives the same state because it only
        /// writes fixed values.
        /// </summary>
        private void CondensateRecoveryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetCondensateRecovery();
        }

        #endregion Events

        /// <summary>
        /// Sets condensate recovery based on selection
        /// </summary>
        public void SetCondensateRecovery()
        {
            // The null-conditional covers a call made before the list exists. With no selection,
            // nothing is changed.
            var selectedItem = CondensateRecoveryList?.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }

            // Readonly
            if ((CondensateRecoveryType)selectedItem == CondensateRecoveryType.NonRetrograde)
            {
                // The NonRetrograde branch disables the control, forces deterministic mode,
                // disables the distribution mapping if one exists, and then writes the fixed
                // sample and the type to the model.
                this.CondensateRecoveryEfficiency.IsEnabled = false;

                this.CondensateRecoveryEfficiency.IsDeterministicCheckBox.IsChecked = true;
                // The control's ViewModel or its SelectedDistributionInfo can still be null, so
                // disabling the mapping is skipped in that case.
                if (this.CondensateRecoveryEfficiency.ViewModel?.SelectedDistributionInfo?.Mapping != null)
                {
                    this.CondensateRecoveryEfficiency.ViewModel.SelectedDistributionInfo.Mapping.IsEnabled = false;
                }

                // 1 is shown through PercentageConverter as 100 %, a fixed full recovery.
                ViewModel.Zone.Yield.GasYield.CondensateRecoveryEfficiencySample = 1;
                ViewModel.Zone.Yield.GasYield.CondensateRecoveryType = CondensateRecoveryType.NonRetrograde;
            }

            //Editable
            if ((CondensateRecoveryType)selectedItem == CondensateRecoveryType.Retrograde)
            {
                // The Retrograde branch re-enables editing but does not restore an earlier sample,
                // so a 1 written by NonRetrograde stays until the user changes it. Selections
                // other than these two types change nothing.
                this.CondensateRecoveryEfficiency.Visibility = Visibility.Visible;
                this.CondensateRecoveryEfficiency.IsEnabled = true;
                ViewModel.Zone.Yield.GasYield.CondensateRecoveryType = CondensateRecoveryType.Retrograde;
            }
        }


    }
}
