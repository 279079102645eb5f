/*
 * Abstract base for a one-row statistics view model. Derived classes supply Statistics, the
 * calculation observable and the CalculateStatistics command. The base keeps the description, the
 * value formatter and the simulation options as change-notifying properties. CreateNew builds the
 * generic subclass and sets the selector, description and options through an object initializer.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls {
	public abstract class StatisticsOneLineViewModel : ReactiveObject, IStatisticsViewModel {
		public abstract DistributionStatistics Statistics { get; }
		protected abstract IObservable<DistributionStatistics> calculateStatisticsAsync();

		private string _Description;
		private Func<double, string> _ValueFormatter;

		/// <summary>
		/// The initializer runs after the constructor has received initialContents. A null options
		/// argument replaces the default MiniSimSeriesOptions with null.
		/// </summary>
		public static StatisticsOneLineViewModel<T> CreateNew<T>(
			System.Collections.Generic.IEnumerable<T> initialContents,
			Func<T, double> selector,
			string description = null,
			MiniSimSeriesOptions options = null
		) => new StatisticsOneLineViewModel<T>( initialContents ) { Selector = selector, Description = description, Options = options};

		public string Description { get => _Description; set => this.RaiseAndSetIfChanged( ref _Description, value ); }
		public Func<double, string> ValueFormatter { get => _ValueFormatter; set => this.RaiseAndSetIfChanged( ref _ValueFormatter, value ); }
		private MiniSimSeriesOptions _Options = new MiniSimSeriesOptions();
		public MiniSimSeriesOptions Options { get => _Options; set => this.RaiseAndSetIfChanged( ref _Options, value ); }
		/// <summary>
		/// Derived classes assign this. StatisticsOneLine watches the property and executes each
		/// assigned command once it first becomes executable.
		/// </summary>
		public ReactiveCommand<Unit, DistributionStatistics> CalculateStatistics { get; protected set; }

		/// <summary>
		/// Subscribing to this default fails at once with InvalidOperationException, so a derived
		/// class must replace it before it is used.
		/// </summary>
		protected IObservable<bool> _canCalculate = Observable.Throw<bool>( new InvalidOperationException( "You forgot to override '_canCalculate'." ) );

		protected StatisticsOneLineViewModel() {
		}
	}
}
