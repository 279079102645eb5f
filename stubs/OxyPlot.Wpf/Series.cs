// Stand-in for OxyPlot.Wpf's series (not served by NuGet): WPF elements for XAML and code that hold
// their settings and data and copy them onto an OxyPlot.Core series (InternalSeries) when the plot is built.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;
using OxyPlot.Series;

namespace OxyPlot.Wpf
{
    public abstract class Series : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = Register("Title", (string)null);
        public static readonly DependencyProperty ColorProperty = Register("Color", Colors.Transparent);
        public static readonly DependencyProperty TrackerFormatStringProperty = Register("TrackerFormatString", (string)null);
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(Series), new PropertyMetadata(null, ItemsSourceChanged));

        static Series()
        {
            VisibilityProperty.OverrideMetadata(typeof(Series), new PropertyMetadata(Visibility.Visible, AppearanceChanged));
        }

        protected static DependencyProperty Register<T>(string name, T defaultValue, Type owner = null) =>
            DependencyProperty.Register(name, typeof(T), owner ?? typeof(Series), new PropertyMetadata(defaultValue, AppearanceChanged));

        protected static void AppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((Series)d).OnAppearanceChanged();

        private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (Series)d;
            if (e.OldValue is INotifyCollectionChanged oldItems) oldItems.CollectionChanged -= series.OnItemsChanged;
            if (e.NewValue is INotifyCollectionChanged newItems) newItems.CollectionChanged += series.OnItemsChanged;
            series.OnAppearanceChanged();
        }

        /// <summary>The OxyPlot.Core series this element configures.</summary>
        public OxyPlot.Series.Series InternalSeries { get; protected set; }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        /// <summary>The series colour; transparent (unset) lets OxyPlot pick one.</summary>
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

        public string TrackerFormatString { get => (string)GetValue(TrackerFormatStringProperty); set => SetValue(TrackerFormatStringProperty, value); }

        /// <summary>The data; a collection that raises change notifications redraws the plot on each change.</summary>
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        /// <summary>Brings InternalSeries up to date with this element and returns it.</summary>
        public OxyPlot.Series.Series CreateModel()
        {
            SynchronizeProperties(InternalSeries);
            return InternalSeries;
        }

        protected virtual void SynchronizeProperties(OxyPlot.Series.Series s)
        {
            s.Title = Title;
            s.IsVisible = Visibility == Visibility.Visible;
            if (TrackerFormatString != null) s.TrackerFormatString = TrackerFormatString;
            if (s is ItemsSeries items) items.ItemsSource = ItemsSource;
        }

        /// <summary>
        /// In this stub every change rebuilds the model with its data refreshed
        /// (InvalidatePlot(true)); in OxyPlot.Wpf, a change that only affects appearance redraws
        /// without updating the data.
        /// </summary>
        protected void OnAppearanceChanged() => (Parent as Plot)?.InvalidatePlot(true);

        // Collections may change on a worker thread; the plot is told on the UI thread.
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) =>
            Dispatcher.BeginInvoke(new Action(OnAppearanceChanged));
    }

    public abstract class XYAxisSeries : Series
    {
        public static readonly DependencyProperty XAxisKeyProperty = Register("XAxisKey", (string)null, typeof(XYAxisSeries));
        public static readonly DependencyProperty YAxisKeyProperty = Register("YAxisKey", (string)null, typeof(XYAxisSeries));

        public string XAxisKey { get => (string)GetValue(XAxisKeyProperty); set => SetValue(XAxisKeyProperty, value); }
        public string YAxisKey { get => (string)GetValue(YAxisKeyProperty); set => SetValue(YAxisKeyProperty, value); }

        protected override void SynchronizeProperties(OxyPlot.Series.Series s)
        {
            base.SynchronizeProperties(s);
            var xy = (OxyPlot.Series.XYAxisSeries)s;
            xy.XAxisKey = XAxisKey;
            xy.YAxisKey = YAxisKey;
        }
    }

    public abstract class DataPointSeries : XYAxisSeries
    {
        public static readonly DependencyProperty CanTrackerInterpolatePointsProperty = Register("CanTrackerInterpolatePoints", true, typeof(DataPointSeries));

        public bool CanTrackerInterpolatePoints { get => (bool)GetValue(CanTrackerInterpolatePointsProperty); set => SetValue(CanTrackerInterpolatePointsProperty, value); }

        protected override void SynchronizeProperties(OxyPlot.Series.Series s)
        {
            base.SynchronizeProperties(s);
            ((OxyPlot.Series.DataPointSeries)s).CanTrackerInterpolatePoints = CanTrackerInterpolatePoints;
        }
    }

    public class LineSeries : DataPointSeries
    {
        public static readonly DependencyProperty StrokeThicknessProperty = Register("StrokeThickness", 2.0, typeof(LineSeries));
        public static readonly DependencyProperty MarkerTypeProperty = Register("MarkerType", MarkerType.None, typeof(LineSeries));
        public static readonly DependencyProperty MarkerFillProperty = Register("MarkerFill", Colors.Transparent, typeof(LineSeries));
        public static readonly DependencyProperty MarkerStrokeProperty = Register("MarkerStroke", Colors.Transparent, typeof(LineSeries));

        public LineSeries() { InternalSeries = new OxyPlot.Series.LineSeries(); }

        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
        public MarkerType MarkerType { get => (MarkerType)GetValue(MarkerTypeProperty); set => SetValue(MarkerTypeProperty, value); }
        public Color MarkerFill { get => (Color)GetValue(MarkerFillProperty); set => SetValue(MarkerFillProperty, value); }
        public Color MarkerStroke { get => (Color)GetValue(MarkerStrokeProperty); set => SetValue(MarkerStrokeProperty, value); }

        protected override void SynchronizeProperties(OxyPlot.Series.Series s)
        {
            base.SynchronizeProperties(s);
            var line = (OxyPlot.Series.LineSeries)s;
            line.Color = Color.ToOxyColorOrAutomatic();
            line.StrokeThickness = StrokeThickness;
            line.MarkerType = MarkerType;
            line.MarkerFill = MarkerFill.ToOxyColorOrAutomatic();
            line.MarkerStroke = MarkerStroke.ToOxyColorOrAutomatic();
        }
    }

    public class LinearBarSeries : DataPointSeries
    {
        public static readonly DependencyProperty FillColorProperty = Register("FillColor", Colors.Transparent, typeof(LinearBarSeries));

        public LinearBarSeries() { InternalSeries = new OxyPlot.Series.LinearBarSeries(); }

        public Color FillColor { get => (Color)GetValue(FillColorProperty); set => SetValue(FillColorProperty, value); }

        protected override void SynchronizeProperties(OxyPlot.Series.Series s)
        {
            base.SynchronizeProperties(s);
            var bars = (OxyPlot.Series.LinearBarSeries)s;
            bars.FillColor = FillColor.ToOxyColorOrAutomatic();
            bars.StrokeColor = Color.ToOxyColorOrAutomatic();
        }
    }

    public class ScatterSeries : XYAxisSeries
    {
        public static readonly DependencyProperty MarkerTypeProperty = Register("MarkerType", MarkerType.Square, typeof(ScatterSeries));
        public static readonly DependencyProperty MarkerSizeProperty = Register("MarkerSize", 5.0, typeof(ScatterSeries));
        public static readonly DependencyProperty MarkerStrokeThicknessProperty = Register("MarkerStrokeThickness", 1.0, typeof(ScatterSeries));
        public static readonly DependencyProperty MarkerFillProperty = Register("MarkerFill", Colors.Transparent, typeof(ScatterSeries));
        public static readonly DependencyProperty MarkerStrokeProperty = Register("MarkerStroke", Colors.Transparent, typeof(ScatterSeries));

        public ScatterSeries() { InternalSeries = new OxyPlot.Series.ScatterSeries(); }

        public MarkerType MarkerType { get => (MarkerType)GetValue(MarkerTypeProperty); set => SetValue(MarkerTypeProperty, value); }
        public double MarkerSize { get => (double)GetValue(MarkerSizeProperty); set => SetValue(MarkerSizeProperty, value); }
        public double MarkerStrokeThickness { get => (double)GetValue(MarkerStrokeThicknessProperty); set => SetValue(MarkerStrokeThicknessProperty, value); }
        public Color MarkerFill { get => (Color)GetValue(MarkerFillProperty); set => SetValue(MarkerFillProperty, value); }
        public Color MarkerStroke { get => (Color)GetValue(MarkerStrokeProperty); set => SetValue(MarkerStrokeProperty, value); }

        protected override void SynchronizeProperties(OxyPlot.Series.Series s)
        {
            base.SynchronizeProperties(s);
            var scatter = (OxyPlot.Series.ScatterSeries)s;
            scatter.MarkerType = MarkerType;
            scatter.MarkerSize = MarkerSize;
            scatter.MarkerStrokeThickness = MarkerStrokeThickness;
            // An unset marker fill takes the series colour.
            scatter.MarkerFill = (MarkerFill.A == 0 ? Color : MarkerFill).ToOxyColorOrAutomatic();
            scatter.MarkerStroke = MarkerStroke.ToOxyColorOrAutomatic();
        }
    }

    /// <summary>Bars from a list of items (horizontal bars against a vertical category axis).</summary>
    public class BarSeries : XYAxisSeries
    {
        public static readonly DependencyProperty FillColorProperty = Register("FillColor", Colors.Transparent, typeof(BarSeries));
        public static readonly DependencyProperty StrokeColorProperty = Register("StrokeColor", Colors.Black, typeof(BarSeries));
        public static readonly DependencyProperty StrokeThicknessProperty = Register("StrokeThickness", 0.0, typeof(BarSeries));
        public static readonly DependencyProperty IsStackedProperty = Register("IsStacked", false, typeof(BarSeries));
        public static readonly DependencyProperty BaseValueProperty = Register("BaseValue", 0.0, typeof(BarSeries));

        public BarSeries()
        {
            InternalSeries = new OxyPlot.Series.BarSeries();
            Items = new ObservableCollection<BarItem>();
            ((ObservableCollection<BarItem>)Items).CollectionChanged += (s, e) => OnAppearanceChanged();
        }

        /// <summary>The bars, used when ItemsSource is not given.</summary>
        public System.Collections.Generic.IList<BarItem> Items { get; }

        public Color FillColor { get => (Color)GetValue(FillColorProperty); set => SetValue(FillColorProperty, value); }
        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
        public bool IsStacked { get => (bool)GetValue(IsStackedProperty); set => SetValue(IsStackedProperty, value); }
        public double BaseValue { get => (double)GetValue(BaseValueProperty); set => SetValue(BaseValueProperty, value); }

        protected override void SynchronizeProperties(OxyPlot.Series.Series s)
        {
            base.SynchronizeProperties(s);
            var bars = (OxyPlot.Series.BarSeries)s;
            bars.Items.Clear();
            bars.Items.AddRange(Items);
            // An unset fill takes the series colour.
            bars.FillColor = (FillColor.A == 0 ? Color : FillColor).ToOxyColorOrAutomatic();
            bars.StrokeColor = StrokeColor.ToOxyColor();
            bars.StrokeThickness = StrokeThickness;
            bars.IsStacked = IsStacked;
            bars.BaseValue = BaseValue;
        }
    }

    /// <summary>Columns: bars drawn against a horizontal category axis (OxyPlot picks the direction from the axes).</summary>
    public class ColumnSeries : BarSeries
    {
    }
}
