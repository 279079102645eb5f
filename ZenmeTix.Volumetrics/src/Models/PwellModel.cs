/*
 * Holds a pwell's area, its area bounds, interval and active flag, each raising PropertyChanged
 * through MutateAndNotify when set, plus the Guids of its zone and well.
 */
using System;
using ZenmeTix.Extensions;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Models
{
	public class PwellModel : INotifyPropertyChanged
	{
		double _Area    = default;
		public double Area
		{
			get => _Area;

			set => this.MutateAndNotify(ref _Area, value, RaisePropertyChanged);
		}

		double _MinArea = default;
		public double MinArea
		{
			get => _MinArea;

			set => this.MutateAndNotify(ref _MinArea, value, RaisePropertyChanged);
		}

		double _MaxArea = default;
		public double MaxArea
		{
			get => _MaxArea;

			set => this.MutateAndNotify(ref _MaxArea, value, RaisePropertyChanged);
		}

		double _Interval = default;
		public double Interval
		{
			get => _Interval;

			set => this.MutateAndNotify(ref _Interval, value, RaisePropertyChanged);
		}

		bool _IsActive = default;
		public bool IsActive
		{
			get => _IsActive;

			set => this.MutateAndNotify(ref _IsActive, value, RaisePropertyChanged);
		}

		/// <summary>
		/// The zone that this pwell is in
		/// </summary>
		public Guid ZoneGuid { get; set; }

		/// <summary>
		/// The well that this pwell is tied to
		/// </summary>
		public Guid WellGuid { get; set; }

		/// <summary>
		/// The copy carries the areas, interval and Guids, but not IsActive, which stays false, and
		/// no PropertyChanged handlers.
		/// </summary>
		public PwellModel Copy() => new PwellModel
		{
			Area     = Area,
			MinArea  = MinArea,
			MaxArea  = MaxArea,
			Interval = Interval,
			ZoneGuid = ZoneGuid,
			WellGuid = WellGuid
		};

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Each access builds a delegate that calls PropertyChanged only when a handler is
		/// attached; the setters pass it to MutateAndNotify.
		/// </summary>
		protected Action<PropertyChangedEventArgs> RaisePropertyChanged =>
			args => PropertyChanged?.Invoke(this, args);
	}
}
