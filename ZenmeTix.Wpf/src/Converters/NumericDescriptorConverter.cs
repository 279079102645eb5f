/*
 * Classifies a value's text into one NumericDescriptors member: ParseError, NaN, an infinity,
 * Positive, Negative or Zero. Parsing uses the binding culture and any number style.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace ZenmeTix.Wpf.Converters
{
    public class NumericDescriptorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dvalue;

            // Every "%" sign is removed before parsing, so "-5%" is treated as Negative. A null
            // value gives ParseError.
            if (value == null || !double.TryParse(value.ToString().Replace("%", ""), NumberStyles.Any, culture, out dvalue))
                return NumericDescriptors.ParseError;

            // NaN and the infinities are checked first, because NaN fails every comparison and
            // would otherwise be reported as Zero.
            if (double.IsNaN(dvalue)) return NumericDescriptors.NaN;
            if (double.IsPositiveInfinity(dvalue)) return NumericDescriptors.PositiveInfinity;
            if (double.IsNegativeInfinity(dvalue)) return NumericDescriptors.NegativeInfinity;
            if (dvalue > 0) return NumericDescriptors.Positive;
            if (dvalue < 0) return NumericDescriptors.Negative;
            return NumericDescriptors.Zero;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
