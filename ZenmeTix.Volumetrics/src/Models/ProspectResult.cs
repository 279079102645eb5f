/*
 * Holds one prospect's result for a pseudo-trial: resource and chance outcomes, per-zone results,
 * and the stratigraphic-level, prospect-segment and well aggregate collections. OutcomeFlag folds
 * the chance outcomes into one flag, checking the prospect outcome for aggregate results and the
 * geologic outcome otherwise. SourceUid reads its Guid through the attached Prospect, which is not
 * serialized.
 */
using System;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix.Volumetrics.Models
{
	public class ProspectResult :
		IProspectResult,
		ICopiesByValue<ProspectResult>
	{
		/// <summary>
		/// Chains to the prospect constructor with null, so SourceUid reads Guid.Empty until
		/// Prospect is set.
		/// </summary>
		public ProspectResult() : this(null) { }

		public AggregateResultsCollection<AggregateResult> StratigraphicLevelResults { get; set; } = new AggregateResultsCollection<AggregateResult>();
		public AggregateResultsCollection<AggregateResult> ProspectSegmentResults    { get; set; } = new AggregateResultsCollection<AggregateResult>();
		public AggregateResultsCollection<AggregateResult> WellResults               { get; set; } = new AggregateResultsCollection<AggregateResult>();

		public ResourceResults Resources           { get; set; } = new ResourceResults();
		public ResourceResults CommercialResources { get; set; } = new ResourceResults();
		public ChanceResult GeologicOutcome        { get; set; } = new ChanceResult();
		public ChanceResult ProspectOutcome        { get; set; } = new ChanceResult();
		public ChanceResult CommercialOutcome      { get; set; } = new ChanceResult();
		public ChanceResult PgByPcmcfsOutcome      { get; set; } = new ChanceResult();

		public ProspectResult(IProspect prospect)
		{
			Prospect           = prospect;
			ZoneResults        = new ZoneResultsCollection();
			CommercialResources = new ResourceResults();
		}

		public Guid GroupGuid { get; set; }

		/// <summary>
		/// Reference to property
		/// </summary>
		[JsonIgnore] public IProspect Prospect { get; set; }

		public int PseudoTrialNumber { get; set; }
		public ZoneCombination ZoneCombination { get; set; }
		public IZoneResultsCollection ZoneResults { get; set; }

		/// <summary>
		/// Exposes ZoneResults as the interface's book results.
		/// </summary>
		IBookResultsCollection<IZoneResult> IHasBookResultsCollection<IZoneResult>.BookResults
		{
			get => ZoneResults;
		}

		/// <summary>
		/// Guid of the Prospect (that lives in the database)
		/// </summary>
		[JsonIgnore]
		public Guid SourceUid =>
			Prospect
			?.Data
			?.Metadata
			?.UniqueId ?? Guid.Empty;

		public bool IsAggregate { get; set; }

		/// <summary>
		/// Indicates geological success or failure for zones/traps, commercial threshold
		/// success or failure for the properties/prospects
		/// </summary>
		[JsonIgnore] public virtual OutcomeFlag OutcomeFlag
		{
			get
			{
				// Example: with IsAggregate false, a successful GeologicOutcome and a failed
				// CommercialOutcome give CommercialFailure; an aggregate result never reads
				// GeologicOutcome.
				if (IsAggregate)
				{
					if (!ProspectOutcome.IsSuccessful)
					{
						return OutcomeFlag.GeologicFailure;
					}
				}
				else if (!GeologicOutcome.IsSuccessful)
				{
					return OutcomeFlag.GeologicFailure;
				}

				if (!CommercialOutcome.IsSuccessful)
				{
					return OutcomeFlag.CommercialFailure;
				}

				return OutcomeFlag.CommercialSuccess;
			}
		}

		/// <summary>
		/// Call after PseudoTrialNumber is set: each zone result takes the current number, and
		/// later changes reach the zones only through another call.
		/// </summary>
		public void PushPsuedoTrialNumberToZones()
		{
			foreach (var x in ZoneResults) x.PseudoTrialNumber = PseudoTrialNumber;
		}

		/// <summary>
		/// Nested results are copied, but the three aggregate collections are assigned by reference
		/// and shared with the source. The copy is built with the parameterless constructor, so
		/// Prospect is null and GroupGuid, PseudoTrialNumber and ZoneCombination keep their
		/// defaults.
		/// </summary>
		public ProspectResult Copy() => new ProspectResult
		{
			ZoneResults               = ZoneResults.Copy(),
			Resources                 = Resources                 .Copy(),
			CommercialResources       = CommercialResources       .Copy(),
			IsAggregate               = IsAggregate,
			GeologicOutcome           = GeologicOutcome           .Copy(),
			ProspectOutcome           = ProspectOutcome           .Copy(),
			CommercialOutcome         = CommercialOutcome         .Copy(),
			PgByPcmcfsOutcome         = PgByPcmcfsOutcome         .Copy(),
			StratigraphicLevelResults = StratigraphicLevelResults,
			ProspectSegmentResults    = ProspectSegmentResults,
			WellResults               = WellResults
		};

		IProspectResult ICopiesByValue<IProspectResult>.Copy() => Copy();
	}
}
