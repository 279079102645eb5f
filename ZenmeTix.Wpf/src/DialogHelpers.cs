/*
 * Extension methods open dialogs in two forms: in-window modal dialogs on a MaterialDesign
 * DialogHost, and separate owned WPF windows built from WindowedDialog. The in-window methods
 * first close every open DialogHost in the element's window, then return a cold observable that
 * shows the dialog when subscribed and yields its single result. The host that shows it is picked
 * by getDialogIdentifier, either from an explicit identifier or by a search strategy over the
 * window's visible hosts. Close signals are given as expressions over a view model, resolved by
 * closeSignalOrDefault and merged into one stream handed to the dialog. WindowedDialogSettings
 * carries the size, resize and button options for the separate windows.
 */
using ZenmeTix.Annotations;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Wpf.Dialogs;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using Reflection = ZenmeTix.Helpers.Reflection;

namespace ZenmeTix.Wpf
{
    public static class DialogHelpers
    {
        /// <summary>Useful for getting an observable stream of values to be used with <see cref="Observable.TakeUntil"/>.</summary>
        public static IObservable<EventPattern<DialogClosingEventArgs>> DialogClosingObservable(this DialogHost dialogHost)
        {
            // Each subscriber gets its own handler, added to DialogClosing on subscription and
            // removed when the subscription is disposed, for example when TakeUntil ends it.
            return Observable.FromEventPattern<DialogClosingEventHandler, DialogClosingEventArgs>(
                h => dialogHost.DialogClosing += h,
                h => dialogHost.DialogClosing -= h);
        }

