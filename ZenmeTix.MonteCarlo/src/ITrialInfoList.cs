/*
 * Trial-record list that ranks by value (midpoint plotting by default), copies by value and
 * exposes its values.
 */
using System.Collections.Generic;
using ZenmeTix.Utility;

namespace ZenmeTix.MonteCarlo
{
   public partial interface ITrialInfoList : IList<TrialInfo>, ICopiesByValue<ITrialInfoList>
   {
      bool IsSorted { get; }
      void RankByValue(ProbitPlottingMethod method = ProbitPlottingMethod.Midpoint);
      IEnumerable<double> Values { get; }
   }
}
