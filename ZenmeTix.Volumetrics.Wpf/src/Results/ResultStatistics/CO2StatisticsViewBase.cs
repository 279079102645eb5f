/*
 * Declares a non-generic ReactiveUserControl base typed to CO2StatisticsViewModel.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{

    public class CO2StatisticsViewBase : ReactiveUserControl<CO2StatisticsViewModel>
    {
    }
    
}