        /// <summary>Shows given window, activated, restoring it if it is minimized.</summary>
        public static void ShowOwnedWindow(this Window owner, Window window)
        {
            // Set before Show so the window is activated as it appears; the minimized check comes
            // after Show so a window the user had minimized is brought back to Normal.
            window.ShowActivated = true;
            window.Show();

            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Displays a simple input dialog with a single text box and given title and prompt. 
        /// The resulting observable gives the dialog's result as a string, then completes.
        /// </summary>
        public static IObservable<string> ShowSimpleInputDialog(
            this FrameworkElement element, string title, string prompt, object dialogIdentifier,
            string defaultInput = null, Func<string, IEnumerable<string>> validator = null)
        {
            // Runs at call time, not at subscription: every open dialog in the window is closed
            // before the returned observable is even subscribed.
            closeAllDialogHosts(element);
            var view = new SimpleInputDialog(title, prompt, defaultInput, validator);
            // FromAsync is cold, so nothing is shown until subscription and each subscription
            // shows a new dialog; the host is located from the element through DialogHostEx rather
            // than through getDialogIdentifier.
            var observable = Observable.FromAsync(x => DialogHostEx.ShowDialog(element, view));
            // The cast lets a null result through as null; FirstAsync ends the stream after the
            // one value.
            return observable.Select(x => (string)x).FirstAsync();
        }

        private static object getDialogIdentifier([Trusted] FrameworkElement element, object dialogIdentifier)
        {
            // Example: null searches with HighestLevel, DialogIdentifierSearchStrategy.LowestLevel
            // searches with that strategy, and any other object, such as a string, is returned
            // unchanged as the identifier.
            if (dialogIdentifier is null)
            {
                return searchForDialogIdentifier(element, DialogIdentifierSearchStrategy.HighestLevel);
            }
            else if (dialogIdentifier is DialogIdentifierSearchStrategy strategy)
            {
                return searchForDialogIdentifier(element, strategy);
            }

            return dialogIdentifier;
        }

        private static object searchForDialogIdentifier(FrameworkElement element, DialogIdentifierSearchStrategy strategy)
        {
            /* Using recursive dialogs leads to multiple nested DialogHosts. Unless the lowest level is asked for,
             * the first one found (the highest level) is used. A host in a collapsed view cannot show a dialog. */
            var hosts = Window.GetWindow(element).GetVisualChildren<DialogHost>().Where(x => x.IsVisible);
            // Both strategies give null when no visible host exists, and enum values outside the
            // two named ones fall back to the highest level; LowestLevel walks the whole sequence
            // to reach its last host.
            switch (strategy)
            {
                case DialogIdentifierSearchStrategy.HighestLevel:
                    return hosts.FirstOrDefault()?.Identifier;
                case DialogIdentifierSearchStrategy.LowestLevel:
                    return hosts.LastOrDefault()?.Identifier;
                default:
                    return hosts.FirstOrDefault()?.Identifier;
            }
        }

        private static void closeAllDialogHosts(FrameworkElement element)
        {
            var hosts = Window.GetWindow(element).GetVisualChildren<DialogHost>();
            // The close command runs with a null parameter, so each closed dialog's pending Show
            // completes with a null result, which DisplayAlert, for example, turns into -1.
            hosts.Where(x => x.IsOpen).ForEach(x => DialogHost.CloseDialogCommand.Execute(null, x));
            hosts.Where(x => x.IsOpen).ToList();
        }

        private static IObservable<object> closeSignalOrDefault<TViewModel, T>(
            TViewModel viewModel,
            Expression<Func<TViewModel, IObservable<T>>> closeSignalExpression)
        {
            // The expression is rewritten and broken into a property chain, which is read on
            // viewModel once, here at call time; a signal the view model swaps in later is not
            // picked up.
            var rewritten = Reflection.Rewrite(closeSignalExpression);
            if (Reflection.TryGetValueForPropertyChain<IObservable<T>>(out var closeSignal, viewModel, rewritten.GetExpressionChain()))
            {
                // Values are boxed to object so that callers can merge signals of different
                // element types into one stream.
                return closeSignal.Select(x => (object)x);
            }
            else
            {
                // Never neither emits nor completes, so an unresolved chain adds nothing to a
                // Merge and does not end it early.
                return Observable.Never((object)null);
            }
        }

        /// <summary>Displays an alert for the user with the given title caption, description, and buttons.</summary>
        /// <param name="buttonCaptions">The button's captions, in order.</param>
        /// <returns>
        /// An observable that gives the dialog's result as an integer, the ordinal of the button clicked by the user,
        /// or -1 if the dialog closed without a result.
        /// </returns>
        public static IObservable<int> DisplayAlert(this FrameworkElement element, string title, string description,
            object dialogIdentifierOrSearchStrategy, params string[] buttonCaptions)
        {
            closeAllDialogHosts(element);
            var view = new AlertDialog(title, description, buttonCaptions);
            // getDialogIdentifier runs inside the lambda, so the host search happens at
            // subscription, after closeAllDialogHosts has already run at call time.
            return Observable.FromAsync(x => DialogHost.Show(view, getDialogIdentifier(element, dialogIdentifierOrSearchStrategy)))
                .Select(x => x is null ? -1 : (int)x).FirstAsync();
        }

        public static IObservable<object> ShowModalDialog<TViewModel, T1, T2, T3>(
            this FrameworkElement element, TViewModel viewModel, object dialogIdentifierOrSearchStrategy,
            Expression<Func<TViewModel, IObservable<T1>>> closeSignalExpression1,
            Expression<Func<TViewModel, IObservable<T2>>> closeSignalExpression2,
            Expression<Func<TViewModel, IObservable<T3>>> closeSignalExpression3)
        {
            // A value from any of the three resolved signals appears on the merged stream; signals
            // whose chain could not be resolved contribute nothing.
            var closeSignal = Observable.Merge(
                closeSignalOrDefault(viewModel, closeSignalExpression1),
                closeSignalOrDefault(viewModel, closeSignalExpression2),
                closeSignalOrDefault(viewModel, closeSignalExpression3));

            return showModalDialogImpl(element, viewModel, closeSignal, dialogIdentifierOrSearchStrategy);
        }

        public static IObservable<object> ShowModalDialog<TViewModel, T1, T2>(
            this FrameworkElement element, TViewModel viewModel, object dialogIdentifierOrSearchStrategy,
            Expression<Func<TViewModel, IObservable<T1>>> closeSignalExpression1,
            Expression<Func<TViewModel, IObservable<T2>>> closeSignalExpression2)
        {
            var closeSignal = Observable.Merge(
                closeSignalOrDefault(viewModel, closeSignalExpression1),
                closeSignalOrDefault(viewModel, closeSignalExpression2));

            return showModalDialogImpl(element, viewModel, closeSignal, dialogIdentifierOrSearchStrategy);
        }

        public static IObservable<object> ShowModalDialog<TViewModel, T>(
            this FrameworkElement element, TViewModel viewModel, object dialogIdentifierOrSearchStrategy,
            Expression<Func<TViewModel, IObservable<T>>> closeSignalExpression)
        {
            // A single signal needs no Merge and is passed on as resolved.
            var closeSignal = closeSignalOrDefault(viewModel, closeSignalExpression);
            return showModalDialogImpl(element, viewModel, closeSignal, dialogIdentifierOrSearchStrategy);
        }

        public static IObservable<T> ShowViewInModal<TViewModel, T>(
            this FrameworkElement element, IViewFor<TViewModel> content, object dialogIdentifierOrSearchStrategy,
            Expression<Func<TViewModel, IObservable<T>>> closeSignalExpression1,
            Expression<Func<TViewModel, IObservable<T>>> closeSignalExpression2) where TViewModel : class
        {
            // The close signals are read from content.ViewModel as it stands at this call, so the
            // view must already carry its view model.
            closeAllDialogHosts(element);
            var closeSignal = Observable.Merge(
                closeSignalOrDefault(content.ViewModel, closeSignalExpression1),
                closeSignalOrDefault(content.ViewModel, closeSignalExpression2));

            // The ModalDialog gets no view model; the given view goes in as its Content instead.
            var modal = new ModalDialog(null, closeSignal)
            {
                Content = content,
            };

            // FirstOrDefaultAsync takes the one result of the awaited Show; the host search again
            // runs only at subscription.
            var observable = Observable.FromAsync(x => DialogHost.Show(modal, getDialogIdentifier(element, dialogIdentifierOrSearchStrategy))).FirstOrDefaultAsync();
            // The cast unboxes the result: a null result stays null for a reference type T but
            // throws for a value type T.
            return observable.Select(x => (T)x);
        }

        private static IObservable<object> showModalDialogImpl<TViewModel>(FrameworkElement element, TViewModel viewModel,
            IObservable<object> closeSignal, object dialogIdentifierOrSearchStrategy)
        {
            // Shared tail of the ShowModalDialog overloads: open dialogs close now, and the new
            // one is shown when the returned observable is subscribed.
            closeAllDialogHosts(element);
            var view = new ModalDialog(viewModel, closeSignal);
            var observable = Observable.FromAsync(x => DialogHost.Show(view, getDialogIdentifier(element, dialogIdentifierOrSearchStrategy)));
            // FirstAsync yields the object result of Show, which may be null, and then completes.
            return observable.FirstAsync();
        }

        /// <summary>
        /// Values of this enum are passed in the object-typed identifier parameters;
        /// getDialogIdentifier tells them apart from a real host identifier by their type.
        /// </summary>
        public enum DialogIdentifierSearchStrategy
        {
            /// <summary>The top-most DialogHost in the window tree is used to display dialogs.</summary>
            HighestLevel,

            /// <summary>The lowest-level DialogHost in the window tree is used to display dialogs.</summary>
            LowestLevel,
        }

        /// <summary>
        /// Unlike the modal helpers, the windowed ones leave open DialogHosts alone and return
        /// nothing; once shown, the window stands on its own.
        /// </summary>
        public static void ShowWindowedDialog<TViewModel, T1, T2, T3>(
            this FrameworkElement element, TViewModel viewModel, string title,
            Expression<Func<TViewModel, IObservable<T1>>> closeSignalExpression1,
            Expression<Func<TViewModel, IObservable<T2>>> closeSignalExpression2,
            Expression<Func<TViewModel, IObservable<T3>>> closeSignalExpression3,
            WindowedDialogSettings settings = null)
        {
            var closeSignal = Observable.Merge(
                closeSignalOrDefault(viewModel, closeSignalExpression1),
                closeSignalOrDefault(viewModel, closeSignalExpression2),
                closeSignalOrDefault(viewModel, closeSignalExpression3));

            showWindowedDialogImpl(element, viewModel, title, closeSignal, settings);
        }

        public static void ShowWindowedDialog<TViewModel, T1, T2>(
            this FrameworkElement element, TViewModel viewModel, string title,
            Expression<Func<TViewModel, IObservable<T1>>> closeSignalExpression1,
            Expression<Func<TViewModel, IObservable<T2>>> closeSignalExpression2,
            WindowedDialogSettings settings = null)
        {
            var closeSignal = Observable.Merge(
                closeSignalOrDefault(viewModel, closeSignalExpression1),
                closeSignalOrDefault(viewModel, closeSignalExpression2));

            showWindowedDialogImpl(element, viewModel, title, closeSignal, settings: settings);
        }

        public static void ShowWindowedDialog<TViewModel, T>(
            this FrameworkElement element, TViewModel viewModel, string title,
            Expression<Func<TViewModel, IObservable<T>>> closeSignalExpression,
            WindowedDialogSettings settings = null)
        {
            var closeSignal = closeSignalOrDefault(viewModel, closeSignalExpression);
            showWindowedDialogImpl(element, viewModel, title, closeSignal, settings: settings);
        }

        public static void ShowWindowedDialog<TViewModel>(this FrameworkElement element, TViewModel viewModel, string title, WindowedDialogSettings settings = null)
        {
            // Object fills the unused type parameter; the null close signal means the window is
            // given none.
            showWindowedDialogImpl<TViewModel, object>(element, viewModel, title, null, settings: settings);
        }

        public static void ShowViewInNewWindow(this FrameworkElement element, object content, string title, WindowedDialogSettings settings = null)
        {
            var owner = Window.GetWindow(element);
            // WindowedDialog's constructor has to create ViewModel, because the nested initializer
            // sets Settings on the existing object instead of assigning a new one; here settings
            // are applied before the window is shown.
            var window = new WindowedDialog(null, title, null)
            {
                ViewHost = { DefaultContent = content },
                ViewModel =
                {
                    Settings = settings,
                },
            };

            owner.ShowOwnedWindow(window);
        }

        public static void ShowViewInNewWindow(this FrameworkElement element, object content, IObservable<string> titleObservable, WindowedDialogSettings settings = null)
        {
            var owner = Window.GetWindow(element);
            // Same as the overload above, except that the title comes from titleObservable instead
            // of a fixed string.
            var window = new WindowedDialog(null, titleObservable, null)
            {
                ViewHost = { DefaultContent = content },
                ViewModel =
                {
                    Settings = settings,
                }
            };

            owner.ShowOwnedWindow(window);
        }

        private static void showWindowedDialogImpl<TViewModel, TDontCare>(
            FrameworkElement element, TViewModel viewModel, string title,
            IObservable<TDontCare> closeSignal, WindowedDialogSettings settings = null)
        {
            var owner = Window.GetWindow(element);
            // Each close signal value is mapped to Unit, since only the fact that it fired is
            // passed on; a null signal stays null.
            var window = new WindowedDialog(viewModel, title, closeSignal is null ? null : closeSignal.Select(x => Unit.Default));

            owner.ShowOwnedWindow(window);
            // Settings are assigned only after ShowOwnedWindow returns, whereas
            // ShowViewInNewWindow sets them before showing; a null settings argument is assigned
            // as null.
            window.ViewModel.Settings = settings;
        }

        /// <summary>Displays a help window for the app, with the given content.</summary>
        public static void ShowHelpWindow(this FrameworkElement element, object content, string title)
        {
            var owner = Window.GetWindow(element);
            // No settings are assigned, so the window keeps whatever WindowedDialog sets up
            // itself.
            var window = new WindowedDialog(null, title, null)
            {
                ViewHost =
                {
                    DefaultContent = content,
                },
            };

            owner.ShowOwnedWindow(window);
        }
    }

