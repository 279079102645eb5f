/*
 * Parameter set described by settable minimum, likeliest and maximum values.
 */
namespace ZenmeTix.MonteCarlo.Distributions
{
   public interface IMinModeMaxDistributionParameters : IDistributionParameters
   {
      double Minimum { get; set; }
      double Likeliest { get; set; }
      double Maximum { get; set; }
   }
}
