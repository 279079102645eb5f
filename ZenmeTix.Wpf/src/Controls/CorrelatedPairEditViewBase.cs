/*
 * Non-generic base class so a XAML view can derive from
 * ReactiveUserControl<CorrelatedPairViewModel>.
 */
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class CorrelatedPairEditViewBase : ReactiveUserControl<CorrelatedPairViewModel>
    {
    }
}
