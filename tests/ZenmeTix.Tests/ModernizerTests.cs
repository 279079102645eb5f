using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NuGet.Versioning;
using Serilog;
using Xunit;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.TinyIoC;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Modernizer;
using ZenmeTix.Volumetrics.Modernizer.Models;
using ModernizerHelpers = ZenmeTix.Volumetrics.Modernizer.Helpers;

namespace ZenmeTix.Tests
{
    public class ModernizerTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("ModernizerTests").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        // ModernizerApp's constructor builds the volumetrics App and reports failures in WPF message
        // boxes, which can't run here: the test gives the instance the same settings the constructor
        // would (config paths from appsettings, the app's serializer, the log) and makes it Current.
        private ModernizerApp useModernizerApp(string customConfigPath, string defaultConfigPath, JsonSerializer serializer = null)
        {
            var app = (ModernizerApp)RuntimeHelpers.GetUninitializedObject(typeof(ModernizerApp));
            void set(string name, object value) => typeof(ModernizerApp).GetProperty(name).SetValue(app, value);
            set(nameof(ModernizerApp.Files), new System.Collections.Generic.List<FileData>());
            set(nameof(ModernizerApp.CustomConfigFilePath), customConfigPath);
            set(nameof(ModernizerApp.DefaultConfigFilePath), defaultConfigPath);
            set(nameof(ModernizerApp.Serializer), serializer);
            set(nameof(ModernizerApp.Log), new LoggerConfiguration().CreateLogger());
            typeof(ModernizerApp).GetProperty(nameof(ModernizerApp.Current)).SetValue(null, app);
            return app;
        }

        // The config upgrade as MainWindow runs it: every registered config modernizer, oldest first.
        private static bool runConfigModernizers() =>
            Registrations_ConfigModernizer.ConfigModernizers.All(m => (bool)m.Item2.Invoke(null, null));

