using System;
using ZenmeTix.Utility;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo.Distributions
{
	public static class Normal
	{
		/// <summary>
		/// Create a normal distribution based on two known inverse cumulative probabilities.
		/// </summary>
		/// <param name="percentile1">
		/// Percentile 1; also known as F(x1).
		/// </param>
		/// <param name="value1">
		/// Value 1; also known as x1.
		/// </param>
		/// <param name="percentile2">
		/// Percentile 2; also known as F(x2).
		/// </param>
		/// <param name="value2">
		/// Value 2; also known as x2.
		/// </param>
		/// <param name="randomSource">
		/// Provides a random source for sampling. Can be null if sampling will never be used.
		/// </param>
		/// <returns>
		/// The normal distribution that is constructed using the provided parameters, or null if those parameters are
		/// invalid.
		/// </returns>
		public static MathNet.Numerics.Distributions.Normal WithPercentiles(
			double percentile1,
			double value1,
			double percentile2,
			double value2,
			Random randomSource = null )
		{
			// σ = (x1 − x2) / (z1 − z2), where z is the standard normal quantile. For P90 = 20 and
			// P10 = 0: z = ±1.2816, so σ = 20 / 2.563 ≈ 7.80. If the values are given in reverse
			// order, σ comes out negative.
			double sigma =
				( value1 - value2 ) /
				( MathNet.Numerics.Distributions.Normal.InvCDF( 0.0, 1.0, percentile1 )
					- MathNet.Numerics.Distributions.Normal.InvCDF( 0.0, 1.0, percentile2 ) );

			// μ = x1 − z1·σ. In the example above this gives 20 − 1.2816·7.80 ≈ 10.
			double mu =
				value1
				- MathNet.Numerics.Distributions.Normal.InvCDF( 0.0, 1.0, percentile1 )
				* sigma;

			// σ is taken as an absolute value, so a negative result from reversed inputs still
			// works. Equal percentiles divide by zero, and percentiles of 0 or 1 give infinite z;
			// either way the result is infinite or NaN, fails this check, and returns null.
			if( !MathNet.Numerics.Distributions.Normal.IsValidParameterSet( mu, Math.Abs( sigma ) ) )
			{
				return null;
			}
			return new MathNet.Numerics.Distributions.Normal( mu, Math.Abs( sigma ), randomSource );
		}
		
		/// <summary>
		/// Create a normal distribution based on a known mean and inverse cumulative probability.
		/// </summary>
		/// <param name="percentile">
		/// The percentile; also known as F(x).
		/// </param>
		/// <param name="value">
		/// The known value at the given percentile; also known as x.
		/// </param>
		/// <param name="mean">
		/// The mean.
		/// </param>
		/// <param name="randomSource">
		/// Provides a random source for sampling. Can be null if sampling will never be used.
		/// </param>
		/// <returns>
		/// The normal distribution that is constructed using the provided parameters, or null if those parameters are
		/// invalid.
		/// </returns>
		/// <remarks>
		/// This is equivalent to calling WithPercentiles( 0.5, mean, percentile, value ), or by using
		/// algebra to rearrange z = (x − μ) / σ and calculate s = (x1 − mean) / z.
		/// </remarks>
		public static MathNet.Numerics.Distributions.Normal WithPercentileMean(
			double percentile,
			double value,
			double mean,
			Random randomSource = null )
		{
			// The mean is passed in as the 0.5 percentile, which holds because a normal's median
			// equals its mean. If percentile is 0.5, the call returns null.
			return WithPercentiles( 0.5, mean, percentile, value, randomSource );
		}
		
		/// <summary>
		/// Instantiates a normal distribution from a set of distribution parameters.
		/// </summary>
		/// <param name="parameters">
		/// Provides parameters that describe the set of parameters of a normal distribution.
		/// </param>
		/// <param name="randomSource">
		/// Provides a random source for sampling. Can be null if sampling will never be used.
		/// </param>
		public static MathNet.Numerics.Distributions.Normal WithParameters(
			IDistributionParameters parameters,
			Random randomSource = null )
		{
			// The parameter types are tried in turn. A WithMeanStdDev that fails the check falls
			// through the remaining tests and ends with null.
			var muSigParams = parameters as NormalParameters.WithMeanStdDev;
			if( muSigParams != null
				&& MathNet.Numerics.Distributions.Normal.IsValidParameterSet(muSigParams.Mean, Math.Abs( muSigParams.StdDev ) ) )
			{
				return new MathNet.Numerics.Distributions.Normal( muSigParams.Mean, Math.Abs( muSigParams.StdDev ), randomSource );
			}
			
			var musigVarParams = parameters as NormalParameters.WithMeanVar;
			if( musigVarParams != null
			    && MathNet.Numerics.Distributions.Normal.IsValidParameterSet( musigVarParams.Mean, Math.Abs( musigVarParams.Var ) ) )
			{
				// The variance goes to MathNet as its absolute value, as in the check above.
				return MathNet.Numerics.Distributions.Normal.WithMeanVariance( musigVarParams.Mean, Math.Abs( musigVarParams.Var ), randomSource );
			}
			
			var pm = parameters as NormalParameters.WithPercentileMean;
			if( pm != null )
			{
				return WithPercentileMean( pm.Percentile, pm.Value, pm.Mean, randomSource );
			}
			
			var perc = parameters as NormalParameters.WithPercentiles;
			if( perc != null )
			{
				return WithPercentiles( perc.Percentile1, perc.Value1, perc.Percentile2, perc.Value2, randomSource );
			}
			
			// Parameter sets of any other type, and null, give null rather than an exception.
			return null;
		}
	}
}
