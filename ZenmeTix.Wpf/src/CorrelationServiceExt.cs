/*
 * Helpers over the correlation service. One creates a Pearson linear correlation between two data
 * paths and adds it; the others switch parameters on or off in the correlation found for a data
 * path. Lookups that find nothing return quietly.
 */
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Wpf
{
	public static class CorrelationServiceExt
	{
		public static CorrelationViewModel AddNewCorrelation(this IReadOnlyCorrelationService svc,
			CorrelationDefinition definition,
			string dataPath1, string dataPath2, double rho,
			IMonteCarloPortfolio portfolio = null, ICorrelationOptions options = null)
		{
			var result = new Correlation(
				dataPath1, dataPath2,
				rho, definition,
				CorrelationType.PearsonLinear,
				options ?? svc.OptionsProvider?.Invoke());
			// Add may skip the portfolio list for a near-duplicate, yet still returns a new view
			// model.
			return svc.Add(result, portfolio);
		}

		public static void Activate(this IReadOnlyCorrelationService svc, string dataPath,
			IMonteCarloPortfolio portfolio = null)
		{
			var cvm = svc.GetCorrelationViewModelFor(dataPath, portfolio);
			cvm?.Correlation.ActivateParameter(dataPath);
		}

		public static void Deactivate(this IReadOnlyCorrelationService svc, string dataPath,
			IMonteCarloPortfolio portfolio = null)
		{
			// With CorrelationService, the lookup itself activates the matched parameter, so this
			// deactivation runs right after that activation.
			var cvm = svc.GetCorrelationViewModelFor(dataPath, portfolio);
			cvm?.Correlation.DectivateParameter(dataPath);
		}

		public static void DeactivateFamily(this IReadOnlyCorrelationService svc, string dataPath,
			IMonteCarloPortfolio portfolio = null)
		{
			var cvm = svc.GetCorrelationViewModelFor(dataPath, portfolio);
			// Switches off every parameter of the matched correlation, not only the one for
			// dataPath.
			cvm?.Correlation.DeactivateAllParameters();
		}
	}
}
