/*
 * Binds a ReactiveUserControl to OptionContactColumnHeightViewModel, adding no members.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public class OptionWaterContactColumnHeightBase
        : ReactiveUserControl<OptionContactColumnHeightViewModel>
    {
    }
}
