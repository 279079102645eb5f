/*
 * Converts between currency shown in scaled units and stored full values. It uses a
 * CurrencyFormatter passed as the conversion hint, or a default one with divisor 1000 and format
 * "C0". Text entered as 12 is stored as 12000, and 12000 is shown as 12 in the culture's currency
 * format, rounded to whole units. NaN is shown as an empty string.
 */
using System;
using System.Globalization;

namespace ZenmeTix.Wpf.Converters
{
    public class CurrencyFormatter
    {
        public double Divisor { get; set; } = 1000;
        public string StringFormat { get; set; } = "C0";
    }

    public class CurrencyConverter : ConverterBase
    {
        public static CurrencyConverter Instance { get => _instance.Value; }
        static readonly Lazy<CurrencyConverter> _instance = new Lazy<CurrencyConverter>();

        /// <summary>
        /// Returning -1 ranks this converter below any converter that reports a non-negative
        /// affinity.
        /// </summary>
        public override int GetAffinityForObjects(Type value, Type targetType)
        {
            return -1;
        }

        public override bool TryConvert(object value, Type targetType, object conversionHint, out object result)
        {
            double dDbl;
            // Parsed with the current culture and any number style, so group separators and
            // currency symbols are allowed in the input.
            if (value != null && targetType == typeof(double) &&
                double.TryParse(value.ToString(),
                    NumberStyles.Any,
                    CultureInfo.CurrentCulture,
                    out dDbl))
            {
                var converter = (conversionHint as CurrencyFormatter) ?? new CurrencyFormatter();
                result = dDbl * converter.Divisor;
                return true;
            }
            float dFloat;
            if (value != null && targetType == typeof(float) &&
                float.TryParse(value.ToString(),
                    NumberStyles.Any,
                    CultureInfo.CurrentCulture,
                    out dFloat))
            {
                var converter = (conversionHint as CurrencyFormatter) ?? new CurrencyFormatter();
                result = dFloat * System.Convert.ToSingle(converter.Divisor);
                return true;
            }

            if (value != null && targetType == typeof(string))
            {
                // Throws for a value whose text isn't a number under the current culture.
                var currencyVal = double.Parse((value ?? 0).ToString());
                var formatter = (conversionHint as CurrencyFormatter) ?? new CurrencyFormatter();
                currencyVal = currencyVal / formatter.Divisor;
                result = double.IsNaN(currencyVal) ? string.Empty : currencyVal.ToString(formatter.StringFormat);
                return true;
            }

            result = null;
            return false;
        }
    }
}
