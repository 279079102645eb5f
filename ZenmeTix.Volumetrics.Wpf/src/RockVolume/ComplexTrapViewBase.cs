using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume
{
	// This base class allows for design-time binding support
	// https://reactiveui.net/docs/handbook/data-binding/
	public class ComplexTrapViewBase : ReactiveUserControl<ComplexTrapViewModel>
	{
	}
}
