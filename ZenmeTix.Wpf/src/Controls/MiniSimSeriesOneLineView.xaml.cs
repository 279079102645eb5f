/*
 * Shows one simulated series as a single row: an enable checkbox, a coloured marker drawn on
 * MarkerCanvas, and a StatsOneLine statistics view. The host sets ActualViewModel, and on
 * activation that series is copied into the inner MiniSimSeriesOneLineViewModel. The remaining
 * bindings read through that inner view model or through ActualViewModel's Options. Each non-null
 * series assigned triggers drawMarker, which paints the marker with OxyPlot's WPF
 * CanvasRenderContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using OxyPlot.Wpf;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Converters;
using OxyPlot;
using ZenmeTix.Wpf;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
	/// <summary>
	/// Interaction logic for MiniSimSeriesOneLineView.xaml
	/// </summary>
	public partial class MiniSimSeriesOneLineView : UserControl, IViewFor<MiniSimSeriesOneLineViewModel>
	{
		/// <summary>
		/// Series supplied by the host; it reaches the inner view model only through the binding
		/// set up in WhenActivated.
		/// </summary>
		public static readonly DependencyProperty ActualViewModelProperty = DependencyProperty.Register(
			nameof(ActualViewModel), typeof(MiniSimSeriesViewModel),
			typeof(MiniSimSeriesOneLineView), new PropertyMetadata(default(MiniSimSeriesViewModel)));

		public MiniSimSeriesViewModel ActualViewModel
		{
			get => (MiniSimSeriesViewModel)GetValue(ActualViewModelProperty);
			set => SetValue(ActualViewModelProperty, value);
		}

		/// <summary>
		/// Null leaves StatsOneLine's header visibility as it is; only a set value is forwarded.
		/// </summary>
		public static readonly DependencyProperty HeaderVisibilityOverrideProperty = DependencyProperty.Register(nameof(HeaderVisibilityOverride), typeof(Nullable<Visibility>),			typeof(MiniSimSeriesOneLineView), new PropertyMetadata(default(Nullable<Visibility>)));

		public Nullable<Visibility> HeaderVisibilityOverride
		{
			get => (Nullable<Visibility>)GetValue(HeaderVisibilityOverrideProperty);
			set => SetValue(HeaderVisibilityOverrideProperty, value);
		}

		/// <summary>
		/// The default of 175 applies only until a series is present, after which the
		/// Options.LabelWidth binding overwrites it.
		/// </summary>
		public static readonly DependencyProperty LabelWidthProperty = DependencyProperty.Register(nameof(LabelWidth), typeof(Double), typeof(MiniSimSeriesOneLineView), new PropertyMetadata(175.0));

		public Double LabelWidth
		{
			get => (Double)GetValue(LabelWidthProperty);
			set => SetValue(LabelWidthProperty, value);
		}

		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
			nameof(ViewModel), typeof(MiniSimSeriesOneLineViewModel),
			typeof(MiniSimSeriesOneLineView), new PropertyMetadata(default(MiniSimSeriesOneLineViewModel)));

		public MiniSimSeriesOneLineViewModel ViewModel
		{
			get => (MiniSimSeriesOneLineViewModel)GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}

		object IViewFor.ViewModel
		{
			get => ViewModel;
			set => ViewModel = (MiniSimSeriesOneLineViewModel)value;
		}

		public MiniSimSeriesOneLineView()
		{
			InitializeComponent();

			// Created before activation so the bindings that write ViewModel.ActualViewModel
			// always have a non-null target.
			ViewModel = new MiniSimSeriesOneLineViewModel();

			this.WhenActivated(d => {
				d(this.WhenAnyValue(v => v.ActualViewModel).BindTo(this, x => x.ViewModel.ActualViewModel));
				// Two-way, so toggling the checkbox writes IsEnabled back onto the series itself.
				d(this.Bind(ViewModel, vm => vm.ActualViewModel.IsEnabled, v => v.IsEnabledCheckBox.IsChecked));
				d(this.OneWayBind(ViewModel, vm => vm.ActualViewModel.OneLine, v => v.StatsOneLine.ViewModel));

				// WhereNotNull skips clearing the series, so the marker is drawn only when a real
				// series arrives.
				d(this.WhenAnyValue(x => x.ViewModel.ActualViewModel).WhereNotNull().Subscribe(x => {
					drawMarker(x);
				}));
				// Turns the format string into a formatter; with the default "N02", 1234.567
				// becomes "1,234.57" in an en-US culture.
				d(
					this.WhenAnyValue(x => x.ActualViewModel.Options.NumberFormat).WhereNotNull().Select(fmt => (Func<double, string>)((dbl) => dbl.ToString(fmt))).BindTo(this, x => x.StatsOneLine.InstanceToViewConversion)
				);
				d(
					this.WhenAnyValue(x => x.HeaderVisibilityOverride).Where(x => x.HasValue).Select(x => x.Value).BindTo(this, x => x.StatsOneLine.HeaderVisibility)
				);
				// The int option is converted to the double LabelWidth; Options is never null on a
				// series, so any series sets this.
				d(
					this.OneWayBind(ViewModel, vm => vm.ActualViewModel.Options.LabelWidth, v => v.LabelWidth)
				);
			});
		}

		
		
		private void drawMarker(MiniSimSeriesViewModel viewModel)
		{
			// The label is passed to FuzzyKeyToBrushConverter, which returns the fallback brush
			// whose Color supplies the channels when no marker colour is set.
			var meanFillColors = ZenmeTix.Wpf.Converters.FuzzyKeyToBrushConverter.Instance.Convert(viewModel.Label);
			
			var markerRenderContext = new CanvasRenderContext(MarkerCanvas);

			// MarkerColor is one nullable value, so all four channels come either from it or all
			// from the brush.
			var meanAFactor = viewModel.Options?.MarkerColor?.A ?? meanFillColors.Color.A;
			var meanRFactor = viewModel.Options?.MarkerColor?.R ?? meanFillColors.Color.R;
			var meanGFactor = viewModel.Options?.MarkerColor?.G ?? meanFillColors.Color.G;
			var meanBFactor = viewModel.Options?.MarkerColor?.B ?? meanFillColors.Color.B;

			var meanFillOxyColor = OxyColor.FromArgb(meanAFactor, meanRFactor, meanGFactor, meanBFactor);

			// The marker is drawn in a 15 by 15 box around point (6, 6) with size 4 and stroke
			// thickness 1, using one colour for fill and stroke.
			var meanRect = new OxyRect(0, 0, 15, 15);
			var meanCenter = new OxyPlot.ScreenPoint(6, 6);

			markerRenderContext.DrawMarker(
				meanRect,
				meanCenter,
				viewModel.Options?.MarkerType ?? MarkerType.Circle,
				new List<ScreenPoint>(),
				4,
				meanFillOxyColor,
				meanFillOxyColor,
				1);
		}
	}
}
