/*
 * Non-generic base typing a user control to DynamicReverseCumulativeProbabilityViewModel.
 */
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting.DynamicCharting {
	public class DynamicReverseCumulativeProbabilityDisplayViewBase : ReactiveUserControl<DynamicReverseCumulativeProbabilityViewModel> {
	}
}
