/*
 * Backs the editor's main window: the constructor turns each CorrelationDefinition in the app's
 * custom config into a CorrelationInfo row, and Save writes the rows back into that config and
 * serializes the whole config to the custom config file. CustomConfig must already be loaded when
 * this is constructed, which App does before registering its single instance with Splat. Zoom and
 * MenuItems are plain bindable values.
 */
using System;
using ReactiveUI;
using ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views;
using System.Collections.Generic;
using System.Reactive;
using Splat;
using System.Windows;
using Newtonsoft.Json;
using System.IO;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.MonteCarlo;
using ZenmeTix;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf
{
    public class MainViewModel : ReactiveObject
    {
        #region Properties

        private IEnumerable<WorkflowMenuItem> _MenuItems;

        public List<CorrelationInfo> CorrelationInfos { get; set; } = new List<CorrelationInfo>();

        #endregion Properties

        #region Constructors

        private double _Zoom = 1.0;

        public MainViewModel()
        {
            Save = ReactiveCommand.Create(() => Unit.Default);
            Save.ThrownExceptions.Subscribe(x => Splat.LogHost.Log(this).Error(x));
            // The subscriber discards saveConfig's bool result; failures are reported by
            // saveConfig's own message box.
            Save.Subscribe(_ =>
            {
                saveConfig();
            });

            #region CorrelationDefinitions

            foreach (var item in UIHelpers.CurrentApp().CustomConfig.CorrelationDefinitions)
            {
                // Unknown keys give empty names from GetDistibutionName, so a row can read " ⇔ "
                // plus only the other name.
                var newName = UIHelpers.GetDistibutionName(item.Primary) + " ⇔ " + Environment.NewLine + UIHelpers.GetDistibutionName(item.Secondary);
                var newFamily = "";

                // The first matching test wins, so order matters. A primary holding both "AxNP"
                // and "AvD" gets "axnp". The grv test has to come before the plain "AvD" test,
                // because its primary also contains "AvD". Example: primary
                // "RockVolume.AvD.GrossRockVolume" with secondary "RockVolume.AvD.NetToGross"
                // gives "grv", while the same primary with any other secondary gives "avd". A
                // primary matching no test keeps an empty family.
                if (item.Primary.Contains("AxNP"))
                {
                    newFamily = "axnp";
                }
                else if (item.Primary.Contains("RockVolume.AvD.GrossRockVolume") && item.Secondary.Contains("RockVolume.AvD.NetToGross"))
                {
                    newFamily = "grv";
                }
                else if (item.Primary.Contains("AvD"))
                {
                    newFamily = "avd";
                }
                else if (item.Primary.Contains("NRV"))
                {
                    newFamily = "nrv";
                }
                else if (item.Primary.Contains("ReservoirProperties") || item.Primary.Contains("Yield"))
                {
                    newFamily = "yield";
                }

                // Original keeps the source definition so OverwriteCorrelations can reuse its
                // fields that are not editable here.
                this.CorrelationInfos.Add(new CorrelationInfo()
                {
                    Name = newName,
                    Family = newFamily,
                    DefaultRho = item.DefaultRho,
                    IsEnabled = item.IsEnabled,
                    IsReadOnly = item.IsReadOnly,
                    Original = item.Copy()
                });
            }

            #endregion correlation definitions
        }

        public double Zoom
        {
            get { return _Zoom; }
            set { this.RaiseAndSetIfChanged(ref _Zoom, value); }
        }

        #endregion Constructors

        #region Commands

        public ReactiveCommand<Unit, Unit> Save { get; }

        #endregion

        private bool saveConfig()
        {
            try
            {
                this.OverwriteCorrelations();

                var path = App.CurrentApp.CustomConfigFilePath;
                // The file is indented and leaves out null-valued properties.
                var settings = new JsonSerializerSettings() { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Ignore };

                var app = UIHelpers.CurrentApp();

                var config = app.CustomConfig;

                string json = JsonConvert.SerializeObject(config, settings);

                // If App failed to set CustomConfigFilePath, the path is null, so this throws and
                // ends up in the catch below.
                File.WriteAllText(path, json);

                return true;
            }
            catch (Exception e)
            {
                // Any failure in rebuilding, serializing or writing shows the exception message
                // and returns false, and nothing is rethrown.
                MessageBox.Show("There was an error creating/saving the configuration file." + Environment.NewLine + Environment.NewLine + e.Message,
                                "Error",
                                MessageBoxButton.OK);

                return false;
            }
        }

        private void OverwriteCorrelations()
        {
            // The list is rebuilt from scratch in CorrelationInfos order. Primary, Secondary and
            // the min and max rho come from Original, and the read-only flag, default rho and
            // enabled flag come from the row.
            UIHelpers.CurrentApp().CustomConfig.CorrelationDefinitions.Clear();

            foreach (var correlation in CorrelationInfos)
            {
                //Get whether correlations are enabled
                var correlationsEnabled = UIHelpers.CurrentApp().CustomConfig.DistributionSettings.CorrelationsAreEnabled;

                //Disable everything if the master switch of correlations is off
                if (!correlationsEnabled)
                {
                    // With the master switch off, the row itself is disabled as well as the saved
                    // definition, and turning the switch back on later does not re-enable it.
                    correlation.IsEnabled = false;
                }

                UIHelpers.CurrentApp().CustomConfig.CorrelationDefinitions.Add(new CorrelationDefinition(correlation.Original.Primary, correlation.Original.Secondary, correlation.IsReadOnly, correlation.DefaultRho, correlation.Original.MinimumRho, correlation.Original.MaximumRho, correlation.IsEnabled));
            }
        }

        #region MenuItems

        public IEnumerable<WorkflowMenuItem> MenuItems
        {
            get { return _MenuItems; }
            set { this.RaiseAndSetIfChanged(ref _MenuItems, value); }
        }

        #endregion MenuItems
    }
}
