// Stand-in for the MaterialDesignThemes.Wpf dialog host (not served by NuGet): shows dialog content
// over its own content and hands back the value the dialog was closed with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    /// <summary>
    /// Carries nothing in this stub, whereas the library's closing arguments give the close
    /// parameter and let a handler cancel the close.
    /// </summary>
    public class DialogClosingEventArgs : EventArgs
    {
    }

    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand OpenDialogCommand = new RoutedCommand(nameof(OpenDialogCommand), typeof(DialogHost));
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand(nameof(CloseDialogCommand), typeof(DialogHost));

        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
            nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, onIsOpenChanged));

        private static readonly DependencyPropertyKey CurrentDialogContentPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(CurrentDialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty CurrentDialogContentProperty = CurrentDialogContentPropertyKey.DependencyProperty;

        private static readonly List<WeakReference<DialogHost>> loadedHosts = new List<WeakReference<DialogHost>>();

        private TaskCompletionSource<object> pending;
        private object closeParameter;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(OpenDialogCommand, (s, e) =>
            {
                show(e.Parameter is UIElement ? e.Parameter : DialogContent);
                e.Handled = true;
            }));
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (s, e) =>
            {
                close(e.Parameter);
                e.Handled = true;
            }, (s, e) => e.CanExecute = IsOpen));
            Loaded += (s, e) => { lock (loadedHosts) loadedHosts.Add(new WeakReference<DialogHost>(this)); };
            Unloaded += (s, e) => { lock (loadedHosts) loadedHosts.RemoveAll(w => !w.TryGetTarget(out var h) || h == this); };
        }

        public object Identifier { get => GetValue(IdentifierProperty); set => SetValue(IdentifierProperty, value); }
        public object DialogContent { get => GetValue(DialogContentProperty); set => SetValue(DialogContentProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        /// <summary>The content on show while IsOpen.</summary>
        public object CurrentDialogContent => GetValue(CurrentDialogContentProperty);

        public event DialogClosingEventHandler DialogClosing;

        /// <summary>
        /// Shows the content in the loaded host with the given identifier; a null identifier takes
        /// the only loaded host, or the first one in the active window.
        /// </summary>
        public static Task<object> Show(object content, object dialogIdentifier)
        {
            List<DialogHost> hosts;
            lock (loadedHosts)
                hosts = loadedHosts.Select(w => w.TryGetTarget(out var h) ? h : null).Where(h => h != null).ToList();

            var candidates = hosts.Where(h => Equals(h.Identifier, dialogIdentifier)).ToList();
            var host = candidates.Count == 1
                ? candidates[0]
                : dialogIdentifier == null
                    ? candidates.FirstOrDefault(h => Window.GetWindow(h)?.IsActive == true) ?? candidates.FirstOrDefault()
                    : candidates.FirstOrDefault();
            if (host == null)
                throw new InvalidOperationException("No loaded DialogHost has the identifier " + (dialogIdentifier ?? "null") + ".");
            return host.show(content);
        }

        internal Task<object> show(object content)
        {
            if (IsOpen)
                throw new InvalidOperationException("The DialogHost is already open.");
            pending = new TaskCompletionSource<object>();
            SetValue(CurrentDialogContentPropertyKey, content);
            IsOpen = true;
            return pending.Task;
        }

        private void close(object parameter)
        {
            if (!IsOpen) return;
            // Handlers here get empty arguments, so they cannot read the parameter or stop the
            // close, and the dialog always shuts; in the library a handler can cancel the closing.
            DialogClosing?.Invoke(this, new DialogClosingEventArgs());
            closeParameter = parameter;
            IsOpen = false;
        }

        private static void onIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            if ((bool)e.NewValue)
            {
                if (host.CurrentDialogContent == null)
                    host.SetValue(CurrentDialogContentPropertyKey, host.DialogContent);
                return;
            }

            host.SetValue(CurrentDialogContentPropertyKey, null);
            var task = host.pending;
            var parameter = host.closeParameter;
            host.pending = null;
            host.closeParameter = null;
            task?.TrySetResult(parameter);
        }

        internal static DialogHost FindIn(DependencyObject root)
        {
            if (root == null) return null;
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                if (node is DialogHost host) return host;
                if (node is Visual || node is System.Windows.Media.Media3D.Visual3D)
                    for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
                        queue.Enqueue(VisualTreeHelper.GetChild(node, i));
            }
            return null;
        }
    }

    public static class DialogHostEx
    {
        /// <summary>Shows the content in the dialog host of the window that holds the given element.</summary>
        public static Task<object> ShowDialog(this DependencyObject childDependencyObject, object content)
        {
            var window = childDependencyObject as Window ?? Window.GetWindow(childDependencyObject);
            var host = DialogHost.FindIn(window);
            if (host == null)
                throw new InvalidOperationException("The window holds no DialogHost.");
            return host.show(content);
        }
    }
}
