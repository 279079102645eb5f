/*
 * Filters trial records into a TrialInfoList, taking either any sequence or a list.
 */
using System.Collections.Generic;

namespace ZenmeTix.MonteCarlo
{
   public interface ITrialInfoFilter
   {
      TrialInfoList Filter(IEnumerable<TrialInfo> infos);
      TrialInfoList Filter(TrialInfoList infos);
   }
}
