/*
 * Code-behind that wires the CO2 mass-to-volume conversion settings of the active prospect to the
 * view's text boxes, drop-downs and lock controls. On every activation it creates a fresh view
 * model, sets it as DataContext and binds controls to properties under
 * Config.ProspectUnits.CO2MassVolumeConversion. All bindings and subscriptions are added to the
 * activation's disposables, so they are torn down when the view deactivates. The binding paths all
 * go through Config, which the view model fills in only once an active prospect exists.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using DModel = ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup
{
    public partial class CO2MassToVolumeConversionFactorView
    {
        public CO2MassToVolumeConversionFactorView()
        {
            InitializeComponent();

            this.WhenActivated(
                disposables =>
                {
                    // A new view model is created on each activation, so each one subscribes to
                    // the app's active prospect again.
                    ViewModel = new CCO2MassToVolumeConversionFactorViewModel();

                    this.WhenAnyValue(v => v.ViewModel)
                        .BindTo(this, v => v.DataContext)
                        .DisposeWith(disposables);

                    // The "N5" conversion hint is passed only to this field, the conversion
                    // factor; the temperature, density, pressure and source boxes use
                    // BindTextInput without one.
                    this.BindTextInput(            // Two-way bind
                        ViewModel,
                        vm => vm.Config.ProspectUnits.CO2MassVolumeConversion.CO2Tons_to_Gas_ConversionFactor,
                        v => v.CO2GasConversion.Text,
                        conversionHint: "N5"
                     ).DisposeWith(disposables);

                    // Inverts the lock flag. For example, IsCO2Tons_to_Gas_ConversionFactorLocked
                    // = true gives IsEnabled = false, and false gives true, so the factor can be
                    // edited only while it is unlocked.
                    this.OneWayBind(
                        ViewModel,
                        vm => vm.Config.ProspectUnits.CO2MassVolumeConversion.IsCO2Tons_to_Gas_ConversionFactorLocked,
                        v => v.CO2_Gas_Conversion.IsEnabled,
                        a =>
                        {
                            if (a == false)
                                return true;
                            else
                                return false;
                        }
                    ).DisposeWith(disposables);

                    // One-way only: checking the toggle does not write back to the lock flag.
                    this.OneWayBind(
                        ViewModel,
                        vm => vm.Config.ProspectUnits.CO2MassVolumeConversion.IsCO2Tons_to_Gas_ConversionFactorLocked,
                        v => v.IsGasOilConvLockedButton.IsChecked
                    ).DisposeWith(disposables);

                    // The lock toggle is collapsed every time the view activates, so the lock
                    // state is never shown or changed from this view, although its binding stays
                    // active.
                    IsGasOilConvLockedButton.Visibility = System.Windows.Visibility.Collapsed;

                    this.BindTextInput(            // Two-way bind
                        ViewModel,
                        vm => vm.Config.ProspectUnits.CO2MassVolumeConversion.Temperature,
                        v => v.TempBox.Text
                     ).DisposeWith(disposables);

                    this.BindTextInput(            // Two-way bind
                        ViewModel,
                        vm => vm.Config.ProspectUnits.CO2MassVolumeConversion.Density,
                        v => v.DensityBox.Text
                     ).DisposeWith(disposables);

                    this.BindTextInput(            // Two-way bind
                        ViewModel,
                        vm => vm.Config.ProspectUnits.CO2MassVolumeConversion.Pressure,
                        v => v.PressureBox.Text
                     ).DisposeWith(disposables);

                    this.BindTextInput(            // Two-way bind
                        ViewModel,
                        vm => vm.Config.ProspectUnits.CO2MassVolumeConversion.Source,
                        v => v.SourceBox.Text
                     ).DisposeWith(disposables);

                    // The unit drop-downs bind through their Text property, so a unit string not
                    // among the items still round-trips as typed text.
                    this.Bind(            // Two-way bind
                        ViewModel,
                        vm => vm.Config.ProspectUnits.CO2MassVolumeConversion.TemperatureUnits,
                        v => v.TempDropDown.Text
                    ).DisposeWith(disposables);

                    this.Bind(            // Two-way bind
                        ViewModel,
                        vm => vm.Config.ProspectUnits.CO2MassVolumeConversion.DensityUnits,
                        v => v.DensityDropDown.Text
                    ).DisposeWith(disposables);

                    this.Bind(            // Two-way bind
                        ViewModel,
                        vm => vm.Config.ProspectUnits.CO2MassVolumeConversion.PressureUnits,
                        v => v.PressureDropDown.Text
                    ).DisposeWith(disposables);

                    // Each time a non-null Config arrives, the unit strings are also written
                    // directly into the three drop-downs, alongside the two-way bindings above.
                    this.WhenAnyValue(x => x.ViewModel.Config)
                        .WhereNotNull()
                        .Subscribe(_ =>
                        {
                            TempDropDown.Text = ViewModel.Config.ProspectUnits.CO2MassVolumeConversion.TemperatureUnits;
                            DensityDropDown.Text = ViewModel.Config.ProspectUnits.CO2MassVolumeConversion.DensityUnits;
                            PressureDropDown.Text = ViewModel.Config.ProspectUnits.CO2MassVolumeConversion.PressureUnits;
                        })
                        .DisposeWith(disposables);
                }
            );
        }
    }
}
