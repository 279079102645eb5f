/*
 * Wires the chartboard's controls to its view model while the view is active and disposes every
 * binding when it deactivates. Two selector pairs get their item lists one way and their selection
 * two way. The three chart view models are pushed into their host controls once each is non-null;
 * a later null is filtered out, so a host keeps the last view model it received.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    public partial class ZoneCombinationChartboardView : ZoneCombinationChartboardViewBase
    {
        public ZoneCombinationChartboardView()
        {
            // Creates the named controls the activation block binds to.
            this.InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // Setting DataContext lets plain XAML bindings resolve against the same view model
                // as these code bindings.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // The item list flows only from view model to selector.
                this.OneWayBind(ViewModel, vm => vm.GeologicCommercialSelectionItems,
                        v => v.GeologicCommercialSelector.ItemsSource)
                    .DisposeWith(disposables);
                // This is two-way: a user pick writes SelectedCommerciality, and a view-model
                // change moves the selector.
                this.Bind(ViewModel, vm => vm.SelectedCommerciality,
                        v => v.GeologicCommercialSelector.SelectedItem)
                    .DisposeWith(disposables);
                // The selector is enabled only while the prospect threshold is active. The lambda
                // passes the bool through unchanged. The binding watches the whole property chain
                // from ResultsViewModel down to IsActive.
                this.OneWayBind(ViewModel, vm => vm.ResultsViewModel.Prospect.Config.ProspectThreshold.IsActive,
                        v => v.GeologicCommercialSelector.IsEnabled,
                        a => a ? true : false)
                    .DisposeWith(disposables);

                //Chance Weighted
                this.OneWayBind(ViewModel, vm => vm.ChanceWeightedSelectionItems,
                        v => v.ChanceWeightedSelector.ItemsSource)
                    .DisposeWith(disposables);
                // This is two-way, like the commerciality selector, so the weighting choice and
                // the selector stay in step.
                this.Bind(ViewModel, vm => vm.SelectedWeighting,
                        v => v.ChanceWeightedSelector.SelectedItem)
                    .DisposeWith(disposables);

                // We use the ViewModelViewHost for the chart types, because then we can lazily load their view model based 
                // on which item is selected

                // Pie chart
                this.WhenAnyValue(x => x.ViewModel.PieChartViewModel)
                    .WhereNotNull()
                    .Subscribe(_ => PieChartVMVH.ViewModel = ViewModel.PieChartViewModel)
                    .DisposeWith(disposables);

                // Cumulative Probability chart
                this.WhenAnyValue(x => x.ViewModel.CumulativeProbabilityChartViewModel)
                    .WhereNotNull()
                    .Subscribe(_ => CumulativeProbabilityChartVMVH.ViewModel = ViewModel.CumulativeProbabilityChartViewModel)
                    .DisposeWith(disposables);

                // Discrete Probability chart
                this.WhenAnyValue(x => x.ViewModel.DiscreteProbabilityChartViewModel)
                    .WhereNotNull()
                    .Subscribe(_ => DiscreteProbabilityChartVMVH.ViewModel = ViewModel.DiscreteProbabilityChartViewModel)
                    .DisposeWith(disposables);
            });
        }
    }
}
