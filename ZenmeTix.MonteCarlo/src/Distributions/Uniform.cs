using System;
using MathNet.Numerics.Distributions;
using ZenmeTix.Utility;

namespace ZenmeTix.MonteCarlo.Distributions
{
    public static class Uniform
    {
        /// <summary>
        /// Creates a continuous uniform distribution from uniform parameters; null for other or
        /// invalid parameters.
        /// </summary>
        public static ContinuousUniform WithParameters(IDistributionParameters parameters, Random randomSource = null)
        {
            if (parameters is UniformParameters.WithMinMax minMax && minMax.IsValid()
                && ContinuousUniform.IsValidParameterSet(minMax.Minimum, minMax.Maximum))
            {
                return new ContinuousUniform(minMax.Minimum, minMax.Maximum, randomSource);
            }

            if (parameters is UniformParameters.WithPercentiles percentiles && percentiles.IsValid())
            {
                return WithPercentiles(percentiles.Percentile1, percentiles.Value1, percentiles.Percentile2, percentiles.Value2, randomSource);
            }

            return null;
        }

        /// <summary>
        /// The uniform distribution through two percentile and value pairs. When the larger value
        /// has the smaller percentile the percentiles are read as exceedance probabilities (P90 is
        /// the low value), otherwise as cumulative ones.
        /// </summary>
        private static ContinuousUniform WithPercentiles(double percentile1, double value1, double percentile2, double value2, Random randomSource = null)
        {
            double low = Math.Min(value1, value2), high = Math.Max(value1, value2);
            double pLow = value1 <= value2 ? percentile1 : percentile2;
            double pHigh = value1 <= value2 ? percentile2 : percentile1;
            if (pLow > pHigh)
            {
                pLow = 1d - pLow;
                pHigh = 1d - pHigh;
            }

            if (pHigh <= pLow) return null;

            var width = (high - low) / (pHigh - pLow);
            var lower = low - pLow * width;
            var upper = lower + width;
            return ContinuousUniform.IsValidParameterSet(lower, upper) ? new ContinuousUniform(lower, upper, randomSource) : null;
        }
    }
}
