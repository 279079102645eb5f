/*
 * Wraps a base distribution and clamps each draw into [Minimum, Maximum]. A draw below the minimum
 * returns the minimum and one above the maximum returns the maximum, so probability outside the
 * limits piles up as point masses at the bounds instead of being redrawn. WithParameters builds
 * the base through a factory delegate, from either the nested base parameters of a limiting
 * parameter object or the parameters themselves, then sets the limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;
using ZenmeTix.Helpers;

namespace ZenmeTix.MonteCarlo.Distributions
{
    public class SpikingContinuousDistribution : LimitingContinuousDistribution
    {
        /// <summary>
        /// Factory signature that turns parameters and a random source into a distribution; T is
        /// contravariant, so a factory for IDistributionParameters fits any parameter type.
        /// </summary>
        public delegate IDistribution FactoryFunc<in T>(T distributionParameters, Random randomSource)
            where T : IDistributionParameters;

        public SpikingContinuousDistribution(IDistribution baseDistribution)
            : base(baseDistribution)
        {

        }

        public SpikingContinuousDistribution(double minimum, double maximum, IDistribution baseDistribution)
            : base(minimum, maximum, baseDistribution)
        {

        }

        public override double Sample()
        {
            // Example: limits [0, 10] turn a draw of −3 into 0 and a draw of 12 into 10.
            double value = BaseDistribution.Sample();

            // Set to a min or max if we get a sample beyond those parameters, rather than resampling
            if (value < Minimum)
            {
                return Minimum;
            }
            else if (value > Maximum)
            {
                return Maximum;
            }

            return value;
        }

        public override IEnumerable<double> Samples()
        {
            // Endless stream; callers must bound it, e.g. with Take.
            while (true)
            {
                yield return Sample();
            }
        }

        public override void Samples(double[] values)
        {
            for (int i = 0; i < values.Count(); i++)
            {
                values[i] = Sample();
            }

        }

        public static SpikingContinuousDistribution WithParameters<T>(T parameters,
                                                                     FactoryFunc<IDistributionParameters> factory = null,
                                                                     Random randomSource = null)
            where T : IDistributionParameters
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            if (factory == null)
            {
                factory = new FactoryFunc<IDistributionParameters>((x, rng) => DistributionFactory.DefaultFactoryMethod(x, rng));
            }

            // Without a source, a new SystemRandomSource is made per call and handed to the
            // factory for the base distribution.
            randomSource = randomSource ?? new SystemRandomSource();

            IDistribution baseDistrib = null;
            double min = double.NegativeInfinity;
            double max = double.PositiveInfinity;

            // Parameters are cast to object so the generic T can be pattern-tested against the
            // interfaces; the generic limiting interface is tried before the non-generic one.
            if ((object)parameters is ILimitingContinuousDistributionParameters<T> spikedParams)
            {
                baseDistrib = factory(spikedParams.BaseDistribution, randomSource);
                min = ((ILimitingContinuousDistributionParameters)spikedParams).Minimum;
                max = ((ILimitingContinuousDistributionParameters)spikedParams).Maximum;
            }
            else if ((object)parameters is ILimitingContinuousDistributionParameters limitedParams)
            {
                baseDistrib = factory(((IHasBaseDistributionParameters)limitedParams).BaseDistribution, randomSource);
                min = limitedParams.Minimum;
                max = limitedParams.Maximum;

            }
            else
            {
                // Plain parameters get no limits, so min and max stay infinite and Sample passes
                // base draws through unchanged.
                baseDistrib = factory(parameters, randomSource);
            }

            // A factory that cannot build the base yields null here instead of a distribution.
            if (baseDistrib == null)
            {
                return null;
            }

            return new SpikingContinuousDistribution(baseDistrib)
            {
                Maximum = max,
                Minimum = min
            };

        }
    }
}
