/*
 * Hosts an OxyPlot chart of reverse cumulative probability. Once activated, it pushes its view
 * model into `DataContext` and exposes the inner plot through `Plot`. It rebuilds the plot's
 * series whenever the view model's `OxySeries` collection is replaced or changes. The plot title,
 * the value-axis title and the value-axis unit are all taken from the view model. Every
 * subscription passed to `d` is disposed when the view deactivates.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData.Binding;
using ZenmeTix.Extensions;
using OxyPlot.Wpf;
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting
{
   public partial class ReverseCumulativeProbabilityChart : UserControl, IViewFor<ReverseCumulativeProbabilityChartViewModel>
   {
      /// <summary>
      /// Set from `ThePlot` on activation, so outside code can reach the inner plot.
      /// </summary>
      public static readonly DependencyProperty PlotProperty = DependencyProperty.Register(
         nameof(Plot), typeof(Plot), typeof(ReverseCumulativeProbabilityChart), new PropertyMetadata(default(Plot)));
      public Plot Plot
      {
         get => (Plot) GetValue(PlotProperty);
         set => SetValue(PlotProperty, value);
      }

      public static readonly DependencyProperty IsLegendVisibleProperty = DependencyProperty.Register(
         nameof(IsLegendVisible), typeof(bool), typeof(ReverseCumulativeProbabilityChart), new PropertyMetadata(true));
      public bool IsLegendVisible
      {
         get => (bool)GetValue(IsLegendVisibleProperty);
         set => SetValue(IsLegendVisibleProperty, value);
      }

      public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
         nameof(ViewModel), typeof(ReverseCumulativeProbabilityChartViewModel), typeof(ReverseCumulativeProbabilityChart), new PropertyMetadata(default(ReverseCumulativeProbabilityChartViewModel)));
      public ReverseCumulativeProbabilityChartViewModel ViewModel
      {
         get => (ReverseCumulativeProbabilityChartViewModel)GetValue(ViewModelProperty);
         set => SetValue(ViewModelProperty, value);
      }
      /// <summary>
      /// The untyped `IViewFor` setter casts its value, so a value of any other type throws
      /// `InvalidCastException`.
      /// </summary>
      object IViewFor.ViewModel
      {
         get => ViewModel;
         set => ViewModel = (ReverseCumulativeProbabilityChartViewModel)value;
      }
      
      public ReverseCumulativeProbabilityChart()
      {
         InitializeComponent();
         this.WhenActivated(d =>
         {
            d(this.WhenAnyValue(v => v.ViewModel)
               .BindTo(this, v => v.DataContext));

            d(this.WhenAnyValue(v => v.ThePlot)
               .BindTo(this, v => v.Plot));
            
            // Emits the current `OxySeries` collection at once and again after each change to it.
            // `Switch` drops the old collection's change stream whenever the view model or its
            // collection is replaced.
            var oxySeriesList = this.WhenAnyValue(x => x.ViewModel.OxySeries).WhereNotNull()
               .Select(ox => ox.WhenCollectionChanged().Select(_ => ox).StartWith(ox))
               .Switch();
            
            d(oxySeriesList
               .Subscribe(chartSeries =>
               {
                  // The series are cleared and all of them are added again, so the plot never
                  // keeps a series that has been removed from the collection.
                  ThePlot.Series.Clear();
                  foreach (var oxySeries in chartSeries)
                     OxyPlotHelpers.SafelyAddTo(oxySeries, ThePlot);

                  // Redraws the plot after the series list has been rebuilt.
                  ThePlot.InvalidatePlot();
               }));
            
            // Bindings
            d(this.OneWayBind(this.ViewModel, vm => vm.Title, view => view.ThePlot.Title));
            // The value axis shares the chart title.
            d(this.OneWayBind(this.ViewModel, vm => vm.Title, view => view.ValueAxis.Title));

            // The axis unit comes from the first series' unit abbreviation. It is recomputed on
            // each collection change and is null when there are no series.
            d(this.WhenAnyValue(x => x.ViewModel.ZenmeTixSeries).WhereNotNull()
               .Select(x => x.ObserveCollectionChanges().Select(_ => x).StartWith(x))
               .Switch()
               .Select(independentSeriesCollection => independentSeriesCollection
                  .Select(x => x.UnitOfMeasurement.Abbreviation).FirstOrDefault())
               .BindTo(this, view => view.ValueAxis.Unit));
         });
      }
   }
}
