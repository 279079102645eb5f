using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData.Binding;
using ZenmeTix.Extensions;
using ReactiveUI;
using ZenmeTix.Wpf.Charting.DynamicCharting;

namespace ZenmeTix.Wpf.Charting
{
    public partial class DynamicValueColumnProbabilityLineDisplayView : DynamicValueColumnProbabilityLineDisplayViewBase
    {
        #region Construction

        /// <summary>
        /// Edit results and the empty-series state feed back into ViewModel and LoadingOverlay only
        /// while the view is activated.
        /// </summary>
        public DynamicValueColumnProbabilityLineDisplayView()
        {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable disposables) => {
                // DataContext follows ViewModel so that XAML bindings see the same instance,
                // including one replaced after an edit.
                this.WhenAnyValue((v) => v.ViewModel)        // View provides non-null `ViewModel` because decl in base class
                    .BindTo(this, (v) => v.DataContext)
                    .DisposeWith(disposables);

                // Default size can be overridden by data context
                TheChart.Height = 500;
                // Set on each activation, so a size changed earlier is reset to 500 by 500 when
                // the view is activated again.
                TheChart.Width = 500;

                // Feed in chart titles from view in nested child control
                this.OneWayBind(ViewModel, (vm) => vm.PercentAxisTitle, (view) => view.TheChart.PercentAxisTitle)
                    .DisposeWith(disposables);

                // These bindings are torn down on deactivation along with the others through the
                // shared disposables.
                this.OneWayBind(ViewModel, (vm) => vm.CategoryAxisTitle, (view) => view.TheChart.CategoryAxisTitle)
                    .DisposeWith(disposables);

                // Give child chart access to chart model
                this.OneWayBind(ViewModel, (vm) => vm.ChartVm, (view) => view.TheChart.ViewModel)
                    .DisposeWith(disposables);

                // Edit button resolves VM to new values then exposes it
                this.BindCommand(ViewModel, (vm) => vm.Edit, (view) => view.EditButton)
                    .DisposeWith(disposables);

                // WhenAnyObservable resubscribes when ViewModel changes, so the Edit command of
                // each newly bound view model keeps opening the editor.
                this.WhenAnyObservable((view) => view.ViewModel.Edit)       // 1. When Edit is invoked
                    .SelectMany(async (_) =>                                // 2. Show modal edit view and await its result
                    {
                        // The editor receives a copy, so cancelling leaves the bound ViewModel
                        // untouched; only a committed copy replaces it below.
                        var vm = await DialogHelpers.ShowViewInModal(
                            this,
                            new DynamicValueColumnProbabilityLineEditView(
                                ViewModel.Copy()
                            ),
                            DialogHelpers.DialogIdentifierSearchStrategy
                                .LowestLevel,
                            x => x.Cancel,
                            x => x.Commit
                        );
                        return vm;
                    })
                    .WhereNotNull()                                         // 3. Any abnormal termination relays as null
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .BindTo(this, (x) => x.ViewModel)
                    .DisposeWith(disposables);                              // 4. Back on main thread, rebind result to ViewModel

                // Show loading overlay while the chart has no series
                this.WhenAnyValue((x) => x.ViewModel.ChartVm.ZenmeTixSeries)
                    .Select(x => x.WhenCollectionChanged())
                    .Switch()
                    .Select((_) =>
                    {
                        // Recomputed on every collection change and on every series replacement;
                        // an empty collection shows the overlay, any series hides it.
                        return ViewModel.ChartVm.ZenmeTixSeries.Count < 1 ? Visibility.Visible : Visibility.Collapsed;
                    })
                    .BindTo(this, (view) => view.LoadingOverlay.Visibility)
                    .DisposeWith(disposables);

                // Bind legend
                this.OneWayBind(ViewModel, (vm) => vm.LegendItems, (view) => view.Legend.ItemsSource)
                    .DisposeWith(disposables);

                // Toggle legend visibility with button
                this.WhenAnyValue((view) => view.IsLegendEnabledToggle.IsChecked)
                    .Where((maybeEnabled) => maybeEnabled != null)
                    .Select((enabled) => enabled.Value ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, (view) => view.LegendContainer.Visibility)
                    .DisposeWith(disposables);
            });
        }

       #endregion
    }
}
