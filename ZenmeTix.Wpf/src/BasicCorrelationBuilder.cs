/*
 * Builds a parameter's correlation by copying a matching template from the service's definitions
 * and filling in its data paths. The copy is tied to the requested code name first. Then each
 * allowed pair from a freshly created provider assigns data paths to the primary and secondary
 * parameters that its definition names.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Wpf
{
	public class BasicCorrelationBuilder : ICorrelationBuilder
	{
		/// <summary>
		/// Built once from the definitions and options at construction. Build only ever changes
		/// copies, so data paths set there never reach these templates.
		/// </summary>
		private readonly ICorrelationList _templateCorrelations;
		private readonly IReadOnlyCorrelationService _correlationService;
		private readonly Func<IAllowedCorrelationProvider> _correlationAllowerFactory;

		public BasicCorrelationBuilder(IReadOnlyCorrelationService correlationService,
			Func<IAllowedCorrelationProvider> correlationAllowerFactory)
		{
			this._correlationService = correlationService;
			this._templateCorrelations = CorrelationList.FromDefinitions(
				this._correlationService.Definitions,
				this._correlationService.OptionsProvider());
			// The factory runs on every Build call, so each build asks a new provider for its
			// pairs.
			this._correlationAllowerFactory = correlationAllowerFactory ?? (() => new AllowCorrelationsByInjectingBooks(null));
		}

		public ZenmeTix.MonteCarlo.ICorrelation Build(DataPath dataPath, string codeName, IMonteCarloPortfolio portfolio = null)
		{
			// A template can match by code name or by data path; the first match wins.
			var correlation = this._templateCorrelations
				.Find(c => c.ContainsCodeName(codeName) || c.ContainsDataPath(dataPath))?
				.Copy();
			if (correlation == null)
				return null;

			// Set parameter's datapath 
			// A template found through the data path alone does not hold this parameter, so it
			// is not this parameter's correlation.
			var ownParam = correlation.Parameters.FirstOrDefault(x => x.CodeName == codeName);
			// Returns null when no template fits or the copy has no parameter with this code name.
			if (ownParam == null)
				return null;
			ownParam.DataPath = dataPath;
			var allowedPairs = this._correlationAllowerFactory()
				.GetAllowedPairs(codeName, dataPath, portfolio);
			// Parameters whose code name the pair's definition does not name stay unchanged. A
			// path already held by any parameter is skipped, so it is not given to a second
			// parameter.
			foreach (var (Definition, primary, secondary) in allowedPairs)
			{
				// If we already have a data path, then skip this check
				if (!correlation.ContainsDataPath(primary))
				{
					var param1 = correlation.Parameters
						.FirstOrDefault(x => x.CodeName == Definition.Primary);
					if (param1 != null)
						param1.DataPath = primary;
				}

				if (!correlation.ContainsDataPath(secondary))
				{
					var param2 = correlation.Parameters
						.FirstOrDefault(x => x.CodeName == Definition.Secondary);
					if (param2 != null)
						param2.DataPath = secondary;
				}
			}

			return correlation;
		}
	}
}
