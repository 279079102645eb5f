using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls {
	/// <summary>
	/// Stopwatch: time accumulates across start/stop pairs until Reset.
	/// </summary>
	public class ElapsedTimeLabelViewModel : ReactiveObject {
		private readonly ObservableAsPropertyHelper<TimeSpan> _ElapsedTime;
		public TimeSpan ElapsedTime => _ElapsedTime.Value;
		public ReactiveCommand<Unit, TimeSpan> Start { get; }
		public ReactiveCommand<Unit, TimeSpan> Stop { get; }
		public ReactiveCommand<Unit, TimeSpan> Reset { get; }
		
		private TimeSpan _elapsedTime = TimeSpan.Zero;
		private bool _isRunning;

		public ElapsedTimeLabelViewModel() {
			Start = ReactiveCommand.CreateFromObservable( 
				() => {
					// The start time is taken per execution, so each run counts from zero and is
					// added to the stored total.
					var startTime = DateTime.UtcNow;
					_isRunning = true;
					// Ticks every 20 ms on the UI thread until Stop fires.
					return Observable.Interval( TimeSpan.FromMilliseconds( 20d ), RxApp.MainThreadScheduler )
						.Select( _ => DateTime.UtcNow - startTime )
						.TakeUntil( Stop );
				}
			);
			Stop = ReactiveCommand.CreateFromObservable( 
				() => {
					// Stores the displayed total, which already includes earlier runs, as the base
					// for the next Start.
					_isRunning = false;
					_elapsedTime = ElapsedTime;
					return Observable.Return( _elapsedTime );
				}
			);
			Reset = ReactiveCommand.CreateFromObservable( 
				() => {
					_elapsedTime = TimeSpan.Zero;
					return Observable.Return( _elapsedTime );
				}
			);
			// Every tick or reset adds its value to the stored base, e.g. base 00:00:10 plus a 3 s
			// run shows 00:00:13; Reset returns zero onto a zero base. A tick delivered after Stop
			// is dropped, since the base already holds its run.
			Observable.Merge( Start.Where( _ => _isRunning ), Reset )
				.StartWith( TimeSpan.Zero )
				.Select( x => _elapsedTime.Add( x ) )
				.ToProperty( this, x => x.ElapsedTime, out _ElapsedTime );
				
		}
	}
}
