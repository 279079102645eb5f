/*
 * Code-behind for the probit edit view: it stores the view model, then on each activation mirrors
 * it into DataContext and binds the chart, axis title, selector, legend and cancel/commit buttons
 * to view-model members. Every binding is added to the activation's disposables, so all of them
 * are released on deactivation and rebuilt on the next activation.
 */
using ReactiveUI;
using System.Reactive.Disposables;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    /// <summary>
    ///   Interaction logic for DynamicProbitEditView.xaml
    /// </summary>
    public partial class DynamicProbitEditView : DynamicProbitEditViewBase
    {
        /// <summary>
        /// Chains to the main constructor with a null view model; the bindings follow ViewModel, so
        /// they take effect once it is set.
        /// </summary>
        public DynamicProbitEditView() : this(viewModel: null) { }

        public DynamicProbitEditView(DynamicProbitViewModel viewModel)
        {
            InitializeComponent();
            this.ViewModel = viewModel;

            this.WhenActivated(disposables =>
            {
                // Keeps DataContext equal to ViewModel so plain XAML bindings resolve against the
                // same object.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // The chart view model's title is shown as the chart's X axis title.
                this.OneWayBind(ViewModel, vm => vm.ChartVm.Title,
                                view => view.TheChart.XAxisTitle)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ChartVm,
                                view => view.TheChart.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.SelectorVm,
                                view => view.TheSelector.ViewModel)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.Cancel, view => view.CancelButton)
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.Commit, view => view.CommitButton)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.LegendItems,
                                view => view.Legend.ItemsSource)
                    .DisposeWith(disposables);
            });
        }
    }
}
