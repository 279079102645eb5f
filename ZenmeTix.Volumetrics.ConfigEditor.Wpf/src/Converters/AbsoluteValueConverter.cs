/*
 * Shows numbers as their absolute values, both for WPF bindings and for ReactiveUI bindings.
 * Convert drops trailing percent signs from the text, parses it and returns Math.Abs of the
 * result, or null if the text does not parse. For ReactiveUI, GetAffinityForObjects claims the
 * string-to-number pairs in both directions for double and float. TryConvert then makes numbers
 * into absolute, formatted text, but parses text into numbers that keep their sign.
 */
using ZenmeTix.Wpf;
using ReactiveUI;
using Splat;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Converters
{
    public class AbsoluteValueConverter : IValueConverter, IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Lazy creates the single shared instance the first time Instance is read.
        /// </summary>
        private static readonly Lazy<AbsoluteValueConverter> _instance = new Lazy<AbsoluteValueConverter>();
        public static AbsoluteValueConverter Instance => _instance.Value;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // NumberStyles.Any accepts signs, thousands separators, exponents and currency
            // symbols, and the binding's culture sets the decimal and group characters. For
            // example, "-12.5%" is trimmed to "-12.5", parsed, and returned as 12.5.
            NumberStyles style = new NumberStyles();
            style = NumberStyles.Any;
            var stringValue = value.ToString().TrimEnd(new char[] { '%' });

            var d = 0d;
            var success = Double.TryParse(stringValue, style, culture, out d);
            // Text that does not parse gives null instead of a number; value must be non-null
            // because ToString is called on it.
            if (!success)
                return null;
            return Math.Abs(d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Returning 100 for string-to-double or string-to-float, and for the reverse, makes
            // ReactiveUI pick this converter; 0 declines every other pair.
            if ((toType == typeof(double) || toType == typeof(float)) && fromType == typeof(string))
            {
                return 100;
            }

            if (toType == typeof(string) && (fromType == typeof(double) || fromType == typeof(float)))
            {
                return 100;
            }

            return 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            // Only the number-to-text direction applies Math.Abs.
            if (from != null && from is double && toType == typeof(string))
            {
                result = convertDoubleToString(Math.Abs((double)from), conversionHint);
                return true;
            }

            if (from != null && from is float && toType == typeof(string))
            {
                result = convertFloatToString(Math.Abs((float)from), conversionHint);
                return true;
            }

            if (from != null && from is string && toType == typeof(double))
            {
                double d;
                // Parsing here uses the current culture. Text that does not parse still counts as
                // converted, with NaN as the result.
                result = double.TryParse(from.ToString(), out d) ? d : double.NaN;
                return true;
            }

            if (from != null && from is string && toType == typeof(float))
            {
                float f;
                result = float.TryParse(from.ToString(), out f) ? f : float.NaN;
                return true;
            }

            // Any other source type or target type is declined with a null result.
            result = null;
            return false;
        }

        /// <summary>
        /// The number is turned into text and parsed back. The hint, if given, is the format
        /// string; otherwise UiConstants.DoublesFormatString is used. NaN gives an empty string,
        /// and the text of NaN is returned if parsing back fails. For example, -2.5 made 2.5 with
        /// hint "0.00" gives "2.50".
        /// </summary>
        static string convertDoubleToString(object value, object conversionHint)
        {
            var result = double.NaN.ToString();
            var input = double.NaN;
            if (double.TryParse(value.ToString(), out input))
            {
                result = !double.IsNaN(input) ? input.ToString(conversionHint?.ToString() ?? UiConstants.DoublesFormatString) : string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Follows the same steps as convertDoubleToString for float and uses the same default
        /// format.
        /// </summary>
        static string convertFloatToString(object value, object conversionHint)
        {
            var result = float.NaN.ToString();
            var input = float.NaN;
            if (float.TryParse(value.ToString(), out input))
            {
                result = !float.IsNaN(input) ? input.ToString(conversionHint?.ToString() ?? UiConstants.DoublesFormatString) : string.Empty;
            }

            return result;
        }
    }
}
