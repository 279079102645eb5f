/*
 * Converts between daily and monthly amounts using a fixed 30.416666 days per month; 10 per day
 * becomes about 304.17 per month, and back again by division.
 */
namespace ZenmeTix
{
    public static class Constants
    {
        public readonly static float AvgDaysPerMonth = 30.416666f;

        public static double ConvertDailyToMonthly(this double daily)
        {
            return daily * AvgDaysPerMonth;
        }

        public static double ConvertMonthlyToDaily(this double monthly)
        {
            return monthly / AvgDaysPerMonth;
        }
    }
}
