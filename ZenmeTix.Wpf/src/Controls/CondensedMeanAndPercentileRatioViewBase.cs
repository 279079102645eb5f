/*
 * Gives the XAML a non-generic base type for a ReactiveUserControl bound to
 * WithMeanAndPercentileRatioViewModel.
 */
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    public class CondensedMeanAndPercentileRatioViewBase : ReactiveUserControl<WithMeanAndPercentileRatioViewModel>
    {
        public CondensedMeanAndPercentileRatioViewBase()
        {

        }
    }
}
