/*
 * Declares a chart view model exposing trial data, a portfolio, a data selector and an Invalidate
 * command; the generic form adds a typed ChartVm property.
 */
using System.Reactive;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    public interface IDynamicChartViewModel
    {
        IReadOnlyTrialDataStorage TrialDataStore { get; }
        IPortfolio Portfolio { get; }
        IMonteCarloDataSelectorViewModel SelectorVm { get; }
        ReactiveCommand<Unit, Unit> Invalidate { get; }
    }

    public interface IDynamicChartViewModel<TChartSeries, TChartViewModel> : IDynamicChartViewModel
    {
        TChartViewModel ChartVm { get; }
    }
}
