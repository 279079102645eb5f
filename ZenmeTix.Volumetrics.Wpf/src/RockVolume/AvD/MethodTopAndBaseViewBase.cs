/*
 * Gives views a ReactiveUI user control base bound to MethodTopAndBaseViewModel.
 */
#region

using ReactiveUI;

#endregion

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public class MethodTopAndBaseViewBase:ReactiveUserControl<MethodTopAndBaseViewModel>
    {
    }
}