    public class WindowedDialogSettings : ReactiveObject
    {
        public WindowedDialogSettings()
        {
            // Defaults: no user resizing, initial 500 by 500, sized to content, a close button but
            // no always-on-top button, and Close as the close behavior; minimums of 0 put no lower
            // bound on size.
            ResizeMode = ResizeMode.NoResize;
            InitialHeight = 500;
            MinHeight = 0;
            InitialWidth = 500;
            MinWidth = 0;
            ShowCloseButton = true;
            ShowAlwaysOnTopButton = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            CloseBehavior = WindowedDialogCloseBehavior.Close;
        }

        /// <summary>
        /// Backing fields are written only through RaiseAndSetIfChanged, which raises a change
        /// notification only when the value actually differs; assigning a field directly would skip
        /// that notification.
        /// </summary>
        private bool _ShowCloseButton;
        public bool ShowCloseButton
        {
            get => _ShowCloseButton;
            set => this.RaiseAndSetIfChanged(ref _ShowCloseButton, value);
        }

        private bool _ShowAlwaysOnTopButton;
        public bool ShowAlwaysOnTopButton
        {
            get => _ShowAlwaysOnTopButton;
            set => this.RaiseAndSetIfChanged(ref _ShowAlwaysOnTopButton, value);
        }

        private SizeToContent _SizeToContent;
        public SizeToContent SizeToContent
        {
            get => _SizeToContent;
            set => this.RaiseAndSetIfChanged(ref _SizeToContent, value);
        }

        private double _InitialHeight;
        public double InitialHeight
        {
            get => _InitialHeight;
            set => this.RaiseAndSetIfChanged(ref _InitialHeight, value);
        }

        private double _MinHeight;
        public double MinHeight
        {
            get => _MinHeight;
            set => this.RaiseAndSetIfChanged(ref _MinHeight, value);
        }

        private double _InitialWidth;
        public double InitialWidth
        {
            get => _InitialWidth;
            set => this.RaiseAndSetIfChanged(ref _InitialWidth, value);
        }

        private double _MinWidth;
        public double MinWidth
        {
            get => _MinWidth;
            set => this.RaiseAndSetIfChanged(ref _MinWidth, value);
        }

        private ResizeMode _ResizeMode;
        public ResizeMode ResizeMode
        {
            get => _ResizeMode;
            set => this.RaiseAndSetIfChanged(ref _ResizeMode, value);
        }

        private WindowedDialogCloseBehavior _CloseBehavior;
        public WindowedDialogCloseBehavior CloseBehavior
        {
            get => _CloseBehavior;
            set => this.RaiseAndSetIfChanged(ref _CloseBehavior, value);
        }
    }
}
