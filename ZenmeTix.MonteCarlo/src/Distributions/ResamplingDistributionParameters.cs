/*
 * Parameters for a rejection-resampling cut around a base distribution's parameters, identified by
 * the "resample" key shared through the non-generic holder.
 */
using ZenmeTix.Annotations;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo.Distributions {
	static public class ResamplingDistributionParameters {
		static public string Key = "resample";
	}

	public class ResamplingDistributionParameters<T> : LimitingContinuousDistributionParameters<T>, ICopiesByValue<ResamplingDistributionParameters<T>>
		where T : IDistributionParameters {

		[JsonIgnore]
		public override string VirtualType => ResamplingDistributionParameters<T>.Key;

		public ResamplingDistributionParameters() {
		}

		public ResamplingDistributionParameters(double minimum, double maximum, T baseDistribution) {
			Minimum = minimum;
			Maximum = maximum;
			BaseDistribution = baseDistribution;
		}

		/// <summary>
		/// Deep-copies the base through its own Copy and shares the validator delegate; the limits
		/// are assigned before the base, so they are clamped only against this object's own
		/// unbounded limits at that point.
		/// </summary>
		new public ResamplingDistributionParameters<T> Copy() {
			return new ResamplingDistributionParameters<T>() {
				Minimum = Minimum,
				Maximum = Maximum,
				BaseDistribution = (T)BaseDistribution.Copy(),
				AbsoluteMaximum = AbsoluteMaximum,
				AbsoluteMinimum = AbsoluteMinimum,
				Validator = Validator,
			};
		}

		protected override IDistributionParameters copy() {
			return Copy();
		}

		static public string Key = ResamplingDistributionParameters.Key;
	}
}
