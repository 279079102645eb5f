/*
 * Says how probability values are read: discrete, cumulative or as weights.
 */
namespace ZenmeTix.MonteCarlo.Distributions
{
   public enum ProbabilityType
   {
      DiscreteProbability,
      CumulativeProbability,
      Weight,
   }
}
