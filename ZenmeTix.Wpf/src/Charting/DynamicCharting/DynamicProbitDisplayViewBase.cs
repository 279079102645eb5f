/*
 * Base class that binds a ReactiveUI user control to the probit view model.
 */
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    public class DynamicProbitDisplayViewBase : ReactiveUserControl<DynamicProbitViewModel> {}
}
