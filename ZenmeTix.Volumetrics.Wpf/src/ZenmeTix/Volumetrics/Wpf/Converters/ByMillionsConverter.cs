using System;
using System.Globalization;
using System.Windows.Data;

namespace ZenmeTix.Volumetrics.Wpf.Converters
{
    /// <summary>
    /// Converts from the Model value by dividing by 1 million
    /// and back again to the Model's value by multiplying by 1 million.
    /// </summary>
    public class ByMillionsConverter : IValueConverter
    {
        /// <summary>
        /// Model value to millions: 2500000 becomes 2.5. Null is treated as 0.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var modelValue = Double.Parse((value ?? 0).ToString());

            return modelValue / 1000000;
        }


        /// <summary>
        /// Display value back to the model: 2.5 becomes 2500000.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var modelValue = Double.Parse((value ?? 0).ToString());

            return modelValue * 1000000;
        }


    }

    /// <summary>
    /// Converts a specific measurement unit into its representation in millions.
    /// </summary>
    public static class MillionsUnitsConverter
    {
        /// <summary>
        /// MCF maps to BCF and BBL to MMBO. Any other unit gives null.
        /// </summary>
        public static string ConvertToMillionsUnit(string unit)
        {
            if (unit == "MCF")
            {
                return "BCF";
            }
            if (unit == "BBL")
            {
                return "MMBO";
            }
            return null;
        }

    }

}
