/*
 * Plotting-position method for ranking; Midpoint is the only member and RankByValue's default.
 */
namespace ZenmeTix.MonteCarlo
{
   public enum ProbitPlottingMethod
   {
      Midpoint,
   }
}
