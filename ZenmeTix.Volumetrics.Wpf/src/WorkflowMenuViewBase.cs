using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using ZenmeTix.Extensions;
using MahApps.Metro;
using System.Reactive.Concurrency;
using System.Windows;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <summary>
    /// Interaction logic for WorkflowMenuView.xaml
    /// </summary>
    public class WorkflowMenuViewBase : ReactiveUserControl<MainViewModel>
    {
    }
}
