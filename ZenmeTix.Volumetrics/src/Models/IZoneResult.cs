/*
 * A per-zone result with resource figures, a pseudo-trial number, a read-only outcome flag and an
 * extra chance outcome, where SetZone links it to its zone.
 */
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Models
{
    public interface IZoneResult : IBookResult, IResourceResults, ICopiesByValue<IZoneResult>
    {
        void SetZone(IZone zone);

        int PseudoTrialNumber
        {
            get;
            set;
        }

        OutcomeFlag OutcomeFlag
        {
            get;
        }

        ChanceResult PgByPcmcfsOutcome
        {
            get;
            set;
        }
    }
}
