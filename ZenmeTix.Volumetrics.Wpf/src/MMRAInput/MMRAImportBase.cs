/*
 * Non-generic ReactiveUserControl base over MMRAImportViewModel, so a XAML view can derive from
 * it.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public class MMRAImportBase : ReactiveUserControl<MMRAImportViewModel>
    {

    }
}
