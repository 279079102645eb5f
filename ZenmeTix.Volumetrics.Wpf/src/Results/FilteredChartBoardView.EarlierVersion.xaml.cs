/*
 * Shows a results board whose filter panel and two charts, while the view is active, take the
 * results view model's filter and graph view models as their data context.
 */
using ZenmeTix.Volumetrics.Serialization.V11.InputsOutputs.Results;
using ZenmeTix.Volumetrics.Wpf.ViewModels.Results;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results;

public partial class FilteredChartBoardView : FilteredChartBoardViewBase
{
    public FilteredChartBoardView(ResultsViewModel resultsViewModel)
    {
        InitializeComponent();

        // These bindings are disposed when the view deactivates and rebuilt on each activation.
        this.WhenActivated(disposables =>
        {
            // Each binding pushes the current value at once and every later replacement.
            resultsViewModel.WhenAnyValue(vm => vm.FilterViewModel)
                .BindTo(this, v => v.ResultsFilter.DataContext)
                .DisposeWith(disposables);

            resultsViewModel.WhenAnyValue(vm => vm.Graph1ViewModel)
                .BindTo(this, v => v.Probit0.DataContext)
                .DisposeWith(disposables);

            resultsViewModel.WhenAnyValue(vm => vm.Graph2ViewModel)
                .BindTo(this, v => v.Scatter0.DataContext)
                .DisposeWith(disposables);
        });
    }
}
