/*
 * Hosts the editor for a value column chart with a probability line. Unlike the bound properties,
 * the two axis titles are copied from the view model once, in the constructor. The chart,
 * selector, legend and Cancel and Commit commands are wired on each activation and disposed on
 * deactivation.
 */
namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    using System.Windows;
    using ReactiveUI;
    using System.Reactive.Disposables;
    using ZenmeTix.Wpf.Controls;
    
    public partial class DynamicValueColumnProbabilityLineEditView : DynamicValueColumnProbabilityLineEditViewBase
    {
        /// <summary>
        /// viewModel must not be null, because its axis titles are read directly during
        /// construction.
        /// </summary>
        public DynamicValueColumnProbabilityLineEditView(DynamicValueColumnProbabilityLineViewModel viewModel)
        {
            this.InitializeComponent();
            (this as IViewFor<DynamicValueColumnProbabilityLineViewModel>).ViewModel = viewModel;

            // These are plain assignments rather than bindings, so later changes to the titles, or
            // a replaced ViewModel, do not reach the chart.
            this.TheChart.CategoryAxisTitle = viewModel.CategoryAxisTitle;
            this.TheChart.PercentAxisTitle = viewModel.PercentAxisTitle;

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

                // The legend shows the LegendItems collection, and replacing that collection on
                // the view model replaces the legend's source.
                this.OneWayBind(
                    viewModel: this.ViewModel,
                    vmProperty: vm => vm.LegendItems,
                    viewProperty: view => view.Legend.ItemsSource)
                    .DisposeWith(disposables);

            });
        }

    }
}
