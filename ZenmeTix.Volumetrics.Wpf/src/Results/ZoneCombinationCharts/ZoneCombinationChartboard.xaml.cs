using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    /// <summary>
    /// Interaction logic for ZoneCombinationChartboard.xaml
    /// </summary>
    public class ZoneCombinationChartboardViewBase : ReactiveUserControl<ZoneCombinationChartboardViewModel> { }
}
