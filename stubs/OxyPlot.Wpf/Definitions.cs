// Stand-in for the OxyPlot.Wpf library (not served by NuGet): XAML namespace mapping, and the few
// plain types the callers take from the older OxyPlot namespaces that OxyPlot.Core 2.2 no longer holds.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
[assembly: XmlnsPrefix("http://oxyplot.org/wpf", "oxy")]

namespace OxyPlot
{
    /// <summary>Where the legend sits; the names match OxyPlot.Legends.LegendPosition.</summary>
    public enum LegendPosition { TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight, LeftTop, LeftMiddle, LeftBottom, RightTop, RightMiddle, RightBottom }

    /// <summary>Legend inside or outside the plot area; the names match OxyPlot.Legends.LegendPlacement.</summary>
    public enum LegendPlacement { Inside, Outside }

    /// <summary>Legend item flow; the names match OxyPlot.Legends.LegendOrientation.</summary>
    public enum LegendOrientation { Horizontal, Vertical }
}

namespace OxyPlot.Series
{
    /// <summary>A column of a column series: a bar item drawn against a horizontal category axis.</summary>
    public class ColumnItem : BarItem
    {
        public ColumnItem() { }

        public ColumnItem(double value, int categoryIndex = -1) : base(value, categoryIndex) { }
    }
}
