/*
 * Code-behind for a WPF chart control that exposes dependency properties and, once activated,
 * wires them and the view model to an OxyPlot plot using ReactiveUI bindings and observable
 * subscriptions. When the view model's OxySeries collection is replaced or changes, the plot's
 * series are rebuilt and the linear or logarithmic X axis is shown according to
 * XAxisIsLogarithmic. The logarithmic axis unit comes from the distinct units of ZenmeTixSeries.
 * Its label formatter prefers the dependency property over the view model's formatter. Every
 * subscription goes to the activation disposer, so it lives only while the view is active.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Wpf;
using ReactiveUI;
using static ZenmeTix.Extensions.ObservableExtensions;
using static ZenmeTix.Extensions.INotifyPropertyChangedExtensions;
using static ZenmeTix.Extensions.INCC;

namespace ZenmeTix.Wpf.Charting
{
	public partial class ProbitChart : IViewFor<ProbitChartViewModel>
	{
		#region Dependency properties

		public string XAxisTitle
		{
			get => (string)GetValue(XAxisTitleProperty);
			set => SetValue(XAxisTitleProperty, value);
		}

		public static readonly DependencyProperty XAxisTitleProperty =
			DependencyProperty.Register(nameof(XAxisTitle), typeof(string), typeof(ProbitChart));

		public LegendPosition LegendPosition
		{
			get => (LegendPosition)GetValue(LegendPositionProperty);
			set => SetValue(LegendPositionProperty, value);
		}

		public static readonly DependencyProperty LegendPositionProperty =
			DependencyProperty.Register(nameof(LegendPosition), typeof(LegendPosition), typeof(ProbitChart), new PropertyMetadata(LegendPosition.BottomCenter));

		public LegendPlacement LegendPlacement
		{
			get => (LegendPlacement)GetValue(LegendPlacementProperty);
			set => SetValue(LegendPlacementProperty, value);
		}

		public static readonly DependencyProperty LegendPlacementProperty =
			DependencyProperty.Register(nameof(LegendPlacement), typeof(LegendPlacement), typeof(ProbitChart), new PropertyMetadata(LegendPlacement.Outside));

		public bool IsLegendVisible
		{
			get => (bool)GetValue(IsLegendVisibleProperty);
			set => SetValue(IsLegendVisibleProperty, value);
		}

		public static readonly DependencyProperty IsLegendVisibleProperty =
			DependencyProperty.Register(nameof(IsLegendVisible), typeof(bool), typeof(ProbitChart), new FrameworkPropertyMetadata(true));

		public Func<double, string> ValueAxisFormatter
		{
			get => (Func<double, string>)GetValue(ValueAxisFormatterProperty);
			set => SetValue(ValueAxisFormatterProperty, value);
		}

		public static readonly DependencyProperty ValueAxisFormatterProperty =
			DependencyProperty.Register(nameof(ValueAxisFormatter), typeof(Func<double, string>), typeof(ProbitChart), new PropertyMetadata(null));

		public Plot Plot
		{
			get => (Plot)GetValue(PlotProperty);
			set => SetValue(PlotProperty, value);
		}

		public static readonly DependencyProperty PlotProperty =
			DependencyProperty.Register(nameof(Plot), typeof(Plot), typeof(ProbitChart), new PropertyMetadata(null));

		public ProbitChartViewModel ViewModel
		{
			get => (ProbitChartViewModel)GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}

		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register(nameof(ViewModel), typeof(ProbitChartViewModel), typeof(ProbitChart), new PropertyMetadata(null));

		/// <summary>
		/// Setting through the interface casts to ProbitChartViewModel, so any other non-null type
		/// throws InvalidCastException; null passes through.
		/// </summary>
		object IViewFor.ViewModel
		{
			get => ViewModel;
			set => (ViewModel) = (ProbitChartViewModel)value;
		}

		public bool XAxisIsLogarithmic
		{
			get => (bool)GetValue(XAxisIsLogarithmicProperty);
			set => SetValue(XAxisIsLogarithmicProperty, value);
		}

		/// <summary>
		/// Defaults to true, so the logarithmic X axis is the one shown unless a caller turns it
		/// off.
		/// </summary>
		public static readonly DependencyProperty XAxisIsLogarithmicProperty =
			DependencyProperty.Register(nameof(XAxisIsLogarithmic), typeof(bool), typeof(ProbitChart), new PropertyMetadata(true));

		#endregion

		public ProbitChart()
		{
			InitializeComponent();

			this.WhenActivated(d =>
			{
				// Making the view model the DataContext lets XAML bindings in the control resolve
				// against it.
				d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, x => x.DataContext));
				d(this.WhenAnyValue(v => v.ThePlot).BindTo(this, x => x.Plot));

				// these get added according to a delay-subscription on the inner collection
				var oxySeriesStream = this.WhenAnyValue(x => x.ViewModel.OxySeries)
					.WhereNotNull()
					.Select(
						oxySeriesList => oxySeriesList.WhenCollectionChanged()
							.Select(_ => oxySeriesList)
							//HACK: ensure we fire at least once at the beginning, otherwise any serieses attached before the plot the
							// series were added to hasn't been loaded were never added
							.StartWith(oxySeriesList)
					)
					.Switch();

				d(this.Bind(ViewModel,
						vm => vm.XAxisIsLogarithmic,
						v => v.XAxisIsLogarithmic));

				d(this.Bind(ViewModel, vm => vm.IsLegendVisible, v => v.ThePlot.IsLegendVisible));

				d(
					this.Bind(
						ViewModel,
						vm => vm.XAxisTitle,
						_ => _.XAxisTitle
					)
				);

				// Switch drops notifications from a replaced OxySeries collection, and StartWith
				// makes each new collection emit once immediately, so series present before the
				// plot loaded still get added.
				d(oxySeriesStream.Subscribe(chartSeries =>
				{
					// Clearing first keeps a collection-changed event from adding the same series
					// twice.
					ThePlot.Series.Clear();
					LinearXAxis.IsAxisVisible = !XAxisIsLogarithmic;
					LogarithmicXAxis.IsAxisVisible = XAxisIsLogarithmic;

					foreach (var ch in chartSeries)
					{
						ch.SafelyAddTo(ThePlot);
					}

					ThePlot.InvalidatePlot();
				}));

				// The filter stops ForEach from running on a missing series list; a toggle only
				// re-keys existing series and does not rebuild them.
				d(
					this.WhenAnyValue(x => x.XAxisIsLogarithmic)
						.Where(_ => ViewModel?.OxySeries != null)
						.Do(isLog =>
						{
							LinearXAxis.IsAxisVisible = !isLog;
							LogarithmicXAxis.IsAxisVisible = isLog;
							ViewModel.OxySeries.ForEach(series =>
							{
								// Each series' XAxisKey must name the axis that is visible, or it
								// would be drawn against the hidden one.
								series.XAxisKey = isLog ? ChartAxes.LogarithmicXAxis : ChartAxes.LinearXAxis;
							});
						})
						.Subscribe()
				);

				d(this.OneWayBind(ViewModel, vm => vm.Title, v => v.ThePlot.Title));

				// Example: units "mm", "mm", "in" give "mm, in". A blank result is filtered out,
				// so the axis keeps its previous unit.
				d(this.WhenAnyValue(x => x.ViewModel.ZenmeTixSeries)
					.WhereNotNull()
					.Select(
						x => x.Changed()
							.Select(_ => x)
							.StartWith(x)
					)
					.Switch()
					.Select(x => string.Join(", ", x.Select(y => y.UnitOfMeasurement.Abbreviation).Distinct()))
					.Where(x => !string.IsNullOrWhiteSpace(x))
					.BindTo(this, x => x.LogarithmicXAxis.Unit)
				);

				// The dependency property wins when set. If it is null and the view model has a
				// formatter, the view model's is used. If both are null, nothing is bound.
				d(this.WhenAnyValue(x => x.ValueAxisFormatter, fromVM => fromVM.ViewModel.ValueFormatter, (fromDP, fromVM) => fromDP ?? fromVM)
					.WhereNotNull()
					.BindTo(this, x => x.LogarithmicXAxis.LabelFormatter)
				);

				// Forces a redraw so labels use a formatter set on the dependency property; a
				// formatter arriving only from the view model does not trigger this.
				d(
					this.WhenAnyValue(x => x.ValueAxisFormatter)
						.Where(x => x != null)
						.Subscribe(
							_ => ThePlot.InvalidatePlot()
						)
				);

				// Skip(1) ignores the value WhenAnyValue emits on subscription. Resetting the flag
				// to false lets the next true trigger another redraw.
				d(this.WhenAnyValue(x => x.ViewModel.ShouldRedraw)
					.Skip(1)
					.Where(x => x)
					.Subscribe(_ =>
						{
							ThePlot.InvalidatePlot();
							ViewModel.ShouldRedraw = false;
						}
					)
				);

				// Read once per activation, so a later change to the service value is not picked
				// up until the view activates again.
				ProbitAxis.IsP10Large = UnitService.P10IsLargerValue;
			});
		}
	}
}
