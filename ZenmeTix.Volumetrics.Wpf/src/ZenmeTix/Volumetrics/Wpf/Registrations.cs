/*
 * Maps each view model type to a factory for the WPF view that shows it, storing the factories in
 * Splat's app-wide mutable locator under ReactiveUI's IViewFor<TViewModel> interface. ReactiveUI's
 * view location looks up that interface when a view model is shown in a host, so RegisterAllTypes
 * must run at startup before any such lookup, or that view model gets no view. Each factory builds
 * a new view every time it is resolved. The registrations are grouped by screen area: setup
 * inputs, rock volume, yield and CO2 storage, chance, fiscal thresholds, Pwell and results.
 */
using ReactiveUI;
using Splat;

namespace ZenmeTix.Volumetrics.Wpf;

/// <summary>
/// Holds no state of its own: every registration goes into the process-wide Locator.CurrentMutable,
/// so later Locator.Current lookups anywhere in the app can see it.
/// </summary>
public static class Registrations
{
    /// <summary>
    /// Adds one transient registration per line and returns nothing. Splat appends rather than
    /// replaces, so calling this twice leaves two factories per key. With the default resolver, a
    /// single lookup then returns the newer one, which builds the same view, and a lookup of all
    /// services returns both.
    /// </summary>
    public static void RegisterAllTypes()
    {
        // HomeView and MainWindow share the IViewFor<MainViewModel> key. With Splat's default
        // resolver, a single GetService returns the most recent registration, so single lookups
        // for MainViewModel yield the MainWindow factory on the next line, and GetServices returns
        // both with HomeView first.
        Locator.CurrentMutable.Register(() => new Views.HomeView(), typeof(IViewFor<MainViewModel>));
        // Swapping the order of this line and the one above changes which view a single lookup for
        // MainViewModel returns.
        Locator.CurrentMutable.Register(() => new MainWindow(), typeof(IViewFor<MainViewModel>));

        // Setup screens begin here. The lambdas defer construction, so no view constructor runs
        // during registration, only when a view for that view model is requested.
        Locator.CurrentMutable.Register(() => new Views.ProspectMetadataView(), typeof(IViewFor<Views.ProspectMetadataViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Setup.TextInputs.ProspectTextInputs(), typeof(IViewFor<Views.Setup.TextInputs.ProspectTextInputsViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Setup.TextInputs.ZoneTextInputs(), typeof(IViewFor<Views.Setup.TextInputs.ZoneTextInputsViewModel>));
        Locator.CurrentMutable.Register(() => new Views.IdentifyProductsView(), typeof(IViewFor<Views.IdentifyProductsViewModel>));
        Locator.CurrentMutable.Register(() => new Views.ProspectUnitsView(), typeof(IViewFor<Views.ProspectUnitsViewModel>));
        // The host and the nested text-input views on the lines around it have separate keys, so
        // each child view model a host shows resolves to its own view type.
        Locator.CurrentMutable.Register(() => new Views.Setup.TextInputs.TextInputsHost(), typeof(IViewFor<Views.Setup.TextInputs.TextInputsHostViewModel>));
        Locator.CurrentMutable.Register(() => new Views.MMRAInput.MMRAImport(), typeof(IViewFor<Views.MMRAInput.MMRAImportViewModel>));
        // Zone and prospect item views get a new instance on every resolution. This matters where
        // a list shows many view models at once, because a WPF element can have only one visual
        // parent.
        Locator.CurrentMutable.Register(() => new Views.MMRAInput.ZoneItemView(), typeof(IViewFor<Views.MMRAInput.ZoneItemViewModel>));
        Locator.CurrentMutable.Register(() => new Views.MMRAInput.ProspectItemView(), typeof(IViewFor<Views.MMRAInput.ProspectItemViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Setup.CustomAggregateItemView(), typeof(IViewFor<Views.Setup.CustomAggregateItemViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Setup.SmallZoneListItem(), typeof(IViewFor<Views.Setup.SmallZoneListItemViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Setup.TextInputs.StratigraphicTextInputs(), typeof(IViewFor<Views.Setup.TextInputs.StratigraphicTextInputsViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Setup.TextInputs.ProspectSegmentTextInput(), typeof(IViewFor<Views.Setup.TextInputs.ProspectSegmentTextInputViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Setup.TextInputs.WellTextInput(), typeof(IViewFor<Views.Setup.TextInputs.WellTextInputViewModel>));

        // Rock volume screens: a shell plus the area-versus-depth, area-by-net-pay and net rock
        // volume groups. Each method and option view model type has its own key, so showing a
        // different option view model in a host resolves a different view.
        Locator.CurrentMutable.Register(() => new Views.RockVolumeShell(), typeof(IViewFor<Views.RockVolumeShellViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AvD.AreaVsDepthView(), typeof(IViewFor<Views.RockVolume.AvD.AreaVsDepthViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AvD.MethodGRV(), typeof(IViewFor<Views.RockVolume.AvD.MethodGRVViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AvD.MethodTop(), typeof(IViewFor<Views.RockVolume.AvD.MethodTopViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AvD.MethodTopAndBase(), typeof(IViewFor<Views.RockVolume.AvD.MethodTopAndBaseViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AvD.OptionColumnHeight(), typeof(IViewFor<Views.RockVolume.AvD.OptionColumnHeightViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AvD.OptionProdArea(), typeof(IViewFor<Views.RockVolume.AvD.OptionProdAreaViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AvD.OptionPercentFill(), typeof(IViewFor<Views.RockVolume.AvD.OptionPercentFillViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AvD.OptionGRV(), typeof(IViewFor<Views.RockVolume.AvD.OptionGRVViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AvD.OptionWaterContactsView(), typeof(IViewFor<Views.RockVolume.AvD.OptionWaterContactsViewModel>));
        // The view model type inside typeof is the key, and the view's class name need not match
        // it, so lookups for OptionContactColumnHeightViewModel return
        // OptionWaterContactColumnHeight.
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AvD.OptionWaterContactColumnHeight(), typeof(IViewFor<Views.RockVolume.AvD.OptionContactColumnHeightViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AxNP.AreaByNetPayView(), typeof(IViewFor<Views.RockVolume.AxNP.AreaByNetPayViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AxNP.OptionAreaCalculated(), typeof(IViewFor<Views.RockVolume.AxNP.OptionAreaCalculatedViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AxNP.OptionAreaDirect(), typeof(IViewFor<Views.RockVolume.AxNP.OptionAreaDirectViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AxNP.OptionNetPayDirect(), typeof(IViewFor<Views.RockVolume.AxNP.OptionNetPayDirectViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AxNP.OptionNetPayGCF(), typeof(IViewFor<Views.RockVolume.AxNP.OptionNetPayGCFViewModel>));
        // The legacy and current GCF net-pay options have distinct view model types, so both stay
        // resolvable side by side and each shows its own view.
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AxNP.OptionNetPayGCFLegacy(), typeof(IViewFor<Views.RockVolume.AxNP.OptionNetPayGCFLegacyViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.AxNP.OptionNetPayAvDGCF(), typeof(IViewFor<Views.RockVolume.AxNP.OptionNetPayAvDGCFViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.NRV.NetRockVolumeView(), typeof(IViewFor<Views.RockVolume.NRV.NetRockVolumeViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.NRV.CalculatedNRVView(), typeof(IViewFor<Views.RockVolume.NRV.CalculatedNRVViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.NRV.DirectNRVView(), typeof(IViewFor<Views.RockVolume.NRV.DirectNRVViewModel>));
        Locator.CurrentMutable.Register(() => new Views.RockVolume.ComplexTrapView(), typeof(IViewFor<Views.RockVolume.ComplexTrapViewModel>));

        // Yield screens: the yield container, oil and gas views, and reservoir and CO2 reservoir
        // parameter views, each keyed by its view model type.
        Locator.CurrentMutable.Register(() => new Views.Yield.YieldView(), typeof(IViewFor<Views.Yield.YieldViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Yield.Oil_Views.OilView(), typeof(IViewFor<Views.Yield.Oil_Views.OilViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Yield.Gas_Views.GasView(), typeof(IViewFor<Views.Yield.Gas_Views.GasViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Yield.ReservoirPropertiesView(), typeof(IViewFor<Views.Yield.ReservoirPropertiesViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Yield.CO2ReservoirParametersView(), typeof(IViewFor<Views.Yield.CO2ReservoirParametersViewModel>));

        // CO2 storage method views, followed by the storage and the volumetric and displacement
        // efficiency views. Each comes in a plain form and a combo box form under separate view
        // model keys.
        Locator.CurrentMutable.Register(() => new Views.Yield.CO2_Views.MethodSalineAquaferUnconfinedView(), typeof(IViewFor<Views.Yield.CO2_Views.MethodSalineAquaferUnconfinedViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Yield.CO2_Views.MethodSalineAquiferClosedSystemView(), typeof(IViewFor<Views.Yield.CO2_Views.MethodSalineAquiferClosedSystemViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Yield.CO2_Views.MethodBrineFilledTrapView(), typeof(IViewFor<Views.Yield.CO2_Views.MethodBrineFilledTrapViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Yield.CO2_Views.Method_CO2EORView(), typeof(IViewFor<Views.Yield.CO2_Views.Method_CO2EORViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Yield.CO2_Views.Method_DepletedOilReservoirROZView(), typeof(IViewFor<Views.Yield.CO2_Views.Method_DepletedOilReservoirROZViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Yield.CO2_Views.Method_DepletedGasReservoirRGZView(), typeof(IViewFor<Views.Yield.CO2_Views.Method_DepletedGasReservoirRGZViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Yield.CO2_Views.StorageEfficiencyView(), typeof(IViewFor<Views.Yield.CO2_Views.StorageEfficiencyViewModel>));
        // Which efficiency view appears depends only on which view model instance is shown, since
        // the plain and combo box forms are told apart by view model type, not by any switch here.
        Locator.CurrentMutable.Register(() => new Views.Yield.CO2_Views.StorageEfficiencyComboBoxView(), typeof(IViewFor<Views.Yield.CO2_Views.StorageEfficiencyComboBoxViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Yield.CO2_Views.VolumetricAndDisplacementEfficiencyView(), typeof(IViewFor<Views.Yield.CO2_Views.VolumetricAndDisplacementEfficiencyViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Yield.CO2_Views.VolumetricAndDisplacementEfficiencyComboBoxView(), typeof(IViewFor<Views.Yield.CO2_Views.VolumetricAndDisplacementEfficiencyComboBoxViewModel>));

        // As with the keys above, the typeof argument decides the match, so a ZoneChanceViewModel
        // is shown with ZoneAggregateChanceView.
        Locator.CurrentMutable.Register(() => new Views.Chance.ZoneAggregateChanceView(), typeof(IViewFor<Views.Chance.ZoneChanceViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Chance.AggregateChanceView(), typeof(IViewFor<Views.Chance.AggregateChanceViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Chance.ChanceComponentView(), typeof(IViewFor<Views.Chance.ChanceComponentViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Chance.ZoneChanceDependenceView(), typeof(IViewFor<Views.Chance.ZoneChanceDependenceViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Chance.VariableChanceLine(), typeof(IViewFor<Views.Chance.VariableChanceLineViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Chance.VariableConditionalDependenceView(), typeof(IViewFor<Views.Chance.VariableConditionalDependenceViewModel>));

        // Fiscal threshold views: a line view per threshold item and a view for the whole
        // threshold set.
        Locator.CurrentMutable.Register(() => new Views.FiscalThresholds.ThresholdLineView(), typeof(IViewFor<Views.FiscalThresholds.ThresholdLineViewModel>));
        Locator.CurrentMutable.Register(() => new Views.FiscalThresholds.ThresholdsView(), typeof(IViewFor<Views.FiscalThresholds.ThresholdsViewModel>));

        // Pwell input views: the matrix, its per-well columns, the input screen and zones with
        // area. Each is created fresh per lookup, so repeated columns or rows do not share an
        // element.
        Locator.CurrentMutable.Register(() => new Views.Pwell.PwellMatrixView(), typeof(IViewFor<Views.Pwell.PwellMatrixViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Pwell.WellPwellColumnView(), typeof(IViewFor<Views.Pwell.WellPwellColumnViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Pwell.PwellInputView(), typeof(IViewFor<Views.Pwell.PwellInputViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Pwell.ZoneWithAreaView(), typeof(IViewFor<Views.Pwell.ZoneWithAreaViewModel>));

        // Decision tree result views, one for the tree and one for each outcome view model it
        // shows.
        Locator.CurrentMutable.Register(() => new Views.Results.DecisionTree.DecisionTreeView(), typeof(IViewFor<Views.Results.DecisionTree.DecisionTreeViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.DecisionTree.DecisionTreeOutcomeView(), typeof(IViewFor<Views.Results.DecisionTree.DecisionTreeOutcomeViewModel>));

        // Result views: zone tornado host, Pwell results and the statistics views. Each statistics
        // view model type has its own key, so rock volume, yield, CO2, resource and chance
        // statistics resolve to different views.
        Locator.CurrentMutable.Register(() => new Views.Results.ZoneTornadoesViewHost(), typeof(IViewFor<Views.Results.ZoneTornadoesViewHostViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.Pwell.PwellResultsView(), typeof(IViewFor<Views.Results.Pwell.PwellResultsViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.ResultStatistics.PwellChanceStatistics_ZoneView(), typeof(IViewFor<Views.Results.ResultStatistics.PwellChanceStatistics_ZoneViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.ResultStatistics.ResourceStatisticsView(), typeof(IViewFor<Views.Results.ResultStatistics.ResourceStatisticsViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.ResultStatistics.RockVolumeStatisticsView(), typeof(IViewFor<Views.Results.ResultStatistics.RockVolumeStatisticsViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.ResultStatistics.YieldStatisticsView(), typeof(IViewFor<Views.Results.ResultStatistics.YieldStatisticsViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.ResultStatistics.CO2StatisticsView(), typeof(IViewFor<Views.Results.ResultStatistics.CO2StatisticsViewModel>));

        // Chart property picker, checkbox rows and property items for the Pwell result charts,
        // then trial, input-output, chance and zone-combination tables.
        Locator.CurrentMutable.Register(() => new Views.Results.Pwell.Charts.PwellChartPropertyPickerView(), typeof(IViewFor<Views.Results.Pwell.Charts.PwellChartPropertyPickerViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.Pwell.Charts.SmallNameAndCheckboxView(), typeof(IViewFor<Views.Results.Pwell.Charts.SmallNameAndCheckboxViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.Pwell.Charts.PwellResultPropertyItemView(), typeof(IViewFor<Views.Results.Pwell.Charts.PwellResultPropertyItemViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.FilteredTrialTableView(), typeof(IViewFor<Views.Results.FilteredTrialTableViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.UnfilteredTrialTable.UnfilteredTrialTableView(), typeof(IViewFor<Views.Results.UnfilteredTrialTable.UnfilteredTrialTableViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.InputOutputTable.InputOutputView(), typeof(IViewFor<Views.Results.InputOutputTable.InputOutputViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.ResultStatistics.ChanceStatistics_AggregateView(), typeof(IViewFor<Views.Results.ResultStatistics.ChanceStatistics_AggregateViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.ResultStatistics.ChanceStatistics_ZoneView(), typeof(IViewFor<Views.Results.ResultStatistics.ChanceStatistics_ZoneViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.ResultStatistics.MemberZonesSummaryView(), typeof(IViewFor<Views.Results.ResultStatistics.MemberZonesSummaryViewModel>));
        // Zone-combination results come as an unfiltered table, a filtered table and a chartboard
        // of pie, cumulative and discrete probability charts, each under its own view model key.
        Locator.CurrentMutable.Register(() => new Views.Results.ZoneCombinationTable.ZoneCombinationsTableView(), typeof(IViewFor<Views.Results.ZoneCombinationTable.ZoneCombinationsTableViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.ZoneCombinationFilteredTable.ZC_FilteredTableView(), typeof(IViewFor<Views.Results.ZoneCombinationFilteredTable.ZC_FilteredTableViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.ZoneCombinationCharts.ZoneCombinationChartboardView(), typeof(IViewFor<Views.Results.ZoneCombinationCharts.ZoneCombinationChartboardViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.ZoneCombinationCharts.ZC_PieChartView(), typeof(IViewFor<Views.Results.ZoneCombinationCharts.ZC_PieChartViewModel>));
        Locator.CurrentMutable.Register(() => new Views.Results.ZoneCombinationCharts.ZC_CumulativeProbabilityChartView(), typeof(IViewFor<Views.Results.ZoneCombinationCharts.ZC_CumulativeProbabilityChartViewModel>));
        // The last registration. Nothing is resolved or built during this call, so a failing view
        // constructor only shows up later, when that view model is first displayed.
        Locator.CurrentMutable.Register(() => new Views.Results.ZoneCombinationCharts.ZC_DiscreteProbabilityChartView(), typeof(IViewFor<Views.Results.ZoneCombinationCharts.ZC_DiscreteProbabilityChartViewModel>));
    }
}
