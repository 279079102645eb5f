/*
 * Shows a probit chart and wires it to its view model through ReactiveUI bindings that exist only
 * while the view is active. The chart gets a fixed size, its X axis title comes from the chart
 * view model's title, and a loading overlay covers it until any series arrive. The edit button
 * opens a modal editor on a copy of the view model, and a returned result replaces the current
 * view model. A toggle shows or hides the legend.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using ZenmeTix.Extensions;
using OxyPlot;
using OxyPlot.Wpf;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using LegendPosition = OxyPlot.LegendPosition;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    public partial class DynamicProbitDisplayView
    {
        public DynamicProbitDisplayView()
        {
            InitializeComponent();

            // Everything registered here is disposed on deactivation, so the subscriptions do not
            // outlive the visible view.
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.TheChart.Height = 500;
                this.TheChart.Width = 500;

                this.OneWayBind(this.ViewModel, vm => vm.ChartVm.Title, view => view.TheChart.XAxisTitle).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.ChartVm, view => view.TheChart.ViewModel).DisposeWith(disposables);

                // Switch drops the subscription to the previous series collection whenever
                // OxySeries is replaced, so only the current collection is observed; the handler
                // does nothing with the changes.
                this.WhenAnyValue(x => x.ViewModel.ChartVm.OxySeries)
                    .WhereNotNull()
                    .Select(x => x.WhenCollectionChanged())
                    .Switch()
                    .Subscribe(seriesCollection => { })
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.Edit, view => view.EditButton).DisposeWith(disposables);
                this.WhenAnyObservable(view => view.ViewModel.Edit).SelectMany(async _ =>
                {
                    // The editor works on a copy, so edits made in the modal never touch the
                    // displayed view model unless a result is returned.
                    var editViewModel = this.ViewModel.Copy();
                    var newViewModel = await DialogHelpers.ShowViewInModal(this,
                        new DynamicProbitEditView(editViewModel),
                        DialogHelpers.DialogIdentifierSearchStrategy.LowestLevel,
                        x => x.Cancel,
                        x => x.Commit);

                    // WhereNotNull drops a null result, so only a non-null view model is assigned
                    // back to ViewModel, on the main thread scheduler.
                    return newViewModel;

                }).WhereNotNull().ObserveOn(RxApp.MainThreadScheduler).BindTo(this, x => x.ViewModel).DisposeWith(disposables);

                // The overlay stays visible while the series count is below one: a count of 0
                // gives Visible, and 3 gives Collapsed.
                this.OneWayBind(ViewModel, vm => vm.ChartVm.ZenmeTixSeries.Count, view => view.LoadingOverlay.Visibility, x => x < 1 ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.LegendItems, view => view.Legend.ItemsSource).DisposeWith(disposables);

                // IsChecked is a nullable bool, so the indeterminate null state is skipped and the
                // legend keeps its last visibility.
                this.WhenAnyValue(view => view.IsLegendEnabledToggle.IsChecked)
                    .Where(maybeEnabled => maybeEnabled.HasValue)
                    .Select(enabled => enabled.Value ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, view => view.LegendContainer.Visibility)
                    .DisposeWith(disposables);
            });
        }
    }
}
