// Stand-in for ReactiveUI.Events (not served by the registry): control.Events().SomeEvent gives
// the event as an observable of its arguments. Only the events the callers use are here. The
// Events() methods sit in System.Windows, which every caller imports.
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using ReactiveUI.Events;

namespace System.Windows
{
    public static class EventsMixin
    {
        public static UIElementEvents Events(this UIElement item) => new UIElementEvents(item);
        public static ButtonBaseEvents Events(this ButtonBase item) => new ButtonBaseEvents(item);
        public static SelectorEvents Events(this Selector item) => new SelectorEvents(item);
        public static DatePickerEvents Events(this DatePicker item) => new DatePickerEvents(item);
        public static WindowEvents Events(this Window item) => new WindowEvents(item);
        public static HyperlinkEvents Events(this Hyperlink item) => new HyperlinkEvents(item);
    }
}

namespace ReactiveUI.Events
{
    public class UIElementEvents
    {
        readonly UIElement _item;

        public UIElementEvents(UIElement item) => _item = item;

        public IObservable<EventArgs> LayoutUpdated =>
            Observable.FromEventPattern<EventHandler, EventArgs>(h => _item.LayoutUpdated += h, h => _item.LayoutUpdated -= h).Select(x => x.EventArgs);

        public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged =>
            Observable.Create<DependencyPropertyChangedEventArgs>(o =>
            {
                DependencyPropertyChangedEventHandler h = (s, e) => o.OnNext(e);
                _item.IsEnabledChanged += h;
                return () => _item.IsEnabledChanged -= h;
            });

        public IObservable<RoutedEventArgs> LostFocus =>
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => _item.LostFocus += h, h => _item.LostFocus -= h).Select(x => x.EventArgs);

        public IObservable<KeyEventArgs> KeyDown =>
            Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(h => _item.KeyDown += h, h => _item.KeyDown -= h).Select(x => x.EventArgs);

        public IObservable<KeyEventArgs> KeyUp =>
            Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(h => _item.KeyUp += h, h => _item.KeyUp -= h).Select(x => x.EventArgs);

        public IObservable<MouseButtonEventArgs> MouseUp =>
            Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(h => _item.MouseUp += h, h => _item.MouseUp -= h).Select(x => x.EventArgs);

        public IObservable<MouseButtonEventArgs> MouseLeftButtonUp =>
            Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(h => _item.MouseLeftButtonUp += h, h => _item.MouseLeftButtonUp -= h).Select(x => x.EventArgs);

        public IObservable<MouseButtonEventArgs> PreviewMouseDown =>
            Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(h => _item.PreviewMouseDown += h, h => _item.PreviewMouseDown -= h).Select(x => x.EventArgs);

        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown =>
            Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(h => _item.PreviewMouseLeftButtonDown += h, h => _item.PreviewMouseLeftButtonDown -= h).Select(x => x.EventArgs);
    }

    public class ButtonBaseEvents : UIElementEvents
    {
        readonly ButtonBase _item;

        public ButtonBaseEvents(ButtonBase item) : base(item) => _item = item;

        public IObservable<RoutedEventArgs> Click =>
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => _item.Click += h, h => _item.Click -= h).Select(x => x.EventArgs);
    }

    public class SelectorEvents : UIElementEvents
    {
        readonly Selector _item;

        public SelectorEvents(Selector item) : base(item) => _item = item;

        public IObservable<SelectionChangedEventArgs> SelectionChanged =>
            Observable.FromEventPattern<SelectionChangedEventHandler, SelectionChangedEventArgs>(h => _item.SelectionChanged += h, h => _item.SelectionChanged -= h).Select(x => x.EventArgs);
    }

    public class DatePickerEvents : UIElementEvents
    {
        readonly DatePicker _item;

        public DatePickerEvents(DatePicker item) : base(item) => _item = item;

        public IObservable<RoutedEventArgs> CalendarOpened =>
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => _item.CalendarOpened += h, h => _item.CalendarOpened -= h).Select(x => x.EventArgs);
    }

    public class WindowEvents : UIElementEvents
    {
        readonly Window _item;

        public WindowEvents(Window item) : base(item) => _item = item;

        public IObservable<CancelEventArgs> Closing =>
            Observable.FromEventPattern<CancelEventHandler, CancelEventArgs>(h => _item.Closing += h, h => _item.Closing -= h).Select(x => x.EventArgs);

        public IObservable<EventArgs> Deactivated =>
            Observable.FromEventPattern<EventHandler, EventArgs>(h => _item.Deactivated += h, h => _item.Deactivated -= h).Select(x => x.EventArgs);
    }

    public class HyperlinkEvents
    {
        readonly Hyperlink _item;

        public HyperlinkEvents(Hyperlink item) => _item = item;

        public IObservable<RoutedEventArgs> Click =>
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => _item.Click += h, h => _item.Click -= h).Select(x => x.EventArgs);
    }
}
