/*
 * Describes one outcome of the zone chances: which zones succeed, whether the shared chance
 * succeeded, and how probable this combination is, both raw and normalized.
 */
namespace ZenmeTix.Volumetrics
{
    using System.Collections.Generic;
    using System.Linq;

    public class ZoneCombination
    {
        public ZoneCombination(List<ZoneAndChance> successCombination, double prob, double normprob, bool isSharedSuccess)
        {
            ZoneChances = successCombination;
            CombinationProbability = prob;
            NormalizedCombinationProbability = normprob;
            IsSharedSuccess = isSharedSuccess;
        }

        public List<ZoneAndChance> ZoneChances { get; set; }

        /// <summary>
        /// ComboString and SharedSuccessProbability are not set by the constructor and keep their
        /// defaults until assigned.
        /// </summary>
        public string ComboString { get; set; }

        public bool IsSharedSuccess { get; set; }

        public double SharedSuccessProbability { get; set; }

        public double CombinationProbability { get; set; }

        public double NormalizedCombinationProbability { get; set; }

        public bool IsGamblersRuin
        {
            get
            {
                // True only when no zone entry succeeded, which includes an empty list; a single
                // success makes it false.
                if (ZoneChances.Count(x => x.isSuccesful) > 0)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
