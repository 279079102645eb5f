/*
 * A ReactiveUI view model that ties one zone to its area-versus-depth rock volume model. Each
 * property setter raises change notification only when the new value differs from the old one.
 * DistributionUpdated sets a flag on that model.
 */
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
	public class OptionGRVViewModel : ReactiveObject, IZoneViewModel
	{
		private IZone _Zone;
		private AreaVsDepthRockVolumeModel _RockVolumeModel;
		private IObservable<bool> _DisableProbabalisticInputsUpdate;

		public OptionGRVViewModel(IZone zone)
		{
			Zone = zone;
			// The zone and its Volume must be non-null, because the constructor reads through
			// both.
			RockVolumeModel = zone.Volume.AvDRockVolume;
		}

		public void DistributionUpdated() { RockVolumeModel.DistributionUpdated = true; }

		public IZone Zone
		{
			get { return _Zone; }
			set { this.RaiseAndSetIfChanged(ref _Zone, value); }
		}

		public AreaVsDepthRockVolumeModel RockVolumeModel
		{
			get { return _RockVolumeModel; }
			set { this.RaiseAndSetIfChanged(ref _RockVolumeModel, value); }
		}

		public IObservable<bool> DisableProbabalisticInputsUpdate
		{
			get { return _DisableProbabalisticInputsUpdate; }
			set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
		}
	}
}
