/*
 * Shared number formats and timing values for input. With these patterns, 1234.567 formats as
 * "1,234.57" under the grouped format, and 0.5 formats as "0.5" under the ratio format and as
 * "0.50" under the correlation format, which keeps two to five decimals.
 */
using System;

namespace ZenmeTix.Wpf
{
    public static class UiConstants
    {
        public const string BigDecimalNumericFormat = "##,0.##";
        public const string PercentileRatioFormat = "0.##";
        public const string CorrelationFormat = "0.00###";

        public static TimeSpan InputDelay
        {
            get { return TimeSpan.FromMilliseconds(200); }
        }

        public static TimeSpan Debouce
        {
            get { return TimeSpan.FromMilliseconds(25); }
        }

        public static TimeSpan InputCommitDelay
        {
            get { return TimeSpan.FromMilliseconds(500); }
        }

        public static string DoublesFormatString = "##,0.####";
    }
}
