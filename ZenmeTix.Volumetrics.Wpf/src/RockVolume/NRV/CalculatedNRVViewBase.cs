/*
 * Non-generic base that lets XAML declare a view typed to CalculatedNRVViewModel.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV
{
    public class CalculatedNRVViewBase : ReactiveUserControl<CalculatedNRVViewModel>
    {
        public CalculatedNRVViewBase() : base() { }
    }
}
