/*
 * Shows one zone's name, colour and productive-area statistics while the view is active. The
 * zone's simulated area statistics (P01 to P99, mean and P10/P90 ratio) are pushed one way into
 * the view model of the child AreaStats control, whose header is made visible and labelled.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;

namespace ZenmeTix.Volumetrics.Wpf.Views.Pwell
{
    public class ZoneWithAreaViewBase : ReactiveUserControl<ZoneWithAreaViewModel> { }

    public partial class ZoneWithAreaView : ZoneWithAreaViewBase
    {
        public ZoneWithAreaView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                AreaStats.HeaderVisibility = Visibility.Visible;
                // The label is set on the view model of AreaStats, which may arrive after
                // activation. For that reason it is applied again each time a non-null view model
                // is assigned.
                this.WhenAnyValue(x => x.AreaStats.ViewModel)
                    .WhereNotNull()
                    .Subscribe(vm =>
                    {
                        AreaStats.ViewModel.Description = "Productive Area";
                    })
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Zone.Name, v => v.ZoneName.Text).DisposeWith(disposables);

                // The zone's colour value passes through ColorToBrushConverter to fill the colour
                // indicator.
                this.OneWayBind(ViewModel, x => x.Zone.ColorHex, v => v.ColorIndicator.Background, ColorToBrushConverter.Instance)
                    .DisposeWith(disposables);

                // Each statistic binding targets a path through AreaStats.ViewModel, so the values
                // land on whichever view model that control currently holds. Every one of them
                // reads SimulatedMaxValues.AreaStatistics of the zone's volume.
                this.OneWayBind(ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.P01, v => v.AreaStats.ViewModel.P01)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.P10, v => v.AreaStats.ViewModel.P10)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.P50, v => v.AreaStats.ViewModel.P50)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.P90, v => v.AreaStats.ViewModel.P90)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.P99, v => v.AreaStats.ViewModel.P99)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.Mean, v => v.AreaStats.ViewModel.Mean)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Zone.Volume.SimulatedMaxValues.AreaStatistics.P10P90Ratio, v => v.AreaStats.ViewModel.P10P90Ratio)
                    .DisposeWith(disposables);
            });
        }
    }
}
