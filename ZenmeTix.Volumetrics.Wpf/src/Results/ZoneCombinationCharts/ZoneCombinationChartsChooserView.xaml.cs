/*
 * Hosts the zone-combination result chooser. On each activation it creates a fresh view model from
 * the supplied ResultsViewModel, binds the result and result-type selectors and the run counters,
 * and forwards the chartboard view model to its host control once it is non-null. A loaded flag on
 * ResultsViewModel decides whether the loading panel or the selectors are shown; when loading
 * finishes, a result is pre-selected. The first time the view model reports it can fill
 * combinations, the fill command runs once.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    /// <summary>
    /// Gives the generic ReactiveUserControl a non-generic base name that the XAML partial class
    /// can derive from.
    /// </summary>
    public class ZoneCombinationChartsChooserViewBase : ReactiveUserControl<ZoneCombinationChartsChooserViewModel> { }
    public partial class ZoneCombinationChartsChooserView : ZoneCombinationChartsChooserViewBase
    {
        /// <summary>
        /// The results view model is captured here and used to build the chooser's view model
        /// inside every activation.
        /// </summary>
        public ZoneCombinationChartsChooserView(ResultsViewModel resultsViewModel)
        {
            this.InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Each activation replaces any earlier view model, so selections are not kept
                // across deactivation. The DataContext binding above is already subscribed and
                // picks up the new instance.
                this.ViewModel = new ZoneCombinationChartsChooserViewModel(resultsViewModel);

                // We use the ViewModelViewHost for the chart selector, because then we can lazily load their view model based 
                // on which item is selected
                this.WhenAnyValue(x => x.ViewModel.ZoneCombinationChartboardViewModel)
                    .WhereNotNull()
                    .Subscribe(_ => ChartsVMVH.ViewModel = ViewModel.ZoneCombinationChartboardViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ResultSelectionItems,
                        v => v.ResultsSelector.ItemsSource)
                    .DisposeWith(disposables);
                // This is two-way, so picking a result in the selector writes SelectedResult back
                // to the view model.
                this.Bind(ViewModel, vm => vm.SelectedResult,
                        v => v.ResultsSelector.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ResultTypeItems,
                        v => v.ResultsTypeSelector.ItemsSource)
                    .DisposeWith(disposables);
                // This is two-way, so the chosen result type is written back to the view model.
                this.Bind(ViewModel, vm => vm.SelectedResultType,
                        v => v.ResultsTypeSelector.SelectedItem)
                    .DisposeWith(disposables);

                //Run
                this.OneWayBind(ViewModel, vm => vm.CurrentZoneComboNumber,
                        v => v.CurrentCombination.Text)
                    .DisposeWith(disposables);

                //Of
                this.OneWayBind(ViewModel, vm => vm.TotalZoneCombos,
                        v => v.TotalCombinations.Text)
                    .DisposeWith(disposables);

                // Switches whether display depenedency checker or display the selector options or the data loading callout
                this.WhenAnyValue(x => x.ViewModel.ResultsViewModel.IsZoneComboDataLoaded)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(hasBeenLoaded =>
                    {
                        // ObserveOn above moves this handler to the UI thread, because the
                        // visibility setters must run on the dispatcher thread even if the flag
                        // changes elsewhere.
                        if (!hasBeenLoaded)
                        {
                            DependencyCallout.Visibility = System.Windows.Visibility.Collapsed;
                            ResultsSelectorPanel.Visibility = System.Windows.Visibility.Collapsed;
                            ZoneComboDataLoadingPanel.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            DependencyCallout.Visibility = System.Windows.Visibility.Visible;
                            ResultsSelectorPanel.Visibility = System.Windows.Visibility.Visible;
                            ZoneComboDataLoadingPanel.Visibility = System.Windows.Visibility.Collapsed;

                            // This runs only after the data has loaded, so the pre-selection has
                            // results to choose from.
                            ViewModel.SetResult(); //Pre-select a results type & result
                        }
                    })
                    .DisposeWith(disposables);

                // FirstAsync completes after the first true value, so FillZoneCombos is invoked
                // once per activation. ToUnit turns that bool into the command's Unit parameter.
                this.WhenAnyObservable(x => x.ViewModel.CanFillCombos)
                    .Where(canBuild => canBuild)
                    .FirstAsync()
                    .ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.FillZoneCombos)
                    .DisposeWith(disposables);
            });
        }


        #region EventHandlers
        /// <summary>
        /// Handles the screenshot button click.
        /// </summary>
        private void ScreenShot_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Passes the whole control, so the selectors and charts are captured together.
            ZenmeTix.Wpf.UiHelpers.SaveUIElementAsPng(this);
        }
        #endregion
    }
}
