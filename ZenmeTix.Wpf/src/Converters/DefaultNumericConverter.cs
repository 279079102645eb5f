/*
 * Formats doubles and floats for display, turning NaN into an empty string and falling back to
 * UiConstants.DoublesFormatString when no format is given; the float overload uses that same
 * double format string.
 */
using System;

namespace ZenmeTix.Wpf.Converters
{
    public static class DefaultNumericConverter
    {
        public static string FromDoubleToString(double value, string doublesFormatString = null)
        {
            if (!double.IsNaN(value))
                return value.ToString(doublesFormatString ?? UiConstants.DoublesFormatString);
            return String.Empty;
        }
        public static string FromFloatToString(float value, string floatFormatString = null)
        {
            if (!float.IsNaN(value))
                return value.ToString(floatFormatString ?? UiConstants.DoublesFormatString);
            return string.Empty;
        }
    }
}
