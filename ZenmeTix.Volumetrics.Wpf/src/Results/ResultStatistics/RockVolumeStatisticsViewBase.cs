/*
 * Closes the generic ReactiveUserControl over RockVolumeStatisticsViewModel as a non-generic class
 * with an empty constructor.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    public class RockVolumeStatisticsViewBase : ReactiveUserControl<RockVolumeStatisticsViewModel>
    {
        public RockVolumeStatisticsViewBase()
        {
        }
    }
}
