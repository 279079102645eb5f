/*
 * Non-generic base fixing ReactiveUserControl to the value-column probability line view model for
 * XAML.
 */
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    public class DynamicValueColumnProbabilityLineEditViewBase : ReactiveUserControl<DynamicValueColumnProbabilityLineViewModel>
    {
        public DynamicValueColumnProbabilityLineEditViewBase()
        {
        }
    }
}
