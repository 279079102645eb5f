/*
 * Pairs a base distribution with settable Minimum and Maximum bounds, in untyped and typed forms.
 */
namespace ZenmeTix.MonteCarlo.Distributions
{
   public interface ILimitingContinuousDistributionParameters : IHasBaseDistributionParameters
   {
      double Maximum { get; set; }
      double Minimum { get; set; }
   }
   public interface ILimitingContinuousDistributionParameters<T> : ILimitingContinuousDistributionParameters
      where T : IDistributionParameters
   {
      /// <summary>
      /// Hides the inherited getter with one typed as T that can also be set.
      /// </summary>
      new T BaseDistribution { get; set; }
   }
}
