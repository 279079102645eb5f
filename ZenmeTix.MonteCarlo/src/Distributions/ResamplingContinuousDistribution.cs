/*
 * Limits a continuous distribution by rejection: each base draw outside [Minimum, Maximum] is
 * discarded and redrawn. The factory builds the base from resampling parameters and copies their
 * limits over; other parameter types give null.
 */
using System;
using System.Collections.Generic;
using ZenmeTix.Annotations;
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo.Distributions;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;

namespace ZenmeTix.MonteCarlo.Distributions {
	public class ResamplingContinuousDistribution : LimitingContinuousDistribution {
		public ResamplingContinuousDistribution(IDistribution baseDistribution)
			: base(baseDistribution) {
		}

		public override double Sample() {
			double value = BaseDistribution.Sample();
			// Both limits are inclusive; a draw equal to Minimum or Maximum is kept.
			while (value < Minimum || value > Maximum) {
				value = BaseDistribution.Sample();
			}

			return value;
		}

		/// <summary>
		/// Endless sequence; callers must bound it, for example with Take.
		/// </summary>
		public override IEnumerable<double> Samples() {
			while (true) {
				yield return Sample();
			}
		}

		public override void Samples(double[] values) {
			for (int i = 0; i < values.Length; i++) {
				values[i] = Sample();
			}
		}

		static public ResamplingContinuousDistribution WithParameters<T>(
			T parameters,
			Func<IDistributionParameters, Random, IDistribution> factory = null,
			Random randomSource = null) where T : IDistributionParameters {

			Ensure.ArgumentNotNull(parameters, nameof(parameters));

			factory = factory ?? DistributionFactory.DefaultFactoryMethod;
			randomSource = randomSource ?? new SystemRandomSource();

			var parametersType = parameters.GetType();
			// Matched by generic definition because T is not known here; dynamic then reads
			// BaseDistribution, Minimum and Maximum whatever the wrapped type is.
			if (parametersType.IsGenericType && parametersType.GetGenericTypeDefinition() == typeof(ResamplingDistributionParameters<>)) {
				dynamic resample = parameters;
				// A factory that cannot build the base yields null.
				var baseDistribution = factory((IDistributionParameters)resample.BaseDistribution, randomSource);
				if (baseDistribution == null) {
					return null;
				}

				return new ResamplingContinuousDistribution(baseDistribution) {
					Maximum = resample.Maximum,
					Minimum = resample.Minimum,
				};
			}

			return null;
		}
	}
}
