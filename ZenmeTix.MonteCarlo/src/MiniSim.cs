/*
 * Runs a small Monte Carlo simulation over one input object. Each Run takes the input, the
 * distribution map and optional correlations from the configured factories and builds sampled
 * variables over the input. The simulation engine then executes one calculation per trial, which
 * resamples, calls Calculation and appends its output to Results. Progress and failures are
 * published through IsRunningChanged and ThrownExceptions rather than thrown. Variable, Map and
 * Calculation must be set before Run, and RandomProvider is also invoked during setup.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.ReactiveList;

namespace ZenmeTix.MonteCarlo
{
   public class MiniSim<TIn, TOut> : IMiniSim<TIn, TOut>, IRunOnlyMiniSim
      where TIn : class
   {
      private readonly IMonteCarloApplicationConfiguration _config;
      private VariableSamplerAndUpdater _vsu;
      private TIn _variable;
      private ICorrelationList _correlationList;
      public IDistributionMap _map;
      private readonly ISimulationEngine _engine = new SimulationEngine();
      private readonly CompositeDisposable disp = new CompositeDisposable();

      public ZenmetixReactiveList<TOut> Results { get; } = new ZenmetixReactiveList<TOut>();

      /// <summary>
      /// BehaviorSubject starting at false, so a late subscriber immediately receives the current
      /// running state.
      /// </summary>
      protected Lazy<ISubject<bool>> _IsRunningChanged = new Lazy<ISubject<bool>>(() => new BehaviorSubject<bool>(false));
      /// <summary>
      /// Plain Subject: exceptions reach only observers that are subscribed at the moment they are
      /// published.
      /// </summary>
      protected Lazy<ISubject<Exception>> _ThrownExceptions = new Lazy<ISubject<Exception>>(() => new Subject<Exception>());

      public MiniSim(IMonteCarloApplicationConfiguration config)
      {
         _config = config ?? throw new ArgumentNullException(nameof(config));
      }

      public Func<TIn> Variable { get; set; }

      public Func<TIn, int, TOut> Calculation { get; set; }

      public Func<Random> RandomProvider { get; set; }

      public IDistributionFactory DistributionFactory { get; set; }

      public Func<ICorrelationList> CorrelationList { get; set; }

      public Func<IDistributionMap> Map { get; set; }

      public Func<IDistributionMapping, bool> MappingSelector { get; set; }

      public IObservable<bool> IsRunningChanged => _IsRunningChanged.Value.AsObservable();

      public IObservable<Exception> ThrownExceptions => _ThrownExceptions.Value.AsObservable();

      /// <summary>
      /// Order matters: validate, signal running, resolve factories, build variables, reset
      /// Results, register the per-trial calculation, run the engine, then signal not running.
      /// </summary>
      public void Run(int trials, bool shouldSampleNewMeans = true)
      {
         // A missing prerequisite is reported on ThrownExceptions, and Run returns without
         // touching the running state.
         if (!checkPreRequisites()) return;

         _IsRunningChanged.LazyOnNext(true);

         // The factories are invoked once per Run, so each run can get a fresh input object, map
         // and correlation list; CorrelationList itself may be null.
         _variable = Variable();
         _map = Map();
         _correlationList = CorrelationList?.Invoke();

         setupVariables();
         setupStorage(trials);
         setupCalculations();

         _engine.Trials = trials;
         _engine.ScheduleReset();
         _engine.Run();

         _IsRunningChanged.LazyOnNext(false);
      }

      private bool checkPreRequisites()
      {
         try
         {
            Ensure.ArgumentNotNull(Variable, nameof(Variable));
            Ensure.ArgumentNotNull(Map, nameof(Map));
            Ensure.ArgumentNotNull(Calculation, nameof(Calculation));

            return true;
         }
         catch (Exception ex)
         {
            _ThrownExceptions.LazyOnNext(ex);

            return false;
         }
      }

      private void setupVariables()
      {
         // The sampler asks RandomProvider for a generator whenever it needs one and ignores the
         // argument it is passed.
         _vsu = new VariableSamplerAndUpdater(_config, _ => RandomProvider());

         // Variables are built from the map against the current input object, with MappingSelector
         // passed on, and each one is registered with the sampler.
         DistributionMapExtensions
            .CreateVariables(_map, _variable, DistributionFactory, RandomProvider(), (Func<IDistributionMapping, Expression>)null, MappingSelector)
            .ForEach(x => _vsu.Variables.Add(x));

         // Correlations are added only when the list is non-empty; a null list is skipped.
         if (!ICollectionExtensions.IsNullOrEmpty<ICorrelation>(_correlationList))
         {
            _vsu.Correlations.AddRange(_correlationList);
         }
      }

      private void setupStorage(int trials)
      {
         // Results from an earlier Run are discarded, and capacity is set to the trial count up
         // front.
         Results.Clear();
         Results.Capacity = trials;
      }

      private void setupCalculations()
      {
         // Cleared so that repeated Runs don't stack calculations from earlier runs.
         _engine.Calculations.Clear();

         // Preparation follows setupVariables, so all variables and correlations are already
         // registered.
         _vsu.PrepareForSampling();

         _engine.Calculations.Add(state =>
         {
            try
            {
               // Sampling comes first so Calculation sees this trial's values; Calculation
               // receives the same input instance every trial, together with the trial number.
               _vsu.SampleAndUpdate();

               var result = Calculation(_variable, state.Trial);

               Results.Add(result);
            }
            catch (Exception ex)
            {
               // A failing trial publishes its exception and a false running state, and adds
               // nothing to Results.
               _ThrownExceptions.LazyOnNext(ex);
               _IsRunningChanged.LazyOnNext(false);
            }
         });
      }
   }
}
