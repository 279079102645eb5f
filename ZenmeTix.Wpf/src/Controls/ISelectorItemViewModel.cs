/*
 * Declares a reactive selectable item with display text, selected and enabled flags, an untyped
 * Item and Copy; the covariant generic form redeclares both with type T.
 */
using System;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public interface ISelectorItemViewModel : IReactiveObject
    {
        String DisplayString { get; }
        bool IsSelected { get; set; }
        bool IsEnabled { get; set; }
        Object Item { get; }
        ISelectorItemViewModel Copy();
    }

    public interface ISelectorItemViewModel<out T> : ISelectorItemViewModel
    {
        new T Item { get; }
        new ISelectorItemViewModel<T> Copy();
    }
}
