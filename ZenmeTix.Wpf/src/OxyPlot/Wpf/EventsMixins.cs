/*
 * Exposes OxyPlot WPF plot and axis events as Rx observables, reached through the Events()
 * extension methods. Each wrapper holds only the control it was built for. No handler is attached
 * until something subscribes, and disposing the subscription detaches it.
 */
using OxyPlot.Axes;
using System;
using System.Reactive.Linq;

namespace OxyPlot.Wpf
{
	public static class EventsMixins
	{
		public static PlotEvents Events(this Plot plot)
		{
			return new PlotEvents(plot);
		}

		public static AxisEvents Events(this Axis axis)
		{
			return new AxisEvents(axis);
		}
	}

	public class PlotEvents
	{
		private Plot This;

		public PlotEvents(Plot This)
		{
			this.This = This;
		}

		/// <summary>
		/// ActualModel is read once when subscribing and again when unsubscribing, so removal
		/// targets whichever model is current at that moment.
		/// </summary>
		public IObservable<TrackerHitResult> TrackerChanged =>
			Observable.FromEventPattern<TrackerEventArgs>(h => this.This.ActualModel.TrackerChanged += h, h =>
				this.This.ActualModel.TrackerChanged -= h).Select(x => x.EventArgs.HitResult);
	}

	public class AxisEvents
	{
		private Axis This;

		public AxisEvents(Axis This)
		{
			this.This = This;
		}

		/// <summary>
		/// Each property read builds a new observable with its own handler.
		/// </summary>
		public IObservable<AxisChangedEventArgs> AxisChanged =>
			Observable.FromEventPattern<AxisChangedEventArgs>(h => this.This.InternalAxis.AxisChanged += h, h =>
				this.This.InternalAxis.AxisChanged -= h).Select(x => x.EventArgs);

		public IObservable<EventArgs> TransformChanged =>
			Observable.FromEventPattern<EventHandler, EventArgs>(h => this.This.InternalAxis.TransformChanged += h, h =>
				this.This.InternalAxis.TransformChanged -= h).Select(x => x.EventArgs);
	}
}
