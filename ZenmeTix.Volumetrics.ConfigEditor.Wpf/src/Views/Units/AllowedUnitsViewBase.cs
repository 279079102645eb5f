/*
 * Closes ReactiveUserControl over AllowedUnitsViewModel as a non-generic base type.
 */
namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Units
{
    public class AllowedUnitsViewBase : ReactiveUI.ReactiveUserControl<AllowedUnitsViewModel>
    {
    }
}
