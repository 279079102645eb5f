/*
 * Writes a number into the property an IVariable targets, either its distribution's mean or a
 * value the caller gives. Both methods check the variable and resolve the member's setter up
 * front. They then walk the property chain of the expression and choose float or double by the
 * type at the end of that chain.
 */
using ZenmeTix.Helpers;
using ZenmeTix.Extensions;
using System;
using System.Linq;

namespace ZenmeTix.MonteCarlo
{
    public static class VariableExtensions
    {
        public static void SetToMean(this IVariable variable)
        {
            Ensure.ArgumentNotNull(variable, nameof(variable));
            // Called only for its effect before any value is written; the setter it returns is
            // discarded.
            variable.PropertyExpression.GetMemberInfo().GetValueSetterOrThrow();
            var chain = variable.PropertyExpression.GetExpressionChain();

            // If the distribution is neither continuous nor discrete, neither branch runs and the
            // property keeps its current value.
            if (variable.Distribution is MathNet.Numerics.Distributions.IContinuousDistribution continuous1)
            {
                // A float target gets the mean narrowed with Convert.ToSingle, so a mean of 2.5 is
                // stored as 2.5f. Every other target type receives the double unchanged.
                if (chain.LastOrDefault().Type == typeof(float))
                {
                    Reflection.TrySetValueToPropertyChain<float>(variable.Instance, chain, Convert.ToSingle(continuous1.Mean), true);
                }
                else
                {
                    Reflection.TrySetValueToPropertyChain<double>(variable.Instance, chain, continuous1.Mean, true);
                }
            }
            else if (variable.Distribution is MathNet.Numerics.Distributions.IDiscreteDistribution discrete1)
            {
                if (chain.LastOrDefault().Type == typeof(float))
                {
                    Reflection.TrySetValueToPropertyChain<float>(variable.Instance, chain, Convert.ToSingle(discrete1.Mean), true);
                }
                else
                {
                    Reflection.TrySetValueToPropertyChain<double>(variable.Instance, chain, discrete1.Mean, true);
                }
            }
        }

        public static void SetToValue(this IVariable variable, double value)
        {
            Ensure.ArgumentNotNull(variable, nameof(variable));
            variable.PropertyExpression.GetMemberInfo().GetValueSetterOrThrow();
            var chain = variable.PropertyExpression.GetExpressionChain();

            if (chain.LastOrDefault().Type == typeof(float))
            {
                Reflection.TrySetValueToPropertyChain<float>(variable.Instance, chain, Convert.ToSingle(value), true);
            }
            else
            {
                Reflection.TrySetValueToPropertyChain<double>(variable.Instance, chain, value, true);
            }
        }
    }
}
