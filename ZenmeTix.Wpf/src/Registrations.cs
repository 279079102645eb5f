/*
 * Registers ReactiveUI services and view-for-view-model mappings with Splat's mutable locator, so
 * the app can resolve them at runtime. The binding hook is registered as one constant instance.
 * The numeric converter, the activation fetcher and every view are registered as factories, so
 * each resolution builds a new object. ReactiveUI finds a view by asking for IViewFor<TViewModel>.
 * A view model with no line here therefore gets no view from the locator. RegisterSharedTypes has
 * to run before any view is resolved.
 */
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Wpf
{
    public static class Registrations
    {
        /// <summary>
        /// Each line adds a registration to Splat.Locator.CurrentMutable; nothing here checks for
        /// existing entries.
        /// </summary>
        public static void RegisterSharedTypes()
        {
            // RegisterConstant stores this single AutoDataTemplateBindingHook instance. Every
            // lookup of IPropertyBindingHook then shares the same object rather than getting a new
            // one.
            Splat.DependencyResolverMixins.RegisterConstant<ReactiveUI.IPropertyBindingHook>(Splat.Locator.CurrentMutable, (new AutoDataTemplateBindingHook()));
            // The factory lambda runs on each resolution, so every request for
            // IBindingTypeConverter gets a fresh NumericConverter.
            Splat.Locator.CurrentMutable.Register(
                () => new Converters.NumericConverter(), typeof(ReactiveUI.IBindingTypeConverter));
            // Views count as activated once loaded and hit-testable (see ActivationForViewFetcher).
            Splat.Locator.CurrentMutable.Register(() => new ActivationForViewFetcher(), typeof(ReactiveUI.IActivationForViewFetcher));

            // Wpf2023 views
            Splat.Locator.CurrentMutable.Register(() => new StatisticsOneLine(), typeof(ReactiveUI.IViewFor<StatisticsOneLineViewModel>));
            // Each mapping below pairs a concrete view with the IViewFor<> of exactly one view
            // model type; the generic argument is the key ReactiveUI resolves by.
            Splat.Locator.CurrentMutable.Register(() => new ThirdPartyLicensesView(), typeof(ReactiveUI.IViewFor<ThirdPartyLicensesViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new StatisticsView(), typeof(ReactiveUI.IViewFor<StatisticsViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new ThreeArmStatisticsTreeView(), typeof(ReactiveUI.IViewFor<ThreeArmStatisticsTreeViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new SimulationRunnerView(), typeof(ReactiveUI.IViewFor<SimulationRunnerViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new PortfolioAndBookSelector(), typeof(ReactiveUI.IViewFor<PortfolioAndBookSelectorViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new NotesDump(), typeof(ReactiveUI.IViewFor<NotesDumpViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new NotesDumpItemView(), typeof(ReactiveUI.IViewFor<NotesDumpItemViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new NoteEditView(), typeof(ReactiveUI.IViewFor<NoteEditViewModel>));

            // The chart views live in the Charting namespace alongside their view models and are
            // keyed the same way.
            Splat.Locator.CurrentMutable.Register(() => new Charting.ProbitChart(), typeof(ReactiveUI.IViewFor<Charting.ProbitChartViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new Charting.ScatterChart(), typeof(ReactiveUI.IViewFor<Charting.ScatterChartViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new Charting.ReverseCumulativeProbabilityChart(), typeof(ReactiveUI.IViewFor<Charting.ReverseCumulativeProbabilityChartViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new Charting.Histogram(), typeof(ReactiveUI.IViewFor<Charting.HistogramViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new Charting.TornadoChart(), typeof(ReactiveUI.IViewFor<Charting.TornadoChartViewModel>));

            Splat.Locator.CurrentMutable.Register(() => new MiniSimView(), typeof(ReactiveUI.IViewFor<MiniSimViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new MiniSimSeriesOneLineView(), typeof(ReactiveUI.IViewFor<MiniSimSeriesOneLineViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new WindowAroundPercentilesFilterView(), typeof(ReactiveUI.IViewFor<WindowAroundPercentilesFilterViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new RangeOfValuesFilterView(), typeof(ReactiveUI.IViewFor<RangeOfValuesFilterViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new RangeOfPercentilesFilterView(), typeof(ReactiveUI.IViewFor<RangeOfPercentilesFilterViewModel>));
            Splat.Locator.CurrentMutable.Register(() => new NewProductDialog(), typeof(ReactiveUI.IViewFor<NewProductDialogViewModel>));
            // The nested namespace is written out because this file only imports
            // ZenmeTix.Wpf.Controls.
            Splat.Locator.CurrentMutable.Register(() => new Controls.BookList.ImportDialogListItemView(), typeof(ReactiveUI.IViewFor<Controls.BookList.ImportDialogListItemViewModel>));
            // Pairs listed under a probabilistic input; the editor (CorrelatedPairEditView) is
            // built with its view model by the add and edit dialogs, not resolved.
            Splat.Locator.CurrentMutable.Register(() => new CorrelatedPairDisplayView(), typeof(ReactiveUI.IViewFor<CorrelatedPairViewModel>));

            // Without this entry, a BookCollectionItemTemplateHostViewModel gets no view from the
            // locator.
            Splat.Locator.CurrentMutable.Register(() => new BookCollectionItemTemplateHost(), typeof(ReactiveUI.IViewFor<BookCollectionItemTemplateHostViewModel>));
        }
    }
}
