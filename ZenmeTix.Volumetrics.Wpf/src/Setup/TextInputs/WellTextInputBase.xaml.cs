/*
 * Fixes the control's view model type to WellTextInputViewModel for derived views.
 */
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs;

public class WellTextInputBase : ReactiveUserControl<WellTextInputViewModel>
{
}
