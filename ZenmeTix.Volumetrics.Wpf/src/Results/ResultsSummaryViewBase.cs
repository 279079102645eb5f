/*
 * Gives the results summary view a non-generic base class typed to ResultsSummaryViewModel.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public class ResultsSummaryViewBase : ReactiveUserControl<ResultsSummaryViewModel>
    {

    }
}
