/*
 * Chooses whether zone combination tables show cumulative or every-combination results.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationFilteredTable
{
    public enum CumulativeOrEveryCombination
    {
        Cumulative,
        Every
    }
}
