/*
 * Hosts an OxyPlot tornado chart whose drawing is driven by a TornadoChartViewModel. On activation
 * the view makes the view model its DataContext, binds the notes callout's visibility and the
 * x-axis title, and watches the view model's ShouldUpdateView counter. Each change of that counter
 * clears the plot and rebuilds it from the view model: a left category axis of bar titles, the
 * view model's prebuilt high-side and low-side series, and a bottom value axis that marks the
 * mean. The view model must have built its series before it bumps the counter, and the category
 * labels must follow the same order as the series items.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Media;
using ZenmeTix.Extensions;
using ReactiveUI;
using ZenmeTix.Wpf.Controls;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using Axis = OxyPlot.Wpf.Axis;
using CategoryAxis = OxyPlot.Wpf.CategoryAxis;
using LinearAxis = OxyPlot.Wpf.LinearAxis;
using System.Reactive.Linq;
using OxyPlot.Annotations;
using Splat;

namespace ZenmeTix.Wpf.Charting
{
    /// <summary>
    /// Interaction logic for TornadoChart.xaml
    /// </summary>
    public partial class TornadoChart : IViewFor<TornadoChartViewModel>
    {
        /// <summary>
        /// Title for the bottom value axis. It is read only when a redraw builds the axis, so a
        /// title change shows up at the next ShouldUpdateView change.
        /// </summary>
        public static readonly DependencyProperty XAxisTitleProperty = DependencyProperty.Register(
            nameof(XAxisTitle), typeof(string), typeof(TornadoChart), new PropertyMetadata(default(string)));

        public string XAxisTitle
        {
            get { return (string) GetValue(XAxisTitleProperty); }

            set { SetValue(XAxisTitleProperty, value); }
        }

        public static readonly DependencyProperty LegendPositionProperty = DependencyProperty.Register(
            nameof(LegendPosition), typeof(LegendPosition), typeof(TornadoChart), new PropertyMetadata(LegendPosition.BottomCenter));

        public LegendPosition LegendPosition
        {
            get { return (LegendPosition) GetValue(LegendPositionProperty); }

            set { SetValue(LegendPositionProperty, value); }
        }

        public static readonly DependencyProperty LegendPlacementProperty = DependencyProperty.Register(
            nameof(LegendPlacement), typeof(LegendPlacement), typeof(TornadoChart), new PropertyMetadata(LegendPlacement.Outside));

        public LegendPlacement LegendPlacement
        {
            get { return (LegendPlacement) GetValue(LegendPlacementProperty); }

            set { SetValue(LegendPlacementProperty, value); }
        }

        public static readonly DependencyProperty IsLegendVisibleProperty = DependencyProperty.Register(
            nameof(IsLegendVisible), typeof(bool), typeof(TornadoChart), new PropertyMetadata(true));

        public bool IsLegendVisible
        {
            get { return (bool) GetValue(IsLegendVisibleProperty); }

            set { SetValue(IsLegendVisibleProperty, value); }
        }

        public static readonly DependencyProperty ValueAxisFormatterProperty = DependencyProperty.Register(
            nameof(ValueAxisFormatter), typeof(Func<double,string>), typeof(TornadoChart), new PropertyMetadata(default(Func<double, string>)));

        public Func<double, string> ValueAxisFormatter
        {
            get { return (Func<double, string>) GetValue(ValueAxisFormatterProperty); }

            set { SetValue(ValueAxisFormatterProperty, value); }
        }

        /// <summary>
        /// Stored as a dependency property so bindings can set it. WhenAnyValue observes it to keep
        /// DataContext pointed at the current view model.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(TornadoChartViewModel), typeof(TornadoChart),
            new PropertyMetadata(default(TornadoChartViewModel)));

        public TornadoChartViewModel ViewModel
        {
            get { return (TornadoChartViewModel) GetValue(ViewModelProperty); }

            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Untyped access used by ReactiveUI. Assigning an object that is not a
        /// TornadoChartViewModel throws InvalidCastException, while null clears the view model.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TornadoChartViewModel)value;
        }

        public TornadoChart()
        {
            InitializeComponent();
            
            // Everything in this block is set up on each activation and disposed on deactivation,
            // so subscriptions do not outlive the visible control. Clearing first drops any series
            // and axes already on the plot.
            this.WhenActivated(disposables =>
            {
                ThePlot.Series.Clear();
                ThePlot.Axes.Clear();

                // Follows later replacements of ViewModel, so bindings that resolve against
                // DataContext always see the current view model.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // True shows the notes callout; false collapses it, so it takes no layout space.
                this.OneWayBind(ViewModel, vm => vm.IsNoteVisible, v => v.NotesCallout.Visibility, vis => vis ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);


                // Two-way binding, so a title set on either side reaches the other.
                this.Bind(ViewModel, vm => vm.XAxisTitle, v => v.XAxisTitle)
                    .DisposeWith(disposables);
                // reacts to any/all viewmodel changes that can affect plot rendering
                this.WhenAnyValue(x => x.ThePlot.Tag)
                    .WhereNotNull()
                    .Subscribe(_ => { if (ViewModel != null) ViewModel.ShouldUpdateView++; })
                    .DisposeWith(disposables);


                // Fires with the current counter value on subscribe, and again whenever ViewModel
                // or its counter changes. The value itself is ignored; only the change matters.
                this.WhenAnyValue(x => x.ViewModel.ShouldUpdateView)
                    .Subscribe(_ =>
                    {
                        // Until RebuildSeries has produced bars there is nothing to draw, and the
                        // plot keeps whatever it last showed.
                        if (ViewModel.HighSideBarItems.Count() == 0)
                            return;
                        // The view model hands over new series objects on every rebuild. Adding
                        // them without clearing first would leave old and new copies on the plot
                        // together.
                        ThePlot.Series.Clear();
                        ThePlot.Axes.Clear();
                        var YAxis = new CategoryAxis()
                        {
                            LabelField = ViewModel.Title,
                        };
                        YAxis.Labels.Clear();
                        YAxis.Position = AxisPosition.Left;
                        // Labels must match the series item order: non-parent bars by ascending
                        // P10P90ratio, then the parent. Category index i then labels series item
                        // i.
                        foreach (var item in ViewModel.HighSideBarItems.OrderBy(x => x.P10P90ratio).Where(x => !x.IsParent))
                        {
                            YAxis.Labels.Add(item.Title);
                        }
                        // The parent row always comes last, mirroring RebuildSeries, which appends
                        // the parent items after the sorted bars.
                        YAxis.Labels.Add(ViewModel.HighSideBarItems.First(x => x.IsParent).Title);
                        ViewModel.HighSideSeries.SafelyAddTo(ThePlot);
                        ViewModel.LowSideSeries.SafelyAddTo(ThePlot);
                        // The extra gridline draws a thick line at the parent mean, the same value
                        // the series use as BaseValue.
                        var XAxis = new LinearAxis()
                        {
                            Position = AxisPosition.Bottom,
                            ExtraGridlines = new[] {ViewModel.Mean},
                            ExtraGridlineThickness = 3,
                            ExtraGridlineColor = Color.FromRgb(128, 1, 128),
                            MinorGridlineThickness = 1,
                            MajorGridlineThickness = 1,
                            Title = XAxisTitle,
                        };
                        // Zero means "not set": the axis then chooses its own range, so a bound of
                        // exactly zero cannot be forced through these properties.
                        if (ViewModel.XAxisMax != 0)
                        {
                            XAxis.Maximum = ViewModel.XAxisMax;
                        }
                        if (ViewModel.XAxisMin != 0)
                        {
                            XAxis.Minimum = ViewModel.XAxisMin;
                        }
                    

                      
                        ThePlot.Axes.Add(YAxis);
                        ThePlot.Axes.Add(XAxis);

                        // Without this call the plot would keep rendering the model it had before
                        // the new axes and series were added.
                        ThePlot.InvalidatePlot();
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
