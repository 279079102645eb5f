/*
 * Closes ReactiveUserControl over EmpiricalViewModel as a non-generic class that EmpiricalEditView
 * derives from.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class EmpiricalEditViewBase : ReactiveUserControl<EmpiricalViewModel> {}
}
