/*
 * Non-generic base view tying a ReactiveUI user control to ResourceStatisticsViewModel.
 */
using ReactiveUI;


namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    public class ResourceStatisticsViewBase : ReactiveUserControl<ResourceStatisticsViewModel>
    {
        public ResourceStatisticsViewBase() : base() { }
    }
}
