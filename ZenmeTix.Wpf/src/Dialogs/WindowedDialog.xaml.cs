/*
 * Opens a view model in its own MahApps window: WindowedDialogViewModel carries the inner view
 * model, a title stream, an optional close signal and WindowedDialogSettings, and WindowedDialog
 * binds these onto window properties once it is activated. Emissions from the close signal close
 * the window, and Settings controls sizing, the resize buttons, the close and pin buttons, and
 * whether closing hides the window instead.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows.Controls.Primitives;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;
using System.Runtime.Serialization.Json;
using MaterialDesignThemes.Wpf;

namespace ZenmeTix.Wpf.Dialogs
{
    public class WindowedDialogViewModel : ReactiveObject
    {
        /// <summary>
        /// Title is read-only and fed from an observable, so it can change while the dialog is
        /// open.
        /// </summary>
        readonly ObservableAsPropertyHelper<string> _Title;
        public string Title => _Title.Value;

        object _InnerViewModel;
        public object InnerViewModel { get => _InnerViewModel; set => this.RaiseAndSetIfChanged(ref _InnerViewModel, value); }

        IObservable<Unit> _CloseSignal;
        public IObservable<Unit> CloseSignal { get => _CloseSignal; set => this.RaiseAndSetIfChanged(ref _CloseSignal, value); }

        WindowedDialogSettings _Settings;
        public WindowedDialogSettings Settings { get => _Settings; set => this.RaiseAndSetIfChanged(ref _Settings, value); }

        public WindowedDialogViewModel(object innerViewModel, string title, IObservable<Unit> closeSignal)
        {
            InnerViewModel = innerViewModel;
            CloseSignal = closeSignal;
            // Observable.Return emits once, so a fixed title is available as soon as the view
            // model is built.
            Observable.Return(title).ToProperty(this, x => x.Title, out _Title);
        }

        public WindowedDialogViewModel(object innerViewModel, IObservable<string> titleObservable, IObservable<Unit> closeSignal)
        {
            InnerViewModel = innerViewModel;
            CloseSignal = closeSignal;
            titleObservable.ToProperty(this, x => x.Title, out _Title);
        }
    }
    /// <summary>
    /// Interaction logic for WindowedDialog.xaml
    /// </summary>
    public partial class WindowedDialog : MetroWindow, IViewFor<WindowedDialogViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(WindowedDialogViewModel), typeof(WindowedDialog), new PropertyMetadata(default(WindowedDialogViewModel)));
        public WindowedDialogViewModel ViewModel
        {
            get => (WindowedDialogViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (WindowedDialogViewModel)value;
        }

        /// <summary>
        /// A plain title is wrapped in a single-value observable and forwarded, so both
        /// constructors share the same setup.
        /// </summary>
        public WindowedDialog(object innerViewModel, string title = null, IObservable<Unit> closeSignal = null) : this(innerViewModel, Observable.Return(title), closeSignal)
        {

        }

        public WindowedDialog(object innerViewModel, IObservable<string> titleObservable = null, IObservable<Unit> closeSignal = null)
        {
            InitializeComponent();

            ViewModel = new WindowedDialogViewModel(innerViewModel, titleObservable, closeSignal);

            if(closeSignal != null)
            {
                // Every emission, not only the first, calls Close; with the Hide close behavior
                // this only hides the window.
                closeSignal.Subscribe(_ =>
                {
                    Close();
                });
            }

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, d1 => d1.DataContext));
                d(this.Bind(ViewModel, vm => vm.InnerViewModel, v => v.ViewHost.ViewModel));

                d(this.OneWayBind(ViewModel, vm => vm.Title, v => v.Title));
                // Neither constructor sets Settings, so these size bindings only take effect once
                // a caller assigns it.
                d(this.OneWayBind(ViewModel, vm => vm.Settings.SizeToContent, v => v.SizeToContent));
                d(this.OneWayBind(ViewModel, vm => vm.Settings.MinHeight, v => v.MinHeight));
                d(this.OneWayBind(ViewModel, vm => vm.Settings.MinWidth, v => v.MinWidth));
                d(this.OneWayBind(ViewModel, vm => vm.Settings.InitialHeight, v => v.Height));
                d(this.OneWayBind(ViewModel, vm => vm.Settings.InitialWidth, v => v.Width));
                // NoResize and CanMinimize hide the maximize/restore button; CanResize,
                // CanResizeWithGrip and any other value show it.
                d(this.WhenAnyValue(x => x.ViewModel.Settings.ResizeMode).Do(mode => {
                    switch (mode)
                    {
                        case ResizeMode.NoResize:
                            ShowMaxRestoreButton = false;
                            break;
                        case ResizeMode.CanMinimize:
                            ShowMaxRestoreButton = false;
                            break;
                        case ResizeMode.CanResize:
                            ShowMaxRestoreButton = true;
                            break;
                        case ResizeMode.CanResizeWithGrip:
                            ShowMaxRestoreButton = true;
                            break;
                        default:
                            ShowMaxRestoreButton = true;
                            break;
                    }
                }).Subscribe());
                // The close button follows Settings only when a close signal was given; without
                // one it is forced visible, so the window still has a way to be closed.
                d(this.WhenAnyValue(x => x.ViewModel.Settings.ShowCloseButton).Select(x => closeSignal != null ? x : true).BindTo(this, x => x.ShowCloseButton));
                d(this.Events().Closing.Subscribe(evt =>
                {
                    // With the Hide behavior, cancelling the close and hiding keeps the window and
                    // its view model alive, so the same instance can be shown again.
                    if (ViewModel?.Settings?.CloseBehavior == WindowedDialogCloseBehavior.Hide)
                    {
                        evt.Cancel = true;
                        Visibility = Visibility.Hidden;
                    }
                }));
                // Maps the bool setting to Visible or Collapsed, so a hidden pin button also frees
                // its space in the title bar.
                d(this.OneWayBind(ViewModel, vm => vm.Settings.ShowAlwaysOnTopButton, v => v.PinButton.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));

                // Setting Topmost and then clearing it brings the window to the front on
                // activation without leaving it pinned above other windows.
                Topmost = true;
                Topmost = false;
            });
        }
    }
}
