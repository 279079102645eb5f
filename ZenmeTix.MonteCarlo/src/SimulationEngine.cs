using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
	/// Runs a simulation designed to execute
    /// <see cref="ISimulationEngine.Calculations"/> for each iteration during a 
    /// simulation.
	/// </summary>
	public class SimulationEngine : ISimulationEngine
    {
        /// <summary>
        /// Starts at the default state so a late subscriber to StateChanged receives the latest
        /// state at once instead of waiting for the next event.
        /// </summary>
        protected Lazy<ISubject<SimulationState>> _StateChanged = new Lazy<ISubject<SimulationState>>(() =>
        {
            return new BehaviorSubject<SimulationState>(SimulationState.Default);
        });

        /// <summary>
        /// Starts unlocked; only changes between locked and unlocked are pushed, not every Lock or
        /// Unlock call.
        /// </summary>
        private readonly Lazy<ISubject<bool>> _IsLockedChanged = new Lazy<ISubject<bool>>(() =>
        {
            return new BehaviorSubject<bool>(false);
        });
        /// <summary>
        /// A plain Subject, so only subscribers present when an error is raised will see it.
        /// </summary>
        protected Lazy<ISubject<SimulationException>> _ThrownExceptions = new Lazy<ISubject<SimulationException>>(() =>
        {
            return new Subject<SimulationException>();
        });

        public SimulationEngine()
            : this(0) // Initial default value.
        {
        }

        public SimulationEngine(int trials)
        {
            Trials = trials;

            // Published, so each Connect reruns _doSimulation on the calling thread and every
            // state goes out once to all subscribers.
            _SimulationState = Observable
                .Create<SimulationState>(observer => _doSimulation(observer))
                .Publish();
        }


        /// <summary>
        /// Gets or sets the number of trials in the simulation.
        /// </summary>
        public int Trials { get; set; }

        /// <summary>
        /// Gets the calculations executed for each trial.
        /// </summary>
        public IList<Action<SimulationState>> Calculations { get; } = new List<Action<SimulationState>>();


        private bool _shouldReset;
        private bool _shouldPause;
        /// <summary>
        /// int.MaxValue means no automatic pause; RunAndPause sets a limit, and the loop restores
        /// this value after the limit is reached.
        /// </summary>
        private int pauseAfterTrials = int.MaxValue;
        private SimulationState _CurrentState;
        public SimulationState CurrentState
        {
            get { return _CurrentState; }
        }

        /// <summary>
        /// Emits the current simulation state as an observable sequence.
        /// </summary>
        public IObservable<SimulationState> StateChanged
        {
            get { return _StateChanged.Value.AsObservable(); }
        }


        // Allow locking to allow for the possibility of 
        // multiple "threads" to lock the engine
        private int activeLocks = 0;
        /// <summary>
        /// Returns true if the current activeLocks > 0; otherwise, false.
        /// </summary>
        public bool IsLocked { get { return activeLocks > 0; } }
        public void Lock()
        {
            // Locks are counted, so the engine stays locked until each Lock has been matched by an
            // Unlock.
            ++activeLocks;

            if (activeLocks == 1)
            {
                _IsLockedChanged.LazyOnNext(true);
            }
        }
        public void Unlock()
        {
            // Extra Unlock calls are clamped at zero, so a later Lock still counts from one.
            --activeLocks;

            if (activeLocks < 0)
            {
                activeLocks = 0;
            }

            if (activeLocks == 0)
            {
                // This also fires when Unlock is called while already unlocked, so subscribers may
                // see false twice in a row.
                _IsLockedChanged.LazyOnNext(false);
            }
        }

        public IObservable<bool> IsLockedChanged
        {
            get { return _IsLockedChanged.Value.AsObservable(); }
        }

        /// <summary>
        /// Starts the simulation to run from the last known state. If the 
        /// state is paused, the simulation will resume, otherwise it will 
        /// start or continue starting from its initial state.
        /// </summary>
        public void Run()
        {
            runOrReset(shouldReset: false);
        }

        public void RunAndPause(int trials = 0)
        {
            // Set the number of trials iterated before new catch to pause.
            if (trials == 0)
            {
                // Zero pauses after trial number Trials, counted by trial number rather than from
                // the point of resuming.
                pauseAfterTrials = Trials;
            }
            else
            {
                // The limit is compared against absolute trial numbers. For example, resuming at
                // trial 4 with trials = 5 pauses after trial 5, not trial 9.
                pauseAfterTrials = trials;
            }

            runOrReset(shouldReset: false);
        }

        /// <summary>
        /// Starts the simulation to run from the beginning. 
        /// </summary>
        public void ScheduleReset()
        {
            runOrReset(shouldReset: true);
        }


        /// <summary>
        /// Schedules a pause; the simulation runs to completion at the most.
        /// </summary>
        public void SchedulePause()
        {
            _shouldPause = true;
        }

        /// <summary>
        /// Returns the all thrown exceptions as an observable sequence.
        /// </summary>
        public IObservable<SimulationException> ThrownExceptions
        {
            get { return _ThrownExceptions.Value.AsObservable(); }
        }

        private void runOrReset(bool shouldReset)
        {
            // While locked, run, pause-run and reset requests are all dropped without any signal.
            if (IsLocked)
                return;

            _shouldReset = shouldReset;
            // Clears any earlier pause request so that a resume actually runs trials.
            _shouldPause = false;

            // Disposing the earlier connection does not stop a run in progress, because
            // _doSimulation returns only when it has finished.
            observableDisposable.Dispose();

            observableDisposable = _SimulationState.Connect();
        }


        private readonly IConnectableObservable<SimulationState> _SimulationState;
        private IDisposable observableDisposable = Disposable.Empty;
        private IDisposable _doSimulation(IObserver<SimulationState> observer)
        {
            // A reset only publishes the default state and runs no trials; Run must be called
            // again to start.
            if (_shouldReset)
            {
                MutateStateAndNotify(observer, ResetState);
                return Disposable.Empty;
            }

            // If we happen to be resuming from a paused state, don't begin 
            // the simulation again.
            if (CurrentState.Event != SimulationEvents.Paused)
            {
                MutateStateAndNotify(observer, BeginSimulationState);
            }

            // Resumes after the last trial that was started. From Default this begins at Trial +
            // 1, and Trials = 0 runs no trial and goes straight to completion.
            for (var i = CurrentState.Trial + 1; i <= Trials; i++)
            {
                // The pause flag is checked only between trials, so a trial that has started
                // always reaches EndTrial.
                if (_shouldPause)
                {
                    MutateStateAndNotify(observer, PauseState);
                    return Disposable.Empty;
                }

                MutateStateAndNotify(observer, () => BeginTrialState(i));

                try
                {
                    foreach (var calculation in Calculations)
                    {
                        calculation(CurrentState);
                    }
                }
                catch (Exception e)
                {
                    // A failing calculation skips the rest of that trial's calculations. The trial
                    // still counts as completed, and the run then pauses.
                    _ThrownExceptions.LazyOnNext(new SimulationException(e, CurrentState));
                    // Stop the simulation if there is an error.
                    _shouldPause = true;
                }

                MutateStateAndNotify(observer, () => EndTrialState(i));

                // If we have reach our trial regenerate the number of iterations to
                // pause after.
                if (pauseAfterTrials <= i)
                {
                    _shouldPause = true;
                    pauseAfterTrials = int.MaxValue;
                }
            }

            // A pause raised during the last trial is reported here instead of completion, so Run
            // will finish the simulation later.
            if (_shouldPause)
            {
                MutateStateAndNotify(observer, PauseState);
                return Disposable.Empty;
            }

            MutateStateAndNotify(observer, EndSimulationState);

            MutateStateAndNotify(observer, CompletedState);

            return Disposable.Empty;
        }

        protected virtual void MutateStateAndNotify(IObserver<SimulationState> observer, Func<SimulationState> stateFactory)
        {
            // The current state is stored before observers are notified, so a handler that reads
            // CurrentState sees the new state.
            _CurrentState = stateFactory();
            observer.OnNext(CurrentState);

            _StateChanged.LazyOnNext(_CurrentState);
        }

        protected virtual SimulationState ResetState()
        {
            return SimulationState.Default;
        }

        protected virtual SimulationState BeginSimulationState()
        {
            return new SimulationState(CurrentState.Trial, CurrentState.CompletedTrials, isRunning: true, evt: SimulationEvents.BeginSimulation);
        }

        protected virtual SimulationState BeginTrialState(int currentTrial)
        {
            return new SimulationState(currentTrial, CurrentState.CompletedTrials, CurrentState.IsRunning, evt: SimulationEvents.BeginTrial);
        }

        protected virtual SimulationState EndTrialState(int currentTrial)
        {
            // The completed count goes up for every ended trial, including one whose calculation
            // threw.
            return new SimulationState(currentTrial, CurrentState.CompletedTrials + 1, CurrentState.IsRunning, SimulationEvents.EndTrial);
        }

        protected virtual SimulationState EndSimulationState()
        {
            // IsRunning is cleared here, so the Completed state that follows also reports that the
            // simulation is not running.
            return new SimulationState(CurrentState.Trial, CurrentState.CompletedTrials, false, SimulationEvents.EndSimulation);
        }

        private SimulationState CompletedState()
        {
            return new SimulationState(CurrentState.Trial, CurrentState.CompletedTrials, CurrentState.IsRunning, SimulationEvents.Completed);
        }

        private SimulationState PauseState()
        {
            return new SimulationState(CurrentState.Trial, CurrentState.CompletedTrials, CurrentState.IsRunning, SimulationEvents.Paused);
        }
    }
}
