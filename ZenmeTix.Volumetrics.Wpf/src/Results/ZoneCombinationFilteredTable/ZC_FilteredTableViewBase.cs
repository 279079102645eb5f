/*
 * Gives the filtered table view a non-generic base typed to ZC_FilteredTableViewModel.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationFilteredTable
{
    public class ZC_FilteredTableViewBase : ReactiveUserControl<ZC_FilteredTableViewModel>
    {
    }
}
