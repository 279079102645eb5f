/*
 * Non-generic base so XAML can declare a reactive user control bound to DumbStatsOneLineViewModel.
 */
using ReactiveUI;
using System.Windows;

namespace ZenmeTix.Volumetrics.Wpf.Views.Controls
{
    public class DumbStatsOneLineBase : ReactiveUserControl<DumbStatsOneLineViewModel>
    {
    }
}
