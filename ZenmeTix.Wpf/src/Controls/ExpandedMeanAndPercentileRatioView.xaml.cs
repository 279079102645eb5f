using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Base class for the mean and percentile ratio input view.
    /// </summary>
    public class ExpandedMeanAndPercentileRatioViewBase: ReactiveUserControl<WithMeanAndPercentileRatioViewModel>
    {}

}
