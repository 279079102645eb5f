using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using System;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    /// <summary>
    /// Holds one zone and an optional boolean stream, and raises change notifications when either
    /// property is replaced.
    /// </summary>
    public class OptionNetPayGCFViewModel : ReactiveObject, IZoneViewModel
    {
        private IZone _Zone;
        public OptionNetPayGCFViewModel(IZone zone)
        {
            Zone = zone;
        }

        public IZone Zone
        {
            get => _Zone;
            // RaiseAndSetIfChanged stores the value and raises PropertyChanged only when the new
            // zone differs from the current one.
            set => this.RaiseAndSetIfChanged(ref _Zone, value);
        }

        private IObservable<bool> _DisableProbabalisticInputsUpdate;
        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get => _DisableProbabalisticInputsUpdate;
            // Only replacing the whole observable raises a notification; values the stream emits
            // do not.
            set => this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value);
        }
    }

    public class OptionNetPayGCFLegacyBase : ReactiveUserControl<OptionNetPayGCFLegacyViewModel> { }
}
