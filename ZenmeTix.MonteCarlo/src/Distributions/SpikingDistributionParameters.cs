/*
 * Factory that wraps a base distribution's parameters in spiking parameters with optional limits,
 * and holds the "spiked" type key.
 */
namespace ZenmeTix.MonteCarlo.Distributions {
	public class SpikingDistributionParameters {
		public static SpikingDistributionParameters<T> CreateNew<T>(T baseDistribution, double minimum = double.NaN, double maximum = double.NaN)
			where T : IDistributionParameters {
			return new SpikingDistributionParameters<T> {
				BaseDistribution = baseDistribution,
				Minimum = minimum,
				Maximum = maximum,
			};
		}

		public static string Key = "spiked";
	}
}
