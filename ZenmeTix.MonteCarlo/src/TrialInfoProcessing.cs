/*
 * Selects subsets of trial results. The two range filters keep a contiguous run of ranked trials
 * bounded by percentile or value limits. The window filter picks trials around chosen percentiles
 * and, optionally, around the mean, tagging each pick with its reference percentile and offset.
 * Every filter first ranks the list it is given in place with midpoint plotting positions, then
 * reads Rank, Percentile and list position from that result. A NaN limit means that side has no
 * bound.
 */
using ZenmeTix.Annotations;
using MathNet.Numerics.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace ZenmeTix.MonteCarlo
{
    public class RangeOfPercentilesFilter : ITrialInfoFilter
    {
        public TrialInfoList Filter(IEnumerable<TrialInfo> infos)
        {
            // The sequence is wrapped in a new TrialInfoList, so it is that copy which gets
            // ranked.
            return filter(new TrialInfoList(infos), UpperLimit, LowerLimit);

        }
        public TrialInfoList Filter(TrialInfoList infos)
        {
            return filter(infos, UpperLimit, LowerLimit);
        }
        private TrialInfoList filter(
                                       TrialInfoList infos,
                [TrustedAttribute] double           upperLimit,
                [TrustedAttribute] double           lowerLimit)
        {
            // Ranking sets the Percentile values that the limits are compared against below.
            infos.RankByValue(ProbitPlottingMethod.Midpoint);

            if (double.IsNaN(lowerLimit))
            {
                lowerLimit = double.NegativeInfinity;
            }
            if (double.IsNaN(upperLimit))
            {
                upperLimit = double.PositiveInfinity;
            }

            // SkipWhile drops leading trials while their percentile exceeds lowerLimit. TakeWhile
            // then keeps the following trials only while their percentile exceeds upperLimit, so
            // the result stops at the first trial that fails.
            var filtered = infos.SkipWhile(
                                info => info.Percentile > lowerLimit).TakeWhile(
                                info => info.Percentile > upperLimit);
            return new TrialInfoList(filtered);
        }
        public double UpperLimit { get; set; }
        public double LowerLimit { get; set; }
        public override string ToString()
        {
            // Limits are stored as fractions, so 0.05 prints as P5.000.
            return $"P{this.LowerLimit*100:n3} - P{this.UpperLimit*100:n3}";
        }
    }
    public class RangeOfValuesFilter : ITrialInfoFilter
    {
        public TrialInfoList Filter(IEnumerable<TrialInfo> infos)
        {
            return filter(new TrialInfoList(infos), UpperLimit, LowerLimit);

        }
        public TrialInfoList Filter(TrialInfoList infos)
        {
            return filter(infos, UpperLimit, LowerLimit);
        }
        private TrialInfoList filter(
                                             TrialInfoList  infos,
                [TrustedAttribute]   double           upperLimit,
                [TrustedAttribute]   double           lowerLimit)
        {
            infos.RankByValue(ProbitPlottingMethod.Midpoint);

            if (double.IsNaN(lowerLimit))
            {
                lowerLimit = double.NegativeInfinity;
            }
            if (double.IsNaN(upperLimit))
            {
                upperLimit = double.PositiveInfinity;
            }

            // With the ranked values in list order 1, 2, …, 10, a lower limit of 3 and an upper
            // limit of 8 keep 3 to 7, so the upper limit itself is excluded.
            var filtered = infos.SkipWhile(
                info => info.Value < lowerLimit).TakeWhile(
                info => info.Value < upperLimit);
            return new TrialInfoList(filtered);
        }
        public override string ToString()
        {
            return $"{this.LowerLimit:n3} - {this.UpperLimit:n3}";
        }
        public double UpperLimit { get; set; }
        public double LowerLimit { get; set; }
    }

    public class WindowAroundPercentilesFilter : ITrialInfoFilter
    {
        public TrialInfoList Filter(TrialInfoList infos)
        {
            return filter(
                Percentages,
                WindowHalfWidth,
                infos,
                MeanCalculationMethod);
        }
        public TrialInfoList Filter(IEnumerable<TrialInfo> infos)
        {
            return filter(
                Percentages,
                WindowHalfWidth,
                new TrialInfoList(infos),
                MeanCalculationMethod);
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            bool writtenMean = false;
            foreach (var percentage in this.Percentages)
            {
                // The mean line is written once, just before the first percentage of 0.5 or more;
                // if there is no such percentage, it isn't written.
                if (!writtenMean && this.MeanCalculationMethod != MeanCalculationMethod.None &&
                    percentage >= 0.5)
                {
                    sb.AppendLine($"Mean ± {WindowHalfWidth} trials"); writtenMean = true;
                }
                sb.AppendLine($"P{percentage * 100} ± {WindowHalfWidth} trials");
            }
            return sb.ToString();
        }

        private TrialInfoList filter(
            IEnumerable<double> percentages,
            int windowHalfWidth,
            TrialInfoList infos,
            MeanCalculationMethod meanCalculationMethod)
        {
            TrialInfoList results = new TrialInfoList();
            // A null Percentages property is treated as an empty list, so only the mean window can
            // be produced.
            percentages = percentages ?? Enumerable.Empty<double>();

            infos.RankByValue(ProbitPlottingMethod.Midpoint);
            // The values are copied because the quantile call works in place on this array, and
            // the same array is reused for each percentage and for the mean.
            var rankedValues = infos.Values.ToArray();

            foreach (var percentage in percentages)
            {
                TrialInfo centralInfo = findFirstTrialThatDoesNotExceedPercentageValue(
                                            percentage,
                                            infos,
                                            rankedValues);
                addTrialAndWindowTrials(centralInfo, windowHalfWidth, infos, results);
            }

            if (this.MeanCalculationMethod != MeanCalculationMethod.None)
            {
                var meanInfo = this.findMeanInfo(infos, rankedValues, meanCalculationMethod);
                addTrialAndWindowTrials(meanInfo, windowHalfWidth, infos, results);
            }

            return results;
        }

        private TrialInfo findFirstTrialThatDoesNotExceedPercentageValue(
                                   double percentile,
                                   TrialInfoList infos,
                                   double[] scratch)
        {
            // The quantile is taken at 1 - percentile, so a percentile of 0.1 asks for the R7 0.9
            // quantile of the values.
            var valueAtPercentile = ArrayStatistics.QuantileCustomInplace(scratch, 1 - percentile, QuantileDefinition.R7);
            // The trial just before the first value at or above the quantile is chosen. For list
            // values 1, 2, 3, 4 and a quantile of 2.5, FindIndex gives 2 and the trial with value
            // 2 is returned. No match picks the last trial, and a match at 0 picks the first.
            var index = infos.FindIndex(
                                info => info.Value >= valueAtPercentile);

            if (index == -1)
            {
                index = infos.Count;
            }
            if (index == 0)
            {
                index += 1;
            }
            var info = infos[index - 1];
            return new TrialInfo(
                info.Trial,
                info.Value,
                info.Rank,
                info.Percentile,
                referencePercentile: percentile);
        }

        private void addTrialAndWindowTrials(
            TrialInfo         centralInfo,
            int               windowHalfWidth,
            TrialInfoList     infos,
            TrialInfoList     results
            )
        {
            // Left neighbours are added farthest first, so the results stay in rank order. Rank is
            // used directly as the list position.
            for (int ii = windowHalfWidth; ii > 0; ii--)
            {
                // Positions before the start of the list are skipped, so a window near an edge is
                // shorter.
                if (centralInfo.Rank - ii >= 0)
                {
                    var info = infos[centralInfo.Rank - ii];
                    results.Add(new TrialInfo(
                        info.Trial,
                        info.Value,
                        centralInfo.Rank - ii,
                        info.Percentile,
                        referencePercentile: centralInfo.ReferencePercentile,
                        offsetFromReference: -ii));
                }
            }
            results.Add(centralInfo);
            // Add values at specified width on the right side of the window:
            for (int ii = 1; ii <= windowHalfWidth; ii++)
            {
                // Positions past the end are skipped in the same way.
                if (centralInfo.Rank + ii < infos.Count)
                {
                    var info = infos[centralInfo.Rank + ii];
                    results.Add(new TrialInfo(
                        info.Trial,
                        info.Value,
                        centralInfo.Rank + ii,
                        info.Percentile,
                        referencePercentile: centralInfo.ReferencePercentile,
                        offsetFromReference: ii));
                }
            }
        }

        private TrialInfo findMeanInfo(
            TrialInfoList infos,
            double[] rankedValues,
            MeanCalculationMethod meanCalculationMethod)
        {
            double mean = this.calculateMean(meanCalculationMethod, rankedValues);
            // The mean trial is the one before the first value at or above the mean. A result of
            // -1 or -2 (no match) is clamped to 0.
            var meanIndex = infos.FindIndex(info => info.Value >= mean) - 1;
            if (meanIndex <= 0)
            {
                meanIndex = 0;
            }
            var meanInfo = infos[meanIndex];

            // Here the percentile is recomputed from position. With meanIndex 2 and 10 trials,
            // both the percentile and the reference are 0.8, with offset 0.
            return new TrialInfo(
                meanInfo.Trial,
                meanInfo.Value,
                meanIndex,
                1.0 - Convert.ToDouble(meanIndex) / Convert.ToDouble(infos.Count),
                1.0 - Convert.ToDouble(meanIndex) / Convert.ToDouble(infos.Count),
                0);
        }

        private double calculateMean(
            MeanCalculationMethod method,
            double[] scratch)
        {
            switch (method)
            {
                case MeanCalculationMethod.None:
                    return double.NaN;
                case MeanCalculationMethod.Arithmetic:
                    return scratch.GetStatistics().Mean;
                case MeanCalculationMethod.Truncated:
                    return scratch.GetStatistics().ClippedMean;
                default:
                    // Enum values not handled above throw.
                    throw new ArgumentException("method");
            }
        }

        public MeanCalculationMethod MeanCalculationMethod { get; set; }
        public IEnumerable<double> Percentages { get; set; }

        public int WindowHalfWidth
        {
            get { return _WindowHalfWidth; }
            set
            {
                // Negative widths throw. Zero is allowed and keeps only the central trial of each
                // window.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(WindowHalfWidth), "Must be > 0.");
                }
                _WindowHalfWidth = value;
            }
        }
        private int _WindowHalfWidth;
    }
}
