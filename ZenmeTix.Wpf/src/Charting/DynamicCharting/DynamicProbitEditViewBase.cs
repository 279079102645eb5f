/*
 * Closes ReactiveUserControl over DynamicProbitViewModel as a plain, non-generic base class for
 * the probit edit view.
 */
namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    using System.Windows;
    using ReactiveUI;
    using System.Reactive.Disposables;
    using ZenmeTix.Wpf.Controls;

    public class DynamicProbitEditViewBase : ReactiveUserControl<DynamicProbitViewModel> { }
}
