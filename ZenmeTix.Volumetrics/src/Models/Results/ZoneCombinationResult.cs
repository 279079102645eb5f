/*
 * Plain result holders for zone combinations. Each record holds its zone lists, probabilities and
 * summed equivalent means, and a wrapper ties a list of records to a parent Guid.
 */
using System;
using System.Collections.Generic;

namespace ZenmeTix.Volumetrics.Models.Results
{
	public class ZoneCombinationResult
	{
		public int SuccessZonesCount{ get; set; }

		/// <summary>
		/// Both zone strings default to empty rather than null.
		/// </summary>
		public string SuccessZones { get; set; } = "";
		public string FailureZones { get; set; } = "";
		public double SharedChance { get; set; }

		public double ZoneCombinationProbability { get; set; }
		public double NormalizedZoneCombinationProbability { get; set; }

		public double ZoneCombinationMeanEquivEURSum { get; set; }
		public double ZoneCombinationChanceWeightedMeanEquivEURSum { get; set; }
		public double ZoneCombinationNormalizedSuccessCaseMeanEquivEURSum { get; set; }



		public ZonePgAndMeansCollection<ZonePgAndMeans> ZoneData { get; set; } = new ZonePgAndMeansCollection<ZonePgAndMeans>();
	}


	public class AggregateWithZoneCombinationResults
	{
		public Guid ParentGuid { get; set; }
		public List<ZoneCombinationResult> ZoneCombinationResults = new List<ZoneCombinationResult>();


		/// <summary>
		/// Stores the caller's list reference as given and drops the initial empty list, so later
		/// changes the caller makes to that list appear here, and a null argument is stored as
		/// null.
		/// </summary>
		public AggregateWithZoneCombinationResults(Guid guid, List<ZoneCombinationResult> results)
		{
			ParentGuid = guid;
			ZoneCombinationResults = results;
		}

	}
}
