/*
 * Reports whether a value's text, with trailing % signs removed, parses as a negative number in
 * the binding culture: "-3%" gives true.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ZenmeTix.Wpf.Converters
{
    public class IsNegativeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dvalue;

            // Null or unparsable values give null rather than false, so no number can be told
            // apart from a non-negative one.
            if (value == null || !double.TryParse(value.ToString().TrimEnd('%'), NumberStyles.Any, culture, out dvalue))
                return null;

            return dvalue < 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
