// Stand-in for OxyPlot.Wpf's axes (not served by NuGet): WPF elements for XAML and code that hold
// their settings and copy the ones set onto an OxyPlot.Core axis (InternalAxis) when the plot is built.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using OxyPlot.Axes;

namespace OxyPlot.Wpf
{
    public abstract class Axis : FrameworkElement
    {
        public static readonly DependencyProperty PositionProperty = Register("Position", AxisPosition.Left);
        public static readonly DependencyProperty KeyProperty = Register("Key", (string)null);
        public static readonly DependencyProperty TitleProperty = Register("Title", (string)null);
        public static readonly DependencyProperty UnitProperty = Register("Unit", (string)null);
        public static readonly DependencyProperty IsAxisVisibleProperty = Register("IsAxisVisible", true);
        public static readonly DependencyProperty LabelFormatterProperty = Register("LabelFormatter", (Func<double, string>)null);
        public static readonly DependencyProperty StringFormatProperty = Register("StringFormat", (string)null);
        public static readonly DependencyProperty MinimumProperty = Register("Minimum", double.NaN);
        public static readonly DependencyProperty MaximumProperty = Register("Maximum", double.NaN);
        public static readonly DependencyProperty MajorStepProperty = Register("MajorStep", double.NaN);
        public static readonly DependencyProperty MinorStepProperty = Register("MinorStep", double.NaN);
        public static readonly DependencyProperty IsPanEnabledProperty = Register("IsPanEnabled", true);
        public static readonly DependencyProperty IsZoomEnabledProperty = Register("IsZoomEnabled", true);
        public static readonly DependencyProperty PositionTierProperty = Register("PositionTier", 0);
        public static readonly DependencyProperty TitleColorProperty = Register("TitleColor", Colors.Transparent);
        public static readonly DependencyProperty TextColorProperty = Register("TextColor", Colors.Transparent);
        public static readonly DependencyProperty TicklineColorProperty = Register("TicklineColor", Colors.Black);
        public static readonly DependencyProperty AxislineColorProperty = Register("AxislineColor", Colors.Black);
        public static readonly DependencyProperty AxislineStyleProperty = Register("AxislineStyle", LineStyle.None);
        public static readonly DependencyProperty MajorGridlineStyleProperty = Register("MajorGridlineStyle", LineStyle.None);
        public static readonly DependencyProperty MinorGridlineStyleProperty = Register("MinorGridlineStyle", LineStyle.None);
        public static readonly DependencyProperty MajorGridlineThicknessProperty = Register("MajorGridlineThickness", 1.0);
        public static readonly DependencyProperty MinorGridlineThicknessProperty = Register("MinorGridlineThickness", 1.0);
        public static readonly DependencyProperty ExtraGridlinesProperty = Register("ExtraGridlines", (double[])null);
        public static readonly DependencyProperty ExtraGridlineThicknessProperty = Register("ExtraGridlineThickness", 1.0);
        public static readonly DependencyProperty ExtraGridlineColorProperty = Register("ExtraGridlineColor", Colors.Black);
        public static readonly DependencyProperty TickStyleProperty = Register("TickStyle", TickStyle.Outside);
        public static readonly DependencyProperty AbsoluteMinimumProperty = Register("AbsoluteMinimum", double.MinValue);
        public static readonly DependencyProperty MinimumPaddingProperty = Register("MinimumPadding", 0.01);
        public static readonly DependencyProperty MaximumPaddingProperty = Register("MaximumPadding", 0.01);

        protected static DependencyProperty Register<T>(string name, T defaultValue, Type owner = null) =>
            DependencyProperty.Register(name, typeof(T), owner ?? typeof(Axis), new PropertyMetadata(defaultValue, AppearanceChanged));

        protected static void AppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((Axis)d).OnAppearanceChanged();

        /// <summary>The OxyPlot.Core axis this element configures.</summary>
        public OxyPlot.Axes.Axis InternalAxis { get; protected set; }

