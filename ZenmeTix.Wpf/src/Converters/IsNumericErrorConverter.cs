using System;
using System.Windows.Data;
using System.Globalization;

namespace ZenmeTix.Wpf.Converters
{
    /// <summary>
    /// When binding to a numeric property, set it to NaN to indicate an error condition
    /// </summary>
    public class IsNumericErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dvalue;

            // Parsing uses the binding culture with NumberStyles.Any, so the text "NaN" and a NaN
            // double both give true.
            bool success = double.TryParse(value?.ToString(), NumberStyles.Any, culture, out dvalue);

            // Text that is not numeric gives null rather than false, so bindings can tell "not a
            // number" apart from "a valid number".
            return success ? double.IsNaN(dvalue) : (bool?)null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
