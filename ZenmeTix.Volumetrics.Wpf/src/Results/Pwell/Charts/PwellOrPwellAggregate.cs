/*
 * Chooses whether a chart shows Pwell or aggregate data.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Charts
{
    public enum PwellOrPwellAggregate
    {
        Pwell,
        Aggregate
    }
}
