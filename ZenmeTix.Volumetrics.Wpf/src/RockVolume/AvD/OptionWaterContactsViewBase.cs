/*
 * Non-generic base binding a ReactiveUI user control to the water-contacts view model.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
	public class OptionWaterContactsViewBase : ReactiveUserControl<OptionWaterContactsViewModel>
	{
	}
}
