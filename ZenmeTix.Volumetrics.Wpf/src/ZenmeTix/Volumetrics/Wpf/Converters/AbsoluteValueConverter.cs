/*
 * Converts numbers to their absolute value for WPF bindings and for ReactiveUI binding type
 * conversions, shared through a lazily created Instance. As an IValueConverter it reads any
 * value's text, strips trailing percent signs and returns the absolute double, or null when
 * parsing fails; converting back is not supported. As an IBindingTypeConverter it claims
 * string-to-double/float and double/float-to-string pairs, formatting the absolute value as text
 * but parsing text into numbers without taking the absolute value.
 */
using ZenmeTix.Wpf;
using ReactiveUI;
using Splat;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZenmeTix.Volumetrics.Wpf.Converters
{
    /// <summary>
    /// Converts numeric values to their absolute value; as a binding type converter
    /// it formats <see cref="double"/> and <see cref="float"/> values as strings.
    /// </summary>
    public class AbsoluteValueConverter : IValueConverter, IBindingTypeConverter, IEnableLogger
    {
        private static readonly Lazy<AbsoluteValueConverter> _instance = new Lazy<AbsoluteValueConverter>();

        public static AbsoluteValueConverter Instance
        {
            get { return _instance.Value; }
        }

        #region IValueConverter Members

        public object Convert(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            var numberStyle = System.Globalization.NumberStyles.Any;
            // Trailing percent signs are removed without scaling, so "-12.5%" becomes 12.5, not
            // 0.125.
            var input = (value?.ToString() ?? string.Empty).TrimEnd(new char[] { '%' });
            // NumberStyles.Any with the binding culture also accepts that culture's group
            // separators, currency symbols, parentheses and exponents.
            bool Is_fNumber = Double.TryParse(input, numberStyle, culture, out double number);

            if (!Is_fNumber)
            {
                return null;
            }

            return Math.Abs(number);
        }


        public object ConvertBack(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }


        #endregion

        #region IBindingTypeConverter members

        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            if 
                (
                    ((toType == typeof(Double) || toType == typeof(Single))
                        && fromType == typeof(string))
                    ||
                     (toType == typeof(string) &&
                      (fromType == typeof(Double) || fromType == typeof(Single)))
                )
            {
                // 100 claims the pair ahead of lower-affinity converters; 0 declines it.
                return 100;
            }
            return 0;
        }


        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (from != null && (from is Double && toType == typeof(string)))
            {
                result = convertDoubleToString(Math.Abs((Double)from), conversionHint);
                return true;
            }
            else if (from != null && from is Single && toType == typeof(string))
            {
                result = convertFloatToString(Math.Abs((Single)from), conversionHint);
                return true;
            }
            else if (from != null && from is String && toType == typeof(Double))
            {
                // Text that does not parse becomes NaN and still reports success, so the binding
                // receives NaN rather than failing; parsing uses the current culture.
                Double dblResult;
                result = Double.TryParse(from.ToString(), out dblResult) ? dblResult : Double.NaN;
                return true;
            }
            else if (from != null && from is String && toType == typeof(Single))
            {
                Single sglResult;
                result = Single.TryParse(from.ToString(), out sglResult) ? sglResult : Single.NaN;
                return true;
            }

            result = null;
            return false;
        }

        #endregion IBindingTypeConverter members

        #region convert methods

        /// <summary>
        /// The boxed value is turned into text and parsed back before formatting. A NaN becomes an
        /// empty string, and a conversion hint, if present, replaces the default format string. If
        /// the text does not parse, the NaN symbol text is returned instead.
        /// </summary>
        private static string convertDoubleToString(object value, object conversionHint)
        {
            string retstring = Double.NaN.ToString();
            if (Double.TryParse(value.ToString(), out var parsedValue))
            {
                retstring = !Double.IsNaN(parsedValue) ?
                    parsedValue.ToString(conversionHint?.ToString() ?? UiConstants.DoublesFormatString)
                        : string.Empty;
            }
            return retstring;
        }
        /// <summary>
        /// Same steps as the double version, at single precision.
        /// </summary>
        private static string convertFloatToString(object value, object conversionHint)
        {
            string retstring = Single.NaN.ToString();
            if (Single.TryParse(value.ToString(), out var parsedValue))
            {
                retstring = !Single.IsNaN(parsedValue) ?
                    parsedValue.ToString(conversionHint?.ToString() ?? UiConstants.DoublesFormatString)
                        : string.Empty;
            }
            return retstring;
        }

        #endregion convert methods
    }
}
