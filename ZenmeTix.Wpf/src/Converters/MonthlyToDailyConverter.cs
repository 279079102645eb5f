using ZenmeTix.Helpers;
using ReactiveUI;
using Splat;
using System;

namespace ZenmeTix.Wpf.Converters
{
    /// <summary>
    /// A value converter that converts monthly values to daily values.
    /// </summary>
    public class MonthlyToDailyConverter : IBindingTypeConverter, IEnableLogger
    {
        private static readonly Lazy<MonthlyToDailyConverter> _instance = new Lazy<MonthlyToDailyConverter>();

        /// <summary>
        /// Gets an instance of this <see cref="MonthlyToDailyConverter"/>.
        /// </summary>
        public static MonthlyToDailyConverter Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        #region IBindingValueConverter
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // The lowest possible affinity keeps ReactiveUI from ever choosing this converter
            // automatically.
            return Int32.MinValue;
        }

        public bool TryConvert(object value, Type toType, object conversionHint, out object result)
        {
            // string <-> daily val
            if(toType == typeof(double))
            {
                if(value is string)
                {
                    result = convertFromString((string)value);
                    return true;
                }
            }
            if(toType == typeof(float))
            {
                if(value is string)
                {
                    result = (float)convertFromString((string)value);
                    return true;
                }
            }

            if(toType == typeof(string))
            {
                // A null value skips this branch and falls through to the failure result.
                if(value != null && (value.GetType() == typeof(double) || value.GetType() == typeof(float)))
                {
                    // The default format shows up to two decimals with grouping, for example
                    // 1234.5 becomes "1,234.5".
                    string formatString = conversionHint as string ?? "##,0.##";
                    result = convertToString(Convert.ToDouble(value), formatString);
                    return true;
                }
            }

            // daily <-> monthly
            if (value is double)
            {
                var val = (double)value;
                // A double bound to a double is treated as a monthly amount and scaled to daily,
                // while string input to a double is multiplied by AvgDaysPerMonth; the two directions
                // go through different code paths.
                if (toType == typeof(double))
                {
                    result = ConvertMonthlyToDaily(val);
                    return true;
                }
            }
            if (value is float)
            {
                var val = (float)value;
                if (toType == typeof(float))
                {
                    result = Convert.ToSingle(ConvertMonthlyToDaily(val));
                    return true;
                }
            }

            // fail
            result = null;
            return false;
        }
        #endregion

        /// <summary>
        /// Converts the monthly value to a daily value.
        /// </summary>
        /// <param name="monthly">The monthly value.</param>
        /// <returns>The daily value.</returns>
        public static double ConvertMonthlyToDaily(double monthly)
        {
            return Constants.ConvertMonthlyToDaily(monthly);
        }

        private string convertToString(double dailyValue, string format = null)
        {
            if(string.IsNullOrEmpty(format))
            {
                format = "##,0.##";
            }
            // The daily value is divided by AvgDaysPerMonth before it is shown; NaN input gives an
            // empty string.
            var monthlyValue = dailyValue / Constants.AvgDaysPerMonth;
            if(!double.IsNaN(monthlyValue))
                return monthlyValue.ToString(format);
            return string.Empty;
        }

        private static double convertFromString(string dailyValueAsString)
        {
            // Blank text gives NaN, which the caller still reports as a successful conversion.
            if (string.IsNullOrWhiteSpace(dailyValueAsString)) { return double.NaN; }

            double val;
            if (double.TryParse(dailyValueAsString, out val))
            {
                return val * Constants.AvgDaysPerMonth;
            }
            return double.NaN;
        }
    }
}
