/*
 * Holds the display settings of one chart series as observable properties, each raising a change
 * notification only when its value actually differs. The constructor fills in marker defaults,
 * enables the series and, since no color has been set yet, derives a color stream from the title:
 * each non-null title is mapped to a brush color through FuzzyKeyToBrushConverter. Assigning Color
 * later replaces that derived stream. JSON serialization skips the two color streams.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Converters;
using Newtonsoft.Json;
using OxyPlot;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;
using Splat;

namespace ZenmeTix.Wpf.Charting
{
	public class ChartSeriesBase : ReactiveObject, IChartSeries
	{
		public ChartSeriesBase(string title = null)
		{
			this.MarkerType = MarkerType.Circle;
			this.MarkerSize = 3;
			this.MarkerIsStroked = false;
			this.Title = title;
			this.IsEnabled = true;
			// Invalidate does no work and returns Unit, so its executions serve only as a signal
			// to subscribers.
			this.Invalidate = ReactiveCommand.Create<Unit, Unit>(_ => Unit.Default);
				
			// _Color has no initializer, so this check passes whenever the constructor runs.
			if (this.Color == null)
			{
				this.Color = this.WhenAnyValue(x => x.Title)
					.WhereNotNull()
					.Select(x => FuzzyKeyToBrushConverter.Instance.Convert(x).Color);
			}

		}

		private string _Title;
		public string Title { get => _Title; set => this.RaiseAndSetIfChanged(ref _Title, value); }

		private bool _IsEnabled;
		public bool IsEnabled { get => _IsEnabled; set => this.RaiseAndSetIfChanged(ref _IsEnabled, value); }

		private UnitOfMeasurement _UnitOfMeasurement;
		public UnitOfMeasurement UnitOfMeasurement { get => _UnitOfMeasurement; set => this.RaiseAndSetIfChanged(ref _UnitOfMeasurement, value); }

		private MarkerType _MarkerType;
		public MarkerType MarkerType { get => _MarkerType; set => this.RaiseAndSetIfChanged(ref _MarkerType, value); }

		private double _MarkerSize;
		public double MarkerSize { get => _MarkerSize; set => this.RaiseAndSetIfChanged(ref _MarkerSize, value); }

		private bool _MarkerIsStroked;
		public bool MarkerIsStroked { get => _MarkerIsStroked; set => this.RaiseAndSetIfChanged(ref _MarkerIsStroked, value); }

		private ScreenPoint[] _MarkerOutline;
		public ScreenPoint[] MarkerOutline { get => _MarkerOutline; set => this.RaiseAndSetIfChanged(ref _MarkerOutline, value); }

		private string _TrackerFormatString;
		public string TrackerFormatString { get => _TrackerFormatString; set => this.RaiseAndSetIfChanged(ref _TrackerFormatString, value); }

		private IObservable<Color> _Color;
		[JsonIgnore]
		public IObservable<Color> Color { get => _Color; set => this.RaiseAndSetIfChanged(ref _Color, value); }

		private IObservable<Color> _MarkerStroke;
		[JsonIgnore]
		public IObservable<Color> MarkerStroke { get => _MarkerStroke; set => this.RaiseAndSetIfChanged(ref _MarkerStroke, value); }

		public ReactiveCommand<Unit, Unit> Invalidate { get; }
	}

	/// <summary>
	/// Closes the generic view control over its view model type so a view can derive from it
	/// without type arguments.
	/// </summary>
	public class DynamicValueColumnProbabilityLineDisplayViewBase : ReactiveUserControl<DynamicCharting.DynamicValueColumnProbabilityLineViewModel> { }
}
