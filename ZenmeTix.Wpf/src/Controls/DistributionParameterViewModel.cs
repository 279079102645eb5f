/*
 * Builds the view model that edits a given set of distribution parameters, and throws when either
 * required argument is null. The choice rests mainly on the deepest base of the parameters. The
 * percentile-style arms also require the outer parameters to implement the limiting interface, and
 * that outer object, not the base, is what those view models receive. Only those four arms pass on
 * the distribution factory and the random source provider. Any other combination returns null.
 */
using System;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls {
	public static class DistributionParameterViewModel {
		public static IDistributionParameterViewModel Create(
			IDistributionParameters distributionParameters,
			IDistributionViewModel distributionViewModel,
			IDistributionFactory distributionFactory = null,
			Func<Random> randomSourceProvider = null) {

			// Rejects null up front with the parameter's name. That way a null fails here, not
			// inside GetDeepestBase.
			distributionParameters = distributionParameters ?? throw new ArgumentNullException(nameof(distributionParameters));
			distributionViewModel = distributionViewModel ?? throw new ArgumentNullException(nameof(distributionViewModel));

			// A null from GetDeepestBase is reported as an ArgumentNullException named
			// "BaseDistribution".
			var distributionParametersBase = distributionParameters?.GetDeepestBase() 
				?? throw new ArgumentNullException("BaseDistribution");

			// Arms are tried top to bottom. The mean-ratio, lognormal P01 and Beta-PERT percentile
			// arms come before the general percentiles arm, so a base that also implements
			// IPercentilesDistributionParameters still gets its specific view model. If the outer
			// parameters lack the limiting interface, all four guarded arms are skipped and only
			// the uniform, empirical or null arms remain.
			return distributionParametersBase switch {
				IMinModeMaxDistributionParameters minModeMax => new WithMinModeMaxViewModel(minModeMax, distributionViewModel),
				_ when distributionParameters is ILimitingContinuousDistributionParameters limitingParameters 
					&& distributionParametersBase is IMeanPercentileRatioParameters =>
						new WithMeanAndPercentileRatioViewModel(
							limitingParameters, 
							distributionViewModel, 
							distributionFactory,
							randomSourceProvider
						),
				_ when distributionParameters is ILimitingContinuousDistributionParameters limitingParameters 
					&& distributionParametersBase is LognormalParameters.WithPercentileAndPercentileRatio.P01 =>
						new WithP01AndPercentileRatioViewModel(
							limitingParameters, 
							distributionViewModel,
							distributionFactory,
							randomSourceProvider
						),
				_ when distributionParameters is ILimitingContinuousDistributionParameters limitingParameters
					&& distributionParametersBase is BetaPertParameters.WithPercentiles =>
						new ModeAndPercentilesViewModel(
							limitingParameters, 
							distributionViewModel,
							distributionFactory,
							randomSourceProvider
						),
				_ when distributionParameters is ILimitingContinuousDistributionParameters limitingParameters 
					&& distributionParametersBase is IPercentilesDistributionParameters =>
						new WithPercentilesViewModel(
							limitingParameters, 
							distributionViewModel,
							distributionFactory,
							randomSourceProvider
						),
				UniformParameters.WithMinMax minMax => new UniformViewModel(minMax, distributionViewModel),
				EmpiricalParameters vm => new EmpiricalViewModel(vm, distributionViewModel),
				_ => null
			};
		}
	}
}
