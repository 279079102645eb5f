/*
 * Empty base class binding a ReactiveUI user control to DirectNRVViewModel.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV {
    using ReactiveUI;

    public class DirectNRVViewBase : ReactiveUserControl<DirectNRVViewModel> { }
}
