/*
 * Chart selector between geologic and commercial results, with a None option.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Charts
{
    public enum GeologicOrCommercial
    {
        Geologic,
        Commercial,
        None
    }
}
