/*
 * Hosts the editor for a reverse cumulative probability chart. The constructor stores the given
 * view model, and each activation wires it into the chart, the selector, the legend and the Cancel
 * and Commit buttons. Every binding made on activation goes into the disposables set, so
 * deactivation tears them all down and the next activation rebuilds them against the current
 * ViewModel.
 */
namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    using System.Windows;
    using ReactiveUI;
    using System.Reactive.Disposables;
    using ZenmeTix.Wpf.Controls;

    /// <summary>
    /// Non-generic subclass that fixes the view model type, giving the partial view below a plain
    /// base class.
    /// </summary>
    public class DynamicReverseCumulativeProabailityEditViewBase : ReactiveUserControl<DynamicReverseCumulativeProbabilityViewModel> { }

    public partial class DynamicReverseCumulativeProbabilityEditView : DynamicReverseCumulativeProabailityEditViewBase
    {
        public DynamicReverseCumulativeProbabilityEditView(DynamicReverseCumulativeProbabilityViewModel viewModel)
        {
            this.InitializeComponent();
            (this as IViewFor<DynamicReverseCumulativeProbabilityViewModel>).ViewModel = viewModel;

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                this.OneWayBind(
                    viewModel: this.ViewModel,
                    vmProperty: vm => vm.ChartVm,
                    viewProperty: view => view.TheChart.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(
                    viewModel: this.ViewModel,
                    vmProperty: vm => vm.SelectorVm,
                    viewProperty: view => view.TheSelector.ViewModel)
                    .DisposeWith(disposables);

                this.BindCommand(
                    viewModel: this.ViewModel,
                    propertyName: vm => vm.Cancel,
                    controlName: view => view.CancelButton)
                    .DisposeWith(disposables);

                this.BindCommand(
                    viewModel: this.ViewModel,
                    propertyName: vm => vm.Commit,
                    controlName: view => view.CommitButton)
                    .DisposeWith(disposables);

                this.OneWayBind(
                    viewModel: this.ViewModel,
                    vmProperty: vm => vm.LegendItems,
                    viewProperty: view => view.Legend.ItemsSource)
                    .DisposeWith(disposables);

            });
        }

    }
}
