/*
 * Gives the ReactiveUI user control for OptionGRVViewModel a non-generic type name.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public class OptionGRVViewBase : ReactiveUserControl<OptionGRVViewModel>
    {
    }
}
