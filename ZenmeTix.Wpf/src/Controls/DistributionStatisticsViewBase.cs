/*
 * Non-generic base so XAML views can derive from a distribution-view-model-typed user control.
 */
using System.Windows;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class DistributionStatisticsViewBase : ReactiveUserControl<IDistributionViewModel>
    {
    }
}
