using System;
using System.Globalization;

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
                return fallback;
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
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return fallback;
            }
        }
    }
}