        private string write(string name, JToken json)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, json.ToString());
            return path;
        }

        private static JObject distribution(string name, params string[] distributions) =>
            new JObject { ["Name"] = name, ["Description"] = "", ["Distributions"] = new JArray(distributions) };

        private static JObject correlation(string primary, string secondary, double minimumRho) => new JObject
        {
            ["Primary"] = primary, ["Secondary"] = secondary, ["IsReadOnly"] = false,
            ["DefaultRho"] = 0.5, ["MinimumRho"] = minimumRho, ["MaximumRho"] = 1.0, ["IsEnabled"] = true,
        };

        private static JObject chance(string name, params JObject[] components) =>
            new JObject { ["Name"] = name, ["Components"] = new JArray(components) };

        private static JObject simpleChance(string name) => new JObject { ["Name"] = name, ["Chance"] = 1.0 };

        // A custom config as old as the config modernizer takes it: a bare date as version,
        // "Volumetrics" and "Sample" names, the old distribution names.
        private static JObject oldCustomConfig() => new JObject
        {
            ["Version"] = "20200701",
            ["AllowedDistributions"] = new JObject
            {
                ["Volumetrics.GasExpansionFactor"] = distribution("Gas Expansion Factor", "lognormal (P90 & P10) ", "beta - pert(min, mode, max)"),
                ["RockVolume.NetRockVolumeSample"] = distribution("Net Rock Volume", "uniform (P90 & P10)"),
                ["RockVolume.OilProportionPercentSample"] = distribution("Oil Proportion", "uniform (min & max)"),
            },
            ["CorrelationDefinitions"] = new JArray(correlation("Volumetrics.OilRecoveryEfficiency", "Volumetrics.GasRecoveryEfficiency", 0)),
            ["TextInputLibrary"] = new JObject(),
            ["LocalGeologicChanceTemplates"] = new JObject
            {
                ["Universal"] = chance("Universal",
                    chance("Reservoir", simpleChance("Presence")),
                    chance("Timing/Migration", simpleChance("Timing"), simpleChance("Migration"), simpleChance("Seal"))),
            },
        };

        private static JObject defaultConfig() => new JObject
        {
            ["Version"] = "v1.3.20221003",
            ["AllowedDistributions"] = new JObject
            {
                ["RockVolume.AvD.OilProportion"] = distribution("Oil Proportion", "normal (P90 & P10)"),
            },
            ["CorrelationDefinitions"] = new JArray(correlation("RockVolume.NRV.GrossRockVolume", "RockVolume.NRV.NetToGross", -1)),
        };

        // Modernizing a config: an old custom config is found too old by its own version, upgraded
        // step by step by the registered modernizers and saved at the current version.
        [Fact]
        public void Old_custom_config_is_upgraded_step_by_step_to_the_current_version()
        {
            var customPath = write("corp.config.json", oldCustomConfig());
            var defaultPath = write("config.json", defaultConfig());
            useModernizerApp(customPath, defaultPath);

            Assert.True(ModernizerHelpers.ShouldUpdate(customPath, FileType.CustomConfig));

            Assert.True(runConfigModernizers());

            Assert.Equal(new SemanticVersion(1, 3, 20221003), Files.GetVersionFromFile_Config(customPath));
            Assert.False(ModernizerHelpers.ShouldUpdate(customPath, FileType.CustomConfig));

            var config = JObject.Parse(File.ReadAllText(customPath));
            var distributions = (JObject)config["AllowedDistributions"];
            Assert.Null(distributions["Volumetrics.GasExpansionFactor"]);
            Assert.Equal(new[] { "lognormal (P90 & P10)", "beta-pert (percentiles)" },
                distributions["Yield.GasExpansionFactor"]["Distributions"].Values<string>());
            Assert.Null(distributions["RockVolume.NetRockVolumeSample"]);
            Assert.NotNull(distributions["RockVolume.NRV.NetRockVolume"]);
            Assert.NotNull(distributions["RockVolume.AxNP.GeometricCorrection_Legacy"]);
            Assert.Null(distributions["RockVolume.OilProportionPercentSample"]);
            Assert.Equal(new[] { "uniform (min & max)" }, distributions["RockVolume.AvD.OilProportion"]["Distributions"].Values<string>());

            var correlations = config["CorrelationDefinitions"].ToDictionary(c => (string)c["Primary"] + "|" + (string)c["Secondary"]);
            Assert.Equal(-1.0, (double)correlations["Yield.OilRecoveryEfficiency|Yield.GasRecoveryEfficiency"]["MinimumRho"]);
            Assert.Contains("RockVolume.NRV.GrossRockVolume|RockVolume.NRV.NetToGross", correlations.Keys);

            Assert.Equal(new[] { "Exploration", "Exploitation", "Appraisal", "Development" },
                config["TextInputLibrary"]["Prospect_ProspectType"]["Items"].Select(i => (string)i["Value"]));
            var timing = config["LocalGeologicChanceTemplates"]["Universal"]["Components"][1]["Components"];
            Assert.Equal("Preservation from Degradation", (string)timing.Last["Name"]);
            Assert.Equal(4, timing.Count());
        }

        // A custom config file that is not a config (not JSON) is refused: the upgrade reports
        // failure and leaves the file as it was.
        [Fact]
        public void File_that_is_not_a_config_is_refused_and_left_unchanged()
        {
            var customPath = Path.Combine(dir, "corp.config.json");
            File.WriteAllText(customPath, "Zone,Area\nA,12\n");
            useModernizerApp(customPath, write("config.json", defaultConfig()));

            Assert.False(runConfigModernizers());
            Assert.Equal("Zone,Area\nA,12\n", File.ReadAllText(customPath));
        }

        // The serializer the volumetrics App gives ModernizerApp: its container holds the types of
        // the core, Monte Carlo and volumetrics parts (App.Initialize registers the same).
        private static JsonSerializer appSerializer()
        {
            var container = new TinyIoCContainer();
            ZenmeTix.Registrations.RegisterTypes(container);
            ZenmeTix.MonteCarlo.Registrations.RegisterTypes(container);
            ZenmeTix.Volumetrics.Registrations.RegisterAllTypes(container);
            return new ZenmeTix.Volumetrics.Serializer(container);
        }

        private static DistributionMapping mapping(string property, IDistributionParameters parameters) =>
            new DistributionMapping { Property = property, Parameters = parameters, IsEnabled = true, IsActive = true };

        // A prospect file in the oldest form these tests can take (v1.1.20211231: the step before it
        // asks in a WPF message box): legacy product codes, a PERT distribution switched off, a porosity
        // distribution without its "Sample" name, a repeated distribution, the old NRV area sample and
        // a porosity-saturation correlation as the program writes it (Parameters).
        private (string path, Guid zone) writeOldProspect(JsonSerializer serializer)
        {
            var prospect = new Prospect();
            var zone = new Zone("Zone A", prospect);
            prospect.Data.Zones.Add(zone);
            prospect.Data.Metadata.Name = "Old Prospect";
            prospect.Data.Metadata.SetAppVersion("v1.1.20211231");
            var zonePath = $"Data.Zones[{zone.Guid}]";
            prospect.Distributions.Add(mapping(zonePath + ".Yield.Porosity", new NormalParameters.WithMeanStdDev(0.2, 0.02)));
            prospect.Distributions.Add(new DistributionMapping { Property = zonePath + ".Yield.OilYield.RecoveryEfficiencySample", Parameters = new BetaPertParameters(0.1, 0.3, 0.5), IsEnabled = true, IsActive = false });
            prospect.Distributions.Add(mapping(zonePath + ".Volume.AreaXNetPayRockVolume.NetPaySample", new UniformParameters.WithMinMax(10, 20)));
            prospect.Distributions.Add(mapping(zonePath + ".Volume.AreaXNetPayRockVolume.NetPaySample", new UniformParameters.WithMinMax(30, 40)));
            prospect.Distributions.Add(mapping(zonePath + ".Volume.NetRockVolume.ProductiveAreaSample", new UniformParameters.WithMinMax(100, 200)));
            prospect.Correlations.Add(new Correlation(zonePath + ".Yield.PorositySample", zonePath + ".Yield.SaturationSample", 0.6));

            var json = JObject.FromObject(prospect, serializer);
            var zoneJson = json["Data"]["Zones"][0];
            zoneJson["ProductIdentification"]["PrimaryProducts"] = 2;
            zoneJson["ProductIdentification"]["SecondaryProducts"] = new JObject
            {
                ["SolutionGas"] = true, ["CondensateFromFreeGas"] = false, ["CondensateFromSolutionGas"] = false,
            };
            zoneJson["Volume"]["NetRockVolume"]["ProductiveAreaSample"] = 123.5;
            return (write("Old Prospect.rosera", json), zone.Guid);
        }

        // Modernizing a prospect: a prospect named on the command line is queued as outdated, upgraded
        // as MainWindow does it (first run, every registered modernizer, the app version stamped) and
        // comes out current, with what each step moves.
        [Fact]
        public void Old_prospect_is_queued_and_upgraded_step_by_step_to_the_current_version()
        {
            var serializer = appSerializer();
            useModernizerApp(null, null, serializer);
            var (path, zoneId) = writeOldProspect(serializer);
            var current = Registrations_ProspectModernizer.ProspectModernizers.Last().Item1;

            var file = Files.GetFileData(path);
            Assert.Equal((FileType.ProspectFile, UpdateStatus.Outdated, "Old Prospect", "1.1.20211231", current.ToString()),
                (file.Type, file.Status, file.Name, file.OldVersion, file.NewVersion));

            Assert.True(ZenmeTix.Volumetrics.Modernizer.Modernizers_RoseRA.FirstRun.Update(file));
            foreach (var (_, modernizer) in Registrations_ProspectModernizer.ProspectModernizers)
                Assert.True((bool)modernizer.Invoke(null, new object[] { file }));
            Assert.True(Files.InsertVersionIntoFile(file.Path, current.ToString()));

            Assert.Equal(current, Files.GetVersionFromFile_Prospect(path));
            Assert.False(ModernizerHelpers.ShouldUpdate(path, FileType.ProspectFile));
            Assert.Equal(UpdateStatus.Current, Files.GetFileData(path).Status);

            var prospect = JObject.Parse(File.ReadAllText(path)).ToObject<Prospect>(serializer);
            var zone = prospect.Data.Zones[zoneId];
            Assert.Equal(new[] { ZenmeTix.Volumetrics.Products.PrimaryOil, ZenmeTix.Volumetrics.Products.PrimaryGas, ZenmeTix.Volumetrics.Products.SolutionGas },
                zone.ProductIdentification.Products);
            Assert.Equal(123.5, zone.Volume.NetRockVolume.CrossCheckProductiveAreaSample);

            var zonePath = $"Data.Zones[{zoneId}]";
            var byProperty = prospect.Distributions.ToLookup(d => d.Property);
            Assert.Single(byProperty[zonePath + ".Yield.PorositySample"]);
            var pert = byProperty[zonePath + ".Yield.OilYield.RecoveryEfficiencySample"].Single();
            Assert.IsType<SpikingDistributionParameters<BetaPertParameters.WithPercentiles>>(pert.Parameters);
            Assert.Equal((true, false), (pert.IsEnabled, pert.IsActive));
            Assert.Equal(10, ((UniformParameters.WithMinMax)byProperty[zonePath + ".Volume.AreaXNetPayRockVolume.NetPaySample"].Single().Parameters).Minimum);
            Assert.Empty(byProperty[zonePath + ".Volume.NetRockVolume.ProductiveAreaSample"]);
            Assert.Single(byProperty[zonePath + ".Volume.NetRockVolume.CrossCheckProductiveAreaSample"]);
            Assert.Equal(new[] { zonePath + ".Yield.PorositySample", zonePath + ".Yield.SaturationSample" },
                prospect.Correlations.Single().Parameters.Select(p => (string)p.DataPath));
        }

        private static void runStep(string step, string path) =>
            typeof(ZenmeTix.Volumetrics.Modernizer.Modernizers_CyleDex.u1_3_20220803)
                .GetMethod(step, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { path });

        // An old prospect (before the spiking parameters were flattened) with a spiking uniform
        // geometric correction factor, a spiking triangular and a spiking PERT: the flattening step
        // replaces the first by a spiking P90/P10 uniform over the same bounds, turns the others into
        // a plain triangular and PERT with their base's minimum, likeliest and maximum, and keeps the
        // other distributions. The steps are run on their own, as the whole update also runs a step
        // that needs a WPF message box; the product step runs first, as in the update, and still
        // rebuilds the products from the legacy codes.
        [Fact]
        public void Old_spiking_mappings_are_flattened_and_the_geometric_correction_factor_becomes_a_spiking_P90_P10_uniform()
        {
            var serializer = appSerializer();
            useModernizerApp(null, null, serializer);
            var (path, zoneId) = writeOldProspect(serializer);
            var json = JObject.Parse(File.ReadAllText(path));
            var gcf = $"Data.Zones[{zoneId}].Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSampleArray";
            var netToGross = $"Data.Zones[{zoneId}].Volume.NetRockVolume.NetToGrossSample";
            var saturation = $"Data.Zones[{zoneId}].Yield.SaturationSample";
            JObject spiking(string property, string baseType, double min, double max, double likeliest = 1) => new JObject
            {
                ["Property"] = property, ["IsEnabled"] = true, ["IsActive"] = true,
                ["Parameters"] = new JObject
                {
                    ["$type"] = $"ZenmeTix.MonteCarlo.Distributions.SpikingDistributionParameters`1[[ZenmeTix.MonteCarlo.Distributions.{baseType}, ZenmeTix.MonteCarlo]], ZenmeTix.MonteCarlo",
                    ["BaseDistribution"] = new JObject { ["Minimum"] = min, ["Likeliest"] = likeliest, ["Maximum"] = max },
                },
            };
            ((JArray)json["Distributions"]).Insert(0, spiking(gcf, "UniformParameters", 0.5, 1.5));
            ((JArray)json["Distributions"]).Insert(1, spiking(netToGross, "TriangularParameters", 0.2, 0.8, 0.5));
            ((JArray)json["Distributions"]).Insert(2, spiking(saturation, "BetaPertParameters", 0.1, 0.6, 0.3));
            File.WriteAllText(path, json.ToString());

            runStep("modernize_lt_1_3_20220409", path);
            runStep("modernize_lt_1_1_20200506", path);

            var prospect = JObject.Parse(File.ReadAllText(path)).ToObject<Prospect>(serializer);
            Assert.Equal(new[] { ZenmeTix.Volumetrics.Products.PrimaryOil, ZenmeTix.Volumetrics.Products.PrimaryGas, ZenmeTix.Volumetrics.Products.SolutionGas },
                prospect.Data.Zones[zoneId].ProductIdentification.Products);
            Assert.Equal(8, prospect.Distributions.Count());
            var parameters = Assert.IsType<SpikingDistributionParameters<UniformParameters.WithPercentiles.P90P10>>(
                prospect.Distributions.Single(d => d.Property == gcf).Parameters);
            Assert.Equal((0.5, 1.5, 0.5, 1.5), (parameters.Minimum, parameters.Maximum, parameters.BaseDistribution.Value1, parameters.BaseDistribution.Value2));
            var triangular = Assert.IsType<TriangularParameters>(prospect.Distributions.Single(d => d.Property == netToGross).Parameters);
            Assert.Equal((0.2, 0.5, 0.8), (triangular.Minimum, triangular.Likeliest, triangular.Maximum));
            var pert = Assert.IsType<BetaPertParameters>(prospect.Distributions.Single(d => d.Property == saturation).Parameters);
            Assert.Equal((0.1, 0.3, 0.6), (pert.Minimum, pert.Likeliest, pert.Maximum));
        }

        // An old prospect (before the AvD groups got their contacts and the area x net pay groups the
        // number of pay zones) with an AvD group, an area x net pay group already holding the pay zones
        // and one without: the two steps give each group lacking them the new parameters beside its
        // own, named as the other old parameters are, also after a group that was already fixed.
        [Fact]
        public void Old_rock_volume_correlation_groups_get_their_new_parameters_at_their_own_paths_and_names()
        {
            var serializer = appSerializer();
            useModernizerApp(null, null, serializer);
            var (path, zoneId) = writeOldProspect(serializer);
            var prospect = JObject.Parse(File.ReadAllText(path)).ToObject<Prospect>(serializer);
            var axnp = $"x.Data.Zones[{{{zoneId}}}].Volume.AreaXNetPayRockVolume.";
            var avd = $"x.Data.Zones[{{{zoneId}}}].Volume.AvDRockVolume.";
            Correlation group(string paths, string codes, string codeSuffix, params string[] names)
            {
                var correlation = new Correlation { CorrelationMatrix = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseIdentity(names.Length) };
                foreach (var name in names)
                    correlation.Parameters.Add((DataPath)(paths + name + "Sample"), codes + name + codeSuffix);
                return correlation;
            }
            var payNames = new[] { "ProductiveArea", "NetPay", "GrossInterval", "AvgNetThickness", "NetToGross", "GeometricCorrection" };
            prospect.Correlations.Add(group(axnp, "RockVolume.", "Sample", payNames.Append("NumberOfPayZones").ToArray()));
            prospect.Correlations.Add(group(axnp, "RockVolume.", "Sample", payNames));
            prospect.Correlations.Add(group(avd, "RockVolume.AvD.", "", "ColumnHeight", "GrossRockVolume", "NetToGross", "OilProportion", "GasProportion"));
            Assert.True(Files.SaveProspect(path, "v1.1.20210914", prospect));

            runStep("modernize_lt_1_1_20210915", path);
            runStep("modernize_lt_1_1_20211229", path);

            var groups = JObject.Parse(File.ReadAllText(path)).ToObject<Prospect>(serializer).Correlations
                .Select(c => c.Parameters.Select(p => ((string)p.DataPath, p.CodeName)).ToList()).ToList();
            Assert.Equal(2, groups.Count(g => g.Count == 7 && g.Contains((axnp + "NumberOfPayZonesSample", "RockVolume.NumberOfPayZonesSample"))));
            Assert.Equal(new[] { "PercentFill", "GasWaterContact", "GasOilContact", "OilWaterContact" }.Select(n => avd + n + "Sample"),
                groups.Single(g => g.Count == 9).Skip(5).Select(p => p.Item1));
        }

        // Modernizing a results file: a results archive with an old prospect is listed without touching the
        // files beside it and upgraded as MainWindow does it (prospect extracted, every registered
        // modernizer run on the extract): the old NRV area sample comes from the prospect as stored
        // and a repeated area-sample distribution, removed by the earlier step, is not brought back.
        [Fact]
        public void Old_results_file_is_listed_and_its_prospect_upgraded_from_the_stored_json()
        {
            var serializer = appSerializer();
            useModernizerApp(null, null, serializer);
            var (prospectPath, zoneId) = writeOldProspect(serializer);
            var prospectJson = JObject.Parse(File.ReadAllText(prospectPath));
            var areaDistribution = ((JArray)prospectJson["Distributions"]).Single(d => ((string)d["Property"]).EndsWith("ProductiveAreaSample"));
            ((JArray)prospectJson["Distributions"]).Add(areaDistribution.DeepClone());

            var path = Path.Combine(dir, "Results.zip");
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("Results").Open()))
                writer.Write(new JObject { ["Instance"] = prospectJson, ["StateStore"] = new JArray() }.ToString());
            var besideArchive = write("Results", new JObject { ["Note"] = "mine" });

            var file = Files.GetFileData(path);
            Assert.Equal((FileType.ResultsFile, UpdateStatus.Outdated, "1.1.20211231"), (file.Type, file.Status, file.OldVersion));
            Assert.Equal("mine", (string)JObject.Parse(File.ReadAllText(besideArchive))["Note"]);

            var extract = Path.Combine(dir, "TempProspect.rosera");
            // Written as ExtractProspectToFile writes it, through the model (which needs the running
            // App for an unset version).
            Assert.True(Files.SaveProspect(extract, "v1.1.20211231", prospectJson.ToObject<Prospect>(serializer)));
            file.Path = extract;
            foreach (var (_, modernizer) in Registrations_ProspectModernizer.ProspectModernizers)
                Assert.True((bool)modernizer.Invoke(null, new object[] { file }));

            var prospect = JObject.Parse(File.ReadAllText(extract)).ToObject<Prospect>(serializer);
            Assert.Equal(123.5, prospect.Data.Zones[zoneId].Volume.NetRockVolume.CrossCheckProductiveAreaSample);
            Assert.Single(prospect.Distributions, d => d.Property == $"Data.Zones[{zoneId}].Volume.NetRockVolume.CrossCheckProductiveAreaSample");
        }
    }
}
