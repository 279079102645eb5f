/*
 * Holds eleven summary values of a distribution, from minimum through percentiles and means to
 * maximum, and gives them value equality: Equals and GetHashCode both take in every value. The NaN
 * and Zero instances serve as fixed results that others can be compared against with ==.
 */
using System;
using Newtonsoft.Json;
using ZenmeTix.Utility;

namespace ZenmeTix.MonteCarlo
{
   /// <summary>
   /// Summary statistics of a sampled or parameterised distribution. Two instances are equal when
   /// every value is equal, NaN matching NaN, so a result can be compared with NaN or Zero.
   /// </summary>
   public sealed class DistributionStatistics : IDistributionStatistics, IEquatable<DistributionStatistics>
   {
      public static readonly DistributionStatistics NaN = new DistributionStatistics(
         double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN,
         double.NaN, double.NaN, double.NaN, double.NaN, double.NaN);

      /// <summary>
      /// Made by the parameterless constructor, so every value is 0.
      /// </summary>
      public static readonly DistributionStatistics Zero = new DistributionStatistics();

      public DistributionStatistics()
      {
      }

      /// <summary>
      /// Newtonsoft.Json builds instances through this constructor, matching JSON names to
      /// parameter names; it is the only way ClippedMean gets a value, as that property has no
      /// setter.
      /// </summary>
      [JsonConstructor]
      public DistributionStatistics(double minimum, double p01, double p10, double p50, double mean, double clippedMean,
         double pMean, double p90, double p99, double maximum, double p10P90Ratio)
      {
         Minimum = minimum;
         P01 = p01;
         P10 = p10;
         P50 = p50;
         Mean = mean;
         ClippedMean = clippedMean;
         PMean = pMean;
         P90 = p90;
         P99 = p99;
         Maximum = maximum;
         P10P90Ratio = p10P90Ratio;
      }

      public double Minimum { get; set; }
      public double P01 { get; set; }
      public double P10 { get; set; }
      public double P50 { get; set; }
      /// <summary>
      /// Left out of JSON so the P50 value is written once.
      /// </summary>
      [JsonIgnore]
      public double Median => P50;
      public double Mean { get; set; }
      public double ClippedMean { get; }
      public double PMean { get; set; }
      public double P90 { get; set; }
      public double P99 { get; set; }
      public double Maximum { get; set; }
      public double P10P90Ratio { get; set; }

      /// <summary>
      /// double.Equals is used rather than ==, because == is false for NaN against NaN; 0.0 and
      /// -0.0 count as equal with either.
      /// </summary>
      public bool Equals(DistributionStatistics other)
      {
         if (other is null) return false;
         if (ReferenceEquals(this, other)) return true;

         return Minimum.Equals(other.Minimum)
            && P01.Equals(other.P01)
            && P10.Equals(other.P10)
            && P50.Equals(other.P50)
            && Mean.Equals(other.Mean)
            && ClippedMean.Equals(other.ClippedMean)
            && PMean.Equals(other.PMean)
            && P90.Equals(other.P90)
            && P99.Equals(other.P99)
            && Maximum.Equals(other.Maximum)
            && P10P90Ratio.Equals(other.P10P90Ratio);
      }

      public override bool Equals(object obj) => obj is DistributionStatistics other && Equals(other);

      public override int GetHashCode()
      {
         return HashCodeHelper.Initialize()
            .Hash(Minimum).Hash(P01).Hash(P10).Hash(P50).Hash(Mean).Hash(ClippedMean)
            .Hash(PMean).Hash(P90).Hash(P99).Hash(Maximum).Hash(P10P90Ratio)
            .Value;
      }

      /// <summary>
      /// With either side null, the static object.Equals is true only when both are null.
      /// </summary>
      public static bool operator ==(DistributionStatistics lhs, DistributionStatistics rhs)
      {
         if (lhs is null || rhs is null) return Equals(lhs, rhs);
         return lhs.Equals(rhs);
      }

      public static bool operator !=(DistributionStatistics lhs, DistributionStatistics rhs) => !(lhs == rhs);
   }
}
