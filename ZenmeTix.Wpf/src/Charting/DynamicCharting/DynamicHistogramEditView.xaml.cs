/*
 * Hosts the editor for a histogram view model, with a chart, a selector and Cancel/Commit buttons.
 * The constructor stores the view model it is given. Each activation then binds DataContext, the
 * chart and selector child view models, the chart's axis title and both commands. Every binding is
 * disposed when the view deactivates.
 */
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    /// <summary>
    /// Interaction logic for DynamicHistogramEditView.xaml
    /// </summary>
    public partial class DynamicHistogramEditView : DynamicHistogramEditViewBase
    {
        /// <summary>
        /// Chains with a null view model, so nothing is bound until ViewModel is assigned later;
        /// the WhenAnyValue-based bindings then pick it up.
        /// </summary>
        public DynamicHistogramEditView() : this(null) { }

        public DynamicHistogramEditView(DynamicHistogramViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;

            this.WhenActivated(disposables =>
            {
                #region ViewModel

                // Mirrors ViewModel into DataContext so plain XAML bindings see the same object as
                // the ReactiveUI bindings.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                #endregion

                #region Histogram

                // Takes the chart view model's Title and shows it as the chart's X-axis title.
                this.OneWayBind(ViewModel, vm => vm.ChartVm.Title, view => view.TheChart.ViewModel.XAxisTitle)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ChartVm, view => view.TheChart.ViewModel)
                    .DisposeWith(disposables);

                #endregion

                #region Selector VM

                this.OneWayBind(ViewModel, vm => vm.SelectorVm, view => view.TheSelector.ViewModel)
                    .DisposeWith(disposables);

                #endregion

                #region Commands

                this.BindCommand(ViewModel, vm => vm.Cancel, view => view.CancelButton)
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.Commit, view => view.CommitButton)
                    .DisposeWith(disposables);

                #endregion

            });
        }
    }
}
