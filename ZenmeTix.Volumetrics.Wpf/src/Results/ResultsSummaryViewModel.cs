using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    /// <summary>
    /// View model of the results summary view (<see cref="ResultsSummaryViewBase"/>).
    /// </summary>
    public class ResultsSummaryViewModel : ReactiveObject
    {
    }
}
