/*
 * WPF view that draws a view model's paired column and line series on one OxyPlot plot, under
 * category labels running from P99 to P01. While the control is active, it makes the view model
 * its DataContext and pushes the category title, value title and unit into the axes. It redraws
 * the plot whenever the series collection is replaced or changes. Redraws are throttled on the
 * main-thread scheduler, so a burst of changes causes one redraw, and all subscriptions end on
 * deactivation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

using ZenmeTix.Extensions;
using OxyPlot.Wpf;
using ReactiveUI;
using ValueTuple = System.ValueTuple;

namespace ZenmeTix.Wpf.Charting
{
	public class ValueColumnProbabilityLineChartViewBase : ReactiveUserControl<ValueColumnProbabilityLineChartViewModel> { }

	public partial class ValueColumnProbabilityLineChart : ValueColumnProbabilityLineChartViewBase
	{
		public static readonly DependencyProperty IsLegendVisibleProperty = DependencyProperty.Register(nameof(IsLegendVisible), typeof(bool), typeof(ValueColumnProbabilityLineChart), new PropertyMetadata(true));
		public bool IsLegendVisible
		{
			get { return (bool)GetValue(IsLegendVisibleProperty); }
			set { SetValue(IsLegendVisibleProperty, value); }
		}

		public static readonly DependencyProperty PercentAxisTitleProperty = DependencyProperty.Register(nameof(PercentAxisTitle), typeof(string), typeof(ValueColumnProbabilityLineChart), new PropertyMetadata("Probability of Exceeding"));
		public string PercentAxisTitle
		{
			get { return (string)GetValue(PercentAxisTitleProperty); }
			set { SetValue(PercentAxisTitleProperty, value); }
		}
		
		public static readonly DependencyProperty CategoryAxisTitleProperty = DependencyProperty.Register(nameof(CategoryAxisTitle), typeof(string), typeof(ValueColumnProbabilityLineChart), new PropertyMetadata("Probability of Exceeding"));
		public string CategoryAxisTitle
		{
			get { return (string)GetValue(CategoryAxisTitleProperty); }
			set { SetValue(CategoryAxisTitleProperty, value); }
		}

		public ValueColumnProbabilityLineChart()
		{
			InitializeComponent();
			this.WhenActivated(delegate (CompositeDisposable disposables)
			{
				this.WhenAnyValue(x => x.ViewModel)
					.BindTo(this, x => x.DataContext)
					.DisposeWith(disposables);

				this.WhenAnyValue(x => x.CategoryAxisTitle)
					.BindTo(this, x => x.CategoryAxis.Title)
					.DisposeWith(disposables);

				// Labels are rebuilt each time the series object is replaced. The fourth label
				// becomes a two-line clipped-mean label when IsClippedMean is true at that moment.
				this.WhenAnyValue(x => x.ViewModel.ZenmeTixSeries)
					.Select(x => new List<string> { "P99", "P90", "P50", ViewModel.IsClippedMean ? "P99-P01" + Environment.NewLine + "Mean" : "Mean", "P10", "P01" })
					.BindTo(this, x => x.CategoryAxis.ItemsSource)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.Title, view => view.ValueAxis.Title)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.UnitOfMeasurement, view => view.ValueAxis.Unit)
					.DisposeWith(disposables);

				// Switch drops the old collection's change stream when OxySeries is replaced.
				// StartWith draws the new collection at once rather than waiting for its first
				// change.
				this.WhenAnyValue(x => x.ViewModel.OxySeries)
					.WhereNotNull()
					.Select(tuples => tuples.WhenCollectionChanged()
										   .Select(_ => tuples)
										   .StartWith(tuples))
					.Switch()
					.Throttle(UiConstants.InputDelay, RxApp.MainThreadScheduler)
					.Do(delegate (ReadOnlyObservableCollection<ValueTuple<ColumnSeries, LineSeries>> tuples)
					{
						ThePlot.Series.Clear();

						// Series render in list order, so adding every column before any line
						// keeps the lines drawn on top of the columns.
						foreach (var (column, _) in tuples)
						{
							column.SafelyAddTo(ThePlot);
						}

						foreach (var (_, line) in tuples)
						{
							line.SafelyAddTo(ThePlot);
						}

						// Passing true makes OxyPlot refresh the series data as well as redrawing.
						ThePlot.InvalidatePlot(true);
					})
					.Subscribe()
					.DisposeWith(disposables);
			});
		}
	}
}
