/*
 * The result of one prospect run: zone results plus aggregate results by stratigraphic level,
 * prospect segment and well, with a settable link back to the prospect.
 */
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Models
{
    public interface IProspectResult : IPortfolioResult<IZoneResult>, IHasBookResultsCollection<IZoneResult>, IHasZoneResultsCollection, IAggregateResult, IResourceResults, ICopiesByValue<IProspectResult>
    {
        IProspect Prospect
        {
            get;
            set;
        }

        /// <summary>
        /// These three collections use the concrete
        /// AggregateResultsCollection&lt;AggregateResult&gt; type rather than the
        /// IAggregateResultsCollection interface.
        /// </summary>
        AggregateResultsCollection<AggregateResult> StratigraphicLevelResults
        {
            get;
            set;
        }

        AggregateResultsCollection<AggregateResult> ProspectSegmentResults
        {
            get;
            set;
        }

        AggregateResultsCollection<AggregateResult> WellResults
        {
            get;
            set;
        }
    }
}
