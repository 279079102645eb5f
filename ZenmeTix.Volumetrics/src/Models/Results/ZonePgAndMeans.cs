/*
 * Carries one zone's Guid, abbreviation, probability, outcome flag and equivalent means;
 * ZonePgAndMeansCollection uses Guid as its lookup key and uniqueness check.
 */
using System;

namespace ZenmeTix.Volumetrics.Models.Results
{
	public class ZonePgAndMeans
	{
		public Guid Guid { get; set; }
		public string Abbreviation { get; set; }
		public double Probability { get; set; }
		public int OutcomeBinary { get; set; }

		public double HCEquivMean { get; set; }
		public double ChanceWeighted_HCEquivMean { get; set; }
		public double Normalized_ChanceWeighted_HCEquivMean { get; set; }
	}
}
