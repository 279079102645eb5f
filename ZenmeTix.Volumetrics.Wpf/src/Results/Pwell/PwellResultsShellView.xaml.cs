/*
 * Code-behind for the Pwell results shell, which wires a PwellResultsShellViewModel built from the
 * constructor's ResultsViewModel to the view's controls. The well, zone and dip-direction
 * selectors get their lists one way and their selections two way. Picking an item therefore
 * updates the view model, and selections the view model makes show in the selectors. The embedded
 * results host receives the shell's PwellResultsViewModel, the export button runs
 * ExportToExcelCommand, and the toggle drives HideEmptyStatLines.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell
{
    /// <summary>
    /// Interaction logic for PwellResultsShellView.xaml
    /// </summary>
    public partial class PwellResultsShellView : PwellResultsShellViewBase
    {
        public PwellResultsShellView(ResultsViewModel resultsViewModel)
        {
            InitializeComponent();

            // Every binding here is disposed on deactivation, and each new activation creates a
            // fresh view model.
            this.WhenActivated(disposables =>
            {
                // This is subscribed before ViewModel is assigned below, so the new view model
                // also becomes the DataContext for XAML bindings.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.ViewModel = new PwellResultsShellViewModel(resultsViewModel);

                this.OneWayBind(
                    this.ViewModel,
                    vm => vm.WellItems,
                    v => v.WellSelector.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(
                    this.ViewModel,
                    vm => vm.SelectedWell,
                    v => v.WellSelector.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(
                    this.ViewModel,
                    vm => vm.ZoneItems,
                    v => v.ZoneSelector.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(
                    this.ViewModel,
                    vm => vm.SelectedZone,
                    v => v.ZoneSelector.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(
                    this.ViewModel,
                    vm => vm.DipDirectionItems,
                    v => v.DipDirectionSelector.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(
                    this.ViewModel,
                    vm => vm.SelectedDirection,
                    v => v.DipDirectionSelector.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(
                    this.ViewModel,
                    vm => vm.PwellResultsViewModel,
                    v => v.ResultsVMVH.ViewModel)
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel,
                    vm => vm.ExportToExcelCommand,
                    v => v.ExportToExcel)
                    .DisposeWith(disposables);

                // This binding is two-way through the nested path, so the toggle follows whichever
                // PwellResultsViewModel the shell currently holds.
                this.Bind(this.ViewModel,
                    vm => vm.PwellResultsViewModel.HideEmptyStatLines,
                    v => v.HideEmptyResourcesToggle.IsChecked
                    ).DisposeWith(disposables);
            });
        }
    }
}
