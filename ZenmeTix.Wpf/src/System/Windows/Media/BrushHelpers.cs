/*
 * Reads one representative colour from a brush: a solid brush's colour, a linear gradient's first
 * stop, or transparent black for any other brush and for null.
 */
using System.Windows.Media;

namespace System.Windows.Media
{
    public static class BrushHelpers
    {
        public static Color ExtractColor(this Brush brush)
        {
            if (brush is SolidColorBrush scBrush)
            {
                return scBrush.Color;
            }
            else if (brush is LinearGradientBrush lgBrush)
            {
                return lgBrush.GradientStops[0].Color;
            }
            else
            {
                return Color.FromArgb(0, 0, 0, 0);
            }
        }
    }
}
