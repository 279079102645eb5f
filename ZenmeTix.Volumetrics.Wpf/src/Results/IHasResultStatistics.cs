/*
 * Contract for view models exposing four statistics view models: resources less dry holes,
 * commercial resources, rock volume and yield, all settable.
 */
using ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public interface IHasResultStatistics
    {
        ResourceStatisticsViewModel ResourcesLessDryHolesViewModel { get; set; }
        ResourceStatisticsViewModel CommercialResourcesViewModel { get; set; }
        RockVolumeStatisticsViewModel RockVolumeViewModel { get; set; }
        YieldStatisticsViewModel YieldViewModel { get; set; }

    }
}
