/*
 * Shows a reverse cumulative probability chart with a loading overlay and a legend that can be
 * toggled. Editing happens in a modal dialog. The Edit command opens an edit view built from
 * ViewModel.Copy(). A non-null result becomes the new ViewModel, and the activation bindings then
 * carry it to DataContext, the chart, the overlay and the legend.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    /// <summary>
    /// Interaction logic for DynamicReverseCumulativeProbabilityDisplayView.xaml
    /// </summary>
    public partial class DynamicReverseCumulativeProbabilityDisplayView : DynamicReverseCumulativeProbabilityDisplayViewBase
    {
        public DynamicReverseCumulativeProbabilityDisplayView()
        {
            InitializeComponent();

            // Bind view to view model
            this.WhenActivated(disposables =>
            {
                #region ViewModel

                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                #endregion

                #region Chart

                // Gives the chart a fixed 500 by 500 size, applied again on every activation.
                TheChart.Height = 500;
                TheChart.Width = 500;

                this.OneWayBind(ViewModel, vm => vm.ChartVm, view => view.TheChart.ViewModel)
                    .DisposeWith(disposables);

                #endregion

                #region Commands

                this.BindCommand(ViewModel, vm => vm.Edit, view => view.EditButton);

                #endregion

                #region Events

                // WhenAnyObservable follows Edit on whichever ViewModel is current, so editing
                // keeps working after a dialog result replaces the view model. SelectMany opens
                // one dialog per execution. A null result is dropped and the old view model stays.
                // ObserveOn moves the assignment to the UI thread because it updates bound
                // controls.
                this.WhenAnyObservable(view => view.ViewModel.Edit)
                    .SelectMany(_ => GetUpdatedViewModel())
                    .WhereNotNull()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .BindTo(this, x => x.ViewModel)
                    .DisposeWith(disposables);

                #endregion

                #region Loading Overlay

                // The overlay stays visible until the chart has at least one series: a count of 0
                // gives Visible, a count of 3 gives Collapsed.
                this.OneWayBind(ViewModel, vm => vm.ChartVm.ZenmeTixSeries.Count, view => view.LoadingOverlay.Visibility,
                    x => x < 1 ? Visibility.Visible : Visibility.Collapsed);

                #endregion

                #region Legend

                this.OneWayBind(ViewModel,
                    vm => vm.LegendItems,
                    view => view.Legend.ItemsSource)
                    .DisposeWith(disposables);

                // A null IsChecked (the indeterminate state) is filtered out, so the legend keeps
                // its last visibility.
                this.WhenAnyValue(view => view.IsLegendEnabledToggle.IsChecked)
                    .Where(maybeEnabled => maybeEnabled != null)
                    .Select(enabled => enabled.Value ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, view => view.LegendContainer.Visibility)
                    .DisposeWith(disposables);

                #endregion
            });
        }

        /// <summary>
        /// Opens a DynamicReverseCumulativeProbabilityEditView built from ViewModel.Copy() and
        /// names its Cancel and Commit as the dialog's closing commands. The result is typed as the
        /// same view model class.
        /// </summary>
        private async Task<DynamicReverseCumulativeProbabilityViewModel> GetUpdatedViewModel(Unit _ = default)
        {
            return await DialogHelpers.ShowViewInModal<DynamicReverseCumulativeProbabilityViewModel, DynamicReverseCumulativeProbabilityViewModel>(this,
                    new DynamicReverseCumulativeProbabilityEditView(ViewModel.Copy()),
                    DialogHelpers.DialogIdentifierSearchStrategy.LowestLevel,
                    x => x.Cancel,
                    x => x.Commit)
                .GetAwaiter();
        }
    }
}
