/*
 * Exposes one zone's area-versus-depth rock volume model and its simulated maximum values for
 * binding. The constructor reads both from the zone's Volume and then keeps the model's
 * MaxSpillPointDepth in step with its GRV input list.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using ReactiveUI;

using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
	public class MethodGRVViewModel : ReactiveObject, IZoneViewModel
	{
		IZone _Zone;
		AreaVsDepthRockVolumeModel _RockVolumeModel;
		MaxSimulatedValues _MaxValues;

		public MethodGRVViewModel(IZone zone)
		{
			this.Zone = zone;
			this.RockVolumeModel = zone.Volume.AvDRockVolume;
			this.PasteFromClipboard = ReactiveCommand.Create(() => { });
			this.RemoveAll = ReactiveCommand.Create(() => { });
			this.MaxValues = zone.Volume.SimulatedMaxValues;

			// Each change raised by an item in GrvListInputs reruns SetMaxSpill on the UI thread.
			// The selected Sender is not used.
			this.RockVolumeModel.GrvListInputs.ItemChanged
				.Select(x => x.Sender)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe((x) => { this.SetMaxSpill(); });	
		}

			
		public IZone Zone { get => this._Zone; set => this.RaiseAndSetIfChanged(ref _Zone, value); }
		public AreaVsDepthRockVolumeModel RockVolumeModel { get => this._RockVolumeModel; set => this.RaiseAndSetIfChanged(ref _RockVolumeModel, value); }
		public MaxSimulatedValues MaxValues { get => this._MaxValues; set => this.RaiseAndSetIfChanged(ref _MaxValues, value); }
		public ReactiveCommand<Unit, Unit> PasteFromClipboard { get; }
		public ReactiveCommand<Unit, Unit> RemoveAll { get; }
		public IObservable<bool> DisableProbabalisticInputsUpdate { get; set; }

		public void SetMaxSpill()
		{
			// An empty list leaves MaxSpillPointDepth unchanged. Otherwise the list's last entry
			// sets it, not the deepest one: depths 1000, 1350, 1200 give 1200.
			if (this.RockVolumeModel.GrvListInputs.Count > 0)
			{
				this.RockVolumeModel.MaxSpillPointDepth = RockVolumeModel.GrvListInputs.Last().Depth;
			}
		}
	}
}
