/*
 * Gives a ReactiveUI view a zone and that zone's area-versus-depth rock volume model, raising
 * change notifications when either reference or the observable disable flag is replaced.
 */
using System;
using ReactiveUI;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
	public class OptionContactColumnHeightViewModel : ReactiveObject, IZoneViewModel
	{
		private IZone _Zone;
		private AreaVsDepthRockVolumeModel _RockVolumeModel;
		private IObservable<Boolean> _DisableProbabalisticInputsUpdate;

		public OptionContactColumnHeightViewModel(IZone zone)
		{
			Zone = zone;
			// The model is read from the zone once, here; assigning Zone later leaves
			// RockVolumeModel pointing at the old zone's model.
			RockVolumeModel = zone.Volume.AvDRockVolume;
		}

		public void DistributionUpdated()
		{
			// Only marks the model's flag; nothing in this class clears it.
			RockVolumeModel.DistributionUpdated = true;
		}

		public IZone Zone
		{
			get { return _Zone; }
			// RaiseAndSetIfChanged notifies only when the new reference differs.
			set { this.RaiseAndSetIfChanged(ref _Zone, value); }
		}

		public AreaVsDepthRockVolumeModel RockVolumeModel
		{
			get { return _RockVolumeModel; }
			set { this.RaiseAndSetIfChanged(ref _RockVolumeModel, value); }
		}

		public IObservable<Boolean> DisableProbabalisticInputsUpdate
		{
			get { return _DisableProbabalisticInputsUpdate; }
			set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
		}
	}
}
