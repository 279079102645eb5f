/*
 * Marks parameter sets built on another and exposes that underlying set.
 */
namespace ZenmeTix.MonteCarlo.Distributions
{
   public interface IHasBaseDistributionParameters : IDistributionParameters
   {
      IDistributionParameters BaseDistribution { get; }
   }
}
