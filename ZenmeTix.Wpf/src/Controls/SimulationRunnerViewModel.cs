/*
 * Drives a Monte Carlo simulation engine from the UI. The constructor resolves the simulator,
 * portfolio config, distribution map and sampler, falling back to the app-wide current Monte Carlo
 * instance. It then turns the engine's StateChanged stream into read-only properties for running
 * state, trial counts and progress. Validation runs on the task pool and checks enabled, active
 * distributions plus, when correlations are on, enabled correlations; the run commands start the
 * engine only when nothing failed. Reset and pause only schedule a request on the engine, and
 * every subscription is collected in one CompositeDisposable that Dispose tears down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;
using System.Reactive.Disposables;
using System.Reactive;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;

namespace ZenmeTix.Wpf.Controls
{
    public class SimulationRunnerViewModel : ReactiveObject, IDisposable
    {
        [ExhaustiveValidation]
        public IDistributionMap DistributionMap { get; }
        [ExhaustiveValidation]
        public IMonteCarloPortfolioConfig Config { get; }
        [ExhaustiveValidation]
        public IVariableSamplerAndUpdater VariableSamplerAndUpdater { get; }

        /// <summary>
        /// Extra filter applied after IsEnabled and IsActive in validateDistributions; the
        /// constructor sets it to accept every mapping.
        /// </summary>
        public Func<IDistributionMapping, bool> ShouldSamplePredicate { get; set;}

        /// <summary>
        /// Reads and writes the config's SimulationTrials, reading 0 when Config is null; the
        /// setter notifies only on a real change, and a constructor subscription pushes each value
        /// to Simulator.Engine.Trials.
        /// </summary>
        public int Trials
        {
            get => Config?.SimulationTrials ?? 0;
            set => this.RaiseAndSetIfChanged(Config, x => x.SimulationTrials, value);
        }

        /// <summary>
        /// Reads the app-wide current Monte Carlo config, not the injected Config; a missing config
        /// or CorrelationOptions reads as true, while the setter dereferences both directly.
        /// </summary>
        public bool CorrelationsAreEnabled
        {
            get => ZenmeTixApp.CurrentMonteCarlo.Config?.CorrelationOptions?.CorrelationsAreEnabled ?? true;
            set => this.RaiseAndSetIfChanged(ZenmeTixApp.CurrentMonteCarlo.Config.CorrelationOptions, x => x.CorrelationsAreEnabled, value);
        }

        /// <summary>
        /// Latest list of failed items from any of the three validate commands; null until one of
        /// them first completes.
        /// </summary>
        private readonly ObservableAsPropertyHelper<IEnumerable<ValidationWrapper>> _InvalidDistributions;

        public ISimulator Simulator { get; }

        public IEnumerable<ValidationWrapper> InvalidDistributions => _InvalidDistributions.Value;

        /// <summary>
        /// Engine calculation errors; reset to null each time IsChurning turns true, so starting a
        /// new run clears the previous error.
        /// </summary>
        private readonly ObservableAsPropertyHelper<SimulationException> _CalculationException;
        public SimulationException CalculationException => _CalculationException.Value;

        private readonly ObservableAsPropertyHelper<Exception> _OtherSimulatorException;
        public Exception OtherSimulatorException => _OtherSimulatorException.Value;

        private readonly ObservableAsPropertyHelper<bool> _IsChurning;
        public bool IsChurning => _IsChurning.Value;

        private readonly ObservableAsPropertyHelper<bool> _AllowChanges;
        public bool AllowChanges => _AllowChanges.Value;

        private readonly ObservableAsPropertyHelper<int> _CurrentTrialNumber;
        public int CurrentTrialNumber => _CurrentTrialNumber.Value;
        private readonly ObservableAsPropertyHelper<int> _CompletedTrials;
        public int CompletedTrials => _CompletedTrials.Value;
        private readonly ObservableAsPropertyHelper<int> _Progress;
        public int Progress => _Progress.Value;

        /// <summary>
        /// All three commands emit the list of failed items; Validate only reports, while the other
        /// two also start the engine when that list is empty.
        /// </summary>
        public ReactiveCommand<Unit, IEnumerable<ValidationWrapper>> Validate { get; }
        public ReactiveCommand<Unit, IEnumerable<ValidationWrapper>> ValidateThenRun { get; }
        public ReactiveCommand<Unit, IEnumerable<ValidationWrapper>> ValidateThenSingleStep { get; }

        /// <summary>
        /// Defer makes validation run on each subscription rather than when the observable is
        /// built, and SubscribeOn moves that work off the UI thread onto the task pool.
        /// </summary>
        private IObservable<IEnumerable<ValidationWrapper>> validateAsync() =>
            Observable.Defer(() => Observable.Return(validateDistributions()))
            .SubscribeOn(RxApp.TaskpoolScheduler);
        private IObservable<IEnumerable<ValidationWrapper>> validateThenRunAsync() =>
            Observable.Defer(() => Observable.Return(validateThenRun(false)))
            .SubscribeOn(RxApp.TaskpoolScheduler);
        private IObservable<IEnumerable<ValidationWrapper>> validateThenSingleStepAsync() =>
            Observable.Defer(() => Observable.Return(validateThenRun(true)))
            .SubscribeOn(RxApp.TaskpoolScheduler);

        /// <summary>
        /// Pairs a failed ValidationResult with the distribution mapping or the correlation it came
        /// from; whichever of Mapping and Correlation was not given stays null.
        /// </summary>
        public sealed class ValidationWrapper
        {
            public ValidationWrapper(IDistributionMapping mapping, ValidationResult validationResult)
                : this(validationResult)
            {
                Mapping                     = mapping;
            }
            public ValidationWrapper(ICorrelation correlation, ValidationResult validationResult)
                : this(validationResult)
            {
                Correlation                 = correlation;
            }
            private ValidationWrapper(ValidationResult validationResult)
            {
                ValidationResult            = validationResult;
            }

            public IDistributionMapping Mapping { get; }
            public ICorrelation Correlation { get; }
            public ValidationResult ValidationResult { get; }
        }

        /// <summary>
        /// Runs validation synchronously first; when it finds nothing, shouldPause true calls
        /// RunAndPause(1) and false calls Run. The list is returned either way, so a non-empty
        /// result means the engine was not started.
        /// </summary>
        public IEnumerable<ValidationWrapper> validateThenRun(bool shouldPause) 
        {
            var retVal                      = validateDistributions();
            if (retVal.Count() == 0)
            {
                if (shouldPause)
                    Simulator.Engine.RunAndPause(1);
                else
                    Simulator.Engine.Run();
            }

            return retVal;
        }

        /// <summary>
        /// Mapping failures are added first, then correlation failures, so the list keeps that
        /// order.
        /// </summary>
        private IEnumerable<ValidationWrapper> validateDistributions()
        {
            var retVal                      = new List<ValidationWrapper>();

            foreach (var item in DistributionMap.Where(x => x.IsEnabled && x.IsActive && ShouldSamplePredicate(x)))
            {
                var validation                  = item.Parameters.Validate();
                if (!validation.Success) retVal.Add(new ValidationWrapper(item, validation));
            }

            // Uses the app-wide config, like CorrelationsAreEnabled; a null config or options
            // skips the correlation checks entirely.
            if (ZenmeTixApp.CurrentMonteCarlo.Config?.CorrelationOptions?.CorrelationsAreEnabled == true) //if correlations are enabled.
            {
                foreach (var item in VariableSamplerAndUpdater.Correlations)
                {
                    if (item.IsEnabled && !item.IsInternallyConsistent)
                        retVal.Add(new ValidationWrapper(item, new ValidationResult(false, "Inconsistent correlation matrix")));
                }
            }

            return retVal;
        }

        public ReactiveCommand<Unit, Unit> ScheduleReset { get; } 
        public ReactiveCommand<Unit, Unit> SchedulePause { get; }
        public ReactiveCommand<Unit, Unit> SaveTrialData { get; }

        public ReactiveCommand<Unit, Unit> CopyError { get; }

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Each null argument falls back to the current Monte Carlo instance; simulator, config and
        /// map throw ArgumentNullException when neither source supplies them, but the sampler may
        /// remain null.
        /// </summary>
        public SimulationRunnerViewModel(ISimulator simulator               = null,
                                        IDistributionMap map                = null,
                                        IMonteCarloPortfolioConfig config   = null,
                                        IVariableSamplerAndUpdater variableSamplerAndUpdater = null)
        {
            // Set before any command exists, so validateDistributions never sees an unset
            // predicate from construction alone.
            ShouldSamplePredicate           = x => true;

            Simulator                       = simulator ?? ZenmeTixApp.CurrentMonteCarlo.Simulator ?? throw new ArgumentNullException(nameof(simulator), "Need a simulator");
            Config                          = config ?? ZenmeTixApp.CurrentMonteCarlo.Portfolios.Active.Config as IMonteCarloPortfolioConfig ?? throw new ArgumentNullException(nameof(config), "Need a config");
            DistributionMap                 = map ?? (ZenmeTixApp.CurrentMonteCarlo.Portfolios.Active as IMonteCarloPortfolio)?.Distributions ?? throw new ArgumentNullException(nameof(map), "Need a Distribution Map");
            VariableSamplerAndUpdater       = variableSamplerAndUpdater ?? ZenmeTixApp.CurrentMonteCarlo?.Simulator?.VariablesAndCorrelations;

            // DistinctUntilChanged drops repeated identical states, ObserveOn moves updates to the
            // UI thread where the bound properties change, and Publish plus RefCount shares one
            // engine subscription among all properties and command conditions derived below.
            var stateChanged                = Simulator.Engine.StateChanged
                                                .DistinctUntilChanged()
                                                .ObserveOn(RxApp.MainThreadScheduler)
                                                .Publish()
                                                .RefCount();

            //====================================================================================================
            // Local observable from the onChanged of the driver (from the renderer).
            //====================================================================================================
            _IsChurning                     = stateChanged.Select(x => x.IsRunning && x.Event != SimulationEvents.Completed)
                                                .DistinctUntilChanged()
                                                .ToProperty(this, x => x.IsChurning, initialValue: false).DisposeWith(disposables);

            // AllowChanges is true only after an Initialized event (a reset); any other engine
            // event turns it false until the next reset.
            _AllowChanges                   = stateChanged.Select(x => x.Event == SimulationEvents.Initialized)
                                                .ToProperty(this, x => x.AllowChanges, initialValue: true).DisposeWith(disposables);

            // Follows every trial value the engine reports, unlike CompletedTrials which filters
            // by event.
            _CurrentTrialNumber             = stateChanged.Select(x => x.Trial)
                                                .DistinctUntilChanged()
                                                .ToProperty(this, x => x.CurrentTrialNumber, initialValue: 0).DisposeWith(disposables);

            // CompletedTrials only moves on a completed trial or a reset (Initialized), so other
            // events cannot reset the count shown.
            _CompletedTrials                = stateChanged.Where(x => x.Event == SimulationEvents.EndTrial || x.Event == SimulationEvents.Initialized)
                                                .Select(x => x.CompletedTrials)
                                                .ToProperty(this, x => x.CompletedTrials, initialValue: 0).DisposeWith(disposables);

            // Floor of the completed percentage: 250 of 1000 gives 25, 999 of 1000 gives 99.9 and
            // floors to 99; zero or negative Trials gives 0 to avoid dividing by zero.
            _Progress                       = this.WhenAnyValue(x => x.Trials, x => x.CompletedTrials, (trials, completedTrials) => new { trials, completedTrials })
                                                .Select(x => x.trials > 0 ? (int)Math.Floor((x.completedTrials * 1.0) / (x.trials * 1.0) * 100) : 0)
                                                .ToProperty(this, x => x.Progress, initialValue: 0).DisposeWith(disposables);
            

            //======================================================================================================
            // Start Controls
            //======================================================================================================
            Validate                        = ReactiveCommand.CreateFromObservable(() => validateAsync());

            // Run and single step need at least one trial and an engine that last reported a
            // reset (Initialized) or a completed run; both stay disabled until the engine emits
            // such a state.
            var enabled                     = this.WhenAnyValue(x => x.Trials, enoughTrials => enoughTrials > 0)
                                                .CombineLatest(stateChanged.Select(x => x.Event == SimulationEvents.Initialized || x.Event == SimulationEvents.Completed), (enoughTrials, isInitialized) => enoughTrials && isInitialized)
                                                .StartWith(false);

            // Both commands share the same enabled condition, so they become available and
            // unavailable together.
            ValidateThenRun                 = ReactiveCommand.CreateFromObservable(() => validateThenRunAsync(), enabled);
            ValidateThenSingleStep          = ReactiveCommand.CreateFromObservable(() => validateThenSingleStepAsync(), enabled);
            //======================================================================================================
            // End Start Controls
            //======================================================================================================

            _InvalidDistributions = Observable.Merge(Validate, ValidateThenRun, ValidateThenSingleStep)
                                                                    .ToProperty(this, x => x.InvalidDistributions, initialValue: null).DisposeWith(disposables);

            // Merges engine exceptions, moved to the UI thread, with a null emitted whenever
            // IsChurning becomes true; the property thus holds the last engine error until a run
            // starts again.
            _CalculationException = Observable.Merge(Simulator.Engine.ThrownExceptions.ObserveOn(RxApp.MainThreadScheduler),
                                                    this.WhenAnyValue(x => x.IsChurning)
                                                        .Where(x => x == true)
                                                        .Select(x => (SimulationException)null))
                                                    .Do(x => { })
                                                    .ToProperty(this, x => x.CalculationException).DisposeWith(disposables);

            // Reset is offered only after the engine reports Paused or Completed, and starts
            // disabled until such an event arrives.
            var resetEnabled                = stateChanged.Select(x => x.Event == SimulationEvents.Paused || x.Event == SimulationEvents.Completed)
                                                          .DistinctUntilChanged()
                                                          .StartWith(false);

            // The command body is empty; the subscription below performs the actual ScheduleReset
            // on the engine after each execution.
            ScheduleReset                   = ReactiveCommand.Create(() => { }, resetEnabled);

            ScheduleReset.Do(x => { })
                         .Subscribe(_ => Simulator.Engine.ScheduleReset())
                         .DisposeWith(disposables);

            // Same condition as IsChurning: pause is possible only while the engine runs and has
            // not completed.
            var pauseEnabled                = stateChanged.Select(x => x.IsRunning && x.Event != SimulationEvents.Completed)
                                                .DistinctUntilChanged()
                                                .StartWith(false);

            // Like ScheduleReset, the work is done in the subscription below rather than in the
            // command body.
            SchedulePause                   = ReactiveCommand.Create(() => { }, pauseEnabled);

            SchedulePause.Do(x => { })
                         .Do(_ => Simulator.Engine.SchedulePause())
                         .Subscribe()
                         .DisposeWith(disposables);

            // Collects ThrownExceptions of the three validate commands and the reset and pause
            // commands, so an exception in task-pool validation or scheduling lands in this
            // property instead of escaping.
            _OtherSimulatorException        = Observable.Merge(Validate.ThrownExceptions,
                                                ValidateThenRun.ThrownExceptions,
                                                ValidateThenSingleStep.ThrownExceptions,
                                                ScheduleReset.ThrownExceptions,
                                                SchedulePause.ThrownExceptions
                                            )
                                            .Do(x => { })
                                            .ToProperty(this, x => x.OtherSimulatorException).DisposeWith(disposables);

            // WhenAnyValue emits the current value on subscription, so the engine receives the
            // configured trial count at construction and again on every later change.
            this.WhenAnyValue(x => x.Trials)
                .Subscribe(trials => Simulator.Engine.Trials = trials)
                .DisposeWith(disposables);

            CopyError                       = ReactiveCommand.Create(() => { });
        }

        private bool wasAlreadyDisposed = false;
        /// <summary>
        /// The flag makes repeated calls do nothing; with disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!wasAlreadyDisposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }

                wasAlreadyDisposed          = true;
            }
        }

        #region Dispose
        /// <summary>
        /// Releases every property helper and command subscription collected in disposables, after
        /// which bound properties stop updating.
        /// </summary>
        public void Dispose()
        {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        }
        #endregion
    }
}
