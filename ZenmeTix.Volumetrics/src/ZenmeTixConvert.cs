using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ZenmeTix
{
    /// <summary>
    /// Converts values (numbers, numeric text, JSON values) to numbers, giving the fallback where
    /// a value is missing or cannot be converted.
    /// </summary>
    public static class ZenmeTixConvert
    {
        public static int ToInt(this object value, int fallback = 0)
        {
            if (value == null)
            {
                return fallback;
            }

            try
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                // A version such as "v1.3.20220803" converts to the number it ends with (20220803),
                // which the config modernizers compare against their dates.
                var trailing = value is string text ? Regex.Match(text, @"\d+$") : Match.Empty;
                return trailing.Success && int.TryParse(trailing.Value, NumberStyles.None, CultureInfo.InvariantCulture, out var number) ? number : fallback;
            }
        }

        public static double ToDouble(this object value, double fallback = 0)
        {
            if (value == null)
            {
                return fallback;
            }

            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            // A workbook cell's value (ClosedXML's XLCellValue) converts to nothing; it writes its
            // number in the current culture.
            catch (InvalidCastException) when (double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out var number))
            {
                return number;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return fallback;
            }
        }
    }
}
