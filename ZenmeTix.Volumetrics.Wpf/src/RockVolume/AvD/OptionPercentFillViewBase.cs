/*
 * Gives ReactiveUserControl a fixed OptionPercentFillViewModel type, with an empty constructor.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
	public class OptionPercentFillViewBase : ReactiveUserControl<OptionPercentFillViewModel>
	{
		public OptionPercentFillViewBase()
		{
		}
	}
}
