/*
 * Resource results for an aggregated group, tagged with a pseudo-trial number and the group's
 * Guid.
 */
using System;

namespace ZenmeTix.Volumetrics.Models
{
    public interface IAggregateResult : IResourceResults
    {
        int PseudoTrialNumber
        {
            get;
            set;
        }

        Guid GroupGuid
        {
            get;
            set;
        }
    }
}
