/*
 * Draws a histogram whose axes and series are rebuilt from the view model. On activation the view
 * binds its view model to DataContext and the title to the plot. It then rebuilds whenever the
 * view model, its NeedsUpdate counter or ValueAxisFormatter changes. Each rebuild adds a percent
 * frequency axis on the left and a hidden category axis that carries the title and unit. It then
 * adds one column series and one bottom value axis for each enabled series, stacked in tiers 1, 2
 * and so on. ValueAxisFormatter is two-way bound to the view model's ValueFormatter and formats
 * the value axis labels.
 */
using DynamicData;
using ZenmeTix.Extensions;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Windows;
using ZenmeTix;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using ReactiveUI;
using CategoryAxis = OxyPlot.Wpf.CategoryAxis;
using ColumnSeries = OxyPlot.Wpf.ColumnSeries;
using LinearAxis = OxyPlot.Wpf.LinearAxis;

namespace ZenmeTix.Wpf.Charting
{
    public partial class Histogram
    {
        /// <summary>
        /// Backs ValueAxisFormatter; because the rebuild subscription watches this property,
        /// setting a new formatter redraws every axis with it.
        /// </summary>
        public static readonly DependencyProperty ValueAxisFormatterProperty = DependencyProperty.Register(
            "ValueAxisFormatter", typeof(Func<double, string>), typeof(Histogram), new PropertyMetadata(default(Func<double, string>)));

        /// <summary>
        /// Names the hidden category axis, so addMainBinValuesAxis can find and remove an earlier
        /// copy before adding a new one.
        /// </summary>
        private const string MAIN_BIN_VALUES_AXIS_NAME = "MAIN_BIN_VALUES_AXIS_PART";
        /// <summary>
        /// Every per-series bin value axis gets this same name, so the name does not tell one of
        /// these axes from another.
        /// </summary>
        private const string BIN_VALUES_AXIS_NAME = "CATEGORY_AXIS_PART";
        private const string FREQUENCY_AXIS_NAME = "FREQUENCY_AXIS_PART";

        public Histogram()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Keeping DataContext equal to ViewModel lets plain XAML bindings in the view
                // reach the same view model as the reactive bindings.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, v => v.HistogramPlot.Title)
                    .DisposeWith(disposables);

