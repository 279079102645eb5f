/*
 * Converts numbers to and from text for bindings. Doubles, floats and ints become strings, using
 * the conversion hint as format for doubles and floats, or UiConstants.DoublesFormatString when
 * there is none; NaN becomes an empty string. Strings parse back to double or float, giving NaN on
 * failure, or to int, giving 0. Every handled pair reports success, so a failed parse shows up as
 * NaN or 0 rather than as a failed conversion.
 */
using System;

namespace ZenmeTix.Wpf.Converters
{
    public class NumericConverter : ConverterBase
    {
        public static NumericConverter Instance { get => _instance.Value; }
        static readonly Lazy<NumericConverter> _instance = new Lazy<NumericConverter>();

        /// <summary>
        /// Affinity 100 only for string to double or float and back. Int pairs get 0 even though
        /// TryConvert handles them.
        /// </summary>
        public override int GetAffinityForObjects(Type value, Type targetType)
        {
            if ((targetType == typeof(double) || targetType == typeof(float))
                && value == typeof(string)
                || (targetType == typeof(string)
                    && (value == typeof (double) || value == typeof (float))))
            {
                return 100;
            }
            return 0;
        }

        public override bool TryConvert(object value, Type targetType, object conversionHint, out object result)
        {
            if (value != null && value is double && targetType == typeof(string))
            {
                result = convertDoubleToString(value, conversionHint);
                return true;
            }
            else if (value != null && value is float && targetType == typeof(string))
            {
                result = convertFloatToString(value, conversionHint);
                return true;
            }
            else if (value != null && value is int && targetType == typeof(string))
            {
                result = convertIntToString(value, conversionHint);
                return true;
            }
            else if (value != null && value is string && targetType == typeof(double))
            {
                // Text such as "" or "abc" becomes NaN here, which convertDoubleToString shows as
                // an empty string again.
                result = (Double.TryParse(value.ToString(), out double val)) ? val : Double.NaN;
                return true;
            }
            else if (value != null && value is string && targetType == typeof(float))
            {
                result = (Single.TryParse(value.ToString(), out float val)) ? val : Single.NaN;
                return true;
            }
            else if (value != null && value is string && targetType == typeof(int))
            {
                // Unparsable text becomes 0.
                result = (Int32.TryParse(value.ToString(), out int val)) ? val : default;
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        private static string convertDoubleToString(object value, object conversionHint)
        {
            string stringValue = Double.NaN.ToString();
            double valueAsDbl;

            // The value is turned into text and parsed back before formatting; the NaN text is
            // returned only if that round trip fails.
            if (Double.TryParse(value.ToString(), out valueAsDbl))
            {
                stringValue = Double.IsNaN(valueAsDbl)
                    ? string.Empty
                    : valueAsDbl.ToString((conversionHint?.ToString() ?? UiConstants.DoublesFormatString));
            }
            return stringValue;
        }

        private static string convertFloatToString(object value, object conversionHint)
        {
            string stringValue = Double.NaN.ToString();
            float valueAsDbl;

            if (Single.TryParse(value.ToString(), out valueAsDbl))
            {
                stringValue = Single.IsNaN(valueAsDbl)
                    ? string.Empty
                    : valueAsDbl.ToString(conversionHint?.ToString() ?? UiConstants.DoublesFormatString);
            }
            return stringValue;
        }

        private static string convertIntToString(object value, object conversionHint)
        {
            string stringValue = default(int).ToString();
            int valueAsInt;

            if (int.TryParse(value.ToString(), out valueAsInt))
            {
                // The conversion hint is not applied to ints.
                stringValue = valueAsInt.ToString();
            }
            return stringValue;
        }
    }
}
