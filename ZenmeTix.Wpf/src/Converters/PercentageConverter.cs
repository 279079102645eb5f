/*
 * Converts between fractions and percent text in both directions, and divides plain numbers by
 * 100. The display format comes from the conversion hint or the instance default, which the
 * constructor sets to DefaultFormat unless another format is given. Parsing strips trailing spaces
 * and % signs and divides by 100. Text that fails to parse makes TryConvert report failure instead
 * of storing NaN.
 */
using System;
using System.Windows;

namespace ZenmeTix.Wpf.Converters
{
    /// <summary>
    /// Converts a double value like 2.3 to a display value of 230%, or
    /// an input string like " 34%" to a double value of .34
    /// </summary>
    public class PercentageConverter : ConverterBase
    {
        public static PercentageConverter Instance { get => _instance.Value; }
        static readonly Lazy<PercentageConverter> _instance = new Lazy<PercentageConverter>();

        public static readonly string DefaultFormat = "0.##%";
        private readonly string defaultFormat = DefaultFormat;

        public PercentageConverter() : this(null) { }

        public PercentageConverter(string stringFormat)
        {
            defaultFormat = stringFormat ?? DefaultFormat;
        }

        public override int GetAffinityForObjects(Type fromType, Type toType)
        {
            return -1;
        }

        public override bool TryConvert(object value, Type toType, object conversionHint, out object result)
        {
            // A number headed for the same number type is treated as a percent figure and divided
            // by 100, so 5.0 becomes 0.05. This branch runs before the string ones, so such a
            // double is never reparsed.
            if (value is double)
            {
                var dval = (double)value;
                if (toType == typeof(double))
                {
                    result = (dval / 100.0);
                    return true;
                }
            }

            if (value is float)
            {
                var dval = (float)value;
                if (toType == typeof(float))
                {
                    result = (dval / 100f);
                    return true;
                }
            }

            if (value != null && toType == typeof(string))
            {
                // The "%" custom format multiplies by 100, so 0.34 with "0.##%" shows as "34%".
                // Text that isn't a number shows as empty.
                var format = (conversionHint ?? defaultFormat).ToString();
                if (Double.TryParse(value.ToString(), out double val))
                {
                    result = ConvertToString(val, format);
                }
                else
                {
                    result = string.Empty;
                }
                return true;
            }

            // Nullable double targets share this path, so a double value with a double? target is
            // also divided by 100, via its text.
            if (value != null && (toType == typeof(double) || toType == typeof(double?)))
            {
                double dblValue = ConvertFromString(value.ToString());
                // NaN marks failed parsing, so the binding gets false with a null result.
                if (double.IsNaN(dblValue))
                {
                    result = null;
                    return false;
                }
                result = dblValue;
                return true;
            }

            if (value != null && (toType == typeof(float) || toType == typeof(float?)))
            {
                float fltValue = ConvertFromStringF(value.ToString());
                if (Single.IsNaN(fltValue))
                {
                    result = null;
                    return false;
                }
                result = fltValue;
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>
        /// NaN formats as empty; the default format matches DefaultFormat.
        /// </summary>
        public static string ConvertToString(double value, string format = "0.##%")
        {
            return double.IsNaN(value) 
                ? string.Empty
                : value.ToString(format);
        }

        public static double ConvertFromString(string valueAsString)
        {
            // Only trailing spaces and % are trimmed, and TryParse accepts leading whitespace, so
            // both " 34%" and "34 %" give 0.34.
            return Double.TryParse(valueAsString.TrimEnd(' ', '%'), out double val)
                ? (val / 100.0)
                : Double.NaN;
        }

        public static float ConvertFromStringF(string valueAsString)
        {
            return Single.TryParse(valueAsString.TrimEnd(' ', '%'), out float val) 
                ? (val / 100f)
                : Single.NaN;
        }
    }
}
