/*
 * Provides a ReactiveUI user control base typed to ISelectorTreeViewModel; it adds no members of
 * its own.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Wpf.Controls
{
    public class SelectorTreeBase : ReactiveUserControl<ISelectorTreeViewModel>
    {
    }
}
