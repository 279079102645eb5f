/*
 * Holds one group's result for a pseudo-trial, keyed by GroupGuid: resource figures, geologic,
 * prospect and commercial chance outcomes, and per-zone results. Copy builds a new instance and
 * calls Copy on each nested result object, so the copy and the source share none of those objects.
 */
using ZenmeTix.Utility;
using System;

namespace ZenmeTix.Volumetrics.Models
{
	public class AggregateResult : IAggregateResult, ICopiesByValue<AggregateResult>
	{
		public int PseudoTrialNumber { get; set; }

		public Guid GroupGuid
		{
			get; set;
		}

		public AggregateResult Copy() => new AggregateResult
		{
			PseudoTrialNumber   = PseudoTrialNumber,
			GroupGuid           = GroupGuid,
			Resources           = Resources           .Copy(),
			CommercialResources = CommercialResources .Copy(),
			GeologicOutcome     = GeologicOutcome     .Copy(),
			ProspectOutcome     = ProspectOutcome     .Copy(),
			CommercialOutcome   = CommercialOutcome   .Copy(),
			ZoneResults         = ZoneResults         .Copy()
		};

		/// <summary>
		/// The interface copy returns the same copy as the public Copy.
		/// </summary>
		AggregateResult ICopiesByValue<AggregateResult>.Copy() => Copy();
		public ResourceResults Resources { get; set; } = new ResourceResults();
		public ResourceResults CommercialResources { get; set; } = new ResourceResults();
		public ChanceResult GeologicOutcome { get; set; } = new ChanceResult();
		public ChanceResult ProspectOutcome { get; set; } = new ChanceResult();
		public ChanceResult CommercialOutcome { get; set; } = new ChanceResult();
		public ZoneResultsCollection ZoneResults { get; set; } = new ZoneResultsCollection();
	}
}
