/*
 * Code-behind for a WPF control that lets the user pick a result, result type and
 * geologic-or-commercial view for a zone combination table. All wiring happens on activation: the
 * control builds its view model from the supplied ResultsViewModel and binds the three selectors
 * and the combination counters. It shows a loading panel until zone combo data is loaded, then
 * reveals the selectors and applies the result. It also fills the combinations once, as soon as
 * that becomes possible.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationTable
{
    public class ZoneCombinationTableChooserBase : ReactiveUserControl<ZoneCombinationTableChooserViewModel>
    {
        public ZoneCombinationTableChooserBase()
        {
        }
    }

    /// <summary>
    /// Interaction logic for ZoneCombinationTableChooser.xaml
    /// </summary>
    public partial class ZoneCombinationTableChooser
    {
        /// <summary>
        /// The view model is created inside WhenActivated, so each activation builds a fresh one
        /// from the same resultsViewModel captured here.
        /// </summary>
        public ZoneCombinationTableChooser(ResultsViewModel resultsViewModel)
        {
            this.InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // This subscription is set up before ViewModel is assigned, so the assignment
                // flows straight into DataContext.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                ViewModel = new ZoneCombinationTableChooserViewModel(resultsViewModel);

                // WhereNotNull keeps the hosted ResultsVMVH view from being cleared while the
                // combination table view model is still null.
                this.WhenAnyValue(x => x.ViewModel.ZoneCombinationTableViewModel)
                    .WhereNotNull()
                    .Subscribe(_ => this.ResultsVMVH.ViewModel = ViewModel.ZoneCombinationTableViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ResultSelectionItems, v => v.ResultsSelector.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.SelectedResult, v => v.ResultsSelector.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ResultTypeItems, v => v.ResultsTypeSelector.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.SelectedResultType, v => v.ResultsTypeSelector.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.GeologicOrCommerciaItems,
                        v => v.GeologicOrCommercialSelector.ItemsSource)
                    .DisposeWith(disposables);
                
                this.Bind(ViewModel, vm => vm.SelectedCommerciality, v => v.GeologicOrCommercialSelector.SelectedItem)
                    .DisposeWith(disposables);

                // Collapsed rather than Hidden, so the selector takes no layout space when the
                // prospect threshold is inactive.
                this.OneWayBind(ViewModel, vm => vm.ResultsViewModel.Prospect.Config.ProspectThreshold.IsActive,
                        v => v.GeologicOrCommercialSelector.Visibility,
                        active => active ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.CurrentZoneComboNumber,
                        v => v.CurrentCombination.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.TotalZoneCombos,
                        v => v.TotalCombinations.Text)
                    .DisposeWith(disposables);

                // Observed on the main thread because the handler changes UI element visibility.
                // Each time the flag turns true, the panels swap and SetResult runs again.
                this.WhenAnyValue(x => x.ViewModel.ResultsViewModel.IsZoneComboDataLoaded)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(hasBeenLoaded =>
                    {
                        if (hasBeenLoaded == false)
                        {
                            this.ResultsSelectorPanel.Visibility = Visibility.Collapsed;
                            this.ZoneComboDataLoadingPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.ResultsSelectorPanel.Visibility = Visibility.Visible;
                            this.ZoneComboDataLoadingPanel.Visibility = Visibility.Collapsed;
                        
                            ViewModel.SetResult();
                        }
                    })
                    .DisposeWith(disposables);

                // FirstAsync takes only the first true value, so FillZoneCombos is invoked at most
                // once per activation, and later true values are ignored.
                this.WhenAnyObservable(x => x.ViewModel.CanFillCombos)
                    .Where(canBuild => canBuild)
                    .FirstAsync()
                    .ToUnit()
                    .InvokeCommand(this, x => x.ViewModel.FillZoneCombos)
                    .DisposeWith(disposables);
            });
        }
    }
}
