// Stand-in for ReactiveUI.WPF's platform registrations (not served by the registry). ReactiveUI
// 20.1.1 loads the assembly ReactiveUI.Wpf and calls ReactiveUI.Wpf.Registrations when it starts;
// this hands it what WPF views need: change notices of dependency properties (bindings on views)
// and a main-thread scheduler on the WPF dispatcher. View activation (WhenActivated) comes from
// ZenmeTix.Wpf's ActivationForViewFetcher, which ZenmeTixApp registers.
using System;
using System.ComponentModel;
using System.IO;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Splat;

namespace ReactiveUI.Wpf
{
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            // The library's Register lets a missing WPF assembly or type fail. This stub swallows
            // FileNotFoundException and TypeLoadException instead, so it registers nothing on such
            // hosts.
            try {
                RegisterWpf(registerFunction);
            } catch (Exception e) when (e is FileNotFoundException || e is TypeLoadException) {
                // A plain .NET host without the WPF runtime (the tests): nothing to register.
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RegisterWpf(Action<Func<object>, Type> registerFunction)
        {
            // This is the only service registered here. The library's WPF registrations also add
            // the view-activation fetcher, type converters, the auto data-template hook and
            // platform operations, and they set the task-pool scheduler too.
            registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
            if (!ModeDetector.InUnitTestRunner()) {
                RxApp.MainThreadScheduler = new DispatcherMainThreadScheduler(Dispatcher.CurrentDispatcher);
            }
        }
    }

    /// <summary>Reports changes of a dependency property (the static field NAME + "Property").</summary>
    sealed class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
        {
            if (beforeChanged || !typeof(DependencyObject).IsAssignableFrom(type)) {
                return 0;
            }
            return FindProperty(type, propertyName) != null ? 4 : 0;
        }

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, Expression expression, string propertyName,
                                                                                     bool beforeChanged = false, bool suppressWarnings = false)
        {
            var target = (DependencyObject)sender;
            var property = FindProperty(sender.GetType(), propertyName);
            var descriptor = DependencyPropertyDescriptor.FromProperty(property, sender.GetType());
            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler handler = (s, e) => observer.OnNext(new ObservedChange<object, object>(sender, expression, target.GetValue(property)));
                descriptor.AddValueChanged(target, handler);
                return Disposable.Create(() => descriptor.RemoveValueChanged(target, handler));
            });
        }

        static DependencyProperty FindProperty(Type type, string propertyName)
        {
            for (var t = type; t != null; t = t.BaseType) {
                var field = t.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field?.GetValue(null) is DependencyProperty property) {
                    return property;
                }
            }
            return null;
        }
    }

    /// <summary>Runs work on the WPF application's dispatcher.</summary>
    sealed class DispatcherMainThreadScheduler : LocalScheduler
    {
        readonly Dispatcher _fallback;

        public DispatcherMainThreadScheduler(Dispatcher fallback) => _fallback = fallback;

        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var dispatcher = Application.Current?.Dispatcher ?? _fallback;
            var result = new SingleAssignmentDisposable();
            var cancel = new BooleanDisposable();

            void Run()
            {
                if (!cancel.IsDisposed) {
                    result.Disposable = action(this, state);
                }
            }

            if (dueTime <= TimeSpan.Zero) {
                dispatcher.BeginInvoke(Run);
                return new CompositeDisposable(cancel, result);
            }

            var timer = new DispatcherTimer(dueTime, DispatcherPriority.Normal, (s, e) =>
            {
                ((DispatcherTimer)s).Stop();
                Run();
            }, dispatcher);
            timer.Start();
            return new CompositeDisposable(cancel, result, Disposable.Create(() => dispatcher.BeginInvoke(timer.Stop)));
        }
    }
}
