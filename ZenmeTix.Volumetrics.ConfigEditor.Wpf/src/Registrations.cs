/*
 * Registers view factories in Splat's locator so ReactiveUI can find a view for each view model.
 * App calls RegisterAllTypes before registering MainViewModel. Each registration is a factory, so
 * every resolution creates a new view.
 */
using ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views;
using ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Chance;
using ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution;
using ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Text;
using ReactiveUI;
using Splat;
using ChanceComponentViewModel = ZenmeTix.Volumetrics.Wpf.Views.Chance.ChanceComponentViewModel;
namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf
{
    public static class Registrations
    {
        public static void RegisterAllTypes()
        {

            Locator.CurrentMutable.Register(() => new MainWindow(), typeof(IViewFor<MainViewModel>));
            // Both MainWindow and HomeView are registered for IViewFor<MainViewModel>. Splat
            // returns the latest registration for a single lookup, so that lookup resolves
            // HomeView, while a lookup of all services yields both.
            Locator.CurrentMutable.Register(() => new HomeView(), typeof(IViewFor<MainViewModel>));
            Locator.CurrentMutable.Register(() => new AggregateChanceView(), typeof(IViewFor<AggregateChanceViewModel>));
            // ChanceComponentViewModel here resolves through the alias to the type in
            // ZenmeTix.Volumetrics.Wpf.Views.Chance.
            Locator.CurrentMutable.Register(() => new ChanceComponentView(), typeof(IViewFor<ChanceComponentViewModel>));
            Locator.CurrentMutable.Register(() => new TextLibraryEditor(), typeof(IViewFor<TextLibraryEditorViewModel>));
            Locator.CurrentMutable.Register(() => new DistributionSettings(), typeof(IViewFor<DistributionSettingsViewModel>));
            Locator.CurrentMutable.Register(() => new DistributionChooser(), typeof(IViewFor<DistributionChooserViewModel>));
            Locator.CurrentMutable.Register(() => new CorrelationItem(), typeof(IViewFor<CorrelationItemViewModel>));
            Locator.CurrentMutable.Register(() => new CorrelationSettings(), typeof(IViewFor<CorrelationSettingsViewModel>));
            Locator.CurrentMutable.Register(() => new CorrelationFamily(), typeof(IViewFor<CorrelationFamilyViewModel>));
        }
    }
}
