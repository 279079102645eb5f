/*
 * Interpolation modes; None aliases Stepwise (0) and Exponential aliases Logarithmic (2), so each
 * pair compares equal.
 */
using ZenmeTix.Utility;

namespace ZenmeTix.MonteCarlo.Distributions
{
   public enum InterpolationMethod
   {
      None = Stepwise,
      Stepwise = 0,
      Linear,
      Logarithmic,
      Exponential = Logarithmic,
      ClosestValue
   }
}
