/*
 * Wires the area-times-net-pay rock volume view to its ReactiveUI view model while the view is
 * active. Method selections are bound both ways, and the hosts show the selected method's own view
 * model. The net pay option list index and the UseNumOfPayZones flag are kept in step in both
 * directions. A unit change recalculates the volume. A change of method or option after the first
 * value shows a rebuild button, which hides itself, reveals the mini-simulation view and runs
 * BuildMiniSim. Method changes also turn correlated sample pairs on or off, depending on whether
 * both of their inputs are used.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;
using static ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    /// <summary>
    /// Interaction logic for AreaByNetPayView.xaml
    /// </summary>
    public partial class AreaByNetPayView : AreaByNetPayViewBase
    {
        public AreaByNetPayView()
        {
            InitializeComponent();

            // Subscriptions passed to DisposeWith are released when the view deactivates.
            this.WhenActivated(disposables =>
            {
                // Setting DataContext to the view model lets plain XAML bindings resolve against
                // it as well as the ReactiveUI bindings.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.SelectedAreaMethod.DisplayName, v => v.AreaMethodLabel.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.SelectedNetPayMethod.DisplayName, v => v.NetPayMethodLabel.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.AreaMethodsList, v => v.AreaMethodsList.ItemsSource).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.AreaOptions, v => v.AreaOptionsList.ItemsSource).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.NetPayMethodsList, v => v.NetPayMethodsList.ItemsSource).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.NetPayOptions, v => v.NetPayOptionsList.ItemsSource).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedAreaMethod, v => v.AreaMethodsList.SelectedItem).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedNetPayMethod, v => v.NetPayMethodsList.SelectedItem).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedAreaOption, v => v.AreaOptionsList.SelectedItem).DisposeWith(disposables);
                // Drives the list from the flag: true selects index 1 and false selects index 0.
                // Each branch writes only on a mismatch, so the SelectedIndex handler below, which
                // writes the flag back, finds them equal and the round trip stops.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones).Subscribe(_ =>
                {
                    if (ViewModel.Zone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones && NetPayOptionsList.SelectedIndex != 1)
                    {
                        NetPayOptionsList.SelectedIndex = 1;
                    }
                    else if (!ViewModel.Zone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones && NetPayOptionsList.SelectedIndex != 0)
                    {
                        NetPayOptionsList.SelectedIndex = 0;
                    }
                }).DisposeWith(disposables);
                // This is the reverse direction: any index change, including the initial value,
                // rewrites UseNumOfPayZones through SetNetPayOption.
                this.WhenAnyValue(x => x.NetPayOptionsList.SelectedIndex).Subscribe(_ =>
                {
                    SetNetPayOption();
                }).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedNetPayOption, v => v.NetPayOptionsList.SelectedItem).DisposeWith(disposables);
                // Each host shows the view model carried by the currently selected method, so
                // switching a method swaps the sub-view.
                this.OneWayBind(ViewModel, vm => vm.SelectedAreaMethod.ViewModel, v => v.AreaViewHost.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.SelectedNetPayMethod.ViewModel, v => v.NetPayViewHost.ViewModel).DisposeWith(disposables);

                // Skip(1) drops the value emitted on activation, so recalculation happens only on
                // a real unit change. The mini-simulation is then stale, so the rebuild button is
                // shown.
                this
                .WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.AreaUnits,
                              x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.DepthAndThicknessUnits,
                              x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.GlobalOptions.RockVolumeUnits)
                .Skip(1)
                .Subscribe(_ =>
                {
                    ViewModel.Zone.Volume.AreaXNetPayRockVolume.Calculate();
                    RebuildMiniSimButton.Visibility = Visibility.Visible;
                });

                // Builds the mini-simulation once on activation. The first value of
                // CanBuildMiniSimViewModel becomes a Unit and is handed to BuildMiniSim, and
                // InvokeCommand runs the command only if it can execute at that moment.
                this.WhenAnyObservable(x => x.ViewModel.CanBuildMiniSimViewModel)
                    .FirstAsync()
                    .ToUnit()
                    .InvokeCommand(ViewModel, x => x.BuildMiniSim);

                // WhereNotNull keeps a null view model from being pushed into the mini-simulation
                // view.
                this.WhenAnyValue(x => x.ViewModel.MiniSimViewModel)
                    .WhereNotNull()
                    .BindTo(this, x => x.AreaXNetPayMiniSimView.ViewModel);

                // Each of these three watchers skips its initial selection, so only later changes
                // mark the mini-simulation as stale.
                this
                .WhenAnyValue(x => x.AreaMethodsList.SelectedItem)
                .Skip(1)
                .Subscribe(_ => ShowRebuildMiniSim());
                this
                .WhenAnyValue(x => x.NetPayMethodsList.SelectedItem)
                .Skip(1)
                .Subscribe(_ => ShowRebuildMiniSim());
                this
                .WhenAnyValue(x => x.NetPayOptionsList.SelectedItem)
                .Skip(1)
                .Subscribe(_ => ShowRebuildMiniSim());

                // On click, the button is hidden and the mini-simulation view is shown before the
                // command runs.
                RebuildMiniSimButton
                    .Events()
                    .Click
                    .ToUnit()
                    .Do(_ => RebuildMiniSimButton.Visibility = Visibility.Collapsed)
                    .Do(_ => AreaXNetPayMiniSimView.Visibility = Visibility.Visible)
                    .InvokeCommand(this, x => x.ViewModel.BuildMiniSim)
                    .DisposeWith(disposables);

                // Recomputes on every area and net pay method pair. For example, Direct area with
                // LegacyGCF net pay enables ProductiveAreaSampleArray, GrossIntervalSampleArray,
                // NetToGrossSampleArray and GeometricCorrectionFactorSampleArray, and disables the
                // other three.
                this.WhenAnyValue(x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.AreaMethod,
                                  x => x.ViewModel.Zone.Volume.AreaXNetPayRockVolume.NetPayMethod,
                    (AreaMethods areaMethod, NetPayMethods netPayMethod) => (areaMethod, netPayMethod))
                    .Do(methods =>
                    {
                        IZone zone = ViewModel.Zone;
                        var dataPaths = new (string DataPath, bool IsEnabled)[]
                        {
                            (zone.To(z => z.Volume.AreaXNetPayRockVolume.ProductiveAreaSampleArray), methods.areaMethod == AreaMethods.Direct),
                            (zone.To(z => z.Volume.AreaXNetPayRockVolume.ClosedAreaSample), methods.areaMethod == AreaMethods.Calculated),
                            (zone.To(z => z.Volume.AreaXNetPayRockVolume.NetPaySampleArray), methods.netPayMethod == NetPayMethods.Direct),
                            (zone.To(z => z.Volume.AreaXNetPayRockVolume.GrossIntervalSampleArray), methods.netPayMethod == NetPayMethods.AvDBasedGCF || methods.netPayMethod == NetPayMethods.LegacyGCF),
                            (zone.To(z => z.Volume.AreaXNetPayRockVolume.AverageNetThicknessSampleArray), methods.netPayMethod == NetPayMethods.GCF),
                            (zone.To(z => z.Volume.AreaXNetPayRockVolume.NetToGrossSampleArray), methods.netPayMethod == NetPayMethods.AvDBasedGCF || methods.netPayMethod == NetPayMethods.LegacyGCF),
                            (zone.To(z => z.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSampleArray), methods.netPayMethod == NetPayMethods.LegacyGCF || methods.netPayMethod == NetPayMethods.GCF),
                        };

                        // Gathers every correlated pair touching any listed path. Distinct stops a
                        // pair found from both of its paths from being handled twice.
                        var correlatedPairs = dataPaths
                            .SelectMany(x => CorrelationService.Current.GetPairsFor(x.DataPath, CorrelatedPairDataPathCardinality.Either, null))
                            .Distinct();

                        foreach (var pair in correlatedPairs)
                        {
                            // For a path not in the table, FirstOrDefault yields the default
                            // tuple, whose IsEnabled is false, so such a pair ends up disabled.
                            bool primaryIsEnabled = dataPaths.FirstOrDefault(x => x.DataPath == pair.PrimaryDataPath).IsEnabled;
                            bool secondaryIsEnabled = dataPaths.FirstOrDefault(x => x.DataPath == pair.SecondaryDataPath).IsEnabled;

                            // A pair stays enabled only when both sides are used. With Direct net
                            // pay, NetPaySampleArray is on but the GCF array is off, so a pair
                            // between them is disabled.
                            pair.IsEnabled = primaryIsEnabled && secondaryIsEnabled;
                        }
                    })
                    .Subscribe();
            });
        }

        #region Button Visibility

        /// <summary>
        /// Marks the displayed mini-simulation as out of date by offering the rebuild button and
        /// hiding the old result.
        /// </summary>
        public void ShowRebuildMiniSim()
        {
            RebuildMiniSimButton.Visibility = Visibility.Visible;
            AreaXNetPayMiniSimView.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Options
        /// <summary>
        /// Maps the list index to the flag: index 1 gives true, and any other index, including -1
        /// for no selection, gives false. It does nothing when there is no AreaXNetPayRockVolume.
        /// </summary>
        public void SetNetPayOption()
        {
            if (ViewModel.Zone.Volume.AreaXNetPayRockVolume == null)
            {
                return;
            }

            if (NetPayOptionsList.SelectedIndex == 1)
            {
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones = true;
            }
            else
            {
                ViewModel.Zone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones = false;
            }
        }
        #endregion
    }
    /// <summary>
    /// Base class for an <see cref="AreaByNetPayView"/>.
    /// </summary>
    public abstract class AreaByNetPayViewBase : ReactiveUserControl<AreaByNetPayViewModel> { }
}
