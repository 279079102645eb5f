// Stand-in for the MaterialDesignThemes.Wpf library (not served by NuGet): plain WPF controls that
// hold what they are given (Card, ColorZone, Chip, Badged, PopupBox, PackIcon, SmartHint, Snackbar).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    public class Card : ContentControl
    {
        static Card()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(typeof(Card)));
        }
    }

    public class ColorZone : ContentControl
    {
        static ColorZone()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorZone), new FrameworkPropertyMetadata(typeof(ColorZone)));
        }
    }

    /// <summary>A small rounded button showing an icon before its content.</summary>
    public class Chip : Button
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(object), typeof(Chip), new PropertyMetadata(null));

        static Chip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Chip), new FrameworkPropertyMetadata(typeof(Chip)));
        }

        public object Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }
    }

    /// <summary>Content with a badge in its top right corner (hidden while Badge is null).</summary>
    public class Badged : ContentControl
    {
        public static readonly DependencyProperty BadgeProperty = DependencyProperty.Register(
            nameof(Badge), typeof(object), typeof(Badged), new PropertyMetadata(null));

        static Badged()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Badged), new FrameworkPropertyMetadata(typeof(Badged)));
        }

        public object Badge { get => GetValue(BadgeProperty); set => SetValue(BadgeProperty, value); }
    }

    /// <summary>A toggle showing ToggleContent that opens a popup with the content.</summary>
    public class PopupBox : ContentControl
    {
        public static readonly DependencyProperty ToggleContentProperty = DependencyProperty.Register(
            nameof(ToggleContent), typeof(object), typeof(PopupBox), new PropertyMetadata(null));

        public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.Register(
            nameof(StaysOpen), typeof(bool), typeof(PopupBox), new PropertyMetadata(false));

        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            nameof(IsPopupOpen), typeof(bool), typeof(PopupBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static PopupBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupBox), new FrameworkPropertyMetadata(typeof(PopupBox)));
        }

        public object ToggleContent { get => GetValue(ToggleContentProperty); set => SetValue(ToggleContentProperty, value); }
        public bool StaysOpen { get => (bool)GetValue(StaysOpenProperty); set => SetValue(StaysOpenProperty, value); }
        public bool IsPopupOpen { get => (bool)GetValue(IsPopupOpenProperty); set => SetValue(IsPopupOpenProperty, value); }
    }

    /// <summary>The part of a text field that shows its hint.</summary>
    public class SmartHint : Control
    {
    }

    public enum PackIconKind
    {
        Alert,
        Attachment,
        AttachmentOutline,
        Camera,
        Information,
        InformationOutline,
    }

    /// <summary>An icon of the given kind, drawn as a symbol character.</summary>
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new FrameworkPropertyMetadata(default(PackIconKind), FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Dictionary<PackIconKind, string> Symbols = new Dictionary<PackIconKind, string>
        {
            { PackIconKind.Alert, "\u26A0" },
            { PackIconKind.Attachment, "\U0001F4CE" },
            { PackIconKind.AttachmentOutline, "\U0001F587" },
            { PackIconKind.Camera, "\U0001F4F7" },
            { PackIconKind.Information, "\u2139" },
            { PackIconKind.InformationOutline, "\u24D8" },
        };

        static PackIcon()
        {
            WidthProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
            HeightProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
        }

        public PackIconKind Kind { get => (PackIconKind)GetValue(KindProperty); set => SetValue(KindProperty, value); }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = Math.Max(1, Math.Min(ActualWidth, ActualHeight));
            var text = new FormattedText(Symbols[Kind], CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI Symbol"), size * 0.8, Foreground ?? Brushes.Black, 1.0);
            drawingContext.DrawText(text, new Point((ActualWidth - text.Width) / 2, (ActualHeight - text.Height) / 2));
        }
    }

    /// <summary>Messages waiting to be shown by a Snackbar, in order.</summary>
    public class SnackbarMessageQueue
    {
        private readonly Queue<object> messages = new Queue<object>();

        public SnackbarMessageQueue() : this(TimeSpan.FromSeconds(3)) { }

        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
            MessageDuration = messageDuration;
        }

        public TimeSpan MessageDuration { get; }

        internal event EventHandler MessageEnqueued;

        public void Enqueue(object content)
        {
            lock (messages) messages.Enqueue(content);
            MessageEnqueued?.Invoke(this, EventArgs.Empty);
        }

        internal bool TryDequeue(out object content)
        {
            lock (messages)
            {
                content = messages.Count > 0 ? messages.Dequeue() : null;
                return content != null;
            }
        }
    }

    /// <summary>XAML shorthand for a new SnackbarMessageQueue.</summary>
    [MarkupExtensionReturnType(typeof(SnackbarMessageQueue))]
    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => new SnackbarMessageQueue();
    }

    /// <summary>Shows the messages of its MessageQueue one after another, each for the queue's duration.</summary>
    public class Snackbar : Control
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar), new PropertyMetadata(null, onMessageQueueChanged));

        private static readonly DependencyPropertyKey CurrentMessagePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(CurrentMessage), typeof(object), typeof(Snackbar), new PropertyMetadata(null));

        public static readonly DependencyProperty CurrentMessageProperty = CurrentMessagePropertyKey.DependencyProperty;

        private readonly DispatcherTimer timer;

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public Snackbar()
        {
            timer = new DispatcherTimer();
            timer.Tick += (s, e) => showNext();
        }

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        /// <summary>The message on show, or null.</summary>
        public object CurrentMessage => GetValue(CurrentMessageProperty);

        private static void onMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var snackbar = (Snackbar)d;
            if (e.OldValue is SnackbarMessageQueue oldQueue) oldQueue.MessageEnqueued -= snackbar.onMessageEnqueued;
            if (e.NewValue is SnackbarMessageQueue newQueue) newQueue.MessageEnqueued += snackbar.onMessageEnqueued;
        }

        private void onMessageEnqueued(object sender, EventArgs e) =>
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!timer.IsEnabled) showNext();
            }));

        private void showNext()
        {
            timer.Stop();
            var queue = MessageQueue;
            if (queue != null && queue.TryDequeue(out var message))
            {
                SetValue(CurrentMessagePropertyKey, message);
                timer.Interval = queue.MessageDuration;
                timer.Start();
            }
            else
            {
                SetValue(CurrentMessagePropertyKey, null);
            }
        }
    }
}
