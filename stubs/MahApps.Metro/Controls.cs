// Stand-in for the MahApps.Metro library (not served by NuGet): MetroWindow, WindowCommands,
// ToggleSwitch and FlipView as plain WPF controls.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace MahApps.Metro.Controls
{
    /// <summary>A window that shows its RightWindowCommands above its content.</summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(
            nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowMaxRestoreButtonProperty = DependencyProperty.Register(
            nameof(ShowMaxRestoreButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, (d, e) => ((MetroWindow)d).applyButtons()));

        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(
            nameof(ShowCloseButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, (d, e) => ((MetroWindow)d).applyButtons()));

        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        public MetroWindow()
        {
            SourceInitialized += (s, e) => applyButtons();
        }

        public WindowCommands RightWindowCommands
        {
            get => (WindowCommands)GetValue(RightWindowCommandsProperty);
            set => SetValue(RightWindowCommandsProperty, value);
        }

        public bool ShowMaxRestoreButton
        {
            get => (bool)GetValue(ShowMaxRestoreButtonProperty);
            set => SetValue(ShowMaxRestoreButtonProperty, value);
        }

        public bool ShowCloseButton
        {
            get => (bool)GetValue(ShowCloseButtonProperty);
            set => SetValue(ShowCloseButtonProperty, value);
        }

        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x0;
        private const uint MF_GRAYED = 0x1;

        [DllImport("user32.dll")] private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")] private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll")] private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")] private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>Shows or hides the title bar's maximize box and enables or greys its close box.</summary>
        private void applyButtons()
        {
            var handle = new WindowInteropHelper(this).Handle;
            if (handle == IntPtr.Zero) return;
            var style = GetWindowLong(handle, GWL_STYLE);
            SetWindowLong(handle, GWL_STYLE, ShowMaxRestoreButton ? style | WS_MAXIMIZEBOX : style & ~WS_MAXIMIZEBOX);
            // Greys the system close command, so the title-bar close box stays visible but
            // disabled. MahApps' own MetroWindow hides its close button when ShowCloseButton is
            // false.
            EnableMenuItem(GetSystemMenu(handle, false), SC_CLOSE, MF_BYCOMMAND | (ShowCloseButton ? 0 : MF_GRAYED));
        }
    }

    /// <summary>A row of commands (buttons and the like) shown with a window's title area.</summary>
    public class WindowCommands : ItemsControl
    {
        static WindowCommands()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowCommands), new FrameworkPropertyMetadata(typeof(WindowCommands)));
        }
    }

    /// <summary>An on/off switch.</summary>
    public class ToggleSwitch : ToggleButton
    {
    }

    /// <summary>Shows one item at a time, with buttons to go to the previous and next one.</summary>
    public class FlipView : Selector
    {
        public static readonly RoutedCommand PreviousCommand = new RoutedCommand(nameof(PreviousCommand), typeof(FlipView));
        public static readonly RoutedCommand NextCommand = new RoutedCommand(nameof(NextCommand), typeof(FlipView));

        static FlipView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlipView), new FrameworkPropertyMetadata(typeof(FlipView)));
        }

        public FlipView()
        {
            CommandBindings.Add(new CommandBinding(PreviousCommand, (s, e) => SelectedIndex--, (s, e) => e.CanExecute = SelectedIndex > 0));
            CommandBindings.Add(new CommandBinding(NextCommand, (s, e) => SelectedIndex++, (s, e) => e.CanExecute = SelectedIndex < Items.Count - 1));
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0;
        }
    }
}
