/*
 * Defines the parameters and the sampler of a distribution that multiplies each draw of a base
 * distribution by a fixed scale and then clamps the result to its limits. The generic parameters
 * report the shared key as their VirtualType. WithParameters builds a SampleScaler from them: it
 * creates the base distribution through the given or default factory and random source, reads
 * Scale by reflection because the type argument is not known there, and copies the limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;
using Newtonsoft.Json;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;

namespace ZenmeTix.MonteCarlo.Distributions
{
    static public class SampleScalerParameters
    {
        /// <summary>
        /// Kept on a non-generic class, so one value serves every SampleScalerParameters&lt;T&gt;
        /// and can be read without a type argument.
        /// </summary>
        static public string Key = "scaled";
    }

    /// <summary>
    /// A base distribution whose samples are multiplied by <see cref="Scale"/> and kept within the
    /// limits.
    /// </summary>
    public class SampleScalerParameters<T> : LimitingContinuousDistributionParameters<T>
        where T : IDistributionParameters
    {
        /// <summary>
        /// A default of 1 leaves samples unscaled.
        /// </summary>
        private double _Scale = 1d;

        /// <summary>
        /// Computed from the key, so it is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public override string VirtualType => SampleScalerParameters.Key;

        public double Scale
        {
            get => _Scale;
            set => this.MutateAndNotify(ref _Scale, value, RaisePropertyChanged, nameof(Scale));
        }

        /// <summary>
        /// The base distribution is copied through its own Copy and cast back to T, so the copy
        /// does not share it with the original.
        /// </summary>
        protected override IDistributionParameters copy()
        {
            return new SampleScalerParameters<T>
            {
                BaseDistribution = (T)BaseDistribution.Copy(),
                Minimum = Minimum,
                Maximum = Maximum,
                Scale = Scale,
            };
        }
    }

    public class SampleScaler : LimitingContinuousDistribution
    {
        public SampleScaler(IDistribution baseDistribution, double scale)
            : base(baseDistribution)
        {
            Scale = scale;
        }

        public double Scale { get; }

        public override double Sample()
        {
            // Scaling comes before clamping: a base draw of 4 with scale 2.5 and limits 0..8 gives
            // 10, clamped to 8.
            return MoreMath.Clamp(BaseDistribution.Sample() * Scale, Minimum, Maximum);
        }

        /// <summary>
        /// The sequence never ends, so callers must bound it, for example with Take.
        /// </summary>
        public override IEnumerable<double> Samples()
        {
            while (true)
            {
                yield return Sample();
            }
        }

        /// <summary>
        /// The array's length sets how many samples are drawn; it is filled in place.
        /// </summary>
        public override void Samples(double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = Sample();
            }
        }

        static public SampleScaler WithParameters(
            IDistributionParameters parameters,
            Func<IDistributionParameters, Random, IDistribution> factory = null,
            Random randomSource = null)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            // Without a factory or random source, the default factory method and a new
            // SystemRandomSource are used.
            factory = factory ?? DistributionFactory.DefaultFactoryMethod;
            randomSource = randomSource ?? new SystemRandomSource();

            // Only a closed SampleScalerParameters<> type passes; any other parameters, including
            // a non-generic subclass, give null rather than an exception.
            if (parameters is ILimitingContinuousDistributionParameters limiting
                && parameters.GetType().IsGenericType
                && parameters.GetType().GetGenericTypeDefinition() == typeof(SampleScalerParameters<>))
            {
                var baseDistribution = factory(limiting.BaseDistribution, randomSource);
                // A factory that cannot build the base distribution makes the whole result null.
                if (baseDistribution == null)
                {
                    return null;
                }

                // The type argument in nameof only supplies the property name; the value is read
                // from the actual runtime type.
                var scale = (double)parameters.GetType().GetProperty(nameof(SampleScalerParameters<IDistributionParameters>.Scale)).GetValue(parameters);
                return new SampleScaler(baseDistribution, scale)
                {
                    Minimum = limiting.Minimum,
                    Maximum = limiting.Maximum,
                };
            }

            return null;
        }
    }
}
