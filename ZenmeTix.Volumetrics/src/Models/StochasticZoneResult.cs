using Newtonsoft.Json;
using System;
using System.Linq;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#pragma warning disable CS0660, CS0661, CS0169

namespace ZenmeTix.Volumetrics.Models
{
	/// <summary>
	/// Chance result for trap/zone results and prospect chance results
	/// </summary>
	public class ChanceResult
	{
		/// <summary>
		/// Set by the caller; this class does not tie it to IsSuccessful.
		/// </summary>
		public double Chance { get; set; }

		public bool IsSuccessful { get; set; }

		/// <summary>
		/// Convert isSuccessful to outcome string
		/// </summary>
		public string OutcomeString
		{
			// The setter is empty so serializers and bindings can write the value; the result
			// always comes from IsSuccessful.
			get
			{
				if (IsSuccessful) return "Success";
				return "Failure";
			}
			// ReSharper disable once ValueParameterNotUsed
			set { }
		}

		/// <summary>
		/// Convert isSuccessful to 1 or 0
		/// </summary>
		public int OutcomeBinary
		{
			get
			{
				if (IsSuccessful) return 1;
				return 0;
			}
			// ReSharper disable once ValueParameterNotUsed
			set { }
		}

		public string Notes { get; set; }

		/// <summary>
		/// The copy holds new lists but shares the tuples, which cannot be changed anyway.
		/// </summary>
		public ChanceResult Copy() => new ChanceResult
		{
			Chance            = Chance,
			IsSuccessful      = IsSuccessful,
			Notes             = Notes,
			ZonesAndEURs      = ZonesAndEURs.ToList(),
			ZonesAndOutcomes  = ZonesAndOutcomes.ToList()
		};

		public List<Tuple<string, int>> ZonesAndOutcomes { get; set; } = new List<Tuple<string, int>>();

		public List<Tuple<string, double>> ZonesAndEURs { get; set; } = new List<Tuple<string, double>>();
	}

	public class EntityChance
	{
		/// <summary>
		/// Guid for a zone/trap that has been "pre-selected" for this psuedo-trial iteration
		/// </summary>
		public Guid EntityGuid { get; set; }

		public double Pc { get; set; }

		public double Pthreshold { get; set; }
	}
}
