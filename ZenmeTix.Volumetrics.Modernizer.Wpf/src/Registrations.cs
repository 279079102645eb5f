/*
 * Registers with Splat a factory that builds a new MainWindow each time IViewFor<MainViewModel> is
 * resolved.
 */
using ZenmeTix.Volumetrics.Modernizer.Wpf;
using ReactiveUI;
using Splat;

namespace ZenmeTix.Volumetrics.Modernizer.Wpf
{
    public static class Registrations
    {
        public static void RegisterAllTypes()
        {
            Locator.CurrentMutable.Register(() => new MainWindow(), typeof(IViewFor<MainViewModel>));
        }
    }
}
