/*
 * Formats doubles as percentage text clamped to a floor of 0, and converts percentage or decimal
 * text back to a fraction between 0 and 1. The static helpers do the work. The converter instance
 * only picks the format, from the binding parameter or from its constructor, and maps unparseable
 * input to NaN or null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
namespace ZenmeTix.Volumetrics.Wpf.Converters
{
    /// <summary>
    /// Convert double type values to string in format {0%} or vise-a-versa but bounded between 0 and 1
    /// </summary>
    public class PercentageConverterMaxMin : IValueConverter
    {
        public static readonly string DefaultFormat = "0.##%";

        /// <summary>
        /// Negative values become 0 and values of 100 or more become 1 before formatting, while
        /// values in between are formatted as given. For example, 0.256 with 0.##% gives 25.6% and
        /// 150 gives 100%; NaN gives an empty string.
        /// </summary>
        public static string ConvertToString(double value, string format = "0.##%")
        {

            if (value >= 100) { value = 1; }
            if (value < 0) { value = 0; }
            string convertedString = double.IsNaN(value) ? string.Empty : value.ToString(format);

            if (!double.IsNaN(value))
            {
                var result = value.ToString(format);
                return result;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Text without a percent sign that lies between -1 and 1 is taken as a fraction and
        /// floored at 0. Anything else is taken as a percent, clamped to 0..100 and divided by 100.
        /// For example, 0.5 gives 0.5, both 50 and 50% give 0.5, 150% gives 1, and unparseable text
        /// gives NaN.
        /// </summary>
        public static double ConvertFromString(string valueAsString)
        {
            var includesPercentSign = valueAsString.Contains("%");
            var trimmed = valueAsString.TrimEnd(new char[] { ' ', '%' });

            if (double.TryParse(trimmed.ToString(), out double _result))
            {

                // if percent sign is excluded, 
                // and the _result is between 0 and 1 exclusive,
                // assume _result is decimal
                if (-1 < _result && _result < 1 && includesPercentSign == false)
                {
                    if (_result > 1) { _result = 1; }
                    if (_result < 0) { _result = 0; }
                    return _result;
                }
                //otherwise assume _result is percent

                if (_result > 100)
                {
                    _result = 100;
                }

                if (_result < 0) { _result = 0; }

                return _result / 100.0;
            }
            return Double.NaN;
        }
        private readonly String defaultFormat = DefaultFormat;
        public PercentageConverterMaxMin() : this(null) { }
        public PercentageConverterMaxMin(string stringFormat)
        {
            defaultFormat = stringFormat ?? DefaultFormat;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            string format = (parameter?.ToString() ?? defaultFormat);

            if (double.TryParse(value.ToString(), out var parsedDouble))
            {
                return ConvertToString(parsedDouble, format);
            }
            return Double.NaN;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parsedNumber = ConvertFromString(value.ToString());

            if (Double.IsNaN(parsedNumber))
            {
                return null;
            }
            return parsedNumber;
        }

    }

}
