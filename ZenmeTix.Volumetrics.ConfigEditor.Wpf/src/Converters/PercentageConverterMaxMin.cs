/*
 * Converts between stored ratios and percentage text. Convert formats a ratio, clamped to the
 * 0-to-1 range at the ends, as percent text using a format string. ConvertBack parses user text as
 * either a ratio or a percentage and clamps it into 0..1. Both static helpers can also be called
 * directly without a binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Converters
{
    public class PercentageConverterMaxMin : IValueConverter
    {
        public static readonly string DefaultFormat = "0.##%";
        private readonly string defaultFormat = DefaultFormat;

        public PercentageConverterMaxMin()
            : this(null)
        {
        }

        public PercentageConverterMaxMin(string stringFormat)
        {
            // A null stringFormat falls back to DefaultFormat, "0.##%".
            this.defaultFormat = stringFormat ?? DefaultFormat;
        }

        /// <summary>
        /// Converts from flat values into a percentage.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            // A ConverterParameter on the binding, if set, overrides the instance's format.
            var numberFormat = (parameter?.ToString()) ?? defaultFormat;
            double input;
            if (double.TryParse(value.ToString(), out input))
            {

                return ConvertToString(input, numberFormat);

            }
            // Input that does not parse gives double NaN rather than text.
            return double.NaN;
        }

        public static string ConvertToString(double value, string format = "0.##%")
        {
            // Values of 100 or more show as 100% and negatives show as 0%. Values from 1 up to 100
            // are not clamped: 0.5 gives "50%", 150 gives "100%", and 5 gives "500%".
            if (value >= 100)
                value = 1;
            if (value < 0)
                value = 0;

            return !double.IsNaN(value) ? value.ToString(format) : string.Empty;
        }
        /// <summary>
        /// Converts from percentages into floating point ratios.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var v = ConvertFromString((value.ToString()));
            // NaN from text that does not parse reaches the binding as null.
            if (double.IsNaN(v))
                return null;
            return v;
        }

        public static double ConvertFromString(string valueAsString)
        {
            var isPercent = valueAsString.Contains("%");
            // Only trailing spaces and percent signs are trimmed, so "25 %" parses; a % anywhere
            // in the text still marks it as a percentage.
            var theRawValue = valueAsString.TrimEnd(new char[] { ' ', '%' });
            double value;
            if (double.TryParse(theRawValue.ToString(), out value))
            {
                // Text without % that lies strictly between -1 and 1 is taken as a ratio: "0.3"
                // gives 0.3, and "-0.5" gives 0.
                if (-1 < value && value < 1 && !isPercent)
                {
                    if (value < 0)
                        value = 0;

                    return value;
                }
                else
                {
                    // Any other number is a percentage clamped to 0..100 and divided by 100: "25%"
                    // gives 0.25, and "250" gives 1.
                    if (value > 100)
                        value = 100;

                    if (value < 0)
                        value = 0;

                    return (value / 100.0f);
                }
            }

            return double.NaN;
        }
    }
}
