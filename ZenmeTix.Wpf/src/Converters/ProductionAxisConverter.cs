/*
 * Formats an axis value in thousands, with group separators and no decimals: 2,500,000 shows as
 * "2,500", and 1234.5 rounds to "1". Null shows as "0".
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace ZenmeTix.Wpf.Converters
{
    public class ProductionAxisConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parses the value's text with the current culture and throws for non-numeric text.
            var axisVal = double.Parse((value ?? 0).ToString());
            axisVal = axisVal / 1000;

            return axisVal.ToString("N0");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
