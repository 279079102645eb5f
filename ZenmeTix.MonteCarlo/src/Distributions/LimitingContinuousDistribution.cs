using System;
using System.Collections.Generic;
using MathNet.Numerics.Distributions;

namespace ZenmeTix.MonteCarlo.Distributions {
	/// <summary>
	/// Wraps a continuous distribution and carries Minimum and Maximum limits. Subclasses decide
	/// how Sample uses the limits. The statistics below come straight from the base and ignore the
	/// limits.
	/// </summary>
	abstract public class LimitingContinuousDistribution : IContinuousDistribution {
		public double Minimum { get; set; } = Double.NegativeInfinity;

		public double Maximum { get; set; } = Double.PositiveInfinity;

		public abstract double Sample();

		public abstract IEnumerable<double> Samples();

		public abstract void Samples(double[] values);

		/// <summary>
		/// Throws InvalidOperationException unless the base distribution is continuous.
		/// </summary>
		protected LimitingContinuousDistribution(double minimum, double maximum, IDistribution baseDistribution) {
			if (baseDistribution is IContinuousDistribution continuous) {
				BaseDistribution = continuous;
				Minimum = minimum;
				Maximum = maximum;
			} else {
				throw new InvalidOperationException($"{nameof(LimitingContinuousDistribution)} require an {nameof(IContinuousDistribution)}");
			}
		}

		/// <summary>
		/// Limits start at the base distribution's own Minimum and Maximum. If the base is not
		/// continuous, BaseDistribution is left null and the limits stay infinite.
		/// </summary>
		protected LimitingContinuousDistribution(IDistribution baseDistribution) {
			if (baseDistribution is IContinuousDistribution continuous) {
				BaseDistribution = continuous;
				Minimum = continuous.Minimum;
				Maximum = continuous.Maximum;
			}
		}

		public IContinuousDistribution BaseDistribution { get; protected set; }

		#region UnivariateDistribution Implementation

		/// <summary>
		/// 	Gets or sets the random number generator of the wrapped distribution. 
		/// </summary>
		public Random RandomSource {
			// Setting this replaces the base distribution's generator, so seeding here controls
			// its draws.
			get
			{
				return BaseDistribution.RandomSource;
			}
			set
			{
				BaseDistribution.RandomSource = value;
			}
		}

		/// <summary>
		/// 	Gets the entropy of the probability distribution. 
		/// </summary>
		public double Entropy => BaseDistribution.Entropy;

		/// <summary>
		/// 	Gets the mean of distribution. 
		/// </summary>
		public double Mean => BaseDistribution.Mean;

		/// <summary>
		/// 	Gets the median of the distribution. 
		/// </summary>
		public double Median => BaseDistribution.Median;

		/// <summary>
		/// 	Gets the mode of the distribution. 
		/// </summary>
		public double Mode => BaseDistribution.Mode;

		/// <summary>
		/// 	Gets the skewness of the distribution. 
		/// </summary>
		public double Skewness => BaseDistribution.Skewness;

		/// <summary>
		/// 	Gets the standard deviation of the probability distribution. 
		/// </summary>
		public double StdDev => BaseDistribution.StdDev;

		/// <summary>
		/// 	Gets the variance (mean squared deviation) of the probability distribution. 
		/// </summary>
		public double Variance => BaseDistribution.Variance;

		/// <summary>
		/// 	Computes the cumulative distribution function. CDF(x).
		/// </summary>
		/// <example><code> var c = dist.CumulativeDistribution(0.1); </code></example>
		/// <param name = "x">The location at which to compute the cumulative distribution function.</param>
		/// <returns>The cumulative distribution at location <paramref name="x"/>.</returns>
		public double CumulativeDistribution(double x) {
			// This is the base distribution's CDF, not one rescaled to the Minimum..Maximum range.
			return BaseDistribution.CumulativeDistribution(x);
		}

		/// <summary>
		/// 	Computes the density function. PDF(x).
		/// </summary>
		/// <remarks> This is also known as the probability distribution function. </remarks>
		/// <example><code> var d = dist.Density(0.1); </code></example>
		/// <param name = "x">The location at which to compute the desnity. </param>
		/// <returns>The density at <paramref name="x"/>, i.e. <c>P(X=x)</c>. </returns>
		public double Density(double x) {
			return BaseDistribution.Density(x);
		}

		/// <summary>
		/// 	Computes the log density function.  LogPDF(x) = Ln(PDF(x))
		/// </summary>
		/// <param name = "x">The location at which to compute the desnity. </param>
		/// <returns>The log density at <paramref name="x"/>, i.e. <c>Ln(P(X=x))</c> </returns>
		/// <remarks> This method could provide better numerical accuracy for small density values. </remarks>
		public double DensityLn(double x) {
			return BaseDistribution.DensityLn(x);
		}

		#endregion
	}
}
