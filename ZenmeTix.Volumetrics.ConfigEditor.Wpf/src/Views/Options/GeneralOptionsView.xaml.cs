/*
 * Code-behind for the general options page. On each activation it creates a fresh
 * GeneralOptionsViewModel, mirrors it into DataContext, and binds checkboxes, text boxes and unit
 * drop-downs to paths under the app configuration: the CO2 conversion settings, maximum pay zones
 * and standard deviation display. One subscription refills the unit drop-downs whenever Config
 * changes, and another shows or hides the CO2 panels from the enable checkbox. The expand and
 * collapse buttons open or close both expander sections and swap which of the two buttons is
 * shown.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Options
{
    public class GeneralOptionsViewBase : ReactiveUserControl<GeneralOptionsViewModel>
    {
        public GeneralOptionsViewBase()
        {
        }
    }
    public partial class GeneralOptionsView
    {

        public GeneralOptionsView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // The view model is built before any binding because every call below reads
                // ViewModel.Config, and each activation replaces the previous view model.
                this.ViewModel = new GeneralOptionsViewModel();
                this
                    .WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Bind is two-way, so ticking the checkbox writes AllowCO2Sequestration, and the
                // same change also drives the panel visibility subscription further down.
                this
                    .Bind(ViewModel, vm => vm.Config.AllowCO2Sequestration, v => v.EnableCO2Functionality.IsChecked)
                    .DisposeWith(disposables);

                this
                    .Bind(ViewModel, vm => vm.Config.ShowCO2Formulas, v => v.ShowFormulas.IsChecked)
                    .DisposeWith(disposables);

                this
                    .Bind(ViewModel, vm => vm.Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.IsCO2Tons_to_Gas_ConversionFactorLocked, v => v.IsGasOilConvLockedButton.IsChecked)
                    .DisposeWith(disposables);
                // N5 is the standard .NET numeric format with five decimal places, and it is
                // passed to BindTextInput as the conversion hint for the factor text.
                this
                    .BindTextInput(ViewModel, vm => vm.Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.CO2Tons_to_Gas_ConversionFactor, v => v.CO2GasConversion.Text, conversionHint: "N5")
                    .DisposeWith(disposables);

                //BELOW : Binding for CO2HideFormula User Control
                this
                    .BindTextInput(ViewModel, vm => vm.Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.Temperature, v => v.TempBox.Text)
                    .DisposeWith(disposables);
                this
                   .BindTextInput(ViewModel, vm => vm.Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.Density, v => v.DensityBox.Text)
                   .DisposeWith(disposables);
                this
                   .BindTextInput(ViewModel, vm => vm.Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.Pressure, v => v.PressureBox.Text)
                   .DisposeWith(disposables);
                this
                   .BindTextInput(ViewModel, vm => vm.Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.Source, v => v.SourceBox.Text)
                   .DisposeWith(disposables);

                // The unit drop-downs are bound through their Text, so each unit is stored as the
                // string shown in the box.
                this
                    .Bind(ViewModel, vm => vm.Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.TemperatureUnits, v => v.TempDropDown.Text)
                    .DisposeWith(disposables);
                this
                    .Bind(ViewModel, vm => vm.Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.DensityUnits, v => v.DensityDropDown.Text)
                    .DisposeWith(disposables);
                this
                    .Bind(ViewModel, vm => vm.Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.PressureUnits, v => v.PressureDropDown.Text)
                    .DisposeWith(disposables);

                // WhenAnyValue emits the current Config as soon as it is subscribed, so this also
                // runs during activation, and WhereNotNull skips the update while Config is null.
                this
                    .WhenAnyValue(x => x.ViewModel.Config)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        // CustomProspectConfig is created here as well as in the view model
                        // constructor, so that a Config set later still gives the unit paths below
                        // a root to read from.
                        if (ViewModel.Config.CustomProspectConfig == null)
                            ViewModel.Config.CustomProspectConfig = new ProspectConfig();

                        // The drop-down texts are pushed straight from the current units, so they
                        // match the loaded configuration even after Config itself is replaced.
                        TempDropDown.Text = ViewModel.Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.TemperatureUnits;
                        DensityDropDown.Text = ViewModel.Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.DensityUnits;
                        PressureDropDown.Text = ViewModel.Config.CustomProspectConfig.ProspectUnits.CO2MassVolumeConversion.PressureUnits;
                    })
                    .DisposeWith(disposables);

                //When EnableCO2Functionality is unchecked it should Collapse the stackpanel else Visibility it
                this
                    .WhenAnyValue(x => x.EnableCO2Functionality.IsChecked)
                    .Subscribe(IsEnabled =>
                    {
                        // IsChecked is a nullable bool, so unchecked (false) gives !false == true
                        // and collapses the panel. Checked gives Visible, and so does the
                        // indeterminate null, since !null is null and null == true is false.
                        if (!IsEnabled == true)
                        {
                            CO2ConversionFactorPanel.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            CO2ConversionFactorPanel.Visibility = System.Windows.Visibility.Visible;
                        }

                        // The formulas panel follows the same rule, so this subscription shows and
                        // hides both panels together.
                        if (!IsEnabled == true)
                        {
                            CO2HideFormulasPanel.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            CO2HideFormulasPanel.Visibility = System.Windows.Visibility.Visible;
                        }
                    })
                    .DisposeWith(disposables);


                // STD DEV : Binding UI's for show standard deviation
                this
                    .Bind(ViewModel, vm => vm.Config.DistributionSettings.ShowStandardDeviation, v => v.ShowStandardDeviation.IsChecked)
                    .DisposeWith(disposables);

                // Binding UI's for max pay zones
                this
                    .BindTextInput(
                        ViewModel,
                        vm => vm.Config.MaxPayZones,
                        v => v.MaxPayZones.Text,
                        conversionHint: "N0",
                        validator:
                            new Validator<double>(x =>
                            {
                                // Values below 1 or above 30 are rejected with a message, so the
                                // accepted range is 1 to 30 inclusive. For example, 0 gives "Must
                                // be ≥ 1", 31 gives "Must be ≤ 30" and 30 passes, while the N0
                                // hint formats the number with no decimals.
                                if (x < 1) return new ValidationResult(false, $"Must be ≥ 1");
                                if (x > 30) return new ValidationResult(false, $"Must be ≤ 30");
                                return new ValidationResult(true, null);
                            }))
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Handles expanding all sections, with the appropriate buttons
        /// </summary>
        private void ExpandAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            expandAll(true);
            // Hidden rather than Collapsed keeps the button's layout space, so swapping the two
            // buttons does not shift the surrounding layout.
            ExpandAll.Visibility = System.Windows.Visibility.Hidden;
            CollapseAll.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Handles collapsing all sections, with the appropriate buttons
        /// </summary>
        private void CollapseAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            expandAll(false);
            ExpandAll.Visibility = System.Windows.Visibility.Visible;
            CollapseAll.Visibility = System.Windows.Visibility.Hidden;
        }

        // Change the expansion state of expanders, false closes them all and true opens all
        private void expandAll(bool shouldExpand)
        {
            // Macro
            MaxPayZonesSection.IsExpanded = shouldExpand;

            // Distribution
            StdDevSection.IsExpanded = shouldExpand;
        }
    }
}
