/*
 * Adapts the app's own series objects (ILineSeries, IScatterSeries, IChartSeries) into OxyPlot WPF
 * series. Each adapter builds the OxyPlot series once and then keeps it in step through reactive
 * bindings on data, title, color and enabled state, so later changes on the source series show up
 * without rebuilding. Scatter adapters call BindVisuals and SetupTracker, which other series code
 * can also use directly. The shared Copy command renders a plot to the clipboard as a
 * high-resolution image, and SafelyAddTo moves a series between plots.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZenmeTix.Extensions;
using OxyPlot;
using OxyPlot.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;
using ZenmeTix.Helpers;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Charting {
	/// <summary>
	/// Helper methods for creating OxyPlot charts.
	/// </summary>
	public static class OxyPlotHelpers {
		static OxyPlotHelpers() {
			// Built once in the static constructor, so every caller shares one command instance.
			Copy = ReactiveCommand.CreateFromObservable<OxyPlot.Wpf.Plot, Unit>(copy);
		}

		/// <summary>
		/// Returns a five-point star of unit size.
		/// </summary>
		public static ScreenPoint[] StarMarkerOutline {
			get {
				// Six points are produced for five star tips because i = 5 gives the angle 3.5π,
				// the same direction as i = 0 (-0.5π), which closes the outline.
				ScreenPoint[] outline = new ScreenPoint[6];
				for (int i = 0; i < 6; i++) {
					// Each step turns by 0.8π (144°), so consecutive points skip one vertex of a
					// pentagon and trace a star; i = 0 starts at -0.5π, straight up in screen
					// coordinates where Y grows downward.
					var angle = Math.PI * (4 * i / 5.0 - 0.5);
					outline[i] = new ScreenPoint(
						Math.Cos(angle) * 1,
						Math.Sin(angle) * 1);
				}
				return outline;
			}
		}

		public static MarkerType GetProductMarker(Product product) {
			// Products are matched by Name, not by reference.
			if (product.Name == Products.Equivalent.Name) return MarkerType.Square;
			if (product.Name == Products.Oil.Name) return MarkerType.Circle;
			if (product.Name == Products.Gas.Name) return MarkerType.Diamond;
			if (product.Name == Products.Ngl.Name) return MarkerType.Triangle;
			if (product.Name == Products.Water.Name) return MarkerType.Cross;
			// Unknown products share the Circle marker with Oil.
			return MarkerType.Circle;   // Default marker type
		}

		public static ReactiveCommand<Plot, Unit> Copy { get; }

		private static IObservable<Unit> copy(Plot thePlot) {
			// A null plot completes as a no-op so the command still yields a value.
			if (thePlot == null) return Observable.Return(Unit.Default);

			// Set legend box (enable and set background color)
			thePlot.IsLegendVisible = true;
			// The legend is switched on before export so it appears in the copied image.
			thePlot.LegendBackground = Colors.White;

			var dpi = 300;
			// At 300 DPI this is 3.125, so a 400 × 300 plot exports at 1250 × 938 pixels, and the
			// scale transform below applies 1/3.125 to that bitmap.
			var scalingFactor = dpi / 96.0;     // WPF is hardcoded for 96 DPI resolution

			// Copy image to Windows clipboard
			Clipboard.SetImage(new TransformedBitmap(
				new OxyPlot.Wpf.PngExporter {
					Width = Convert.ToInt32(thePlot.ActualWidth * scalingFactor),
					Height = Convert.ToInt32(thePlot.ActualHeight * scalingFactor),
					Background = OxyColors.White,
					Resolution = dpi
				}.ExportToBitmap(thePlot.ActualModel),
				new ScaleTransform(1 / scalingFactor, 1 / scalingFactor)));

			// Reset
			thePlot.IsLegendVisible = false;
			// Hides the legend again and forces a redraw with updated data so the on-screen plot
			// returns to its normal look.
			thePlot.InvalidatePlot(true);
			thePlot.Tag = DateTime.Now;
			return Observable.Return(Unit.Default);
		}

		/// <summary>
		/// Wraps an ILineSeries in a live OxyPlot line series; disabled series are set to Hidden
		/// rather than removed.
		/// </summary>
		public static LineSeries ToOxyLineSeries(this ILineSeries zenmetixLineSeries) {
			// Interpolation is off, so the tracker reports only actual data points.
			var oxyLineSeries = new LineSeries {
				CanTrackerInterpolatePoints = false,
				TrackerFormatString = zenmetixLineSeries.TrackerFormatString
			};

			// Bind points
			zenmetixLineSeries.WhenAnyValue(x => x.Data)
				.WhereNotNull()
				.Select(x => x.Select((y, n) => new DataPoint(n, y)))
				.BindTo(oxyLineSeries, x => x.ItemsSource);

			// Bind visuals
			zenmetixLineSeries.WhenAnyValue(x => x.Title).BindTo(oxyLineSeries, x => x.Title);
			zenmetixLineSeries.Color.BindTo(oxyLineSeries, x => x.Color);
			// Null Data is skipped, and each value becomes a point at its index, so Data [5, 7]
			// plots as (0, 5) and (1, 7).
			zenmetixLineSeries.WhenAnyValue(x => x.IsEnabled)
				.Select(x => x ? Visibility.Visible : Visibility.Hidden)
				.BindTo(oxyLineSeries, x => x.Visibility);

			return oxyLineSeries;
		}

		/// <summary>
		/// Create a corresponding OxyPlot ScatterSeries with additional property binding.
		/// </summary>
		/// <param name="zenmetixScatterSeries">The ZenmeTix ScatterSeries (can be derived).</param>
		public static T ToOxySeries<T>(this IScatterSeries zenmetixScatterSeries, Func<T> oxySeriesFactory)
			where T : OxyPlot.Wpf.ScatterSeries
		{
			// Both arguments must be non-null; the factory lets callers supply a derived
			// ScatterSeries type.
			Ensure.ArgumentNotNull(zenmetixScatterSeries, nameof(zenmetixScatterSeries));
			Ensure.ArgumentNotNull(oxySeriesFactory, nameof(oxySeriesFactory));

			T oxyScatterSeries = oxySeriesFactory?.Invoke();

			// Bind points
			zenmetixScatterSeries.WhenAnyValue(x => x.Points)
				.WhereNotNull()
				.BindTo(oxyScatterSeries, x => x.ItemsSource);

			// Bind visuals
			BindVisuals(zenmetixScatterSeries, oxyScatterSeries);
			SetupTracker(zenmetixScatterSeries, oxyScatterSeries);
			return oxyScatterSeries;
		}

		/// <summary>
		/// Copies the tracker format and, for data-point series, turns off interpolation so the
		/// tracker snaps to real points.
		/// </summary>
		public static void SetupTracker(this IChartSeries zenmetixSeries, OxyPlot.Wpf.Series oxySeries) {
			oxySeries.TrackerFormatString = zenmetixSeries.TrackerFormatString;
			if (oxySeries is DataPointSeries oxyDataSeries)
				oxyDataSeries.CanTrackerInterpolatePoints = false;
		}

		public static void BindVisuals(this IChartSeries zenmetixSeries, OxyPlot.Wpf.Series oxySeries) {
			zenmetixSeries.WhenAnyValue(x => x.Title).BindTo(oxySeries, x => x.Title);
			zenmetixSeries.Color.BindTo(oxySeries, x => x.Color);
			// Bar series take their fill from the same color stream as their outline.
			if (oxySeries is LinearBarSeries oxyLinearBarSeries)
				zenmetixSeries.Color.BindTo(oxyLinearBarSeries, x => x.FillColor);
			zenmetixSeries.WhenAnyValue(x => x.IsEnabled)
				.Select(x => x ? Visibility.Visible : Visibility.Hidden)
				.BindTo(oxySeries, x => x.Visibility);
		}

		/// <summary>
		/// Detaches the series from its current plot, both from the WPF collection and from that
		/// plot's model, before adding it to the target, so it belongs to only one plot at a time;
		/// a plot with no current parent is simply added.
		/// </summary>
		public static void SafelyAddTo(this OxyPlot.Wpf.Series oxySeries, Plot plot) {
			var oldPlot = oxySeries.GetLogicalParent<Plot>();

			// Remove from WPF series
			oldPlot?.Series.Remove(oxySeries);

			// Remove from model
			if (oldPlot != null)
				oldPlot.ActualModel.Series.Remove(oxySeries.InternalSeries);

			// Add to series
			plot.Series.Add(oxySeries);
		}
	}
}
