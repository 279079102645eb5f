/*
 * Closes ReactiveUserControl over OptionAreaCalculatedViewModel as a named non-generic base type,
 * adding no members.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    public class OptionAreaCalculatedBase : ReactiveUserControl<OptionAreaCalculatedViewModel>
    {
    }
}
