/*
 * Parameter set given by a mean plus a percentile and a value, all settable.
 */
namespace ZenmeTix.MonteCarlo.Distributions
{
   public interface IPercentileMeanDistributionParameters : IDistributionParameters
   {
      double Mean { get; set; }
      double Percentile { get; set; }
      double Value { get; set; }
   }
}
