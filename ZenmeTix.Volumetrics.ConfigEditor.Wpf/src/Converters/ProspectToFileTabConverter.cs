/*
 * Builds a tab caption for a prospect in a multi-binding. values[0] must be the prospect; the
 * other bound values only make the binding evaluate again. The caption is the prospect's name,
 * followed by " - Last Run: " and the date when a simulation date is set.
 */
using System;
using System.Globalization;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Converters;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Converters
{
    public class ProspectToFileTabConverter : MultiValueConverterBase
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
            {
                // Fewer than two bound values throws, because at least one triggering value must
                // follow the prospect.
                throw new InvalidOperationException("You need to specify a prospect and any other triggering property.");
            }

            var prospect = values[0] as IProspect;

            // A first value that is not an IProspect gives an empty caption.
            if (prospect is null)
            {
                return string.Empty;
            }

            // DateTime.MinValue means no run has been recorded. Interpolation formats the date
            // with the current culture.
            if(prospect.Config.LastSimulationDate > DateTime.MinValue )
            { 
                return ($"{prospect.Data.Metadata.Name} - Last Run: {prospect.Config.LastSimulationDate}");
            }

            // With no run date, a null name becomes an empty string.
            return prospect.Data.Metadata.Name ?? "";

        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
