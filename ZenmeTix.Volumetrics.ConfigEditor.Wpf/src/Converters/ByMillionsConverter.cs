/*
 * Scales numbers for display in millions: Convert divides by 1,000,000 and ConvertBack multiplies,
 * so 2,500,000 shows as 2.5. MillionsUnitsConverter gives the matching unit, MCF to BCF and BBL to
 * MMBO, and null for any other unit.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Converters
{
    public class ByMillionsConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is read as 0, and text that Double.Parse rejects throws FormatException.
            var valueAsDouble = Double.Parse((value ?? 0).ToString());

            return (valueAsDouble) / 1000000;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var valueAsDouble = Double.Parse((value ?? 0).ToString());

            return (valueAsDouble) * 1000000;
        }
    }



    public static class MillionsUnitsConverter
    {
        public static String ConvertToMillionsUnit(String unit)
        {
            if (unit == "MCF")
                return "BCF";

            if (unit == "BBL")
                return "MMBO";

            return null;
                    
        }
    }

}
