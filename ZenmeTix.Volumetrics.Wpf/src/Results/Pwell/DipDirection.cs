/*
 * Two-valued dip direction for Pwell results views: up or down.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell
{
    public enum DipDirection
    {
        Up,
        Down
    }
}
