/*
 * Holds the running application as static state and sets it up. Initialize stores the app and
 * initializes it, adds a correlation step to the simulator's pre-run actions, and builds the
 * shared observable that tells when edits to probabilistic inputs should be blocked. A licensing
 * failure during this shows a message box and is thrown again. In the designer, Current and
 * CurrentMonteCarlo return the design-time app instead. Dispose releases the observable's
 * keep-alive subscription and the app, and Shutdown does the same before ending the process.
 */
using System;
using System.Reactive.Linq;
using System.Windows;

using ZenmeTix.Annotations;
using ZenmeTix.Extensions;
using ZenmeTix.Licensing;
using ZenmeTix.MonteCarlo;

using Microsoft.Win32;

using ReactiveUI;

using Splat;

namespace ZenmeTix.Wpf
{
    public static class ZenmeTixApp
    {
        private static IApp _app;
        private static IDisposable _updatePreventerKeepAlive;

        [CanBeNull]
        public static TApp GetCurrent<TApp>() where TApp : class, IApp
        {
            // Returns null when no app is set or the app is not a TApp.
            return _app as TApp;
        }

        public static IApp Current
        {
            get
            {
                if(!IsInDesignMode)
                {
                    return _app;
                }

                return DesignTime.App;
            }
        }

        public static IMonteCarloApp CurrentMonteCarlo
        {
            get
            {
                if(!IsInDesignMode)
                {
                    // Null when the app does not implement IMonteCarloApp.
                    return _app as IMonteCarloApp;
                }

                return DesignTime.App;
            }
        }

        public static void Initialize<TApp>(TApp app) where TApp : IApp
        {
            _app = app;

            try
            {
                Current.Initialize();

                if(CurrentMonteCarlo.Simulator != null)
                {
                    // Before each run, the options from the correlation service's provider are
                    // copied into the options of every correlation; when no provider is set,
                    // nothing is copied.
                    CurrentMonteCarlo.Simulator.PreRunActions.Add(_ =>
                    {
                        foreach(var correlation in CurrentMonteCarlo.Simulator.VariablesAndCorrelations.Correlations)
                        {
                            CorrelationService.Current.OptionsProvider?.Invoke().CopyTo(correlation.Options);
                        }
                    });
                }

                // Emits true while a simulation is in any state other than Initialized, Completed or
                // EndSimulation. It starts with false, skips repeats, is delivered on the UI thread,
                // and replays the latest value to new subscribers.
                ShouldBlockProbabilisticInputUpdates = CurrentMonteCarlo.Simulator?.Engine.StateChanged
                                                                        .Select(x => x.Event != SimulationEvents.Initialized
                                                                                     && x.Event != SimulationEvents.Completed
                                                                                     && x.Event != SimulationEvents.EndSimulation)
                                                                        .StartWith(false)
                                                                        .DistinctUntilChanged()
                                                                        .ObserveOn(RxApp.MainThreadScheduler)
                                                                        .Replay(1)
                                                                        .RefCount();

                // This subscription keeps the reference-counted stream connected from startup, so
                // state changes are tracked and replayed even while no other observer is
                // subscribed. It stays null when there is no simulator.
                _updatePreventerKeepAlive = ShouldBlockProbabilisticInputUpdates?.Subscribe();
            }
            catch(Exception ex)
            {
                // License exceptions go to handleLicenseExceptions, which shows a message and
                // throws them again; any other exception is rethrown here directly.
                if(ex is ILicenseException)
                {
                    handleLicenseExceptions(ex);
                }
                else
                {
                    throw;
                }
            }
        }

        public static void Shutdown()
        {
            Dispose();
            // Exit code 0 ends the process right after the app is disposed.
            Environment.Exit(0);
        }

        public static void Dispose()
        {
            _updatePreventerKeepAlive.SafeDispose();
            ((IDisposable)Current).Dispose();
        }

        public static bool IsInDesignMode
        {
            get { return AppHelpers.IsInDesignMode(); }
        }

        public static IObservable<bool> ShouldBlockProbabilisticInputUpdates { get; set; }

        public static Random Random
        {
            // Each read makes a new generator with the same fixed seed, so every read yields the
            // same sequence; keep one instance to get a continuing stream.
            get { return new Random(567794); }
        }

        public static void FinishInitialization()
        {
            Locator.CurrentMutable.InitializeReactiveUI();
            // Running after the ReactiveUI setup means no property binding hook registered up to
            // this point stays active.
            Locator.CurrentMutable.UnregisterAll<IPropertyBindingHook>();
            // Errors that reach ReactiveUI's default handler are sent to this handler.
            RxApp.DefaultExceptionHandler = new ObservableExceptionHandler();
            Registrations.RegisterSharedTypes();
        }

        public static string GetLoadFilePath()
        {
            var dialog = new OpenFileDialog
            {
                DefaultExt = "." + Current.SaveFileExtension,
                Filter = Current.Name + " save files|*." + Current.SaveFileExtension,
                FileName = ""
            };

            // A cancelled dialog or a blank name gives an empty string rather than null.
            if(dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.FileName))
            {
                return dialog.FileName;
            }

            return string.Empty;
        }

        private static void handleLicenseExceptions(Exception e)
        {
            string errorMessage, eventMessage;
            LicenseHelpers.HandleExceptions(Current.Name, e, out errorMessage, out eventMessage);

            // Only the three license exception types produce a message; HandleExceptions throws
            // any other type itself before execution gets here.
            if(!string.IsNullOrEmpty(errorMessage))
            {
                errorMessage += "\r\n\r\nThe application will now terminate, and upon re-opening will show a notification as if a crash occurred.";
                MessageBox.Show(errorMessage);
            }

            // The exception always goes on after the message, so the caller of Initialize still
            // sees the failure.
            throw e;
        }

        public static UiConfig UiConfig = new UiConfig();
    }
}
