/*
 * Null-object provider that never offers a correlation pair; one shared instance is created
 * lazily, and ProbabilisticInputVm is stored but never read here.
 */
using System.Collections.Generic;
using System.Linq;

using ZenmeTix.MonteCarlo;

using static System.Char;

namespace ZenmeTix.Wpf.Controls
{
	public class NoAllowedCorrelationProvider : IAllowedCorrelationProvider
	{
		private static readonly System.Lazy<NoAllowedCorrelationProvider> _instance = new System.Lazy<NoAllowedCorrelationProvider>();
		/// <summary>
		/// Lazy's default mode creates the instance once, even under concurrent first access.
		/// </summary>
		public static NoAllowedCorrelationProvider Instance => _instance.Value;

		public ProbabilisticInputViewModel ProbabilisticInputVm { get; set; }

		public IEnumerable<(CorrelationDefinition definition, string dataPath1, string dataPath2)> GetAllowedPairs(string codeName, string dataPath, IMonteCarloPortfolio portfolio)
		{
			// Allow nothing:
			return Enumerable.Empty<(CorrelationDefinition definition, string dataPath1, string dataPath2)>();
		}
	}
}
