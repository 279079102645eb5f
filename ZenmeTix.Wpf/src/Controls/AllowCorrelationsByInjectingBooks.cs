/*
 * Builds the list of correlation pairs a user may pick for one probabilistic input. It first
 * gathers the enabled definitions from the correlation service that link to the input's code name,
 * either directly or through a chain of other definitions. It then expands each definition over
 * every active book in the portfolio by formatting both parameters' data-path patterns with the
 * book's Uid. A pair is dropped when either of its paths already shares an existing portfolio
 * correlation with the input's own data path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using ZenmeTix.Annotations;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Units;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using Autofac;
using static System.Char;

namespace ZenmeTix.Wpf.Controls
{
	public class AllowCorrelationsByInjectingBooks : IAllowedCorrelationProvider
	{
		private readonly IReadOnlyCorrelationService _correlationService;

		public AllowCorrelationsByInjectingBooks(IReadOnlyCorrelationService correlationService = null)
		{
			// Without an injected service, the process-wide CorrelationService.Current is captured
			// once, at construction.
			_correlationService = correlationService ?? CorrelationService.Current;
		}

		public ProbabilisticInputViewModel ProbabilisticInputVm { get; set; }

		/// <summary>
		/// ProbabilisticInputVm must be assigned before this is read; each read recomputes the list
		/// from the view model's current variable name, property path and portfolio.
		/// </summary>
		public IEnumerable<(CorrelationDefinition definition, string dataPath1, string dataPath2)> AllowedPairs => GetAllowedPairs(ProbabilisticInputVm.VariableName, ProbabilisticInputVm.PropertyPath, ProbabilisticInputVm.Portfolio);

		public IEnumerable<(CorrelationDefinition definition, string dataPath1, string dataPath2)> GetAllowedPairs(string codeName, string dataPath, IMonteCarloPortfolio portfolio)
		{
			// A null Definitions collection is treated as empty, which gives an empty result.
			var items = buildDefinitionList(_correlationService.Definitions?.ToList() ?? Enumerable.Empty<CorrelationDefinition>().ToList(), codeName);

			var allowedPairs = new List<(CorrelationDefinition, string, string)>();
			foreach (var def in items)
			{
				// Resolve parameter codenames
				var hasPrimary = false;
				IParameterInfo infoPrimary = null;
				var hasSecondary = false;
				IParameterInfo infoSecondary = null;

				(hasPrimary, infoPrimary) = _correlationService.ParameterService.TryGetInfo(def.Primary);
				(hasSecondary, infoSecondary) = _correlationService.ParameterService.TryGetInfo(def.Secondary);

				// Resolve all books
				var books = portfolio.Data.Books.Where(x => x.IsActive);
				foreach (var bookItem in books)
				{
					var dataPathIsAllowed = true;
					// With a blank data path every active book qualifies; otherwise only books
					// whose Uid text occurs inside the path do, so an input tied to one book
					// yields pairs for that book only.
					if (!string.IsNullOrWhiteSpace(dataPath))
					{
						dataPathIsAllowed = dataPath.Contains(bookItem.Uid.ToString());
					}

					// Check if the primary/secondary parameters are relevant
					if ((hasPrimary && hasSecondary) && dataPathIsAllowed)
					{
						// DataPathPattern is used as a composite format string, so its placeholder
						// receives the book Uid.
						var primaryDataPath = string.Format(infoPrimary.DataPathPattern, bookItem.Uid);
						var secondaryDataPath = string.Format(infoSecondary.DataPathPattern, bookItem.Uid);

						// Verify the path is unique to another correlation
						if (isAlreadyInAnotherCorrelation(primaryDataPath, dataPath, portfolio))
						{
							continue;
						}

						if (isAlreadyInAnotherCorrelation(secondaryDataPath, dataPath, portfolio))
						{
							continue;
						}
						
						// Add the definition to the list of candidates for user-selection
						allowedPairs.Add(
							(def,
								primaryDataPath,
								secondaryDataPath));
					}
				}
			}
			return allowedPairs;
		}

		/// <summary>
		/// Collects the enabled definitions connected to codeName: a direct match on either side is
		/// taken, then the search recurses from that definition's other code name over the
		/// definitions not yet taken. Example: with A→B, B→C, D→E and codeName A, A→B is taken, the
		/// recursion from B takes B→C, the recursion from C finds nothing, and the result is [A→B,
		/// B→C]; D→E is never reached.
		/// </summary>
		private static List<CorrelationDefinition> buildDefinitionList(List<CorrelationDefinition> definitions, string codeName)
		{
			var ret = new List<CorrelationDefinition>();

			// Insert the direct links first, then take the remainder
			var remainder = new List<CorrelationDefinition>(definitions);
			// The loop indexes the input list, not remainder, and ends early once remainder is
			// empty.
			for (var i = 0; remainder.Count > 0 && i < definitions.Count; i++)
			{
				if (definitions[i].IsEnabled)
				{
					if (definitions[i].Primary == codeName)
					{
						// 'definitions' contains secondary links to "secondary", also
						ret.Add(definitions[i]);
						remainder.Remove(definitions[i]);
						ret.AddRange(buildDefinitionList(remainder, definitions[i].Secondary));
						// The recursive call copies the list it receives, so its removals never
						// reach this remainder; everything gathered so far is removed here
						// instead, keeping later iterations from revisiting it.
						ret.ForEach(x => remainder.Remove(x));
					}
				}

				if (definitions[i].IsEnabled)
				{
					if (definitions[i].Secondary == codeName)
					{
						// 'definitions' contains another link to "primary", also
						ret.Add(definitions[i]);
						remainder.Remove(definitions[i]);
						ret.AddRange(buildDefinitionList(remainder, definitions[i].Primary));
						ret.ForEach(x => remainder.Remove(x));
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns true only when a single existing correlation holds both paths; the two paths
		/// sitting in different correlations does not count.
		/// </summary>
		private static bool isAlreadyInAnotherCorrelation(string path1, string path2, IMonteCarloPortfolio portfolio)
		{
			// Is this dataPath inside any other existing correlation
			foreach (var correlation in portfolio.Correlations)
			{
				if (correlation.ContainsDataPath(path1) && correlation.ContainsDataPath(path2))
				{
					return true;
				}
			}
			return false;
		}
	}
}
