// Stand-in for SciChart's chart surfaces, axes and modifiers: plain WPF controls that hold the axes,
// modifier, series and segments they are given; they do not draw a chart.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Visuals
{
    public class SciChartSurface : Control
    {
        public static readonly DependencyProperty XAxisProperty =
            DependencyProperty.Register(nameof(XAxis), typeof(AxisBase), typeof(SciChartSurface));

        public static readonly DependencyProperty YAxisProperty =
            DependencyProperty.Register(nameof(YAxis), typeof(AxisBase), typeof(SciChartSurface));

        public static readonly DependencyProperty ChartModifierProperty =
            DependencyProperty.Register(nameof(ChartModifier), typeof(ChartModifierBase), typeof(SciChartSurface));

        /// <summary>Accepts a runtime key and grants nothing: the stand-in has nothing to unlock.</summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }

        public AxisBase XAxis
        {
            get { return (AxisBase)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public AxisBase YAxis
        {
            get { return (AxisBase)GetValue(YAxisProperty); }
            set { SetValue(YAxisProperty, value); }
        }

        public ChartModifierBase ChartModifier
        {
            get { return (ChartModifierBase)GetValue(ChartModifierProperty); }
            set { SetValue(ChartModifierProperty, value); }
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<IRenderableSeries>();
    }

    /// <summary>Holds the pie segments of its ItemsSource.</summary>
    public class SciChartPieSurface : ItemsControl
    {
    }

    /// <summary>One segment of a pie chart.</summary>
    public interface IPieSegmentViewModel
    {
        string Name { get; set; }

        double Value { get; set; }

        double Percentage { get; set; }

        bool IsSelected { get; set; }

        System.Windows.Media.Brush Fill { get; set; }
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>A series drawn on a chart surface.</summary>
    public interface IRenderableSeries
    {
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public abstract class AxisBase : Control
    {
    }

    public class NumericAxis : AxisBase
    {
    }
}

namespace SciChart.Charting.ChartModifiers
{
    public abstract class ChartModifierBase : Control
    {
    }

    public class TooltipModifier : ChartModifierBase
    {
    }

    /// <summary>Where a chart's legend sits.</summary>
    public enum LegendPlacement
    {
        Inside,
        Top,
        Bottom,
        Left,
        Right
    }
}
