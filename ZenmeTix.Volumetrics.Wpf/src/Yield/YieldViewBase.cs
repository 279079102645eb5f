/*
 * Closes ReactiveUserControl over YieldViewModel, giving yield views a non-generic base type.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield
{
    public class YieldViewBase : ReactiveUserControl<YieldViewModel>
    {
    }
}
