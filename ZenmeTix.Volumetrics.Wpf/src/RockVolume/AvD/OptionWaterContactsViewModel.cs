/*
 * Holds a zone and its area-versus-depth rock volume model for the water contacts options view,
 * raising change notifications whenever either reference is replaced.
 */
using System;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    /// <summary>
    /// View model for the view for settings for rock volume.
    /// </summary>
    public class OptionWaterContactsViewModel : ReactiveObject, IZoneViewModel
    {
        private IZone _Zone;
        public IZone Zone
        {
            get { return _Zone; }
            set { this.RaiseAndSetIfChanged(ref _Zone, value); }
        }

        private AreaVsDepthRockVolumeModel _RockVolumeModel;
        public AreaVsDepthRockVolumeModel RockVolumeModel
        {
            get { return _RockVolumeModel; }
            set { this.RaiseAndSetIfChanged(ref _RockVolumeModel, value); }
        }

        /// <summary>
        /// This class never assigns it itself; replacing the reference raises PropertyChanged.
        /// </summary>
        private IObservable<bool> _DisableProbabalisticInputsUpdate;
        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get { return _DisableProbabalisticInputsUpdate; }
            set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
        }

        /// <summary>
        /// The constructor dereferences zone.Volume, so it needs a non-null zone. RockVolumeModel
        /// is copied once here and does not follow later changes to Zone.
        /// </summary>
        public OptionWaterContactsViewModel(IZone zone)
        {
            Zone = zone;
            RockVolumeModel = zone.Volume.AvDRockVolume;
        }

        /// <summary>
        /// Flags the current model, which must be non-null.
        /// </summary>
        public void DistributionUpdated()
        {
            RockVolumeModel.DistributionUpdated = true;
        }
    }
}
