/*
 * Binds the generic ReactiveUserControl base to ResultsViewModel for deriving views.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public class ChartBoardViewBase : ReactiveUI.ReactiveUserControl<ResultsViewModel> { }
}
