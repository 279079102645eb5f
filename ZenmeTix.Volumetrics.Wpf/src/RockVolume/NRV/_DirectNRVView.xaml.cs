/*
 * Holds a zone's net rock volume model for a view, and builds a complex trap view model whenever
 * the model's complex trap option is set to either complex trap choice. The constructor sets up
 * the option watcher once. DistributionUpdated then passes the update on to that trap view model,
 * if one exists, and flags the rock volume model.
 */
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ReactiveUI;
using System;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV
{
    public class DirectNRVViewModel : ReactiveUI.ReactiveObject, IZoneViewModel
    {
        private IZone _Zone;

        private NetRockVolumeModel _RockVolumeModel;

        private ComplexTrapViewModel _ComplexTrapVM;

        private IObservable<bool> _DisableProbabalisticInputsUpdate;

        public DirectNRVViewModel(IZone zone)
        {
            Zone = zone;
            // Zone must be set first and must have a Volume, because the rock volume is read
            // through it.
            RockVolume = Zone.Volume.NetRockVolume;
            // WhenAnyValue also emits the current option when subscribed, so a trap option that is
            // already chosen builds its view model during construction.
            this.WhenAnyValue(x => x.RockVolume.ComplexTrap.Option)
                .Subscribe(_ =>
                           {
                               if (RockVolume.ComplexTrap.Option == RockVolumeOption.ComplexTrap1 || RockVolume.ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
                               {

                                   var distribution = DataPathHelper.To(Zone, "Volume", "NetRockVolume", "NetRockVolumeSample");
                                   // Any other option leaves an earlier trap view model in place
                                   // instead of clearing it.
                                   this.ComplexTrapVM = new ComplexTrapViewModel(Zone, distribution);

                               }
                           });
        }

        public void DistributionUpdated()
        {
            // Does nothing when no complex trap option has been selected yet.
            ComplexTrapVM?.SetP99P10();
            RockVolume.DistributionUpdated = true;
        }

        public IZone Zone
        {
            get { return _Zone; }
            set { this.RaiseAndSetIfChanged(ref _Zone, value); }
        }

        public NetRockVolumeModel RockVolume
        {
            get { return _RockVolumeModel; }
            set { this.RaiseAndSetIfChanged(ref _RockVolumeModel, value); }
        }

        public ComplexTrapViewModel ComplexTrapVM
        {
            get { return _ComplexTrapVM; }
            set { this.RaiseAndSetIfChanged(ref _ComplexTrapVM, value); }
        }

        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get { return _DisableProbabalisticInputsUpdate; }
            set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
        }
    }
}
