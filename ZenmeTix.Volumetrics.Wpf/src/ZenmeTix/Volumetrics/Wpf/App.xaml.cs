/*
 * Starts the CyleDex WPF application. The constructor builds a daily file logger, creates the base
 * Volumetrics app with its version and license, and checks whether an existing custom config file
 * needs upgrading; if so, it hands off to FileModernizer.exe and shuts down. Otherwise it renames
 * the Book and Portfolio terms, registers the parameter catalogue, initializes ZenmeTixApp,
 * registers types, the main view model and the correlation service, and then loads App.xaml.
 * OnStartup runs after the constructor and sets component licenses and the UI language before WPF
 * continues startup.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using ParameterInfo = ZenmeTix.Wpf.ParameterInfo;
using System.Windows;
using System.Windows.Markup;
using ZenmeTix.Licensing;
using ZenmeTix.Volumetrics.Modernizer;
using ZenmeTix.Volumetrics.Modernizer.Models;
using ZenmeTix.Wpf;
using static ZenmeTix.Wpf.Workarounds;
using ReactiveUI;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Splat;

namespace ZenmeTix.Volumetrics.Wpf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The Serilog logger is built first in the constructor and used by both startup paths. It
        /// stays unassigned if the file sink cannot be created, because the constructor returns at
        /// that point.
        /// </summary>
        public Logger Log { get; private set; }

        public App()
        {
            try
            {
                // The path is relative, so it resolves against the process's current working
                // directory. With a daily rolling interval, Serilog puts the date into the file
                // name and starts a new file each day.
                Log = new LoggerConfiguration()
                    .WriteTo.File(@"Logs/CyleDex/CyleDexLog.txt", rollingInterval: RollingInterval.Day)
                    .CreateLogger();
            }
            catch (Exception e)
            {
                // Nothing can be logged here because the logger itself failed, so a message box is
                // the only report.
                MessageBox.Show("Error creating [../Logs/CyleDex/CyleDexLog.txt]. The Application will now shutdown." + Environment.NewLine + Environment.NewLine + e.Message, "Error", MessageBoxButton.OK);
                Current.Shutdown();
                // Shutdown only requests the application to end and does not stop this
                // constructor. The return keeps the rest of setup from running without a logger.
                return;
            }

            try
            {
                //c Create App
                var version = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "VERSION NOT SET";
                // The version comes from the entry assembly's
                // AssemblyInformationalVersionAttribute. If that attribute is missing, the
                // null-conditional yields null and "VERSION NOT SET" is used instead.
                Log.Information("Version set to {0}", version.ToString());

                // The base app takes the product name and the version found above. Its LicenseURL
                // is read straight afterward to build the offline license.
                var app = new Volumetrics.App("CyleDex", version, ForeverLicense.Default, "support@vendor.example");
                Log.Information("Base Volumetrics application created");

                //c Set License URL
                var offlineLicense = new RLMLicense(app.LicenseURL, "cyledex", "1.0");
                // The license is set on the base app before ZenmeTixApp.Initialize receives that
                // app further down.
                app.SetLicense(offlineLicense);
                Log.Information("License applied to base Volumetrics application");

                // Show comes from the statically imported Workarounds class.
                SplashScreenMessageBoxFix.Show();
                Log.Information("Show SplashScreenMessageBoxFix");

                //c Set Config File Paths
                app.DefaultConfigFilePath = app.DefaultConfigFilePath;
                app.CustomConfigFilePath = app.CustomConfigFilePath;
                Log.Information("Set Default Config path: {0}", app.DefaultConfigFilePath);
                Log.Information("Set Custom Config path: {0}", app.CustomConfigFilePath);

                // When no custom config file exists, the upgrade check is skipped entirely and
                // startup continues to the aliases.
                if (File.Exists(app.CustomConfigFilePath))
                {
                    Log.Information("Checking if Custom Config needs updating...");

                    // When the custom config needs upgrading, both branches return. Aliases,
                    // parameter registration and ZenmeTixApp initialization are skipped, so the
                    // app must not go on to use those services.
                    if (Modernizer.Helpers.ShouldUpdate(app.CustomConfigFilePath, FileType.CustomConfig))
                    {
                        // The relative name resolves against the current working directory for
                        // both File.Exists and Process.Start, so the modernizer must sit in that
                        // directory to be found.
                        var modernizerPath = "FileModernizer.exe";
                        if (File.Exists(modernizerPath))
                        {
                            // The modernizer is started without waiting for it to exit, and
                            // Shutdown is requested right after.
                            Process.Start(modernizerPath);
                            Log.Information("Custom Config needs updating. Starting Modernizer.exe and closing CyleDex.exe.");
                            Current.Shutdown();
                        }
                        else
                        {
                            // The user is told to launch the modernizer by hand because it could
                            // not be started automatically.
                            MessageBox.Show("Could not find " + modernizerPath + ". Close and open Modernizer.exe manually.", "Error", MessageBoxButton.OK);
                            Log.Error("Could not find" + modernizerPath + ". Close and open Modernizer.exe manually.");
                            Current.Shutdown();
                        }
                        // Shutdown alone would let the constructor continue into registration and
                        // initialization, so this return ends setup for both branches.
                        return;
                    }

                    Log.Information("Custom Config is up to date.");
                }

                // These aliases are assigned before ZenmeTixApp.Initialize runs, so that call
                // already sees the Zone/Prospect wording in place of Book/Portfolio.
                ZenmeTixApp.UiConfig.Aliases.Book = "Zone";
                ZenmeTixApp.UiConfig.Aliases.Books = "Zones";
                ZenmeTixApp.UiConfig.Aliases.Portfolio = "Prospect";
                ZenmeTixApp.UiConfig.Aliases.Portfolios = "Prospects";
                Log.Information("Aliases Assigned");

                Log.Information("Starting ParameterService Registrations...");

                // The arguments are, in order: a key, a long label, a short label, a description
                // and a data path; later entries add a sixth and a seventh argument. If the path
                // is used as a String.Format template, the doubled braces become literal braces
                // around the index, so an argument of 2 yields x.Data.Zones[{2}]. This entry and
                // the rest of the AxNP group read SampleArray properties.
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AxNP.ProductiveArea", "Productive Area", "Prod Area", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AreaXNetPayRockVolume.ProductiveAreaSampleArray"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AxNP.ClosedArea", "Closed Area", "Closed Area", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AreaXNetPayRockVolume.ClosedAreaSampleArray"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AxNP.NetPay", "Net Pay", "Net Pay", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AreaXNetPayRockVolume.NetPaySampleArray"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AxNP.GrossInterval", "Gross Interval Thickness", "Gross Thickness", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AreaXNetPayRockVolume.GrossIntervalSampleArray"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AxNP.AvgNetThickness", "Avg Net Interval Thickness", "Net Thickness", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AreaXNetPayRockVolume.AverageNetThicknessSampleArray"));
                // Percent entries pass null as the sixth argument so that the unit can be given as
                // the seventh.
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AxNP.NetToGross", "Net/Gross Ratio", "N to G", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AreaXNetPayRockVolume.NetToGrossSampleArray", null, UnitOfMeasurement.Percent));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AxNP.GeometricCorrection", "Geometric Correction Factor", "GCF", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSampleArray", null, UnitOfMeasurement.Percent));
                // The Legacy key repeats the labels, unit and path of GeometricCorrection, so both
                // keys resolve to the same GeometricCorrectionFactorSampleArray.
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AxNP.GeometricCorrection_Legacy", "Geometric Correction Factor", "GCF", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSampleArray", null, UnitOfMeasurement.Percent));
                // Unlike the rest of the AxNP group, this entry points to a single Sample property
                // rather than a SampleArray.
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AxNP.NumberOfPayZones", "Number of Pay Zones", "#PZ", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample"));

                // The NRV group reads single Sample properties under Volume.NetRockVolume.
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.NRV.GrossRockVolume", "Gross Rock Volume", "GRV", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.NetRockVolume.GrossRockVolumeSample"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.NRV.NetToGross", "Net/Gross Ratio", "N to G", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.NetRockVolume.NetToGrossRatioSample", null, UnitOfMeasurement.Percent));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.NRV.PercentFill", "Percent Fill", "% Fill", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.NetRockVolume.PercentFillSample", null, UnitOfMeasurement.Percent));

                // The sixth argument is "N1" here, where the percent entries pass null. As a .NET
                // numeric format string, N1 would show 1234.56 as 1,234.6 in an English culture.
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AvD.ProductiveArea", "Productive Area", "Prod Area", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AvDRockVolume.ProductiveAreaSample", "N1"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AvD.GrossInterval", "Gross Interval Thickness", "Gr Thickness", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AvDRockVolume.GrossIntervalSample"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AvD.GrossRockVolume", "Gross Rock Volume", "GRV", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AvDRockVolume.GrossRockVolumeSample"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AvD.ColumnHeight", "Column Height", "HC Col Ht", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AvDRockVolume.ColumnHeightSample"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AvD.NetToGross", "Net/Gross Ratio", "N to G", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AvDRockVolume.NetToGrossSample", null, UnitOfMeasurement.Percent));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AvD.PercentFill", "Percent Fill Ratio", "% Fill", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AvDRockVolume.PercentFillSample", null, UnitOfMeasurement.Percent));
                // The three contact entries (gas-water, gas-oil and oil-water) carry no unit
                // argument.
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AvD.GasWaterContact", "Gas Water Contact", "GW Contact", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AvDRockVolume.GasWaterContactSample"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AvD.GasOilContact", "Gas Oil Contact", "GO Contact", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AvDRockVolume.GasOilContactSample"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("RockVolume.AvD.OilWaterContact", "Oil Water Contact", "OW Contact", "*** DESCRIPTION ***", "x.Data.Zones[{{{0}}}].Volume.AvDRockVolume.OilWaterContactSample"));

                // These keys sit under ReservoirProperties, but their paths read from
                // Zones[...].Yield. Their descriptions repeat the long labels.
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("ReservoirProperties.Porosity", "Porosity", "Porosity", "Porosity", "x.Data.Zones[{{{0}}}].Yield.PorositySample", null, UnitOfMeasurement.Percent));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("ReservoirProperties.HydrocarbonSaturation", "Hydrocarbon Saturation", "HC Sat", "Hydrocarbon Saturation", "x.Data.Zones[{{{0}}}].Yield.SaturationSample", null, UnitOfMeasurement.Percent));

                // Oil-side entries read from Yield.OilYield and gas-side entries from
                // Yield.GasYield. Note that SGCondensateRecoveryEfficiency reads OilYield, while
                // CondensateRecoveryEfficiency reads GasYield.
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("Yield.OilRecoveryEfficiency", "Oil Recovery Efficiency", "Oil Rec Eff", "***DESCRIPTION***", "x.Data.Zones[{{{0}}}].Yield.OilYield.RecoveryEfficiencySample", null, UnitOfMeasurement.Percent));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("Yield.GasRecoveryEfficiency", "Gas Recovery Efficiency", "Gas Rec Eff", "***DESCRIPTION***", "x.Data.Zones[{{{0}}}].Yield.GasYield.RecoveryEfficiencySample", null, UnitOfMeasurement.Percent));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("Yield.SolutionGasRecoveryEfficiency", "Soln Gas RE", "Soln Gas RE", "***DESCRIPTION***", "x.Data.Zones[{{{0}}}].Yield.OilYield.SolutionGasRecoveryEfficiencySample", null, UnitOfMeasurement.Percent));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("Yield.SGCondensateRecoveryEfficiency", "SG CND RE", "SG CND RE", "***DESCRIPTION***", "x.Data.Zones[{{{0}}}].Yield.OilYield.CondensateRecoveryEfficiencySample", null, UnitOfMeasurement.Percent));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("Yield.CondensateRecoveryEfficiency", "Cond Yield RE", "Cond Yield RE", "***DESCRIPTION***", "x.Data.Zones[{{{0}}}].Yield.GasYield.CondensateRecoveryEfficiencySample", null, UnitOfMeasurement.Percent));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("Yield.SolutionGasGOR", "Soln Gas GOR", "Soln Gas GOR", "***DESCRIPTION***", "x.Data.Zones[{{{0}}}].Yield.OilYield.SolutionGasGORSample"));
                // "N2" gives this value two decimal places if it is used as a .NET numeric format,
                // for example 1.2345 showing as 1.23.
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("Yield.FormationVolumeFactor", "FVF", "FVF", "***DESCRIPTION***", "x.Data.Zones[{{{0}}}].Yield.OilYield.FormationVolumeFactorSample", "N2"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("Yield.CondensateYield", "Cond (SG) Yield", "Cond (SG) Yield", "***DESCRIPTION***", "x.Data.Zones[{{{0}}}].Yield.GasYield.CondensateSample"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("Yield.CondensateFreeGasShrinkage", "Cond Shrink", "Cond Shrink", "***DESCRIPTION***", "x.Data.Zones[{{{0}}}].Yield.GasYield.FreeGasShrinkageSample", null, UnitOfMeasurement.Percent));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("Yield.CondensateFromSolutionGas", "Sol Gas Cond", "Sol Gas Cond", "***DESCRIPTION***", "x.Data.Zones[{{{0}}}].Yield.OilYield.CondensateSample"));
                ParameterService.CurrentMutable.AddOrReplace(new ParameterInfo("Yield.CondensateSolutionGasShrinkage", "SG Cond Shrink", "SG Cond Shrink", "***DESCRIPTION***", "x.Data.Zones[{{{0}}}].Yield.OilYield.SolutionGasShrinkageSample", null, UnitOfMeasurement.Percent));

                Log.Information("...Finished ParameterService Registrations.");

                //c Start ZenmeTixApp Initialization
                Log.Information("Starting ZenmeTixApp initialization.");
                // By this point the license, the aliases and every parameter registration are
                // already in place on the objects this call can see.
                ZenmeTixApp.Initialize(app);
                Log.Information("ZenmeTixApp Initialized.");

                Log.Information("Finishing ZenmeTixApp initialization.");
                // The second initialization phase follows the first directly, with nothing in
                // between.
                ZenmeTixApp.FinishInitialization();
                Log.Information("Finished ZenmeTixApp initialization.");

                //c Register app types AFTER initialize, since ZenmeTixApp.Initialize() is expected to be called before registration
                Registrations.RegisterAllTypes();
                Log.Information("Registered All Types");

                //c Create MainViewModel
                Locator.CurrentMutable.RegisterConstant(new MainViewModel(), typeof(MainViewModel));
                // RegisterConstant stores this one instance, so every Splat resolve of
                // MainViewModel returns the same object. Because it is created after
                // RegisterAllTypes, its constructor can already resolve the types registered
                // there.
                Log.Information("Registered MainViewModel");

                //c Create Correlation Service Governed by Volumetrics App
                CorrelationService.CurrentMutable = new CorrelationService<Models.IProspect>();
                // This replaces the static CorrelationService.CurrentMutable with a service typed
                // to Models.IProspect.
                Log.Information("Created New Correlation Service.");

                // With OnMainWindowClose, closing the main window ends the application even if
                // other windows are still open. This differs from WPF's default,
                // OnLastWindowClose.
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                Log.Information("Set Shutdown Mode.");

                // InitializeComponent loads App.xaml last, after all services exist. If it throws,
                // the catch below handles it like any other setup failure.
                InitializeComponent();
                Log.Information("Initialized Component.");
            }
            catch (Exception ex)
            {
                // Startup errors are logged and shown here, and the application then shuts down
                // rather than opening with some setup missing.
                Log.Error(ex, "There was a Startup error!");
                // The full exception, including the stack trace, goes to the log, while the user
                // sees only ex.Message.
                MessageBox.Show("There was a Startup error. The Application will now shutdown." + Environment.NewLine + Environment.NewLine + ex.Message, "Error", MessageBoxButton.OK);
                Current.Shutdown();
            }
        }

        /// <summary>
        /// WPF calls this after the constructor has finished, so the component licenses below are
        /// set only after the ZenmeTixApp setup and MainViewModel creation.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // These license keys are set before base.OnStartup raises the Startup event.
                Xceed.Wpf.DataGrid.Licenser.LicenseKey = "YOUR-XCEED-LICENSE-KEY";
                AppCenterHelper.StartAppCenter("YOUR-APPCENTER-APP-SECRET", "ZenmeTix.Volumetrics", Microsoft.AppCenter.LogLevel.Error);
                SciChart.Charting.Visuals.SciChartSurface.SetRuntimeLicenseKey("YOUR-SCICHART-RUNTIME-LICENSE-KEY");

                // By default, WPF formats bound numbers and dates as en-US whatever the user's
                // settings are. Overriding the default Language to the current culture changes
                // that, so under de-DE a bound 1234.5 shows as 1234,5. OverrideMetadata may be
                // called only once per type, so this line must run only once.
                FrameworkElement.LanguageProperty.OverrideMetadata(
                    typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

                // If any line above throws, this call is skipped and the Startup event is never
                // raised.
                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                // Unlike the constructor's handler, this one shows and logs the error but does not
                // call Shutdown.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                Log.Error(ex, "There was an error in OnStartup()");
            }
        }
    }
}
