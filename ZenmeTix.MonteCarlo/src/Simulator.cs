/*
 * Runs the Monte Carlo bookkeeping around a simulation engine. Simulator subscribes to the
 * engine's StateChanged stream and, for each lifecycle event, runs the caller's action lists and
 * drives the sampled variables and the trial storage. On Initialized it restores variables.
 * BeginSimulation runs pre-run actions, sampling preparation and a storage reset, and BeginTrial
 * runs pre-trial actions and sampling. EndTrial runs post-trial actions and stores the trial, and
 * the end events run post-run actions and a restore. SimulationState is the value snapshot the
 * handlers receive, and SimulationException carries such a snapshot along with a wrapped error.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using static ZenmeTix.Extensions.INotifyPropertyChangedExtensions;

namespace ZenmeTix.MonteCarlo
{
   public class SimulationException : Exception
   {
      /// <summary>
      /// The wrapped exception must not be null, since its Message is read while the base
      /// constructor is called.
      /// </summary>
      public SimulationException(Exception inner, SimulationState state) :
         base(inner.Message, inner)
      {
         StateWhenErrored = state;
      }

      public SimulationState StateWhenErrored { get; }
   }

   public struct SimulationState : IEquatable<SimulationState>, ICopiesByValue<SimulationState>
   {
      /// <summary>
      /// Never assigned, so it returns the zeroed struct: Trial 0, CompletedTrials 0, IsRunning
      /// false and Event at the enum's zero value.
      /// </summary>
      public static SimulationState Default
      {
         get;
      }

      /// <summary>
      /// new SimulationState() with no arguments uses the struct's parameterless form and skips
      /// these defaults, so Event starts at the enum's zero value until it is set.
      /// </summary>
      public SimulationState(int trial = 0, int completedTrials = 0, bool isRunning = false, SimulationEvents evt = SimulationEvents.Initialized)
      {
         Trial = trial;
         CompletedTrials = completedTrials;
         IsRunning = isRunning;
         Event = evt;
      }
      /// <summary>
      /// The current trial number
      /// </summary>
      public int Trial
      {
         get; set;
      }

      public int CompletedTrials
      {
         get; set;
      }

      public bool IsRunning
      {
         get; set;
      }

      public SimulationEvents Event
      {
         get; set;
      }

      /// <summary>
      /// Copy builds through new SimulationState() and then sets all four properties, so every
      /// value comes from this instance.
      /// </summary>
      public SimulationState Copy()
      {
         return new SimulationState()
         {
            Trial = this.Trial,
            CompletedTrials = this.CompletedTrials,
            IsRunning = this.IsRunning,
            Event = this.Event,
         };
      }

      /// <summary>
      /// CompletedTrials is left out, so two states that differ only in that count print the same
      /// text.
      /// </summary>
      public override string ToString()
      {
         var builder = new StringBuilder();
         builder.Append("Trial: " + this.Trial.ToString() + "; ");
         builder.Append(this.IsRunning ? "Engine IS running; " : "Engine IS NOT running; ");
         builder.Append("Current Event: " + this.Event.ToString() + "; ");
         return builder.ToString();
      }
      #region IEquatable
      /// <summary>
      /// Compares the same four properties that GetHashCode mixes, so equal states hash equally.
      /// </summary>
      public bool Equals(SimulationState other)
      {
         return object.Equals(other.Trial, this.Trial) &&
                object.Equals(other.CompletedTrials, this.CompletedTrials) &&
                object.Equals(other.IsRunning, this.IsRunning) &&
                object.Equals(other.Event, this.Event);
      }

      public override bool Equals(object obj)
      {
         // Null or any other type gives false; a boxed SimulationState is unboxed and compared
         // property by property.
         if (obj is SimulationState)
         {
            var other = (SimulationState)obj;
            return this.Equals(other);
         }
         return false;
      }

      public override int GetHashCode()
      {
         var hash = HashCodeHelper.Initialize();
         hash = hash.Hash(this.Trial);
         hash = hash.Hash(this.CompletedTrials);
         hash = hash.Hash(this.IsRunning);
         hash = hash.Hash(this.Event);
         return hash.Value;
      }

      public static bool operator ==(SimulationState lhs, SimulationState rhs)
      {
         return lhs.Equals(rhs);
      }

      public static bool operator !=(SimulationState lhs, SimulationState rhs)
      {
         return !(lhs == rhs);
      }
      #endregion IEquatable
   }

   public class Simulator : ISimulator, INotifyPropertyChanged
   {
      /// <summary>
      /// Holds the current set of engine subscriptions. Assigning a new set disposes the previous
      /// one, so after Storage is replaced only the handlers bound to the new store remain.
      /// </summary>
      private readonly SerialDisposable _storageDisposables = new SerialDisposable();
      #region Public Properties
      /// <summary>
      /// A list of results whose state is cached for each MonteCarlo trial.
      /// </summary>
      public IList<ITrackedProperty> Results { get; } = new List<ITrackedProperty>();
      /// <summary>
      /// Actions to do once prior to beginning a simulation run.
      /// </summary>
      public IList<Action<SimulationState>> PreRunActions { get; } = new List<Action<SimulationState>>();
      /// <summary>
      /// Actions to do once after completing a simulation run.
      /// </summary>
      public IList<Action<SimulationState>> PostRunActions { get; } = new List<Action<SimulationState>>();
      /// <summary>
      /// Actions to do once prior to beginning a trial.
      /// </summary>
      public IList<Action<SimulationState>> PreTrialActions { get; } = new List<Action<SimulationState>>();
      /// <summary>
      /// Actions to do once after completing a trial.
      /// </summary>
      public IList<Action<SimulationState>> PostTrialActions { get; } = new List<Action<SimulationState>>();
      #endregion Public Properties

      #region Constructors
      /// <summary>
      /// The null engine and storage passed here are replaced with defaults by the four-argument
      /// constructor.
      /// </summary>
      public Simulator(IMonteCarloApplicationConfiguration config, Func<ICorrelation, Random> randomProvider = null) :
         this(config,
              default(ISimulationEngine),
              default(ITrialDataStorage),
              randomProvider)
      { }

      public Simulator(IMonteCarloApplicationConfiguration config, ISimulationEngine engine, Func<ICorrelation, Random> randomProvider = null) :
         this(config, engine, default(ITrialDataStorage), randomProvider)
      { }

      public Simulator(IMonteCarloApplicationConfiguration config,
                       ITrialDataStorage storage,
                       Func<ICorrelation, Random> randomProvider = null) :
         this(config,
              default(ISimulationEngine),
              storage,
              randomProvider)
      { }

      public Simulator(IMonteCarloApplicationConfiguration config,
                       ISimulationEngine engine,
                       ITrialDataStorage storage,
                       Func<ICorrelation, Random> randomProvider = null)
      {
         // Engine must be set before Storage. The Storage setter wires the engine subscriptions
         // only when Engine is non-null, so reversing these two lines would leave the simulator
         // unsubscribed.
         this.Engine = engine ?? new SimulationEngine();
         this.Storage = storage ?? new BsonEncodedTrialDataStorage();
         // Assigned after the subscriptions are made. The handlers read this property only when an
         // event arrives, so it only has to be set before the engine publishes.
         this.VariablesAndCorrelations = new VariableSamplerAndUpdater(config, randomProvider);
      }
      #endregion Constructors
      #region Private Fields
      private ITrialDataStorage _Storage;
      #endregion Private Fields

      public ISimulationEngine Engine { get; private set; }
      public ITrialDataStorage Storage
      {
         get
         {
            return _Storage;
         }
         set
         {
            // Setting the same instance again, or one equal to it, does nothing: there is no
            // rewiring and no change notification.
            if (Object.Equals(_Storage, value))
            {
               return;
            }
            _Storage = value;
            // set up registrations
            if (this.Engine != null)
            {
               // The new subscription set goes into the SerialDisposable, which disposes the set
               // bound to the old storage.
               this._storageDisposables.Disposable = wireupSignalsAndActions();
            }
            // Raised after rewiring, so listeners see the new storage already bound to the engine.
            this.NotifyPropertyChanged(this.RaisePropertyChanged, nameof(Storage));
         }
      }

      /// <summary>
      /// Built in the constructor from config and randomProvider; a null randomProvider is passed
      /// through as given.
      /// </summary>
      public IVariableSamplerAndUpdater VariablesAndCorrelations { get; private set; }
      #region Support Methods
      /// <summary>
      /// Creates a binding between the actions of the simulation and
      /// the contents of the this class.
      /// </summary>
      private IDisposable wireupSignalsAndActions()
      {
         Ensure.ArgumentNotNull(this.Engine, nameof(Engine));
         Ensure.ArgumentNotNull(this.Storage, nameof(Storage));

         // Each handler below subscribes to StateChanged on its own and filters by event. The
         // filters are distinct except at the end, where both EndSimulation and Completed trigger
         // the post-run handler.
         var registrations = new CompositeDisposable();

         // restore variable state from store when engine initializes
         // we do this to enable resuming a previously run 
         Engine.StateChanged.Where(state => state.Event == SimulationEvents.Initialized)
                            .Do(_ =>
                            {
                               // initialize the variables to 0 value
                               if (this.Storage.TrialCount > 0)
                               {
                                  // The restore runs only when the storage already holds trials;
                                  // with an empty store the variables keep whatever values they
                                  // have. The result of TryRestoreState is not checked.
                                  this.VariablesAndCorrelations.Variables.ForEach(v => this.Storage.TryRestoreState(v));
                               }
                            }).Subscribe().DisposeWith(registrations);

         // Within this handler, pre-run actions run before sampling is prepared and before Reset,
         // so storage still holds the previous run's data when they run.
         Engine.StateChanged.Where(state => state.Event == SimulationEvents.BeginSimulation)
                            .Subscribe(state =>
                            {
                               // pre-run actions
                               doActions(PreRunActions, state);
                               // prepare for sampling
                               this.VariablesAndCorrelations.PrepareForSampling();
                               // reset / create new storage
                               this.Storage.Reset();
                            })
                            .DisposeWith(registrations);
         Engine.StateChanged.Where(state => state.Event == SimulationEvents.BeginTrial)
                            .Subscribe(state =>
                            {
                               // Pre-trial actions run before SampleAndUpdate within the same
                               // trial.
                               doActions(PreTrialActions, state);
                               // sample and update
                               this.VariablesAndCorrelations.SampleAndUpdate();
                            })
                            .DisposeWith(registrations);

         // cache results after each variable has been sampled and updated for Monte Carlo Trial
         Engine.StateChanged.Where(state => state.Event == SimulationEvents.EndTrial)
                            .Subscribe(state =>
                            {
                               // Post-trial actions run before StoreCurrent, so whatever they
                               // change is already in place when the trial is stored.
                               doActions(PostTrialActions, state);
                               // update current trial data - caches variable state
                               this.Storage.StoreCurrent();
                            })
                            .DisposeWith(registrations);

         // post-run actions at the end of simulation run
         Engine.StateChanged.Where(state => state.Event == SimulationEvents.EndSimulation || state.Event == SimulationEvents.Completed)
                            .Do(state =>
                            {
                               // Either end event runs this handler. A run that publishes both
                               // events runs the post-run actions and the restore once for each.
                               doActions(PostRunActions, state);
                               // restore the variables to 0 value state
                               if (this.Storage.TrialCount > 0)
                               {
                                  this.VariablesAndCorrelations.Variables.ForEach(v => this.Storage.TryRestoreState(v));
                               }
                            }).Subscribe().DisposeWith(registrations);

         return registrations;
      }

      /// <summary>
      /// Runs the actions in list order on the thread that publishes the state. An exception from
      /// one action stops the rest, along with the steps after this call in that handler.
      /// </summary>
      private void doActions(IList<Action<SimulationState>> actions, SimulationState state)
      {
         foreach (var action in actions)
         {
            action(state);
         }
      }
      #endregion Support Methods
      #region INotifyPropertyChanged
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Each read returns a new delegate; when PropertyChanged has no subscribers, invoking it
      /// does nothing.
      /// </summary>
      protected Action<PropertyChangedEventArgs> RaisePropertyChanged
      {
         get
         {
            return (args) =>
            {
               this.PropertyChanged?.Invoke(this, args);
            };
         }
      }
      #endregion INotifyPropertyChanged
   }
}
