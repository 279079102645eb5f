/*
 * Translates stored distribution shape names into display labels and back again, using exact,
 * case-sensitive matches on the value's text. Convert maps stored names to labels and ConvertBack
 * maps labels to stored names. In both directions, text with no match passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Converters
{
    public class DistributionShapeConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be non-null, since every check calls ToString on it.
            if (value.ToString() == "lognormal (P90 & P10)")
                return "Lognormal (P90 & P10)";

            // The stored name writes the ratio as P10/P90, while the label shows P10:P90;
            // ConvertBack puts the slash back.
            if (value.ToString() == "lognormal (Mean & P10/P90 Ratio)")
                return "Lognormal (Mean & P10:P90 Ratio)";

            if (value.ToString() == "normal (P90 & P10)")
                return "Normal (P90 & P10)";

            if (value.ToString() == "beta (P90 & P10)")
                return "Beta (P90 & P10)";

            if (value.ToString() == "beta-pert (min, mode, max)")
                return "Beta Pert (Min, Mode, Max)";

            if (value.ToString() == "uniform")
                return "Uniform";

            if (value.ToString() == "uniform (P90 & P10)")
                return "Uniform (P90 & P10)";

            // Two stored names, "beta-pert (percentiles)" and "BetaPERT (P99, Mode, P01)", share
            // this label. ConvertBack maps the label only to the first, so a value stored in the
            // second form comes back as "beta-pert (percentiles)".
            if (value.ToString() == "beta-pert (percentiles)")
                return "Beta Pert (P99, Mode, P01)";

            if (value.ToString() == "BetaPERT (P99, Mode, P01)")
                return "Beta Pert (P99, Mode, P01)";

            // "empirical" is shown as "Custom Distribution" rather than under a shape name.
            if (value.ToString() == "empirical")
                return "Custom Distribution";

            if (value.ToString() == "lognormal with p01, p10:p90")
                return "Lognormal (P01 & P10:P90 Ratio)";

            // An unknown stored name is shown as it stands.
            return value.ToString();
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.ToString() == "Lognormal (P90 & P10)")
                return "lognormal (P90 & P10)";

            if (value.ToString() == "Lognormal (Mean & P10:P90 Ratio)")
                return "lognormal (Mean & P10/P90 Ratio)";

            if (value.ToString() == "Normal (P90 & P10)")
                return "normal (P90 & P10)";

            if (value.ToString() == "Beta (P90 & P10)")
                return "beta (P90 & P10)";

            if (value.ToString() == "Beta Pert (Min, Mode, Max)")
                return "beta-pert (min, mode, max)";

            if (value.ToString() == "Uniform")
                return "uniform";

            if (value.ToString() == "Uniform (P90 & P10)")
                return "uniform (P90 & P10)";

            if (value.ToString() == "Beta Pert (P99, Mode, P01)")
                return "beta-pert (percentiles)";

            if (value.ToString() == "Lognormal (P01 & P10:P90 Ratio)")
                return "lognormal with p01, p10:p90";

            if (value.ToString() == "Custom Distribution")
                return "empirical";

            // A label with no match is stored exactly as typed.
            return value.ToString();
        }
    }
}
