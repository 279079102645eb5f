/*
 * Fixes ReactiveUserControl's view model type to OilViewModel for the views derived from it.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.Oil_Views
{
    public class OilViewBase : ReactiveUserControl<OilViewModel>
    {
        public OilViewBase()
        {
        }
    }
}
