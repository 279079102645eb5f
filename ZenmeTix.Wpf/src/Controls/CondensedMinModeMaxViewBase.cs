/*
 * A non-generic base lets XAML declare a control typed to WithMinModeMaxViewModel.
 */
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class CondensedMinModeMaxViewBase : ReactiveUserControl<WithMinModeMaxViewModel>
    {
    }
}
