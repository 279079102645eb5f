/*
 * Picks the parameter editor view that matches a distribution parameter view model. The choice
 * goes first by the view model's runtime type and then by the requested layout. Every optional
 * argument is passed unchanged to the chosen view's constructor. Only the percentile, ratio and
 * mode-and-percentiles views receive the limit auto-calculation signal; the min/mode/max, uniform
 * and empirical views do not take it. The result is null when the view model matches no case, and
 * also when a mode-and-percentiles view model is asked for any layout except Expanded.
 */
using System;
using System.Reactive;
using System.Windows;
using ZenmeTix.Annotations;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ReactiveUI;
using ReactiveUI.Events;

namespace ZenmeTix.Wpf.Controls {
	/// <summary>
	/// 'viewModel' is assumed to be of the correct underlying type, e.g. 'WithMinModeMax'
	/// </summary>
	public static class DistributionParameterView {
		/// <summary>
		/// Callers must handle null, because some type and layout combinations have no view.
		/// </summary>
		[CanBeNull]
		public static IDistributionParameterView CreateFromViewModel(
			IDistributionParameterViewModel viewModel, 
			DistributionParameterViewType type = DistributionParameterViewType.Condensed,
			IObservable<Unit> propagateToSourceSignal = null,
			IObservable<bool> blockViewUpdatesSignal = null,
			object conversionHint = null,
			IBindingTypeConverter vmToViewConverterOverride = null,
			IBindingTypeConverter viewToVmConverterOverride = null,
			IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null,
			Validator<double> validator = null
		) {
			// A null viewModel matches none of the type patterns, so it reaches the default case
			// and returns null instead of throwing.
			switch (viewModel) {
				case WithMinModeMaxViewModel minModeMax: {
					switch (type) {
						case DistributionParameterViewType.Condensed:
						// The default label shares this block, so an enum value that is not listed
						// also gets the condensed view.
						default: {
							return new CondensedMinModeMaxView(minModeMax, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator);
						}
						case DistributionParameterViewType.Expanded: {
							return new ExpandedMinModeMaxView(minModeMax, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator);
						}
					}
				}
				// From here on, the percentile-style view models also forward
				// limitAutoCalculationOptionSignal, which the min/mode/max views above do not
				// accept.
				case WithPercentilesViewModel withPercentiles: {
					switch (type) {
						case DistributionParameterViewType.Condensed:
						default: {
							return new CondensedPercentilesView(withPercentiles, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, limitAutoCalculationOptionSignal, validator);
						}
						case DistributionParameterViewType.Expanded: {
							return new ExpandedPercentilesView(withPercentiles, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, limitAutoCalculationOptionSignal, validator);
						}
					}
				}
				case WithP01AndPercentileRatioViewModel withP01AndPercentileRatio: {
					switch (type) {
						case DistributionParameterViewType.Condensed:
						default: {
							return new CondensedP01AndPercentileRatioView(withP01AndPercentileRatio, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, limitAutoCalculationOptionSignal, validator);
						}
						case DistributionParameterViewType.Expanded: {
							return new ExpandedP01AndPercentileRatioView(withP01AndPercentileRatio, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, limitAutoCalculationOptionSignal, validator);
						}
					}
				}
				case WithMeanAndPercentileRatioViewModel withMeanAndPercentileRatio: {
					switch (type) {
						case DistributionParameterViewType.Condensed:
						default: {
							return new CondensedMeanAndPercentileRatioView(withMeanAndPercentileRatio, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, limitAutoCalculationOptionSignal, validator);
						}
						case DistributionParameterViewType.Expanded: {
							return new ExpandedMeanAndPercentileRatioView(withMeanAndPercentileRatio, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, limitAutoCalculationOptionSignal, validator);
						}
					}
				}
				case UniformViewModel uniform: {
					switch (type) {
						case DistributionParameterViewType.Condensed:
						default: {
							return new CondensedUniformView(uniform, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator);
						}
						case DistributionParameterViewType.Expanded: {
							return new ExpandedUniformView(uniform, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator);
						}
					}
				}
				// This case has no condensed view. A request for Condensed, which is the
				// parameter's default, returns null, so callers must pass Expanded explicitly.
				case ModeAndPercentilesViewModel modeAndPercentiles: {
					switch (type) {
						case DistributionParameterViewType.Expanded: {
							return new ExpandedModeAndPercentilesView(modeAndPercentiles, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, limitAutoCalculationOptionSignal, validator);
						}
						default: {
							return null;
						}
					}
				}
				// The layout argument is ignored here, so an empirical view model always gets the
				// expanded view.
				case EmpiricalViewModel vm: {
					return new ExpandedEmpiricalView(vm, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator);
				}
				default: {
					return null;
				}
			}
		}
	}
}
