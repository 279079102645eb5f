/*
 * A Monte Carlo portfolio of zones and zone results, built from prospect data and config, which
 * can be copied by value and can reset its results.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Models
{
    public interface IProspect : IMonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>, IPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>, IPortfolio, IMonteCarloPortfolio, ICopiesByValue<IProspect>
    {
        void ResetResults();
    }
}
