/*
 * Shows the P10/P90 ratio of DistributionStatistics as text, formats plain numbers, and parses
 * text back to double. The format comes from a string conversion hint or defaults to "0.##".
 */
using System;
using System.Windows.Data;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf.Converters
{
    [ValueConversion(typeof(DistributionStatistics), typeof(string))]
    public class PercentileRatioConverter : ConverterBase
    {
        public static PercentileRatioConverter Instance { get => _instance.Value; }
        static readonly Lazy<PercentileRatioConverter> _instance = new Lazy<PercentileRatioConverter>();

        /// <summary>
        /// Affinity 1 for statistics, numeric or string sources to a string target, and -1 for
        /// every other pair.
        /// </summary>
        public override int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType == typeof(DistributionStatistics) && toType == typeof(string))
            {
                return 1;
            }
            else if (fromType.IsNumeric() && toType == typeof(string))
            {
                return 1;
            }
            else if (fromType == typeof(string) && toType == typeof(string))
            {
                return 1;
            }
            return -1;
        }

        public override bool TryConvert(object value, Type toType, object conversionHint, out object result)
        {
            result = null;
            // Unwrapping Nullable lets nullable targets match the branches below.
            toType = Nullable.GetUnderlyingType(toType) ?? toType;

            if (value is DistributionStatistics && toType == typeof(string))
            {
                var format = (conversionHint as string) ?? "0.##";
                var p10 = ((DistributionStatistics)value).P10;
                var p90 = ((DistributionStatistics)value).P90;

                // For P10 = 20 and P90 = 80 the ratio is 0.25, shown as "0.25".
                result = (p10 / p90).ToString(format);
                return true;
            }
            else if (value.GetType().IsNumeric() && toType == typeof(string))
            {
                var format = (conversionHint as string) ?? "0.##";
                var dblValue = System.Convert.ToDouble(value);

                // NaN becomes an empty string instead of the NaN symbol.
                result = Double.IsNaN(dblValue)
                    ? string.Empty
                    : dblValue.ToString(format);
                return true;
            }
            else if (value is string && toType == typeof(double))
            {
                string valueAsStr = value as string;

                result = convertFromString(valueAsStr);
                return true;
            }

            // Any other pair fails, with the null result set at the start.
            return false;
        }

        /// <summary>
        /// Blank or unparsable text gives NaN; parsing uses the current culture.
        /// </summary>
        private static double convertFromString(string ratio)
        {
            if (string.IsNullOrWhiteSpace(ratio))
            {
                return Double.NaN;
            }

            if (Double.TryParse(ratio, out double result))
            {
                return result;
            }

            return Double.NaN;
        }
    }
}
