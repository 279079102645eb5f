/*
 * Computes probit plotting positions for a sample. Zeros are dropped, the rest are sorted
 * ascending, and the value at zero-based rank n gets the standard normal quantile of (n + offset)
 * / count. ProbitYValues returns only these quantiles. ProbitPairs pairs each value with its
 * quantile, optionally thins the pairs, and adds one fixed point at each end taken from the data's
 * statistics.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo;
using MathNet.Numerics.Distributions;
using System.Collections.Generic;
using System.Linq;
using MoreLinq;

namespace ZenmeTix.MonteCarlo
{
   /// <summary>
   /// Chooses the offset added to each zero-based rank: Midpoint adds 0.5 and Beveridge adds 0.
   /// </summary>
   public enum ProbitPlottingMethod
   {
      Beveridge = 1,
      Midpoint = 0
   }

   public struct ProbitPoint
   {
      public ProbitPoint(double probability, double value)
      {
         Probability = probability;
         Value = value;
      }
      /// <summary>
      /// Holds the standard normal quantile computed for Value, not a probability between 0 and 1.
      /// </summary>
      public double Probability;
      public double Value;
   }

   public static class Probit
   {
      public static IEnumerable<double> ProbitYValues(this IEnumerable<double> source, ProbitPlottingMethod method = ProbitPlottingMethod.Midpoint)
      {
         Ensure.ArgumentNotNull(source, nameof(source));

         // The ordered query is not materialized, so CaclulatePercentiles runs the filter and sort
         // once for Count and again for Select.
         return CaclulatePercentiles(
            source.Where(x => x != 0)
                  .OrderBy(x => x),
            method);
      }

      public static IEnumerable<ProbitPoint> ProbitPairs(this IEnumerable<double> source, int decimatedPointCount = -1, ProbitPlottingMethod method = ProbitPlottingMethod.Midpoint)
      {
         Ensure.ArgumentNotNull(source, nameof(source));

         var data =
            source.Where(x => x != 0)
                  .OrderBy(x => x)
                  .ToArray();

         var percentiles = CaclulatePercentiles(data, method);
         var probitPairs = data.Zip(percentiles, (v, p) => new ProbitPoint(p, v));
         // Only counts of 1 or more thin the pairs; the default of -1 keeps all of them.
         if (decimatedPointCount >= 1)
         {
            probitPairs = Decimate(probitPairs, decimatedPointCount);
         }

         var stats = data.GetStatistics();
         // The end points pair -2.32635 with P99 and 2.32635 with P01. They are added after
         // thinning, so thinning never removes them.
         return probitPairs.Prepend(new ProbitPoint(-2.32635, stats.P99)).Append(new ProbitPoint(2.32635, stats.P01));
      }

      private static IEnumerable<double> CaclulatePercentiles(IEnumerable<double> orderedAndFiltered, ProbitPlottingMethod method)
      {
         var offset = method == ProbitPlottingMethod.Midpoint ? 0.5 : 0d;

         int totalCount = orderedAndFiltered.Count();
         // With Midpoint and four values the probabilities are 0.125, 0.375, 0.625 and 0.875,
         // giving about -1.15, -0.32, 0.32 and 1.15. With Beveridge the first value's probability
         // is 0.
         return orderedAndFiltered.Select((x, n) => Normal.InvCDF(0, 1, (n + offset) / totalCount));
      }

      private static IEnumerable<ProbitPoint> Decimate(IEnumerable<ProbitPoint> source, int finalPointCount)
      {
         // A source with fewer points than requested is returned unchanged. An equal count gives a
         // skip of 1, which also keeps every point.
         if (source == null || source.Count() < finalPointCount)
         {
            return source;
         }
         else
         {
            // Math.Round rounds halves to even. Example: 1000 points thinned to 300 gives a skip
            // of 3 and keeps 334 points. Example: 250 thinned to 100 gives 2.5, rounded to 2, and
            // keeps 125, so the result can exceed finalPointCount.
            var skip = (int)System.Math.Round((double)source.Count() / finalPointCount, 0);
            return source.TakeEvery(skip);
         }
      }
   }
}
