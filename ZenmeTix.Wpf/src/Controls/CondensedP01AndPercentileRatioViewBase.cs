/*
 * Fixes a ReactiveUI user control's view model type to WithP01AndPercentileRatioViewModel, adding
 * no members.
 */
using Autofac;

namespace ZenmeTix.Wpf.Controls
{
	public class CondensedP01AndPercentileRatioViewBase : ReactiveUI.ReactiveUserControl<WithP01AndPercentileRatioViewModel>
	{
	}
}
