using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MathNet.Numerics.Distributions;
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo.Distributions;

namespace ZenmeTix.MonteCarlo
{
    public static class DistributionMapExtensions
    {
        /// <summary>
        /// The continuous distribution a mapping's parameters describe; null when they describe
        /// none.
        /// </summary>
        public static IContinuousDistribution GetDistribution(this IDistributionMapping mapping, IDistributionFactory distributionFactory = null, Random randomSource = null)
        {
            Ensure.ArgumentNotNull(mapping, nameof(mapping));
            return (distributionFactory ?? DistributionFactory.Default)
                .CreateDistribution<IContinuousDistribution>(mapping.Parameters, randomSource);
        }

        /// <summary>
        /// The value of the mapping's continuous distribution at cumulative probability
        /// <paramref name="percentile"/> (0.1 gives the value with a tenth of outcomes below it).
        /// </summary>
        public static double GetPercentileValue(this IDistributionMapping mapping, double percentile, IDistributionFactory recipe = null, Random rng = null)
        {
            return InverseCumulativeDistribution.ForDistribution(GetDistribution(mapping, recipe, rng))(percentile);
        }

        /// <summary>
        /// The arithmetic mean of the mapping's distribution: its own mean (Parameterized), or the
        /// average of <paramref name="sampleSize"/> draws from <paramref name="rng"/> (Sampled).
        /// NaN when the parameters describe no distribution.
        /// </summary>
        public static double GetMean(this IDistributionMapping mapping,
            DistributionMeanCalculationMethod meanMethod,
            IDistributionFactory recipe,
            Random rng,
            int sampleSize = 10000)
        {
            Ensure.ArgumentNotNull(mapping, nameof(mapping));
            var distribution = (recipe ?? DistributionFactory.Default).CreateDistribution(mapping.Parameters, rng);

            if (meanMethod == DistributionMeanCalculationMethod.Parameterized && distribution is IUnivariateDistribution univariate)
            {
                return univariate.Mean;
            }

            switch (distribution)
            {
                case IContinuousDistribution continuous:
                    return Enumerable.Range(0, sampleSize).Average(_ => continuous.Sample());
                case IDiscreteDistribution discrete:
                    return Enumerable.Range(0, sampleSize).Average(_ => (double)discrete.Sample());
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Copies of the mappings whose property path starts with <paramref name="pathPrefix"/>,
        /// with that prefix replaced by <paramref name="newPrefix"/>, so they address the same
        /// properties from another root.
        /// </summary>
        public static IDistributionMap Subset(this IDistributionMap map, string pathPrefix, string newPrefix)
        {
            Ensure.ArgumentNotNull(map, nameof(map));
            var subset = new DistributionMap();
            foreach (var mapping in map.Where(x => x.Property != null && x.Property.StartsWith(pathPrefix + ".", StringComparison.Ordinal)))
            {
                var copy = mapping.Copy();
                copy.Property = newPrefix + mapping.Property.Substring(pathPrefix.Length);
                subset.Add(copy);
            }
            return subset;
        }

        /// <summary>
        /// One variable per enabled, active mapping that the selector accepts, drawing from the
        /// mapping's distribution into the property the mapping names on <paramref name="instance"/>.
        /// Without an expression factory the property path of the mapping is read against the
        /// instance. Mappings without an expression or distribution are skipped.
        /// </summary>
        public static IEnumerable<IVariable> CreateVariables<TInstance>(
            IDistributionMap map,
            TInstance instance,
            IDistributionFactory distributionFactory,
            Random randomSource,
            Func<IDistributionMapping, Expression> expressionFactory = null,
            Func<IDistributionMapping, bool> mappingSelector = null)
            where TInstance : class
        {
            Ensure.ArgumentNotNull(map, nameof(map));
            Ensure.ArgumentNotNull(instance, nameof(instance));

            distributionFactory = distributionFactory ?? DistributionFactory.Default;
            mappingSelector = mappingSelector ?? (x => x.IsEnabled);
            expressionFactory = expressionFactory
                ?? (x => Reflection.TryGetExpressionFromString(instance, x.Property, out Expression e) ? e : null);

            var variables = new List<IVariable>();
            foreach (var mapping in map.Where(x => mappingSelector(x) && x.IsEnabled && x.IsActive))
            {
                var expression = expressionFactory(mapping);
                if (expression == null) continue;

                var distribution = distributionFactory.CreateDistribution(mapping.Parameters, randomSource);
                if (distribution == null) continue;

                variables.Add(Variable.Create(instance, expression, distribution));
            }
            return variables;
        }
    }
}
