/*
 * Parameter set given by two percentile–value pairs, each percentile matched with the value of the
 * same number.
 */
namespace ZenmeTix.MonteCarlo.Distributions
{
   public interface IPercentilesDistributionParameters : IDistributionParameters
   {
      double Percentile1 { get; set; }
      double Value1 { get; set; }
      double Percentile2 { get; set; }
      double Value2 { get; set; }
   }
}
