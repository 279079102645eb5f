using System;
using ZenmeTix.Helpers;

namespace ZenmeTix.Wpf.Converters
{
    /// <summary>
    /// A value converter that converts a percentage value represented as a string (e.g. 90.05 or P90.05) to 
    /// a double value (e.g. 0.9005).
    /// </summary>
    public class PercentileConverter : ConverterBase
    {
        public static string DefaultFormat = "N2";
        /// <summary>
        /// The value of DefaultFormat is copied at construction; later changes to the static field
        /// affect only instances created afterwards.
        /// </summary>
        private readonly string _defaultFormat = DefaultFormat;

        private static readonly Lazy<PercentileConverter> _instance = new Lazy<PercentileConverter>();

        /// <summary>
        /// Gets an instance of this <see cref="PercentileConverter"/>.
        /// </summary>
        public static PercentileConverter Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        /// <summary>
        /// Creates a new <see cref="PercentileConverter"/> instance.
        /// </summary>
        public PercentileConverter() : this (null)
        { }


        /// <summary>
        /// Creates a new <see cref="PercentileConverter"/> instance.
        /// </summary>
        public PercentileConverter(string stringFormat)
        {
            this._defaultFormat = stringFormat ?? DefaultFormat;
        }

        /// <summary>
        /// Converts the value to a string.
        /// </summary>
        /// <param name="value">The percentile value.</param>
        /// <param name="format">The string format to use for decimals.</param>
        /// <returns>The converted value as a string.</returns>
        public static string ConvertToString(double value, string format = null)
        {
            // Despite the null default, a null or empty format is rejected, so callers must always
            // pass one.
            Ensure.ArgumentNotNullOrEmpty(format, nameof(format));

            if(!double.IsNaN(value))
                return "P" + (value * 100d).ToString(format);
            return string.Empty;
        }

        /// <summary>
        /// Converts the value from a string.
        /// </summary>
        /// <param name="valueAsString">The value as a string.</param>
        /// <returns>The double value of the percentile.</returns>
        public static double ConvertFromString(string valueAsString)
        {
            double val;
            // Leading spaces and P or p are stripped, so "P90.05" parses to 0.9005; any other
            // non-numeric text gives NaN.
            if(double.TryParse(valueAsString.TrimStart(new char[] { ' ', 'P', 'p' }), out val))
            {
                return val / 100d;
            }
            return double.NaN;
        }

        // IBindingTypeConverter
        /// <summary>
        /// Gets the affinity for objects.
        /// </summary>
        /// <param name="fromType">The type of the from.</param>
        /// <param name="toType">The type of to.</param>
        /// <returns>The affinity for objects.</returns>
        public override int GetAffinityForObjects(Type fromType, Type toType)
        {
            return -1;
        }

        /// <summary>
        /// Tries to convert.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="toType">To type.</param>
        /// <param name="conversionHint">The conversion hint.</param>
        /// <param name="result">The result.</param>
        /// <returns>True if that was successful.</returns>
        public override bool TryConvert(object value, Type toType, object conversionHint, out object result)
        {
            if(value != null && toType == typeof(string))
            {
                // The conversion hint, when present, overrides the instance format.
                var format = conversionHint?.ToString() ??_defaultFormat;

                double val;
                if(double.TryParse(value.ToString(), out val))
                {
                    result = ConvertToString(val, format);
                }
                else
                {
                    // An unparseable input still reports success, but the result is a NaN double
                    // even though the target is string.
                    result = double.NaN;
                }

                return true;   
            }
            else if (value != null && toType == typeof(double))
            {
                // Text that parses to NaN is reported as a failed conversion instead of being
                // returned as a value.
                var result2 = ConvertFromString(value.ToString());
                if (double.IsNaN(result2))
                {
                    result = null;
                    return false;
                }
                else
                {
                    result = result2;
                    return true;
                }
            }

            result = null; return false;
        }
    }
}
