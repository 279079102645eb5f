/*
 * Hosts the editor for a scatter chart with separate X and Y selectors. A view model may be passed
 * in, or left null and assigned later. On each activation the DataContext, the chart, both
 * selectors, the legend and the Cancel and Commit commands are bound to it, and all of these
 * bindings are released together on deactivation.
 */
namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    using System.Windows;
    using ReactiveUI;
    using System.Reactive.Disposables;
    using ZenmeTix.Wpf.Controls;

    public class DynamicScatterEditViewBase : ReactiveUserControl<DynamicScatterViewModel> { }

    public partial class DynamicScatterEditView : DynamicScatterEditViewBase
    {
        /// <summary>
        /// The parameterless form chains to the main constructor with null, so the view starts
        /// without a view model.
        /// </summary>
        public DynamicScatterEditView() : this(null) { }

        public DynamicScatterEditView(DynamicScatterViewModel viewModel)
        {
            this.InitializeComponent();
            (this as IViewFor<DynamicScatterViewModel>).ViewModel = viewModel;

            this.WhenActivated(disposables =>
            {
                // This follows changes to ViewModel, so a view model assigned after construction
                // still updates DataContext while the view is active.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                this.OneWayBind(
                    viewModel: this.ViewModel,
                    vmProperty: vm => vm.ChartVm,
                    viewProperty: view => view.TheChart.ViewModel)
                    .DisposeWith(disposables);

                // The X selector takes SelectorVm, while the Y selector below takes YSelectorVm.
                this.OneWayBind(
                    viewModel: this.ViewModel,
                    vmProperty: vm => vm.SelectorVm,
                    viewProperty: view => view.XSelector.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(
                    viewModel: this.ViewModel,
                    vmProperty: vm => vm.YSelectorVm,
                    viewProperty: view => view.YSelector.ViewModel)
                    .DisposeWith(disposables);

                // BindCommand links the button to the command, so whether the command can execute
                // governs the button.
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
