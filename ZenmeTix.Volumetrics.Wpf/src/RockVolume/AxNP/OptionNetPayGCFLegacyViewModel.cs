/*
 * Holds a zone and an observable flag for disabling probabilistic input updates, raising
 * ReactiveUI change notifications when either is set to a different value; the constructor sets
 * only the zone, so the flag stays null until assigned.
 */
using System;
using ReactiveUI;
using ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
	public class OptionNetPayGCFLegacyViewModel : ReactiveObject, IZoneViewModel
	{
		#region Private Backing Fields
		private IZone _Zone;
		private IObservable<bool> _DisableProbabalisticInputsUpdate;
		#endregion

		public OptionNetPayGCFLegacyViewModel(IZone zone)
		{
			this.Zone = zone;
		}

		public IZone Zone
		{
			get { return _Zone; }
			set { this.RaiseAndSetIfChanged(ref _Zone, value); }
		}

		public IObservable<bool> DisableProbabalisticInputsUpdate
		{
			get { return _DisableProbabalisticInputsUpdate; }
			set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
		}
	}
}
