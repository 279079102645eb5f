using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
	// This base class allows for design-time binding support
	// https://reactiveui.net/docs/handbook/data-binding/
	public class ZoneTextInputsBase : ReactiveUserControl<ZoneTextInputsViewModel>
	{
	}
}
