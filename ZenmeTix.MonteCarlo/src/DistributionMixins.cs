/*
 * Computes summary statistics for Monte Carlo output. The array overloads give the minimum, the
 * 1st, 10th, 50th, 90th and 99th percentiles, the maximum, the mean, a trimmed mean with 1% cut
 * from each tail, the share of samples above the mean and the P90/P10 ratio. The distribution
 * overload draws a Latin hypercube sample and passes it to the double overload. Null or empty
 * input, or any exception, yields DistributionStatistics.NaN.
 */
using System;
using System.Linq;

using MathNet.Numerics.Distributions;
using MathNet.Numerics.Statistics;

namespace ZenmeTix.MonteCarlo
{
   public static class DistributionMixins
   {
      public static DistributionStatistics GetStatistics(this double[] samples, Func<double, double> converter = null)
      {
         if (samples.IsNullOrEmpty()) return DistributionStatistics.NaN;

         try
         {
            converter = converter ?? (x => x);

            // Each of these statistics is computed on the raw samples and only then passed through
            // the converter.
            var minimum = converter(ArrayStatistics.Minimum(samples));
            // QuantileCustomInplace reorders the caller's array as it works, and Array.Sort below
            // leaves it sorted, so callers get their array back rearranged.
            var p01 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.01, QuantileDefinition.Excel));
            var p10 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.1, QuantileDefinition.Excel));
            var p50 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.5, QuantileDefinition.Excel));
            var p90 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.9, QuantileDefinition.Excel));
            var p99 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.99, QuantileDefinition.Excel));
            var maximum = converter(ArrayStatistics.Maximum(samples));
            var mean = converter(samples.Average());

            Array.Sort(samples);

            // Trim is 1% of the count rounded up, cut from each end: 250 samples give ceiling(2.5)
            // = 3, so the mean uses sorted positions 3 through 246, which is 244 values.
            var trim = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(samples.Length) / 100d));
            // With fewer than three samples the trim covers everything (1 sample: trim 1, Take(-1)
            // yields nothing), so the converted mean is used instead.
            double trimmedMean = samples.Skip(trim).Take(samples.Length - 2 * trim).Select(converter).FallbackIfEmpty(new[] { mean }).Average();
            // Share of converted samples lying above the converted mean, as one minus the mean's
            // quantile rank with ties averaged.
            var exceedMean = 1d - Statistics.QuantileRank(samples.Select(converter), mean, RankDefinition.Average);

            // The last argument is the P90/P10 spread ratio; a zero P10 gives infinity or NaN
            // rather than an exception.
            return new DistributionStatistics(minimum, p01, p10, p50, mean, trimmedMean, exceedMean, p90, p99, maximum, p90 / p10);
         }
         catch
         {
            return DistributionStatistics.NaN;
         }
      }

      public static DistributionStatistics GetStatistics(this float[] samples, Func<float, float> converter = null)
      {
         if (samples.IsNullOrEmpty()) return DistributionStatistics.NaN;

         try
         {
            converter = converter ?? (x => x);

            var minimum = converter(ArrayStatistics.Minimum(samples));
            var p01 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.01, QuantileDefinition.Excel));
            var p10 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.1, QuantileDefinition.Excel));
            var p50 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.5, QuantileDefinition.Excel));
            var p90 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.9, QuantileDefinition.Excel));
            var p99 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.99, QuantileDefinition.Excel));
            var maximum = converter(ArrayStatistics.Maximum(samples));
            var mean = converter(samples.Average());

            Array.Sort(samples);

            // Mirrors the double overload step by step, with the converter working on float
            // values.
            var trim = Convert.ToInt32(Math.Ceiling(Convert.ToSingle(samples.Length) / 100f));
            double trimmedMean = samples.Skip(trim).Take(samples.Length - 2 * trim).Select(converter).FallbackIfEmpty(new[] { mean }).Average();
            var exceedMean = 1d - Statistics.QuantileRank(samples.Select(converter), mean, RankDefinition.Average);

            return new DistributionStatistics(minimum, p01, p10, p50, mean, trimmedMean, exceedMean, p90, p99, maximum, p90 / p10);
         }
         catch
         {
            return DistributionStatistics.NaN;
         }
      }

      public static DistributionStatistics GetStatistics(this IContinuousDistribution distribution, Func<double, double> converter = null, int sampleCount = 10000)
      {
         if (distribution == null) return DistributionStatistics.NaN;

         converter = converter ?? (x => x);

         // One segment per requested sample, and Take bounds the sequence from Sample to exactly
         // sampleCount values; sampleCount 0 gives an empty array and so NaN statistics.
         var samples = new LatinHypercubeSampler(distribution) { SegmentCount = sampleCount }
            .Sample()
            .Take(sampleCount)
            .ToArray();

         return samples.GetStatistics(converter);
      }
   }
}