        public AxisPosition Position { get => (AxisPosition)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public string Key { get => (string)GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string Unit { get => (string)GetValue(UnitProperty); set => SetValue(UnitProperty, value); }
        public bool IsAxisVisible { get => (bool)GetValue(IsAxisVisibleProperty); set => SetValue(IsAxisVisibleProperty, value); }
        public Func<double, string> LabelFormatter { get => (Func<double, string>)GetValue(LabelFormatterProperty); set => SetValue(LabelFormatterProperty, value); }
        public string StringFormat { get => (string)GetValue(StringFormatProperty); set => SetValue(StringFormatProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double MajorStep { get => (double)GetValue(MajorStepProperty); set => SetValue(MajorStepProperty, value); }
        public double MinorStep { get => (double)GetValue(MinorStepProperty); set => SetValue(MinorStepProperty, value); }
        public bool IsPanEnabled { get => (bool)GetValue(IsPanEnabledProperty); set => SetValue(IsPanEnabledProperty, value); }
        public bool IsZoomEnabled { get => (bool)GetValue(IsZoomEnabledProperty); set => SetValue(IsZoomEnabledProperty, value); }
        public int PositionTier { get => (int)GetValue(PositionTierProperty); set => SetValue(PositionTierProperty, value); }
        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color TicklineColor { get => (Color)GetValue(TicklineColorProperty); set => SetValue(TicklineColorProperty, value); }
        public Color AxislineColor { get => (Color)GetValue(AxislineColorProperty); set => SetValue(AxislineColorProperty, value); }
        public LineStyle AxislineStyle { get => (LineStyle)GetValue(AxislineStyleProperty); set => SetValue(AxislineStyleProperty, value); }
        public LineStyle MajorGridlineStyle { get => (LineStyle)GetValue(MajorGridlineStyleProperty); set => SetValue(MajorGridlineStyleProperty, value); }
        public LineStyle MinorGridlineStyle { get => (LineStyle)GetValue(MinorGridlineStyleProperty); set => SetValue(MinorGridlineStyleProperty, value); }
        public double MajorGridlineThickness { get => (double)GetValue(MajorGridlineThicknessProperty); set => SetValue(MajorGridlineThicknessProperty, value); }
        public double MinorGridlineThickness { get => (double)GetValue(MinorGridlineThicknessProperty); set => SetValue(MinorGridlineThicknessProperty, value); }
        public double[] ExtraGridlines { get => (double[])GetValue(ExtraGridlinesProperty); set => SetValue(ExtraGridlinesProperty, value); }
        public double ExtraGridlineThickness { get => (double)GetValue(ExtraGridlineThicknessProperty); set => SetValue(ExtraGridlineThicknessProperty, value); }
        public Color ExtraGridlineColor { get => (Color)GetValue(ExtraGridlineColorProperty); set => SetValue(ExtraGridlineColorProperty, value); }
        public TickStyle TickStyle { get => (TickStyle)GetValue(TickStyleProperty); set => SetValue(TickStyleProperty, value); }
        public double AbsoluteMinimum { get => (double)GetValue(AbsoluteMinimumProperty); set => SetValue(AbsoluteMinimumProperty, value); }
        public double MinimumPadding { get => (double)GetValue(MinimumPaddingProperty); set => SetValue(MinimumPaddingProperty, value); }
        public double MaximumPadding { get => (double)GetValue(MaximumPaddingProperty); set => SetValue(MaximumPaddingProperty, value); }

        /// <summary>Brings InternalAxis up to date with this element and returns it.</summary>
        public abstract OxyPlot.Axes.Axis CreateModel();

        protected virtual void OnAppearanceChanged() => (Parent as Plot)?.InvalidatePlot(false);

        /// <summary>True where the property was given a value (locally, by binding or style).</summary>
        protected bool IsSet(DependencyProperty property) =>
            DependencyPropertyHelper.GetValueSource(this, property).BaseValueSource != BaseValueSource.Default;

        /// <summary>Copies the properties that were set onto InternalAxis.</summary>
        protected virtual void SynchronizeProperties()
        {
            var a = InternalAxis;
            a.Position = Position;
            a.Key = Key;
            a.Title = Title;
            a.Unit = Unit;
            a.IsAxisVisible = IsAxisVisible;
            a.LabelFormatter = LabelFormatter;
            if (StringFormat != null) a.StringFormat = StringFormat;
            a.Minimum = Minimum;
            a.Maximum = Maximum;
            a.MajorStep = MajorStep;
            a.MinorStep = MinorStep;
            a.IsPanEnabled = IsPanEnabled;
            a.IsZoomEnabled = IsZoomEnabled;
            a.PositionTier = PositionTier;
            // From here on, only properties given a value are copied, so a value put straight onto
            // InternalAxis stays whenever the element leaves that property unset; the library's
            // axis copies each of these on every build, overwriting such a value.
            if (IsSet(TitleColorProperty)) a.TitleColor = TitleColor.ToOxyColorOrAutomatic();
            if (IsSet(TextColorProperty)) a.TextColor = TextColor.ToOxyColorOrAutomatic();
            if (IsSet(TicklineColorProperty)) a.TicklineColor = TicklineColor.ToOxyColor();
            if (IsSet(AxislineColorProperty)) a.AxislineColor = AxislineColor.ToOxyColor();
            if (IsSet(AxislineStyleProperty)) a.AxislineStyle = AxislineStyle;
            if (IsSet(MajorGridlineStyleProperty)) a.MajorGridlineStyle = MajorGridlineStyle;
            if (IsSet(MinorGridlineStyleProperty)) a.MinorGridlineStyle = MinorGridlineStyle;
            if (IsSet(MajorGridlineThicknessProperty)) a.MajorGridlineThickness = MajorGridlineThickness;
            if (IsSet(MinorGridlineThicknessProperty)) a.MinorGridlineThickness = MinorGridlineThickness;
            if (IsSet(ExtraGridlinesProperty)) a.ExtraGridlines = ExtraGridlines;
            if (IsSet(ExtraGridlineThicknessProperty)) a.ExtraGridlineThickness = ExtraGridlineThickness;
            if (IsSet(ExtraGridlineColorProperty)) a.ExtraGridlineColor = ExtraGridlineColor.ToOxyColor();
            if (IsSet(TickStyleProperty)) a.TickStyle = TickStyle;
            if (IsSet(AbsoluteMinimumProperty)) a.AbsoluteMinimum = AbsoluteMinimum;
            if (IsSet(MinimumPaddingProperty)) a.MinimumPadding = MinimumPadding;
            if (IsSet(MaximumPaddingProperty)) a.MaximumPadding = MaximumPadding;
        }
    }

    public class LinearAxis : Axis
    {
        public LinearAxis() { InternalAxis = new OxyPlot.Axes.LinearAxis(); }

        public override OxyPlot.Axes.Axis CreateModel()
        {
            SynchronizeProperties();
            return InternalAxis;
        }
    }

    public class LogarithmicAxis : Axis
    {
        public LogarithmicAxis() { InternalAxis = new OxyPlot.Axes.LogarithmicAxis(); }

        public override OxyPlot.Axes.Axis CreateModel()
        {
            SynchronizeProperties();
            return InternalAxis;
        }
    }

    public class CategoryAxis : LinearAxis
    {
        public static readonly DependencyProperty ItemsSourceProperty = Register("ItemsSource", (IEnumerable)null, typeof(CategoryAxis));
        public static readonly DependencyProperty LabelFieldProperty = Register("LabelField", (string)null, typeof(CategoryAxis));
        public static readonly DependencyProperty GapWidthProperty = Register("GapWidth", 1.0, typeof(CategoryAxis));

        public CategoryAxis()
        {
            InternalAxis = new OxyPlot.Axes.CategoryAxis();
            Labels = new ObservableCollection<string>();
            ((ObservableCollection<string>)Labels).CollectionChanged += (s, e) => OnAppearanceChanged();
        }

        /// <summary>The category labels, used when ItemsSource is not given.</summary>
        public IList<string> Labels { get; }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string LabelField { get => (string)GetValue(LabelFieldProperty); set => SetValue(LabelFieldProperty, value); }
        public double GapWidth { get => (double)GetValue(GapWidthProperty); set => SetValue(GapWidthProperty, value); }

        protected override void SynchronizeProperties()
        {
            base.SynchronizeProperties();
            var a = (OxyPlot.Axes.CategoryAxis)InternalAxis;
            a.Labels.Clear();
            a.Labels.AddRange(Labels);
            a.ItemsSource = ItemsSource;
            a.LabelField = LabelField;
            a.GapWidth = GapWidth;
        }
    }
}
