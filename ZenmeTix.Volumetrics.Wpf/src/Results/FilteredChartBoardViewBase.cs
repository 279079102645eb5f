/*
 * Gives the filtered chart board view a non-generic base class typed to
 * FilteredChartBoardViewModel.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public class FilteredChartBoardViewBase : ReactiveUserControl<FilteredChartBoardViewModel>
    {
        public FilteredChartBoardViewBase (): base ()
        {
        }
    }
}
