/*
 * Code-behind for the fiscal threshold panel. Each activation creates a fresh ThresholdsViewModel
 * and wires the prospect threshold, the shared zone threshold and the per-zone threshold rows to
 * their controls. Checkboxes write into view-model flags, and subscriptions turn those flags into
 * the visibility and enabled state of ZoneThresholds, ThresholdLines, ThresholdLinesBorder and
 * ZoneMMBOE. Turning the prospect threshold off clears UseZonesThreshold, which in turn hides the
 * rows. Every binding and subscription is disposed on deactivation.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Extensions;
using MathNet.Numerics.Distributions;
using ReactiveUI;
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using ZenmeTix.Volumetrics.Wpf.Views.FiscalThresholds;

namespace ZenmeTix.Volumetrics.Wpf.Views.FiscalThresholds
{
    /// <summary>
    /// Interaction logic for ThresholdsView.xaml
    /// </summary>
    public partial class ThresholdsView : ThresholdsViewBase
    {
        public ThresholdsView()
        {
            InitializeComponent();
            this.WhenActivated((dispo) =>
            {
                // A new view model is created on every activation and replaces whatever ViewModel
                // held, so state kept only in the view model does not survive a
                // deactivate-activate cycle.
                ViewModel = new ThresholdsViewModel();

                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(dispo);

                this.OneWayBind(ViewModel,
                        vm => vm.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv,
                        v => v.ProspectEURAbbrv.Text)
                    .DisposeWith(dispo);

                this.OneWayBind(ViewModel,
                        vm => vm.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv,
                        v => v.ZoneEURAbbrv.Text)
                    .DisposeWith(dispo);

                this.OneWayBind(ViewModel,
                        vm => vm.ThresholdLineViewModels,
                        v => v.ThresholdLines.ItemsSource)
                    .DisposeWith(dispo);

                // WhenAnyValue emits the current count on subscribe, so BuildVMs runs once at
                // activation and again whenever a zone is added or removed; a change to a zone
                // that keeps the count the same does not trigger it.
                this.WhenAnyValue(x => x.ViewModel.Prospect.Data.Zones.Count)
                    .Subscribe((_) =>
                    {
                        ViewModel.BuildVMs();
                    })
                    .DisposeWith(dispo);

                // Two-way edits of the prospect-wide MMBOE limit; the binding further down enables
                // this text box only while the prospect threshold is active.
                this.Bind(ViewModel,
                        vm => vm.Prospect.Config.ProspectThreshold.MMBOE_Limit,
                        v => v.ProspectMMBOE.Text)
                    .DisposeWith(dispo);

                this.Bind(ViewModel,
                        vm => vm.Prospect.Config.ProspectThreshold.IsActive,
                        v => v.UseProspectThreshold.IsChecked)
                    .DisposeWith(dispo);

                this.OneWayBind(ViewModel,
                        vm => vm.Prospect.Config.ProspectThreshold.IsActive,
                        v => v.ProspectMMBOE.IsEnabled)
                    .DisposeWith(dispo);

                // The converter reads ViewModel.Zones when IsActive changes, not when zones
                // change. The section collapses if the prospect threshold is off or at most one
                // zone is active. For example, with IsActive true and two active zones the result
                // is Visible.
                this.OneWayBind(ViewModel,
                        vm => vm.Prospect.Config.ProspectThreshold.IsActive,
                        v => v.ZoneThresholds.Visibility,
                        x => !x || ViewModel.Zones.Where(z => z.IsActive).Count() <= 1 ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(dispo);

                this.Bind(ViewModel,
                        vm => vm.ZonesThresholdMMBOE,
                        v => v.ZoneMMBOE.Text)
                    .DisposeWith(dispo);

                this.Bind(ViewModel,
                        vm => vm.UseZonesThreshold,
                        v => v.UseZoneThreshold.IsChecked)
                    .DisposeWith(dispo);

                this.Bind(ViewModel,
                        vm => vm.UseZonesThreshold,
                        v => v.UseSeparateZoneThresholds.IsEnabled)
                    .DisposeWith(dispo);

                this.OneWayBind(ViewModel,
                        vm => vm.UseZonesThreshold,
                        v => v.UseSeparateZoneThresholds.Visibility,
                        x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(dispo);

                // Fires when the Zones reference is replaced, not when items inside it change. It
                // sets the same ZoneThresholds.Visibility as the IsActive binding above, so
                // whichever fires last decides. Only exactly one active zone collapses the
                // section; zero or two active zones give Visible.
                this.WhenAnyValue(x => x.ViewModel.Zones)
                    .WhereNotNull()
                    .Subscribe((_) =>
                    {
                        if (ViewModel.Zones.Where(x => x.IsActive).Count() == 1)
                        {
                            ZoneThresholds.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            ZoneThresholds.Visibility = Visibility.Visible;
                        }
                    })
                    .DisposeWith(dispo);

                //handle showing zones based on which checkboxes is checked
                this.Bind(ViewModel,
                        vm => vm.UseSeperateZonesThreshold,
                        v => v.UseSeparateZoneThresholds.IsChecked)
                    .DisposeWith(dispo);

                // Clearing the prospect threshold also clears UseZonesThreshold, which the handler
                // below turns into hidden per-zone rows and a disabled ZoneMMBOE. Turning the
                // prospect threshold back on leaves UseZonesThreshold off.
                this.WhenAnyValue(x => x.ViewModel.Prospect.Config.ProspectThreshold.IsActive)
                    .Subscribe((_) =>
                    {
                        if (!ViewModel.Prospect.Config.ProspectThreshold.IsActive)
                        {
                            ViewModel.UseZonesThreshold = false;
                        }
                    })
                    .DisposeWith(dispo);

                // Fires when either flag changes. The rows and their border show only when both
                // flags are true, and in that case the shared ZoneMMBOE is disabled. ZoneMMBOE is
                // editable only when UseZonesThreshold is on and separate thresholds are off.
                this.WhenAnyValue(x => x.ViewModel.UseZonesThreshold, x => x.ViewModel.UseSeperateZonesThreshold)
                    .Subscribe((_) =>
                    {
                        if (ViewModel.UseZonesThreshold == true && ViewModel.UseSeperateZonesThreshold == true)
                        {
                            ThresholdLines.Visibility = Visibility.Visible;
                            ThresholdLinesBorder.Visibility = Visibility.Visible;
                            ZoneMMBOE.IsEnabled = false;
                        }
                        else if (ViewModel.UseZonesThreshold == true && ViewModel.UseSeperateZonesThreshold == false)
                        {
                            ThresholdLines.Visibility = Visibility.Collapsed;
                            ThresholdLinesBorder.Visibility = Visibility.Collapsed;
                            ZoneMMBOE.IsEnabled = true;
                        }
                        else if (ViewModel.UseZonesThreshold == false && ViewModel.UseSeperateZonesThreshold == true)
                        {
                            ThresholdLines.Visibility = Visibility.Collapsed;
                            ThresholdLinesBorder.Visibility = Visibility.Collapsed;
                        }
                        else if (ViewModel.UseZonesThreshold == false && ViewModel.UseSeperateZonesThreshold == false)
                        {
                            ThresholdLines.Visibility = Visibility.Collapsed;
                            ThresholdLinesBorder.Visibility = Visibility.Collapsed;
                            ZoneMMBOE.IsEnabled = false;
                        }
                    })
                    .DisposeWith(dispo);

                this.OneWayBind(ViewModel,
                        vm => vm.Prospect.Data,
                        v => v.CommercialThresholds.NotesHaver)
                    .DisposeWith(dispo);
            });
        }
    }
}
