/*
 * Builds MathNet lognormal distributions from inputs stated as percentiles, a mean, or a ratio
 * between the 10th and 90th percentiles. It solves for mu and sigma through standard normal
 * quantiles z, using ln x = mu + sigma·z. Each method returns null when MathNet rejects the solved
 * mu and sigma. WithParameters chooses the method by the runtime type of the parameter object.
 */
using System;
using MathNet.Numerics.Random;
using MathNet.Numerics.Distributions;

namespace ZenmeTix.MonteCarlo.Distributions
{
    public static class LogNormal
    {
        /// <summary>
        /// Creates a log normal distribution defined by the provided percentile values.
        /// </summary>
        /// <param name="percentile1">The first percentile, e.g. 0.90</param>
        /// <param name="value1">The value at x-th percentile</param>
        /// <param name="percentile2">The second percentile</param>
        /// <param name="value2">The value at the y-th percentile</param>
        /// <returns>A LogNormal distribution</returns>
        public static MathNet.Numerics.Distributions.LogNormal WithPercentiles(double percentile1, double value1,
                                                                               double percentile2, double value2,
                                                                               System.Random randomSource = null)
        {
            // Sigma is the slope ln(value1/value2)/(z1 − z2); e.g. 0.9 → 20 and 0.1 → 5 give
            // 1.386/2.563 ≈ 0.541, and mu ≈ ln 10, the geometric midpoint. Equal percentiles
            // divide by zero.
            double val = (Math.Log(value1 / value2) / (MathNet.Numerics.Distributions.Normal.InvCDF(0d, 1d, percentile1) - MathNet.Numerics.Distributions.Normal.InvCDF(0d, 1d, percentile2)));

            double x = Math.Log(value1) - (MathNet.Numerics.Distributions.Normal.InvCDF(0d, 1d, percentile1) * val);

            // Only the absolute value of sigma is checked and then used to build the distribution.
            if (!MathNet.Numerics.Distributions.LogNormal.IsValidParameterSet(mu: x, sigma: Math.Abs(val)))
            {
                return null;
            }

            return new MathNet.Numerics.Distributions.LogNormal(mu: x, sigma: Math.Abs(val), randomSource: randomSource);
        }

        public static MathNet.Numerics.Distributions.LogNormal WithPercentileMean(double percentile,
                                                                                  double value,
                                                                                  double mean,
                                                                                  System.Random randomSource = null)
        {
            if (double.IsNaN(mean) ||
                double.IsNaN(value))
            {
                return null;
            }

            // Solves ln(mean/value) = sigma²/2 − z·sigma as a quadratic with roots z ± val; the
            // sign of mean − value picks the root, and a negative radicand makes val NaN. Example:
            // 0.9 → 20 with mean 10 gives val ≈ 0.506, sigma ≈ 1.788 and mu ≈ 0.705, which
            // reproduces mean e^(0.705 + 1.598) ≈ 10.
            var z = MathNet.Numerics.Distributions.Normal.InvCDF(0d, 1d, percentile);
            var val = Math.Sqrt((z * z) + 2 * Math.Log(mean / value));
            double sigma;

            if (mean < value)
            {
                sigma = (z + val);
            }
            else if (mean > value)
            {
                sigma = (z - val);
            }
            else
            {
                // Equal mean and value throw an ArgumentException instead of returning null like
                // the other failures.
                throw new ArgumentException("The mean and percentile value cannot be equal.");
            }

            double mu = Math.Log(value) - MathNet.Numerics.Distributions.Normal.InvCDF(0d, 1d, percentile) * sigma;

            if (!MathNet.Numerics.Distributions.LogNormal.IsValidParameterSet(mu, Math.Abs(sigma)))
            {
                return null;
            }

            return new MathNet.Numerics.Distributions.LogNormal(mu, Math.Abs(sigma), randomSource);
        }

        public static MathNet.Numerics.Distributions.LogNormal WithMeanPercentileRatio(double mean, double p10p90ratio, System.Random randomSouce = null)
        {
            // The 90th/10th ratio equals e^(2·z90·sigma), so sigma = ln(ratio)/(2·z90); a ratio of
            // 4 gives ≈ 0.541, and mu = ln(mean) − sigma²/2 makes the mean come out exactly.
            var sigma = (Math.Log(p10p90ratio) / 2d) / MathNet.Numerics.Distributions.Normal.InvCDF(0d, 1d, 0.90d);
            var mu = Math.Log(mean) - ((sigma * sigma) / 2d);

            if (!MathNet.Numerics.Distributions.LogNormal.IsValidParameterSet(mu, Math.Abs(sigma)))
            {
                return null;
            }

            return new MathNet.Numerics.Distributions.LogNormal(mu, Math.Abs(sigma), randomSouce);
        }
        public static MathNet.Numerics.Distributions.LogNormal WithPercentileAndPercentileRatio(double percentile, double value, double p10p90ratio, System.Random randomSouce = null)
        {
            var sigma = (Math.Log(p10p90ratio) / 2d) / MathNet.Numerics.Distributions.Normal.InvCDF(0d, 1d, 0.90d);
            // Sigma comes from the ratio as above. A mean is derived from it and the given
            // percentile value, and WithPercentileMean then solves mu and sigma again from that
            // mean and value.
            var mean = value * Math.Exp(-1d * sigma * MathNet.Numerics.Distributions.Normal.InvCDF(0d, 1d, 1d - percentile)) * Math.Exp((sigma * sigma) / 2d);

            return WithPercentileMean(percentile, value, mean, randomSouce);
        }


        /// <summary>
        /// Type tests run in order. A null argument matches none and yields null, and a WithMuSigma
        /// with invalid mu or sigma falls to the later tests and ends in null if none match.
        /// </summary>
        public static MathNet.Numerics.Distributions.LogNormal WithParameters(IDistributionParameters parameters,
                                                                              System.Random randomSource = null)
        {
            if (parameters is LognormalParameters.WithMuSigma muSigma &&
                MathNet.Numerics.Distributions.LogNormal.IsValidParameterSet(muSigma.Mu, Math.Abs(muSigma.Sigma)))
            {
                return new MathNet.Numerics.Distributions.LogNormal(muSigma.Mu, Math.Abs(muSigma.Sigma), randomSource);
            }
            else if (parameters is LognormalParameters.WithPercentileMean pctMean)
            {
                return WithPercentileMean(pctMean.Percentile, pctMean.Value, pctMean.Mean, randomSource);
            }
            else if (parameters is LognormalParameters.WithPercentiles pct)
            {
                return WithPercentiles(pct.Percentile1, pct.Value1, pct.Percentile2, pct.Value2, randomSource);
            }

            else if (parameters is LognormalParameters.WithMeanPercentileRatio pctratio)
            {
                return WithMeanPercentileRatio(pctratio.Mean, pctratio.PercentileRatio, randomSource);
            }
            else if (parameters is LognormalParameters.WithPercentileAndPercentileRatio pctpctratio)
            {
                return WithPercentileAndPercentileRatio(pctpctratio.Percentile, pctpctratio.Value, pctpctratio.PercentileRatio, randomSource);
            }

            return null;
        }
    }
}
