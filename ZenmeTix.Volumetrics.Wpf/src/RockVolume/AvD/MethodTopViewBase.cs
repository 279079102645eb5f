/*
 * Non-generic ReactiveUserControl type bound to MethodTopViewModel, for views to derive from.
 */
using ReactiveUI;
namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
	public class MethodTopViewBase : ReactiveUserControl<MethodTopViewModel>
	{
	}
}
