/*
 * Runs a Monte Carlo volumetrics application: the constructor builds a daily rolling file logger
 * and reads config paths and a license URL from appsettings.json, and GetConfig merges a custom
 * config over the default one. A single Calculator, created in InitializeApp, is shared by all
 * simulator hooks. Between runs its chance generators return a constant 0.0. The pre-run hook
 * switches it to per-zone random generators and loads distributions. Each trial buffers the zone
 * RNGs around one Calculate call. The post-run hook computes low-tail percentiles from the stored
 * successful trials per active zone and restores the constant-chance setup.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Extensions;
using ZenmeTix.Random;
using ZenmeTix.Wpf;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Json;
using Volume = ZenmeTix.Volumetrics.Models.Volume;
using MathNet.Numerics.Statistics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NuGet.Versioning;
using Serilog;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZenmeTix.Volumetrics
{
  public class App : MonteCarloApp<IProspect, IAppConfig>
  {
    /// <summary>
    /// Assigned only in the constructor; if building the logger throws, a message box is shown,
    /// shutdown is requested and the constructor returns before any other field is set.
    /// </summary>
    public Logger Log { get; private set; }
    /// <summary>
    /// Set in the constructor only after the logger has been created.
    /// </summary>
    public static App Current { get; private set; }
    /// <summary>
    /// Called from InitializeApp. The calculator starts with the constant-chance setup, and
    /// finishCalculator is attached as its Finish step.
    /// </summary>
    private Calculator createCalculator()
    {
      var calc = new Calculator();
            calc.SerializerSettings = Serializer.Settings(Json.JsonSerializerExtensions.ShouldKeepConverters.Keep);

            calc.Setup = setupCalculatorForDeterministicRun;
      calc.Finish = finishCalculator;

      return calc;
    }
        /// <summary>
        /// Every chance generator factory ignores the zone and returns a ConstantValue of 0.0, so
        /// chance draws do not depend on any zone RNG outside a simulation run.
        /// </summary>
        private void setupCalculatorForDeterministicRun(Calculator calculator)
        {
            calculator.SharedChanceGeneratorFactory = (_) => new ConstantValue(0.0);
            calculator.ComplexTrapChanceGeneratorFactory = (_) => new ConstantValue(0.0);
            calculator.OverlappingContactsGeneratorFactory = (_) => new ConstantValue(0.0);
            calculator.ZoneChanceGeneratorFactory = (_) => new ConstantValue(0.0);
        }

        /// <summary>
        /// Runs from the simulator's pre-run hook. Setup is cleared here and set back to the
        /// deterministic setup by the post-run hook.
        /// </summary>
        private void setupCalculatorForProbabilisticRun(Calculator calculator)
        {
            calculator.Setup = null;
            calculator.Prospect = Prospects.Active;
            // Implied chances are recomputed on the active prospect before any trial reads them.
            ChanceCalculator.RecalculateComponentImpliedChances(calculator.Prospect);

            calculator.NumberOfSuccessfulTrials = 0;

            calculator.NumberOfSuccessfulTrials = this.Simulator.Engine.Trials;
            calculator.NumberOfTrials = this.Simulator.Engine.Trials;

            calculator.CurrentTrial = 0;
            // The fixed seed makes the trial-number sequence the same on every run.
            calculator.TrialNumberRnd = new System.Random(1981);

            // Each factory returns the zone's own generator, so chance draws follow that zone's
            // sequence, which the pre-run hook resets.
            calculator.SharedChanceGeneratorFactory = (zone) => zone.Random.SharedChanceRNG;
            calculator.ComplexTrapChanceGeneratorFactory = (zone) => zone.Random.ComplexTrapRNG;
            calculator.OverlappingContactsGeneratorFactory = (zone) => zone.Random.OverlappingContactsRNG;
            calculator.ZoneChanceGeneratorFactory = (zone) => zone.Random.ZoneChanceRNG;
        }

        private void finishCalculator(Calculator calculator)
    {
            var simulator = ZenmeTixApp.GetCurrent<App>().Simulator;
      IProspect prospect = ZenmeTixApp.GetCurrent<App>().Prospects.Active;

      // Stored before the storage check, so the gambler's-ruin trial count is set even when no
      // trial data exists.
      prospect.Data.NumberOfGamblersRuinTrials = calculator.ChanceCalculator.GetAnalyticNumberOfGamblersRuin(this.Simulator.Engine.Trials);

            // With no registered properties there is no trial data to read, and the percentile
            // fields are left unchanged.
            if (simulator.Storage.PropertyCount == 0)
                return;

            var results = simulator.Storage.GetTrialData<IProspect, IProspectResult>(prospect, x => x.Results).ToList();

      foreach (var zone in prospect.Data.Zones.Where(a => a.IsActive))
      {
        // The first stored record is excluded from the statistics.
        var zoneResults = results.Skip(1).Select(x => x.ZoneResults[zone.Guid]);

        // This is a return, not a continue: a zone with no results ends the loop, and later zones
        // keep their previous percentile values.
        if (zoneResults.Count() == 0)
          return;

        // Only trials with a successful geologic outcome enter the four arrays. The query is
        // re-enumerated for each array.
        var eurs = zoneResults.Where(y => y.GeologicOutcome.IsSuccessful).Select(x => x.Resources.HCEquivalentEUR).ToArray();
        var areas = zoneResults.Where(y => y.GeologicOutcome.IsSuccessful).Select(x => ((ZoneResult)x).ProductiveArea).ToArray();
        var avgNetPays = zoneResults.Where(y => y.GeologicOutcome.IsSuccessful).Select(x => ((ZoneResult)x).AvgNetPay).ToArray();
        var nrvs = zoneResults.Where(y => y.GeologicOutcome.IsSuccessful).Select(x => ((ZoneResult)x).Resources.NetRockVolume).ToArray();

        if (zone.Chances.GeologicChance != null)
        {
          // QuantileCustomInplace sorts the array in place, so the second block can reuse the same
          // arrays. With R7, h = (n-1)·p + 1. For 11 values and p = 0.10, h = 2, which gives the
          // second-smallest value. The 0.01 quantile goes into EUR_P99, and the 0.10 quantiles go
          // into the P90 fields.
          zone.Chances.GeologicChance.EUR_P99 = ArrayStatistics.QuantileCustomInplace(eurs, 0.01, QuantileDefinition.R7);
          zone.Chances.GeologicChance.Area_P90 = ArrayStatistics.QuantileCustomInplace(areas, 0.10, QuantileDefinition.R7);
          zone.Chances.GeologicChance.NetPay_P90 = ArrayStatistics.QuantileCustomInplace(avgNetPays, 0.10, QuantileDefinition.R7);
          zone.Chances.GeologicChance.NRV_P90 = ArrayStatistics.QuantileCustomInplace(nrvs, 0.10, QuantileDefinition.R7);
        }

        if (zone.Chances.SharedChance != null)
        {
          // When both chance objects exist, they receive identical values.
          zone.Chances.SharedChance.EUR_P99 = ArrayStatistics.QuantileCustomInplace(eurs, 0.01, QuantileDefinition.R7);
          zone.Chances.SharedChance.Area_P90 = ArrayStatistics.QuantileCustomInplace(areas, 0.10, QuantileDefinition.R7);
          zone.Chances.SharedChance.NetPay_P90 = ArrayStatistics.QuantileCustomInplace(avgNetPays, 0.10, QuantileDefinition.R7);
          zone.Chances.SharedChance.NRV_P90 = ArrayStatistics.QuantileCustomInplace(nrvs, 0.10, QuantileDefinition.R7);
        }
      }
    }

    /// <summary>
    /// Logging is set up before anything else, so later steps can log their failures.
    /// </summary>
    public App(string name, string version, Licensing.ILicense license = null, string supportEmail = null) : base(name, license)
    {
                try
                {
                    // The log file rolls daily and keeps at most 31 files. Its relative path
                    // resolves against the current directory.
                    Log = new LoggerConfiguration()
                    .WriteTo.File("Logs/CyleDex/CyleDexLog.txt",
                                      rollingInterval: RollingInterval.Day,
                                      retainedFileCountLimit: 31,
                                      outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                    .CreateLogger();

                }
                catch(Exception ex)
                {
                    MessageBox.Show("Error creating [../Logs/CyleDex/CyleDexLog.txt]. The Application will now shutdown." + Environment.NewLine + Environment.NewLine + ex.Message, "Error", MessageBoxButton.OK);
                    Application.Current.Shutdown();
                    return;
                }

                try
                {
                    Current = this;

                    AppVersion = version;
                    SupportEmail = supportEmail;
                    SaveFileExtension = "cyledex";
                    Log.Information("Current Directory: {CurrentDir}", Directory.GetCurrentDirectory());

                    var path = Path.Combine(Directory.GetCurrentDirectory(), "appsettings.json");
                    Log.Information("AppSettings Path: {path}", path);

                    // A missing file is only logged. ReadAllText then throws, and the catch below
                    // logs the error, leaving the config paths and license URL unset.
                    if (!File.Exists(path))
                        Log.Error("Cannot find file: {path}", path);

                    string json = File.ReadAllText(path);
                    JObject o = JObject.Parse(json);

                    // A missing key makes the JObject indexer return null, so ToString throws, and
                    // the catch below logs the exception.
                    var configPath = o["AppConfigPath"].ToString();
                    var customPath = o["AppCustomConfigPath"].ToString();
                    var url = o["RLMUrl"].ToString();

                    DefaultConfigFilePath = configPath;
                    Log.Information("Set DefaultConfigFilePath: {Path}", DefaultConfigFilePath);

                    CustomConfigFilePath = customPath;
                    Log.Information("Set CustomConfigFilePath: {Path}", CustomConfigFilePath);

                    LicenseURL = url;
                    Log.Information("Set LicenseURL: {url}", url);
                }
                catch (Exception e)
                {
                    // The exception is logged and construction completes, keeping whatever values
                    // were assigned before the failure.
                    Log.Error(e, "There was a error at Volumetrics.App()!");
                }
            }

    public IPortfolioCollection<IProspect> Prospects => base.Portfolios;
    public Calculator Calculator { get; private set; }
    public string LicenseURL {get;set;}
    public string DefaultConfigFilePath { get; set; }
    public string CustomConfigFilePath { get; set; }

        /// <summary>
        /// The base registrations are made first, and the application's own types are registered
        /// after them.
        /// </summary>
        protected override void ConfigureApplicationContainer(TinyIoC.TinyIoCContainer container)
    {
      base.ConfigureApplicationContainer(container);
      Registrations.RegisterAllTypes(container);
    }

    protected override JsonSerializer GetSerializer() => new Serializer(Container);

        /// <summary>
        /// Loads the default config, then a custom config if one exists. Every allowed distribution
        /// key that is missing from the custom config is copied over from the default. For example,
        /// if the default has A and B and the custom has B, the result holds the custom B and the
        /// default A.
        /// </summary>
        protected override IAppConfig GetConfig()
        {
            var defaultConfig = AppConfig.LoadFromFile(DefaultConfigFilePath, Serializer.Settings());
            IAppConfig appConfig;

            // An empty path falls back to corp.config.json, resolved against the current
            // directory. A null path is left as is, File.Exists returns false for it, and the
            // default config is used.
            if (CustomConfigFilePath == "")
            {
                CustomConfigFilePath = "corp.config.json";
            }

            if (File.Exists(CustomConfigFilePath))
            {
                appConfig = AppConfig.LoadFromFile(CustomConfigFilePath, Serializer.Settings());

                foreach (var distribution in defaultConfig.AllowedDistributions)
                {
                    if (appConfig.AllowedDistributions.ContainsKey(distribution.Key) == false)
                    {
                        appConfig.AllowedDistributions.Add(distribution);
                    }
                }
            }
            else
            {
                appConfig = defaultConfig;
            }

            return appConfig;
        }

    protected override IPortfolioLoader<IProspect> GetLoader(JsonSerializer serializer)
    {
      var loader = new DataLoader(serializer);
      
      // After loading, every zone, active or not, takes the random sequence option from the
      // prospect's distribution settings.
      loader.PostLoadActions.Add((x) => 
      {
        foreach (var zone in x.Data.Zones)
        {
          zone.Random.RandomNumberSequenceOption = x.Config.DistributionSettings.RandomNumberSequenceOption;
        }
      });

      return loader;
    }

    /// <summary>
    /// Each call creates new storage. GetSimulator calls this once per simulator.
    /// </summary>
    public ITrialDataStorage GetTrialDataStorage() 
      => new BsonEncodedTrialDataStorage() { SerializerSettings = Serializer.Settings() };

    public override ISimulator GetSimulator()
    {
      var simulator = new Simulator(Config, GetTrialDataStorage(), getRandom);
      // The pre-run order matters. The calculator is configured, results are registered for the
      // run's trial count, distributions are rebuilt, and the RNGs are reset before any trial
      // draws from them.
      simulator.PreRunActions.Add((_) =>
      {
        var distributionsMaps = ZenmeTixApp.GetCurrent<App>().Prospects.Active.Distributions;

        foreach (var zone in Prospects.Active.Data.Zones.Where(x => x.IsActive &&
                  x.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AreaXNet))
        {
          zone.Volume.AreaXNetPayRockVolume.ResetArrays();
        }

        // This also sets the trial counts and the seeded trial-number generator.
        setupCalculatorForProbabilisticRun(Calculator);

        // Save result data from calcs
        simulator.Storage.Register<IProspect, IProspectResult>(Prospects.Active, x => x.Results, simulator.Engine.Trials);

        // Load Distributions
        LoadDistributionsFromMap();

        // Reset RNGs
        Prospects.Active.Data.Zones.ForEach(x => x.Random.ResetAllRNGs());

        // Save already generated variables for GOC
        foreach (var zone in Prospects.Active.Data.Zones.Where(x => x.IsActive &&
                    (x.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDGRV ||
                    x.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopDepth ||
                    x.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopAndBaseDepth) &&
                    Products.HasGas(x.ProductIdentification.Products) &&
                    Products.IsPrimaryOilAndGas(x.ProductIdentification.Products)))
        {
          // Builds the data path of the gas-oil contact sample. Only an enabled distribution
          // mapped to exactly that path supplies the parameters stored on the model.
          var path = zone.To(nameof(Zone.Volume), nameof(Volume.VolumeModel.AvDRockVolume), nameof(Volume.AreaVsDepthRockVolumeModel.GasOilContactSample));

          var distribution = Prospects.Active.Distributions.FirstOrDefault(y => y.Property == path && y.IsEnabled);

          if (distribution != null)
            zone.Volume.AvDRockVolume.GasOilContactParameters = distribution.Parameters;
        }

        // Save the properties used.
        Prospects.Active.Data.Zones.ForEach(x => ((Zone)x).SetUsedProperties());

      });
      // Buffering starts on all zones before each trial. The post-trial hook returns the buffered
      // values, so the two hooks form a pair.
      simulator.PreTrialActions.Add((_) =>
      {
        Prospects.Active.Data.Zones.ForEach(x => x.Random.StartBuffering());

        foreach (var zone in Prospects.Active.Data.Zones.Where(x => x.IsActive &&
          x.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AreaXNet))
        {
          zone.Volume.AreaXNetPayRockVolume.ResetArrays();
        }
      });
      // One Calculate call runs per trial, using the shared calculator.
      simulator.Engine.Calculations.Add((_) => Calculator.Calculate());
      simulator.PostTrialActions.Add((_) => Prospects.Active.Data.Zones.ForEach(x => x.Random.ReturnBuffered()));
      // The percentiles are computed first, and only then is the deterministic setup restored for
      // calculations outside a run.
      simulator.PostRunActions.Add((_) =>
      {
        finishCalculator(Calculator);
        Calculator.Setup = setupCalculatorForDeterministicRun;
      });

      return simulator;
    }

    private List<IDistributionMapping> Original_OilWaterContactDistributions { get; set; } = new List<IDistributionMapping>();
    private List<IDistributionMapping> New_OilWaterContactDistributions { get; set; } = new List<IDistributionMapping>();
    private List<IDistributionMapping> Original_GasOilContactDistributions { get; set; } = new List<IDistributionMapping>();
    private List<IDistributionMapping> New_GasOilContactDistributions { get; set; } = new List<IDistributionMapping>();

    /// <summary>
    /// The zone is taken from the first correlated parameter's data path. Yield is tested before
    /// Volume, so a path containing both names gets YieldRNG. A path containing neither name throws
    /// NotSupportedException.
    /// </summary>
    private System.Random getRandom(ICorrelation correlation)
    {
      var zoneId = ((string)correlation.Parameters[0].DataPath).GetZoneId();

      var isYield = correlation.Parameters[0].DataPath.Contains(nameof(Zone.Yield));
      var isVolume = correlation.Parameters[0].DataPath.Contains(nameof(Zone.Volume));

      ZoneRandom random = ZenmeTixApp.GetCurrent<App>().Prospects.Active.Data.Zones[zoneId].Random;
      if (isYield) return random.YieldRNG;
      if (isVolume) return random.VolumeRNG;
      throw new NotSupportedException("No random number generator is available for the correlated parameter.");
    }

    /// <summary>
    /// The base initialization runs first. Then the shared calculator is created and the serializer
    /// settings are registered in the global container.
    /// </summary>
    protected override void InitializeApp()
    {
      base.InitializeApp();

      Calculator = createCalculator();

      ZenmeTix.TinyIoC.TinyIoCContainer.Current.Register(Serializer.Settings());
    }

    /// <summary>
    /// Clears all variables and correlations, then loads distributions zone by zone. Only active
    /// zones are visited.
    /// </summary>
    public void LoadDistributionsFromMap()
    {
      var prospect = Prospects.Active;

      Simulator.RemoveAllVariables();

      Simulator.VariablesAndCorrelations.Correlations.Clear();


      var activeZones = prospect.Data.Zones.Where(x => x.IsActive);

      foreach (var zone in activeZones)
      {
        // Each active zone loads the enabled mappings whose property contains its Uid, drawing
        // from that zone's MonteCarloRNG.
        Simulator.LoadDistributionsFromMap(prospect.Distributions,
          prospect,
          base.DistributionFactory,
          zone.Random.MonteCarloRNG,
          (mapping) =>
          {
            if (!zone.IsActive && mapping.Property.GetZoneId() != zone.Uid)
            {
              return null;
            }

            // The mapping's property path string is turned into an expression on the prospect.
            return ZenmeTix.Helpers.Reflection.ExpressionFromString<IProspect>(prospect, mapping.Property);
          }, 
          (x) => x.IsEnabled && x.Property.Contains(zone.Uid.ToString()));
      }

      // Correlations are added once, after the variables for all zones have been loaded.
      Simulator.AddCorrelations(prospect.Correlations);
    }
  }
}
