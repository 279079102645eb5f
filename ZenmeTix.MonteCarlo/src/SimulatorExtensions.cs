/*
 * Extension methods that drive an ISimulator through its Engine, its Storage and its
 * VariablesAndCorrelations lists. A variable is created by registering the instance and property
 * path with Storage for the engine's trial count, then appending an IVariable to Variables.
 * Removing, restoring, averaging and data retrieval then walk that same list and look up each
 * variable's stored trials by instance and expression. LoadDistributionsFromMap builds variables
 * in bulk from a distribution map, and IsDoneAndHasResults exposes readiness as an observable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using MathNet.Numerics.Distributions;

using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo.Distributions;
using System.Linq.Expressions;
using ZenmeTix.Extensions;

namespace ZenmeTix.MonteCarlo
{
    public static class SimulatorExtensions
    {
        /// <summary>
        /// Emits true only while the latest engine event is Completed or Paused and the current
        /// storage holds at least one stored state. A null simulator yields a single false.
        /// </summary>
        public static IObservable<bool> IsDoneAndHasResults(
            this ISimulator simulator,
            IScheduler scheduler = null)
        {
            if (simulator == null)
            {
                return Observable.Return(false);
            }

            IObservable<bool> isDone =
                simulator.Engine.StateChanged
                .Select(x => x.Event == SimulationEvents.Completed || x.Event == SimulationEvents.Paused);

            // Each storage reported by Changed is mapped to its StateChanged stream, and Switch
            // drops the previous storage's stream, so replacing Storage does not keep feeding old
            // counts.
            IObservable<bool> hasResults = simulator
                .Changed(x => x.Storage)
                .Select(x => x.StateChanged)
                .Switch()
                .Select(x => x.StoredStateCount > 0);

            // CombineLatest emits nothing until both streams have produced a value, then
            // re-evaluates on every value from either stream.
            IObservable<bool> comp = Observable.CombineLatest(isDone, hasResults, (a, b) => a && b);

            return scheduler == null ? comp : comp.ObserveOn(scheduler);
        }

        /// <summary>
        /// Unlike Reset, this also clears storage and removes every variable. RemoveAllVariables
        /// calls Storage.Remove for each variable after the Clear.
        /// </summary>
        public static void ClearAndReset(this ISimulator simulator)
        {
            simulator.Engine.ScheduleReset();
            simulator.Storage.Clear();
            simulator.RemoveAllVariables();
        }

        /// <summary>
        /// Keeps the variables and their registrations, and only schedules an engine reset and
        /// resets storage.
        /// </summary>
        public static void Reset(this ISimulator simulator)
        {
            simulator.Engine.ScheduleReset();
            simulator.Storage.Reset();
        }

        public static void CreateVariable<TInstance, TProperty>(
            this ISimulator simulator,
            TInstance instance,
            Expression<Func<TInstance, TProperty>> propertyExpression,
            IDistribution distribution)
            where TInstance : class
        {
            createVariable(simulator, instance, propertyExpression, distribution);
        }

        public static void CreateVariable(
            this ISimulator simulator,
            object instance,
            Expression propertyExpression,
            IDistribution distribution)
        {
            createVariable(simulator, instance, propertyExpression, distribution);
        }

        /// <summary>
        /// Storage registration comes first, sized by Engine.Trials, then the variable is appended.
        /// This method does not look for an existing variable with the same instance and
        /// expression.
        /// </summary>
        static void createVariable(
            ISimulator simulator,
            object instance,
            Expression propertyExpression,
            IDistribution distribution)
        {
            Ensure.ArgumentNotNull(simulator.Storage, "Storage");

            simulator.Storage.Register<object>(instance, propertyExpression, simulator.Engine.Trials);

            var variableImplementer = new VariableImplementer();
            IVariable variable = variableImplementer
                .CreateVariable<object>(instance, propertyExpression, distribution);

            simulator.VariablesAndCorrelations.Variables.Add(variable);
        }

        /// <summary>
        /// A null index means trial 0, and an index above TrialCount becomes TrialCount - 1; for
        /// example, 15 with 10 stored trials restores trial 9. Once one variable fails, &amp;&amp;
        /// short-circuits, so later variables are not attempted. With no variables the result is
        /// true.
        /// </summary>
        public static bool TryRestoreState(this ISimulator simulator, int? index)
        {
            int trial = index ?? 0;

            if (trial > simulator.Storage.TrialCount)
            {
                trial = simulator.Storage.TrialCount - 1;
            }

            bool restored = true;
            simulator.VariablesAndCorrelations.Variables.ForEach(v =>
            {
                // Each variable must also be an ITrackedProperty, or the cast throws
                // InvalidCastException.
                restored = restored && simulator.Storage.TryRestoreState((ITrackedProperty)v, trial);
            });

            return restored;
        }

        public static bool TryGetVariable<TInstance, TProperty>(
            this ISimulator simulator,
            out IVariable variable,
            TInstance instance,
            Expression<Func<TInstance, TProperty>> propertyExpression)
            where TInstance : class
        {
            return tryGetVariableImpl(simulator, out variable, instance, propertyExpression);
        }

        public static bool TryGetVariable(
            this ISimulator simulator,
            out IVariable variable,
            object instance,
            Expression propertyExpression)
        {
            return tryGetVariableImpl(simulator, out variable, instance, propertyExpression);
        }

        /// <summary>
        /// The instance is matched by reference and the expression by its ToString text, so two
        /// equal expressions built separately still match. The first match wins.
        /// </summary>
        static bool tryGetVariableImpl(
            ISimulator simulator,
            out IVariable variable,
            object instance,
            Expression propertyExpression)
        {
            Ensure.ArgumentNotNull(instance, "instance");
            Ensure.ArgumentNotNull(propertyExpression, "propertyExpression");

            variable = simulator.VariablesAndCorrelations.Variables
                .Where(x => x.Instance == instance && x.PropertyExpression.ToString() == propertyExpression.ToString())
                .FirstOrDefault();

            return variable != null;
        }

        public static void RemoveAllVariables(this ISimulator simulator)
        {
            // Each variable's storage entry is removed first, then the list is cleared in one
            // step.
            for (int i = simulator.VariablesAndCorrelations.Variables.Count - 1; i >= 0; i--)
            {
                IVariable variable = simulator.VariablesAndCorrelations.Variables[i];
                simulator.Storage.Remove(variable.Instance, variable.PropertyExpression);
            }

            simulator.VariablesAndCorrelations.Variables.Clear();
        }

        /// <summary>
        /// Sets each variable to the average of its stored values, skipping the first entry. The
        /// values must be boxed doubles or Cast throws, and a list with one entry or none makes
        /// Average throw.
        /// </summary>
        public static void LoadSampledMeanState(this ISimulator simulator)
        {
            foreach (IVariable variable in simulator.VariablesAndCorrelations.Variables)
            {
                double mean = simulator.Storage
                        .GetTrialData<object>(variable.Instance, variable.PropertyExpression)
                        .Skip(1)
                        .Cast<double>()
                        .Average();

                variable.SetToValue(mean);
            }
        }

        public static void LoadDistributionsFromMap<T>(
            this ISimulator simulator,
            IDistributionMap map,
            T instance,
            IDistributionFactory distributionFactory = null,
            Random randomSource = null,
            Func<IDistributionMapping, Expression> expressionFactory = null,
            Func<IDistributionMapping, bool> mappingSelector = null)
        {
            Ensure.ArgumentNotNull(simulator, nameof(simulator));
            Ensure.ArgumentNotNull(map, nameof(map));
            Ensure.ArgumentNotNull(instance, nameof(instance));

            if (map.Count < 1)
            {
                return;
            }

            // The defaults are the shared DistributionFactory, one Random shared by every
            // distribution built here, and an expression factory that returns null. Without a
            // factory, therefore, no variable is created.
            distributionFactory = distributionFactory ?? DistributionFactory.Default;
            randomSource = randomSource ?? new Random();
            mappingSelector = mappingSelector ?? (x => x.IsEnabled);
            expressionFactory = expressionFactory ?? (_ => null);

            // IsEnabled and IsActive are always required, so a custom selector can narrow the
            // mappings but never admit a disabled or inactive one.
            var eligible = map.Where(x => mappingSelector(x) && x.IsEnabled && x.IsActive);
            foreach (IDistributionMapping mapping in eligible)
            {
                Expression expression = null;

                try
                {
                    // An ArgumentException from the factory is treated like a null expression and
                    // the mapping is skipped. Other exceptions propagate.
                    expression = expressionFactory(mapping);
                }
                catch (ArgumentException)
                {
                }

                if (expression == null)
                {
                    continue;
                }

                IDistribution distribution = distributionFactory
                    .CreateDistribution(mapping.Parameters, randomSource);
                if (distribution == null)
                {
                    continue;
                }

                // Only mappings that produced both an expression and a distribution reach this
                // point and become variables.
                simulator.CreateVariable(instance, expression, distribution);
            }
        }

        public static void AddCorrelation(
            this ISimulator simulator,
            ICorrelation correlation)
        {
            simulator.VariablesAndCorrelations.Correlations.Add(correlation);
        }

        public static void AddCorrelations(
            this ISimulator simulator,
            ICorrelationList correlations)
        {
            simulator.VariablesAndCorrelations.Correlations.AddRange(correlations);
        }

        public static IReadOnlyList<VariableStates> GetVariableData(
            this ISimulator simulator,
            Func<IVariable, bool> selector = null)
        {
            // Capacity is sized for all variables even when the selector keeps fewer. The result
            // follows the order of Variables and holds each variable's storage data as returned.
            var vStates = new List<VariableStates>(simulator.VariablesAndCorrelations.Variables.Count());

            IEnumerable<IVariable> variables = selector == null
                ? simulator.VariablesAndCorrelations.Variables
                : simulator.VariablesAndCorrelations.Variables.Where(x => selector(x));

            foreach (IVariable variable in variables)
            {
                var states = new VariableStates { Variable = variable };
                states.States = simulator.Storage.GetTrialData<object>(variable.Instance, variable.PropertyExpression);
                vStates.Add(states);
            }

            return vStates;
        }
    }

    /// <summary>
    /// Pairs one variable with the trial values stored for it.
    /// </summary>
    public class VariableStates
    {
        public virtual IVariable Variable { get; set; }

        public virtual IReadOnlyList<object> States { get; set; }
    }
}
