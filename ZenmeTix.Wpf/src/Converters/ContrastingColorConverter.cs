/*
 * Picks a foreground brush for a multi-binding: a SolidColorBrush in the first slot is passed
 * through unchanged, otherwise the second slot, given as a brush, a Color or a brush string, is
 * turned into its contrasting color by ColorHelpers, and white is used when nothing matches. It
 * also serves as its own markup extension, and a shared Instance is created lazily on first use.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;

namespace ZenmeTix.Wpf.Converters
{
    public class ContrastingColorConverter : MarkupExtension, System.Windows.Data.IMultiValueConverter
    {
        public static ContrastingColorConverter Instance => _instance.Value;
        static readonly Lazy<ContrastingColorConverter> _instance = new Lazy<ContrastingColorConverter>();
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The first value overrides everything else, so an explicit brush wins over any
            // computed contrast.
            if(values.Length >= 1 && values[0] is SolidColorBrush)
            {
                return values[0];
            }

            // Fallback used when there is no second value or it is none of the three handled
            // types.
            Color color = Colors.White;

            if (values.Length > 1)
            {
                var brushval = values[1] as SolidColorBrush;
                if (brushval != null)
                {
                    color = Helpers.ColorHelpers.GetContrastingColor(brushval.Color);
                }
            }
            if (values.Length > 1)
            {
                var val = values[1];
                if (val is Color)
                {
                    var colorval = (Color)val;
                    color = Helpers.ColorHelpers.GetContrastingColor(colorval);
                }
            }
            // Strings go through BrushConverter, so both named colors and hex forms such as
            // #FF0000 are accepted.
            if(values.Length > 1)
            { 
                var strval = values[1] as string;
                if (strval != null)
                {
                    var brush = (SolidColorBrush)new BrushConverter().ConvertFrom(strval);
                    color = Helpers.ColorHelpers.GetContrastingColor(brush.Color);
                }
            }

            return new SolidColorBrush(color);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
