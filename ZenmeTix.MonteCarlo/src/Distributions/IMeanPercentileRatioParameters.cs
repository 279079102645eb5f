/*
 * Parameter set given by a mean and a percentile ratio, both settable.
 */
namespace ZenmeTix.MonteCarlo.Distributions
{
   public interface IMeanPercentileRatioParameters : IDistributionParameters
   {
      double Mean { get; set; }
      double PercentileRatio { get; set; }
   }
}
