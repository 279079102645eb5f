/*
 * An empty user-control base, typed to OptionNetPayAvDGCFViewModel, with no members of its own.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    public class OptionNetPayAvDGCFBase : ReactiveUserControl<OptionNetPayAvDGCFViewModel>
    {
    }
}
