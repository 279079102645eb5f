/*
 * Binding converter between a daily rate held in the model and a monthly value shown in the UI,
 * scaled by Constants.AvgDaysPerMonth. Typed text is divided by that constant on its way back.
 * Doubles and floats become text multiplied by it, with the hint as format string.
 * Double-to-double and float-to-float conversions go through Constants.ConvertDailyToMonthly
 * instead. Blank or unparsable text becomes NaN.
 */
using System;
using System.Windows;
using ZenmeTix.MonteCarlo;
using Splat;
using ReactiveUI;

namespace ZenmeTix.Wpf.Converters
{
    public class DailyToMonthlyConverter : IBindingTypeConverter, IEnableLogger
    {
        public static DailyToMonthlyConverter Instance { get => _instance.Value; }
        static readonly Lazy<DailyToMonthlyConverter> _instance = new Lazy<DailyToMonthlyConverter>();

        /// <summary>
        /// int.MinValue ranks this converter below every other converter that reports an affinity.
        /// </summary>
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            return int.MinValue;
        }

        public bool TryConvert(object value, Type toType, object conversionHint, out object result)
        {
            // A null value reaches convertFromString as a null string and comes back as NaN.
            if (toType == typeof(Double) && !(value is double))
            {
                // A value that is not a string makes the cast throw. A double source is handled
                // by the double block further below.
                result = convertFromString((string)value);
                return true;
            }
            else if (toType == typeof(Single) && !(value is float))
            {
                result = (float)convertFromString((string)value);
                return true;
            }
            else if (toType == typeof(string))
            {
                // A string target whose value isn't a double or float falls through and returns
                // false.
                var underType = value?.GetType();
                if (underType == typeof(double) || underType == typeof(float))
                {
                    var format = conversionHint as string;
                    // The default "##,0.##" groups thousands and keeps at most two decimals:
                    // 1234.5 shows as "1,234.5".
                    format = format ?? "##,0.##";

                    result = convertToString(Convert.ToDouble(value), format);
                    return true;
                }
            }
            if (value is double)
            {
                var dval = (double)value;
                if (toType == typeof(double))
                {
                    result = Constants.ConvertDailyToMonthly(dval);
                    return true;
                }
            }
            if (value is float)
            {
                var dval = (float)value;
                if (toType == typeof(float))
                {
                    result = Convert.ToSingle(Constants.ConvertDailyToMonthly(dval));
                    return true;
                }
            }
            result = null;
            return false;
        }

        private string convertToString(double dailyValue, string format = null)
        {
            if (string.IsNullOrEmpty(format))
                format = "##,0.##";

            var monthlyValue = dailyValue * Constants.AvgDaysPerMonth;

            // NaN stays NaN after scaling, so it shows as an empty string.
            if (!double.IsNaN(monthlyValue))
            {
                return monthlyValue.ToString(format);
            }
            return string.Empty;
        }

        private static double convertFromString(string dailyValueAsString)
        {
            if (string.IsNullOrWhiteSpace(dailyValueAsString))
            {
                return Double.NaN;
            }

            // Parsed with the current culture.
            if (Double.TryParse(dailyValueAsString, out double result))
            {
                // Input text is divided by days per month before it is stored.
                return result / Constants.AvgDaysPerMonth;
            }

            return Double.NaN;
        }
    }
}
