/*
 * Closes ReactiveUserControl over InputOutputChooserViewModel so views defined in XAML can derive
 * from a non-generic base.
 */
using ZenmeTix.Wpf;
using ReactiveUI;

using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.InputOutputTable
{
    public class InputOutputChooserViewBase : ReactiveUserControl<InputOutputChooserViewModel> { }

}
