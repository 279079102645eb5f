/*
 * A non-generic base class that makes the combo box view a reactive control over its view model.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
	public class VolumetricAndDisplacementEfficiencyComboBoxViewBase : ReactiveUserControl<VolumetricAndDisplacementEfficiencyComboBoxViewModel>
	{
		public VolumetricAndDisplacementEfficiencyComboBoxViewBase()
		{
		}
	}
}
