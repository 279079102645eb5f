/*
 * Multi-binding converter that builds a prospect tab title from the first bound value. At least
 * two values are required, but only the first is read, so the others just re-trigger conversion
 * when they change. Conversion back throws.
 */
using System;
using System.Globalization;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Converters
{
    public class ProspectToFileTabConverter : MultiValueConverterBase
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if(values.Length < 2)
                throw new InvalidOperationException("You need to specify a prospect and any other triggering property.");

            if(!(values[0] is IProspect prospect))
                return string.Empty;

            // An unset date equal to DateTime.MinValue fails this test, leaving only the name, and
            // a null name is shown as empty.
            if(prospect.Config.LastSimulationDate > DateTime.MinValue)
                return $"{prospect.Data.Metadata.Name} - Last Run: {prospect.Config.LastSimulationDate}";

            return prospect.Data.Metadata.Name ?? "";
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
