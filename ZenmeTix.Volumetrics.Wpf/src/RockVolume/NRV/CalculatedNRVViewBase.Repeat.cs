/*
 * Gives the view a concrete ReactiveUserControl base typed to CalculatedNRVViewModel.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV
{
    public class CalculatedNRVViewBase : ReactiveUserControl<CalculatedNRVViewModel>
    {
    }
}
