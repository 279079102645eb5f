using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Charting.DynamicCharting;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    /// <summary>
    /// Interaction logic for FilteredChartBoardView.xaml
    /// </summary>
    public partial class FilteredChartBoardView : FilteredChartBoardViewBase
    {
        public FilteredChartBoardView(ResultsViewModel resultsViewModel)
        {
            InitializeComponent();

            // Everything set up here runs again on each activation, and the subscriptions end on
            // deactivation.
            this.WhenActivated(disposables => {
                // Keeps DataContext in step with ViewModel so XAML bindings follow any new
                // instance.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Assigned after the binding above, so the binding picks up each new view model.
                this.ViewModel = new FilteredChartBoardViewModel(resultsViewModel);
                
                this.ResultsFilter.ViewModel = this.ViewModel.TrialFilterVm;

                // Both charts read the same prospect and the filter's Viewer, so their trials
                // match what the filter passes.
                this.Probit0.ViewModel = this.addSelections(
                    new DynamicProbitViewModel<IProspect, IZone>(
                        this.ViewModel.ResultsVM.Prospect,
                        this.ViewModel.TrialFilterVm.Viewer,
                        PortfolioOrBookDataSource.Both
                    ),
                    resultsViewModel.Prospect
                );
                // Product selection is set to MultipleSelection only on this first build, not when Apply
                // rebuilds the chart.
                this.Probit0.ViewModel.SelectorVm.ProductSelectorVM.Mode = SelectorMode.MultipleSelection;

                this.Scatter0.ViewModel = this.addSelections(
                    new DynamicScatterViewModel<IProspect, IZone>(
                        this.ViewModel.ResultsVM.Prospect,
                        this.ViewModel.TrialFilterVm.Viewer,
                        PortfolioOrBookDataSource.Both
                    ),
                    resultsViewModel.Prospect
                );
                this.Scatter0.ViewModel.SelectorVm.ProductSelectorVM.Mode = SelectorMode.MultipleSelection;
                // The scatter has a separate Y selector, so its mode is set on its own.
                this.Scatter0.ViewModel.YSelectorVm.ProductSelectorVM.Mode = SelectorMode.MultipleSelection;

                // Monitor the results vm filter for "Apply" - the apply value property will change (to
                // any non-null value) when the apply button is pressed. Here, when we detect this change
                // we will "refresh" the filter counts by setting the probit and scatter view models to null
                // and then new instances of themselves - they will re-process the trial filter on load
                this.WhenAnyObservable(v => v.ViewModel.TrialFilterVm.ApplyFilter)
                    .Skip(1)
                    .Subscribe(a =>
                    {
                        // Re-instantiate the view models to recompute the trial counts
                        this.Probit0.ViewModel = null;
                        this.Probit0.ViewModel = this.addSelections(
                            new DynamicProbitViewModel<IProspect, IZone>(
                                this.ViewModel.ResultsVM.Prospect,
                                this.ViewModel.TrialFilterVm.Viewer,
                                PortfolioOrBookDataSource.Both
                            ),
                            resultsViewModel.Prospect
                        );

                        // Cleared first so the chart gets a change even if the new view model
                        // matches the old one.
                        this.Scatter0.ViewModel = null;
                        this.Scatter0.ViewModel = this.addSelections(
                            new DynamicScatterViewModel<IProspect, IZone>(
                                this.ViewModel.ResultsVM.Prospect,
                                this.ViewModel.TrialFilterVm.Viewer,
                                PortfolioOrBookDataSource.Both
                            ),
                            resultsViewModel.Prospect
                        );
                    })
                    .DisposeWith(disposables);
            });            
        }
    }
}
