/*
 * Maps a chart legend placement to a stack orientation for XAML bindings. Top and Bottom give
 * Horizontal, and every other placement gives Vertical. The conversion runs one way only, because
 * ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    public class LegendPlacementToOrientationConverter : IValueConverter
    {
        public object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // The direct cast throws if the bound value is not a LegendPlacement, and it also
            // throws on null.
            var pl = (SciChart.Charting.ChartModifiers.LegendPlacement)value;
            Orientation orientation = Orientation.Vertical;
            if (pl == SciChart.Charting.ChartModifiers.LegendPlacement.Top ||
                pl == SciChart.Charting.ChartModifiers.LegendPlacement.Bottom)
            {
                orientation = Orientation.Horizontal;
            }
            return orientation;
        }

        public object ConvertBack(object value,
            Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
