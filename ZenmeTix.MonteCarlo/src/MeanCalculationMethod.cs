/*
 * Selects how a mean is computed: arithmetic, truncated, or not at all.
 */
namespace ZenmeTix.MonteCarlo
{
   public enum MeanCalculationMethod
   {
      Arithmetic,
      Truncated,
      None
   }
}
