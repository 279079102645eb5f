/*
 * Per-series settings that MiniSimSeriesViewModel and the one-line view read. Most properties
 * raise change notices through RaiseAndSetIfChanged. GroupName, TornadoOption and the three
 * chart-group lists are plain properties that raise none, so changing them later does not update
 * bound views.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Windows.Media;
using OxyPlot;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
	public class MiniSimSeriesOptions : ReactiveObject
	{
		public string GroupName { get; set; }

		public enum PlotOnTornado
		{
			Parent,
			Child,
			None
		}

		/// <summary>
		/// Defaults to None.
		/// </summary>
		public PlotOnTornado TornadoOption { get; set; } = PlotOnTornado.None;
		public List<string> TornadoChartGroup { get; set; } = new List<string>();
		public List<string> ProbitChartGroup { get; set; } = new List<string>();
		public List<string> HistogramChartGroup { get; set; } = new List<string>();

		private int? _SortOrder;
		public int? SortOrder { get => _SortOrder; set => this.RaiseAndSetIfChanged(ref _SortOrder, value); }

		private bool? _SeparatorVisable = null;
		public bool? SeparatorVisable { get => _SeparatorVisable; set => this.RaiseAndSetIfChanged(ref _SeparatorVisable, value); }

		private string _CalcOrInput = null;
		public string CalcOrInput { get => _CalcOrInput; set => this.RaiseAndSetIfChanged(ref _CalcOrInput, value); }

		/// <summary>
		/// Standard numeric format: group separators with two decimals.
		/// </summary>
		private string _NumberFormat = "N02";
		public string NumberFormat { get => _NumberFormat; set => this.RaiseAndSetIfChanged(ref _NumberFormat, value); }


		private string _Unit = null;
		public string Unit { get => _Unit; set => this.RaiseAndSetIfChanged(ref _Unit, value); }

		/// <summary>
		/// Bound into the view's LabelWidth, replacing that property's own default of 175.
		/// </summary>
		private int _LabelWidth = 135;
		public int LabelWidth { get => _LabelWidth; set => this.RaiseAndSetIfChanged(ref _LabelWidth, value); }

		private MarkerType? _MarkerType = null;
		public MarkerType? MarkerType { get => _MarkerType; set => this.RaiseAndSetIfChanged(ref _MarkerType, value); }

		private double? _MarkerStrokeThickness = null;
		/// <summary>
		/// Stored in the field _MarkerStrokeThickness despite the property name.
		/// </summary>
		public double? MarkerSize { get => _MarkerStrokeThickness; set => this.RaiseAndSetIfChanged(ref _MarkerStrokeThickness, value); }

		private Color? _MarkerColor = null;
		/// <summary>
		/// When null, drawMarker takes the colour from the brush derived from the label.
		/// </summary>
		public Color? MarkerColor { get => _MarkerColor; set => this.RaiseAndSetIfChanged(ref _MarkerColor, value); }
	}
}
