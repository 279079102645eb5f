using MathNet.Numerics.Distributions;

namespace ZenmeTix.MonteCarlo
{
	/// <summary>
	/// Summary statistics of a sampled or parameterised distribution.
	/// </summary>
	public interface IDistributionStatistics
	{
		double Minimum { get; }
		double P99 { get; }
		double P90 { get; }
		/// <summary>Gets the 50th percentile or the median: P(X &lt;= x) = 0.5.</summary>
		/// <seealso cref="Median"/>
		double P50 { get; }
		/// <summary>Gets the 50th percentile or the median: P(X &lt;= x) = 0.5 : P50.</summary>
		/// <seealso cref="P50"/>
		double Median { get; }
		double Mean { get; }
		/// <summary>
		/// ClippedMean and PMean sit between the median and P10 in this list.
		/// </summary>
		double ClippedMean { get; }
		double PMean { get; }
		double P10 { get; }
		double P01 { get; }
		double Maximum { get; }
		/// <summary>
		/// Ratio of P10 to P90, as the name says.
		/// </summary>
		double P10P90Ratio { get; }
	}
}
