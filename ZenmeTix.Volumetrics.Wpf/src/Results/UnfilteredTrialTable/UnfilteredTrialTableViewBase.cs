/*
 * Closes ReactiveUserControl over UnfilteredTrialTableViewModel, giving UnfilteredTrialTableView a
 * non-generic base class.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable
{
    public class UnfilteredTrialTableViewBase: ReactiveUserControl<UnfilteredTrialTableViewModel>
    {
        public UnfilteredTrialTableViewBase()
        {

        }
    }
}
