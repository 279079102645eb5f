/*
 * Abstract base for mini-simulation view models that holds the chart-related bindable state.
 * Derived types supply the running state, the invalidation observables, the Invalidate command and
 * the series helper. SetXAxisValueFormater derives a number format for the x axis from the enabled
 * series' data. Equality and hashing rest only on a per-instance Guid.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.MonteCarlo;
using ReactiveUI;
using ReactiveUI.Legacy;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Charting;
using OxyPlot;

namespace ZenmeTix.Wpf.Controls
{
	public abstract class MiniSimViewModel : ReactiveObject, IMiniSimViewModel, IEquatable<MiniSimViewModel>
	{
		protected MiniSimViewModel()
		{}

		/// <summary>
		/// This is a get-only property with an initializer, so each instance keeps its own Guid. As
		/// a result, equality below holds only between an instance and itself.
		/// </summary>
		protected System.Guid Guid { get; } = System.Guid.NewGuid();
		public abstract bool MiniSimIsRunning { get; }

		protected abstract IObservable<bool> canInvalidate { get; }

		protected abstract IObservable<Unit> _Invalidate();

		public Action BeforeSimRuns
		{
			get; set;
		}

		public Action AfterSimRuns
		{
			get; set;
		}

		#region UI Bindable Properties

		public int Trials
		{
			get => _Trials;
			set => this.RaiseAndSetIfChanged( ref _Trials, value );
		}
		int _Trials;

		public string Title
		{
			get => _Title;
			set => this.RaiseAndSetIfChanged( ref _Title, value );
		}
		string _Title;

		public Func<double, string> ValueFormatter
		{
			get => _ValueFormatter;
			set => this.RaiseAndSetIfChanged( ref _ValueFormatter, value );
		}
		Func<double, string> _ValueFormatter;

		public bool XAxisIsLogarithmic
		{
			get => _XAxisIsLogarithmic;
			set => this.RaiseAndSetIfChanged( ref _XAxisIsLogarithmic, value );
		}
		bool _XAxisIsLogarithmic = true;

		public bool FormatXAxisAsPercent
		{
			get => _FormatXAxisAsPercent;
			set => this.RaiseAndSetIfChanged( ref _FormatXAxisAsPercent, value );
		}
		bool _FormatXAxisAsPercent;

		public ReactiveUI.Legacy.ReactiveList<MiniSimSeriesViewModel> SeriesViewModels => _SeriesViewModels.Value;
		/// <summary>
		/// This field is not initialised here, so a derived type must create it. Until it does,
		/// reading SeriesViewModels throws NullReferenceException.
		/// </summary>
		protected ObservableAsPropertyHelper<ReactiveUI.Legacy.ReactiveList<MiniSimSeriesViewModel>> _SeriesViewModels;

		public ReactiveUI.Legacy.ReactiveList<MiniSimChartViewModel> ChartVMs
		{
			get => _ChartVMs;
			set => this.RaiseAndSetIfChanged( ref _ChartVMs, value );
		}
		/// <summary>
		/// ChangeTrackingEnabled makes the list also report property changes of its items, not just
		/// additions and removals.
		/// </summary>
		ReactiveUI.Legacy.ReactiveList<MiniSimChartViewModel> _ChartVMs = new ReactiveUI.Legacy.ReactiveList<MiniSimChartViewModel>() { ChangeTrackingEnabled = true };

		public ReactiveUI.Legacy.ReactiveList<ProbitSeriesCollection> ProbitCollections
		{
			get => _ProbitCollections;
			set => this.RaiseAndSetIfChanged( ref _ProbitCollections, value );
		}
		ReactiveUI.Legacy.ReactiveList<ProbitSeriesCollection> _ProbitCollections = new ReactiveUI.Legacy.ReactiveList<ProbitSeriesCollection>() { ChangeTrackingEnabled = true };

		public ReactiveUI.Legacy.ReactiveList<TornadoBarItemCollection> TornadoCollections
		{
			get => _TornadoCollections;
			set => this.RaiseAndSetIfChanged( ref _TornadoCollections, value );
		}
		ReactiveUI.Legacy.ReactiveList<TornadoBarItemCollection> _TornadoCollections = new ReactiveUI.Legacy.ReactiveList<TornadoBarItemCollection>() { ChangeTrackingEnabled = true };

		public ReactiveUI.Legacy.ReactiveList<HistogramSeriesCollection> HistogramCollections
		{
			get => _HistogramCollections;
			set => this.RaiseAndSetIfChanged( ref _HistogramCollections, value );
		}
		ReactiveUI.Legacy.ReactiveList<HistogramSeriesCollection> _HistogramCollections = new ReactiveUI.Legacy.ReactiveList<HistogramSeriesCollection>() { ChangeTrackingEnabled = true };

		public IChartViewModel SelectedChart
		{
			get => _SelectedChart;
			set => this.RaiseAndSetIfChanged( ref _SelectedChart, value );
		}
		IChartViewModel _SelectedChart;

		public int LabelWidth
		{
			get => _LabelWidth;
			set => this.RaiseAndSetIfChanged( ref _LabelWidth, value );
		}
		int _LabelWidth = 175;

		#endregion UI Bindable Properties

		/// <summary>
		/// The setter is protected, so only derived types assign this command; it stays null until
		/// they do.
		/// </summary>
		public ReactiveCommand<Unit, Unit> Invalidate
		{
			get; protected set;
		}

		/// <summary>
		/// Uses percent with one decimal when FormatXAxisAsPercent is set. Otherwise it uses three
		/// decimals if any enabled series has a minimum below 1, two if any is below 10, and none
		/// otherwise. Example: enabled minima of 0.5 and 40 give count100 = 1, so N3 is chosen.
		/// </summary>
		public void SetXAxisValueFormater()
		{
			// Leaves ValueFormatter unchanged when no series list exists.
			if (SeriesViewModels == null) { return; }

			if (FormatXAxisAsPercent)
			{
				this.ValueFormatter = x => x.ToString( "P1" );
				return;
			}

			int count100 = 0;
			int count10 = 0;
			foreach (var series in this.SeriesViewModels.Where( x => x.IsEnabled ))
			{
				if (series.Data.Min() < 10) { count10++; }
				// A minimum below 1 is also below 10, so it increments both counters; count100 is
				// checked first and decides the format.
				if (series.Data.Min() < 1) { count100++; }
			}
			if (count100 >= 1)
			{
				this.ValueFormatter = x => x.ToString( "N3" );
				return;
			}
			if (count10 >= 1)
			{
				this.ValueFormatter = x => x.ToString( "N2" );
				return;
			}
			// Reached when there are no enabled series or when every enabled minimum is at least
			// 10.
			this.ValueFormatter = x => x.ToString( "N0" );
		}

		/// <summary>
		/// Lets callers build the generic subclass with its type arguments inferred from the
		/// mini-sim passed in.
		/// </summary>
		public static MiniSimViewModel<TIn, TOut> Create<TIn, TOut>( IMiniSim<TIn, TOut> miniSim) => new MiniSimViewModel<TIn, TOut>( miniSim );

		#region Equality

		public bool Equals( MiniSimViewModel other )
		{
			if (other is null)
			{
				return false;
			}
			return object.Equals( other.Guid, this.Guid );
		}
		public override bool Equals( object obj ) => this.Equals( obj as MiniSimViewModel );
		/// <summary>
		/// Hashes only the Guid, which keeps the hash consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			HashCodeHelper hashHelper = HashCodeHelper.Initialize();
			hashHelper = hashHelper.Hash( Guid );
			return hashHelper.Value;
		}

		/// <summary>
		/// Handles null operands before calling Equals: two nulls compare equal, and one null
		/// against a non-null compares unequal.
		/// </summary>
		public static bool operator ==( MiniSimViewModel lhs, MiniSimViewModel rhs )
		{
			if (lhs is null || rhs is null)
			{
				return object.Equals( lhs, rhs );
			}
			return lhs.Equals( rhs );
		}

		public static bool operator !=( MiniSimViewModel lhs, MiniSimViewModel rhs ) => !( lhs == rhs );

		#endregion Equality
	}
}
