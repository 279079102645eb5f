/*
 * Holds a scatter series as two reactive lists of X and Y values and keeps a derived list of
 * ScatterPoints current. Whenever either list changes or the base Invalidate stream fires, the
 * CalculatePoints command pairs the values again and passes them to Points.Fill. BuildOxySeries
 * then binds those points and the series' colors to a new OxyPlot scatter series for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using Newtonsoft.Json;
using OxyPlot.Series;
using ReactiveUI;
using ReactiveUI.Legacy;
using static MoreLinq.Extensions.ZipLongestExtension;

namespace ZenmeTix.Wpf.Charting {
	/// <summary>
	/// Represents a <see cref="ScatterSeries"/> in a chart for ZenmeTix.
	/// </summary>
	public class ScatterSeries : ChartSeriesBase, IScatterSeries {
		/// <summary>
		/// An incoming ReactiveList is used as is, so later edits to it trigger recalculation; any
		/// other sequence is copied into a new list.
		/// </summary>
		public ScatterSeries(IEnumerable<double> xData = null, IEnumerable<double> yData = null) : base(null) {
			XData = xData is ReactiveUI.Legacy.ReactiveList<double> xDataList
				? xDataList
				: new ReactiveUI.Legacy.ReactiveList<double>(xData);
			YData = yData is ReactiveUI.Legacy.ReactiveList<double> yDataList
				? yDataList
				: new ReactiveUI.Legacy.ReactiveList<double>(yData);

			// Shows the X and Y axis titles with their values to at most three decimals, e.g.
			// 1.23456 shows as 1.235.
			TrackerFormatString = "{1}: {2:0.###}\n{3}: {4:0.###}";

			// Create pipeline to recalculate points when associated data changes
			CalculatePoints = ReactiveCommand.CreateFromObservable(() => calculatePoints());
			CalculatePoints.Subscribe(points => Points.Fill(points));
			// Runs once so Points is filled at construction, before any change arrives.
			CalculatePoints.Execute(default).Subscribe();
			Observable
				.Merge(
					XData.Changed.ToUnit(),
					YData.Changed.ToUnit(),
					Invalidate.ToUnit())
				.InvokeCommand(CalculatePoints);
		}

		public ReactiveUI.Legacy.ReactiveList<OxyPlot.Series.ScatterPoint> Points { get; } = new ReactiveUI.Legacy.ReactiveList<OxyPlot.Series.ScatterPoint>();
		public ReactiveUI.Legacy.ReactiveList<double> XData { get; }
		public ReactiveUI.Legacy.ReactiveList<double> YData { get; }
		public object Key { get; set; }

		private IObservable<Color> _MarkerStroke;
		[JsonIgnore]
		public IObservable<Color> MarkerStroke {
			// Falls back to the series Color until a stroke stream is set.
			get => _MarkerStroke ?? Color;
			set => this.RaiseAndSetIfChanged(ref _MarkerStroke, value);
		}

		public ReactiveCommand<Unit, IEnumerable<ScatterPoint>> CalculatePoints;
		private IObservable<IEnumerable<ScatterPoint>> calculatePoints() {
			// Two empty lists give no points.
			if (XData == null && YData == null || XData.Count < 1 && YData.Count < 1)
				return Observable.Return(Enumerable.Empty<ScatterPoint>());
			// Take all X, Y data and combine complimentary values (with default values for missing X or Y data)
			return Observable.Return(
				XData.ZipLongest(
					YData,
					(x, y) => new ScatterPoint(x, y)));
		}

		private string _XTitle;
		public string XTitle {
			get => _XTitle;
			set => this.RaiseAndSetIfChanged(ref _XTitle, value);
		}

		private string _YTitle;
		public string YTitle {
			get => _YTitle;
			set => this.RaiseAndSetIfChanged(ref _YTitle, value);
		}

		/// <summary>
		/// Aliases the base UnitOfMeasurement and raises change notifications under that base
		/// property name.
		/// </summary>
		public UnitOfMeasurement XUnitOfMeasurement {
			get => UnitOfMeasurement;
			set {
				this.RaisePropertyChanging(nameof(UnitOfMeasurement));
				UnitOfMeasurement = value;
				this.RaisePropertyChanged(nameof(UnitOfMeasurement));
			}
		}

		private UnitOfMeasurement _YUnitOfMeasurement;
		public UnitOfMeasurement YUnitOfMeasurement {
			get => _YUnitOfMeasurement;
			set => this.RaiseAndSetIfChanged(ref _YUnitOfMeasurement, value);
		}

		/// <summary>
		/// Exposes the reactive list to IScatterSeries as a plain read-only sequence.
		/// </summary>
		IEnumerable<ScatterPoint> IScatterSeries.Points => Points;

		/// <summary>
		/// Returns an OxyPlot ScatterSeries derived from this series.
		/// </summary>
		public OxyPlot.Wpf.ScatterSeries BuildOxySeries() {
			OxyPlot.Wpf.ScatterSeries oxyScatterSeries = new OxyPlot.Wpf.ScatterSeries();

			// Bind points
			this.WhenAnyValue(x => x.Points)
				.WhereNotNull()
				.BindTo(oxyScatterSeries, x => x.ItemsSource);

			// Bind base visuals
			OxyPlotHelpers.BindVisuals(this, oxyScatterSeries);
			OxyPlotHelpers.SetupTracker(this, oxyScatterSeries);

			// Bind scatter-specific visuals
			Color.BindTo(oxyScatterSeries, x => x.MarkerFill);
			// The stroke stream is read once here, so assigning MarkerStroke afterwards does not
			// affect an OxyPlot series already built.
			MarkerStroke.BindTo(oxyScatterSeries, x => x.MarkerStroke);

			return oxyScatterSeries;
		}
	}
}