                // NeedsUpdate works as a change counter, so each increment rebuilds every axis and
                // series from scratch. A new value formatter rebuilds them too, so the axes also
                // take the one the binding below brings in after this first build.
                this.WhenAnyValue(x => x.ViewModel, x => x.ViewModel.NeedsUpdate, x => x.ValueAxisFormatter)
                    .Subscribe(_ =>
                    {
                        // Clearing first means repeated triggers replace the axes and series
                        // instead of adding duplicates next to the old ones.
                        HistogramPlot.Axes.Clear();
                        HistogramPlot.Series.Clear();

                        // The frequency axis is pinned at zero with zoom and pan off, and P1 shows
                        // a fraction such as 0.125 as a percent with one decimal.
                        HistogramPlot.Axes.Add(new LinearAxis()
                        {
                            Name = FREQUENCY_AXIS_NAME,
                            Position = AxisPosition.Left,
                            StringFormat = "P1",
                            IsZoomEnabled = false,
                            IsPanEnabled = false,
                            Minimum = 0
                        });

                        // The hidden category axis goes in before the series and their bin axes,
                        // so the column series have their category axis in place when they are
                        // added.
                        addMainBinValuesAxis(HistogramPlot, ViewModel.Data, ViewModel);
                        addColumnSeriesAndBinValuesAxises(HistogramPlot, ViewModel.Data);
                        HistogramPlot.InvalidatePlot();
                    })
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.ValueFormatter, v => v.ValueAxisFormatter)
                    .DisposeWith(disposables);
            });
        }

        public Func<double, string> ValueAxisFormatter
        {
            get => (Func<double, string>)GetValue(ValueAxisFormatterProperty);
            set => SetValue(ValueAxisFormatterProperty, value);
        }

        private void addBinValuesAxis(Plot thePlot, HistogramSeries series, int position)
        {
            var newAxis = createBinValuesAxis(series, position);
            thePlot.Axes.Add(newAxis);
        }

        /// <summary>
        /// Builds one bottom axis for a series, spanning its actual lower and upper bounds and
        /// drawn in the series' marker color. The color becomes black when Data holds a single
        /// series; this count includes disabled series.
        /// </summary>
        private LinearAxis createBinValuesAxis(HistogramSeries series, int position)
        {
            var newAxis = new LinearAxis();
            newAxis.Name = BIN_VALUES_AXIS_NAME;
            newAxis.Position = AxisPosition.Bottom;
            newAxis.Title = series.Title;
            var axisColor = series.MarkerColor;
            if (ViewModel.Data.Count == 1)
            {
                axisColor = System.Windows.Media.Colors.Black;
            }

            newAxis.TitleColor = axisColor;
            newAxis.TicklineColor = axisColor;
            newAxis.PositionTier = position;
            newAxis.AxislineStyle = LineStyle.Solid;
            newAxis.AxislineColor = axisColor;
            newAxis.TextColor = axisColor;
            newAxis.MinorGridlineStyle = LineStyle.None;
            newAxis.MajorGridlineStyle = LineStyle.None;
            newAxis.Minimum = series.ActualLowerBound;
            newAxis.Maximum = series.ActualUpperBound;

            // Fixes degenerate ranges: bounds 1 and 1 become 0 to 1, and bounds 0 and 0 become 0
            // to 1, so the axis never has zero width at these values.
            if (newAxis.Minimum == 1 && newAxis.Maximum == 1)
            {
                newAxis.Minimum = 0;
            }

            if (newAxis.Minimum == 0 && newAxis.Maximum == 0)
            {
                newAxis.Maximum = 1;
            }

            // Picks label formatting by range and unit. For example, bounds 0.2 to 0.8 or a unit
            // containing "%" give percent labels. Bounds 2 to 4.5 with no formatter give two
            // decimals, and bounds 10 to 50 use ValueAxisFormatter.
            if ((newAxis.Maximum <= 1 && newAxis.Minimum >= 0) || series.UnitOfMeasurement.Abbreviation.Contains("%"))
            {
                newAxis.LabelFormatter = x => x.ToString("P1");
            }
            else if (ValueAxisFormatter == null && newAxis.Maximum < 5)
            {
                newAxis.LabelFormatter = x => x.ToString("N2");
            }
            else
            {
                newAxis.LabelFormatter = ValueAxisFormatter;
            }
            return newAxis;
        }

        /// <summary>
        /// Removing any axis with the main name keeps one hidden category axis even when this is
        /// called on a plot that was not cleared first.
        /// </summary>
        private void addMainBinValuesAxis(Plot thePlot, HistogramSeriesCollection data, HistogramViewModel viewModel)
        {
            thePlot.Axes.Where(x => x.Name == MAIN_BIN_VALUES_AXIS_NAME)
                .ToList()
                .ForEach(x => thePlot.Axes.Remove(x));

            thePlot.Axes.Add(createMainBinValuesAxis(viewModel));
        }

        /// <summary>
        /// Builds an invisible category axis that holds the histogram title and unit. A gap width
        /// of zero lets adjacent columns touch, as histogram bins do.
        /// </summary>
        private CategoryAxis createMainBinValuesAxis(HistogramViewModel viewModel)
        {
            var mainBinValuesAxis = new CategoryAxis();
            mainBinValuesAxis.Labels.Clear();
            mainBinValuesAxis.Name = MAIN_BIN_VALUES_AXIS_NAME;
            mainBinValuesAxis.Position = AxisPosition.Bottom;
            mainBinValuesAxis.GapWidth = 0;
            mainBinValuesAxis.Title = viewModel.Title;
            mainBinValuesAxis.IsAxisVisible = false;
            mainBinValuesAxis.LabelFormatter = ValueAxisFormatter;

            // The unit is set only for a real unit, so an empty unit leaves no unit text on the
            // axis.
            if (viewModel.UnitOfMeasurement != UnitOfMeasurement.Empty)
            {
                mainBinValuesAxis.Unit = viewModel.UnitOfMeasurement.Abbreviation;
            }

            return mainBinValuesAxis;
        }

        /// <summary>
        /// Only enabled series are drawn, and position starts at 1, so the first enabled series
        /// gets bin axis tier 1 and the next gets tier 2. Disabled series take no tier.
        /// </summary>
        private void addColumnSeriesAndBinValuesAxises(Plot thePlot, HistogramSeriesCollection data)
        {
            thePlot.Series.Clear();
            var position = 1;
            foreach (var item in data.Where(x => x.IsEnabled))
            {
                createColumnSeries(item.ColumnItems, item.TrackerFormatString).SafelyAddTo(thePlot);
                addBinValuesAxis(HistogramPlot, item, position);
                position++;
            }
        }

        /// <summary>
        /// A null or empty item list returns a bare series with no stroke, fill or tracker
        /// settings. Otherwise the stroke contrasts with the first item's color: white when that
        /// color is black, black for any other color.
        /// </summary>
        private ColumnSeries createColumnSeries(IList<HistogramColumnItem> items, string trackerFormatString)
        {
            var columnSeries = new ColumnSeries();

            if (items != null && items.Count > 0)
            {
                if (items[0].Color == OxyColor.Parse(System.Windows.Media.Colors.Black.ToString()))
                {
                    columnSeries.StrokeColor = System.Windows.Media.Colors.White;
                }
                else
                {
                    columnSeries.StrokeColor = System.Windows.Media.Colors.Black;
                }
            }
            else
            {
                return columnSeries;
            }

            columnSeries.StrokeThickness = 1;
            columnSeries.FillColor = System.Windows.Media.Colors.LightGray;

            columnSeries.TrackerFormatString = trackerFormatString;

            // Copies each histogram column item into the OxyPlot series in list order.
            items.ForEach(x => columnSeries.Items.Add(x));

            return columnSeries;
        }
    }
}
