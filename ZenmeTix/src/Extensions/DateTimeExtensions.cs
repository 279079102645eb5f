/*
 * Measures elapsed time since the given DateTime as DateTime.UtcNow minus it; a future value gives
 * a negative span.
 */
using System;


namespace ZenmeTix.Extensions
{
    public static class DateTimeExtensions
    {
        public static TimeSpan UtcNowOffset(this DateTime dateTime)
        {
            return DateTime.UtcNow - dateTime;
        }
    }
}
