/*
 * Reduces an array of samples to a DistributionStatisticsExtended holding minimum, maximum, mean,
 * a 1%-trimmed mean, standard deviation, twenty-seven percentiles, a P10/P90 ratio and a PMean
 * fraction. GetStatisticsExtended sets every property of that class. The class itself only carries
 * the results, and its Newtonsoft attributes give the fractional percentiles dotted JSON keys. An
 * optional converter, such as a unit change, is applied to each finished figure. The caller's
 * array is reordered in place and is left sorted ascending.
 */
using MathNet.Numerics.Statistics;
using System;
using System.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics;
using Newtonsoft.Json;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    public static class DistribStatsExt
    {
        /// <summary>
        /// The converter acts on results, not on samples, so Mean is the converted raw mean and
        /// StandardDeviation the converted raw deviation. PMean is a fraction and is never
        /// converted: it is one minus the average-definition quantile rank of the raw mean, so it
        /// falls as more samples lie below the mean.
        /// </summary>
        public static IDistributionStatistics GetStatisticsExtended(this double[] samples, Func<double,double> converter = null)
        {
            // Input that IsNullOrEmpty flags returns the shared DistributionStatistics.NaN object
            // without any computation.
            if (samples.IsNullOrEmpty()) return DistributionStatistics.NaN;

            try
            {
                // Without a converter every figure is reported in the samples' own units.
                converter ??= x => x;

                // Each Pxx label counts down from the top, so P90 reads quantile 0.10 and P10
                // reads 0.90, and P66_7 and P33_3 read 0.333 and 0.667. R7 interpolates linearly
                // at position (n−1)p+1: for samples 1 to 5 with p = 0.10 the position is 1.4,
                // which gives the value 1.4. The Inplace calls reorder the array as they go, but
                // the values stay the same, so later quantiles are unaffected.
                var stats = new DistributionStatisticsExtended
                {
                    Minimum = converter(ArrayStatistics.Minimum(samples)),
                    P99_9 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.001, QuantileDefinition.R7)),
                    P99 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.01, QuantileDefinition.R7)),
                    P98 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.02, QuantileDefinition.R7)),
                    P95 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.05, QuantileDefinition.R7)),
                    P90 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.10, QuantileDefinition.R7)),
                    P85 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.15, QuantileDefinition.R7)),
                    P80 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.20, QuantileDefinition.R7)),
                    P75 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.25, QuantileDefinition.R7)),
                    P70 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.30, QuantileDefinition.R7)),
                    P66_7 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.333, QuantileDefinition.R7)),
                    P65 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.35, QuantileDefinition.R7)),
                    P60 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.40, QuantileDefinition.R7)),
                    P55 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.45, QuantileDefinition.R7)),
                    P50 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.50, QuantileDefinition.R7)),
                    P45 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.55, QuantileDefinition.R7)),
                    P40 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.60, QuantileDefinition.R7)),
                    P35 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.65, QuantileDefinition.R7)),
                    P33_3 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.667, QuantileDefinition.R7)),
                    P30 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.70, QuantileDefinition.R7)),
                    P25 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.75, QuantileDefinition.R7)),
                    P20 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.80, QuantileDefinition.R7)),
                    P15 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.85, QuantileDefinition.R7)),
                    P10 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.90, QuantileDefinition.R7)),
                    P05 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.95, QuantileDefinition.R7)),
                    P02 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.98, QuantileDefinition.R7)),
                    P01 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.99, QuantileDefinition.R7)),
                    P0_1 = converter(ArrayStatistics.QuantileCustomInplace(samples, 0.999, QuantileDefinition.R7)),
                    Maximum = converter(ArrayStatistics.Maximum(samples)),
                    Mean = converter(samples.Average())
                };
                // Computed from the already converted P10 and P90. Because this is double
                // division, a zero P90 yields infinity or NaN rather than throwing.
                stats.P10P90Ratio = stats.P10 / stats.P90;

                // Clipped mean = mean after discarding the lowest and highest 1% of samples
                Array.Sort(samples);
                // Rounds the 1% trim up to whole samples per end: 250 samples give ceil(2.5) = 3,
                // 100 give 1, and any non-empty array trims at least one from each end. The sort
                // must come first so that Skip and Take drop the smallest and largest values.
                int clipCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(samples.Length) / 100));
                // With one or two samples the Take count is −1 or 0, which yields nothing, and for
                // that case FallbackIfEmpty is handed a one-element sequence holding the
                // whole-sample mean. For 250 samples the middle 244 are averaged.
                stats.ClippedMean = converter(samples
                    .Skip(clipCount)
                    .Take(samples.Length - 2 * clipCount)
                    .FallbackIfEmpty(new[] { samples.Average() })
                    .Average());

                // PMean
                stats.PMean = 1 - samples.QuantileRank(samples.Average(), RankDefinition.Average);

                // MathNet returns the unbiased (n−1) sample deviation here, which is NaN for a
                // single sample. The converter is then applied to that spread.
                stats.StandardDeviation = converter(ArrayStatistics.StandardDeviation(samples));
                return stats;
            }
            catch
            {
                // Any exception, including one thrown by the converter, discards the partly filled
                // object and returns the same NaN result as empty input. By this point the array
                // may already have been reordered.
                return DistributionStatistics.NaN;
            }
        }
    }

    /// <summary>
    /// Class to save distribution statistics calculated
    /// </summary>
    [JsonObject]
    public class DistributionStatisticsExtended : IDistributionStatistics
    {
        /// <summary>
        /// Minimum value
        /// </summary>
        [JsonProperty]
        public double Minimum { get; set; }

        /// <summary>
        /// 99.9th percentile
        /// </summary>
        [JsonProperty(PropertyName = "P99.9")]
        public double P99_9 { get; set; }

        /// <summary>
        /// 99th percentile
        /// </summary>
        [JsonProperty]
        public double P99 { get; set; }

        /// <summary>
        /// 98th percentile
        /// </summary>
        [JsonProperty]
        public double P98 { get; set; }

        /// <summary>
        /// 95th percentile
        /// </summary>
        [JsonProperty]
        public double P95 { get; set; }

        /// <summary>
        /// 90th percentile
        /// </summary>
        [JsonProperty]
        public double P90 { get; set; }

        /// <summary>
        /// 85th percentile
        /// </summary>
        [JsonProperty]
        public double P85 { get; set; }

        /// <summary>
        /// 80th percentile
        /// </summary>
        [JsonProperty]
        public double P80 { get; set; }

        /// <summary>
        /// 75th percentile
        /// </summary>
        [JsonProperty]
        public double P75 { get; set; }

        /// <summary>
        /// 70th percentile
        /// </summary>
        [JsonProperty]
        public double P70 { get; set; }

        /// <summary>
        /// 66.7th percentile
        /// </summary>
        [JsonProperty(PropertyName = "P66.7")]
        public double P66_7 { get; set; }

        /// <summary>
        /// 65th percentile
        /// </summary>
        [JsonProperty]
        public double P65 { get; set; }

        /// <summary>
        /// 60th percentile
        /// </summary>
        [JsonProperty]
        public double P60 { get; set; }

        /// <summary>
        /// 55th percentile
        /// </summary>
        [JsonProperty]
        public double P55 { get; set; }

        /// <summary>
        /// 50th percentile
        /// </summary>
        [JsonProperty]
        public double P50 { get; set; }
        /// <summary>
        /// Left out of JSON so the median is written only once, under P50.
        /// </summary>
        [JsonIgnore]
        public double Median => P50;

        /// <summary>
        /// Mean value
        /// </summary>
        [JsonProperty]
        public double Mean { get; set; }

        /// <summary>
        /// Mean value after discarding the lowest and highest 1% of samples
        /// </summary>
        [JsonProperty]
        public double ClippedMean { get; set; }

        /// <summary>
        /// Percentile where mean value is found
        /// </summary>
        [JsonProperty]
        public double PMean { get; set; }

        /// <summary>
        /// 45th percentile
        /// </summary>
        [JsonProperty]
        public double P45 { get; set; }

        /// <summary>
        /// 40th percentile
        /// </summary>
        [JsonProperty]
        public double P40 { get; set; }

        /// <summary>
        /// 35th percentile
        /// </summary>
        [JsonProperty]
        public double P35 { get; set; }

        /// <summary>
        /// 33.3th percentile
        /// </summary>
        [JsonProperty(PropertyName = "P33.3")]
        public double P33_3 { get; set; }

        /// <summary>
        /// 30th percentile
        /// </summary>
        [JsonProperty]
        public double P30 { get; set; }

        /// <summary>
        /// 25th percentile
        /// </summary>
        [JsonProperty]
        public double P25 { get; set; }

        /// <summary>
        /// 20th percentile
        /// </summary>
        [JsonProperty]
        public double P20 { get; set; }

        /// <summary>
        /// 15th percentile
        /// </summary>
        [JsonProperty]
        public double P15 { get; set; }

        /// <summary>
        /// 10th percentile
        /// </summary>
        [JsonProperty]
        public double P10 { get; set; }

        /// <summary>
        /// 5th percentile
        /// </summary>
        [JsonProperty]
        public double P05 { get; set; }

        /// <summary>
        /// 2nd percentile
        /// </summary>
        [JsonProperty]
        public double P02 { get; set; }

        /// <summary>
        /// 1st percentile
        /// </summary>
        [JsonProperty]
        public double P01 { get; set; }

        /// <summary>
        /// 0.1th percentile
        /// </summary>
        [JsonProperty(PropertyName = "P00.1")]
        public double P0_1 { get; set; }

        /// <summary>
        /// Maximum value
        /// </summary>
        [JsonProperty]
        public double Maximum { get; set; }

        /// <summary>
        /// P10 / P90
        /// </summary>
        [JsonProperty]
        public double P10P90Ratio { get; set; }

        /// <summary>
        /// Standard deviation
        /// </summary>
        [JsonProperty]
        public double StandardDeviation { get; set; }
    }
}
