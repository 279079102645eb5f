/*
 * Declares a view supplying popout content, an icon badge, and an alternate popout trigger.
 */
using System;
using System.Reactive;

namespace ZenmeTix.Wpf.Controls
{
    public interface IDistributionParameterViewWithPopoutContent
    {
        Object PopoutContent { get; }
        Object IconBadge { get; }
        IObservable<Unit> AlternatePopoutTrigger { get; }
    }
}
