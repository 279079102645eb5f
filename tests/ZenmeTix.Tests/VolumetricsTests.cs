using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;
using ZenmeTix.Json;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.TinyIoC;
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;

namespace ZenmeTix.Tests
{
    /// <summary>
    /// ZenmeTix.Volumetrics (the volumetrics model). The volumetrics App itself cannot be built here (its
    /// constructor and DataLoader.FromFile hold MessageBox calls, a WPF type), so the tests join the
    /// classes as the App does: its container registrations, its Serializer, the shipped
    /// config.json read by AppConfig.LoadFromFile, the DataLoader, the Calculator and the Simulator.
    /// </summary>
    public class VolumetricsTests
    {
        // The App's container registrations and Serializer, as every part's tests use them.
        internal static Serializer NewSerializer()
        {
            var container = new TinyIoCContainer();
            ZenmeTix.Registrations.RegisterTypes(container);
            ZenmeTix.MonteCarlo.Registrations.RegisterTypes(container);
            ZenmeTix.Volumetrics.Registrations.RegisterAllTypes(container);
            return new Serializer(container);
        }

        private static IAppConfig LoadConfig(Serializer serializer)
            => AppConfig.LoadFromFile("config.json", serializer.Settings());

        /// <summary>A prospect with one net-rock-volume zone per name, set up as the setup view does.</summary>
        private static Prospect NewProspect(IAppConfig config, params string[] zoneNames)
        {
            var prospect = Prospect.CreateDefault("Test Prospect", null, config);
            foreach (var name in zoneNames)
            {
                var zone = new Zone(name, prospect);
                zone.Random = new ZoneRandom();
                zone.Chances.GeologicChance = config.LocalGeologicChanceTemplates["Universal"].Copy();
                zone.Volume.RockVolumeEvaluationMethod = VolumeEvaluationMethod.NetRockVolume;
                zone.Volume.NetRockVolume.Method = NetRockVolumeMethod.GRVNet2GrossPctFill;
                zone.Volume.NetRockVolume.GrossRockVolumeSample = 1000;
                zone.Volume.NetRockVolume.NetToGrossRatioSample = 0.6;
                zone.Volume.NetRockVolume.PercentFillSample = 0.5;
                zone.Volume.NetRockVolume.OilProportionPercentSample = 1.0;
                zone.Yield.PorositySample = 0.2;
                zone.Yield.SaturationSample = 0.8;
                zone.Yield.OilYield.FormationVolumeFactorSample = 1.25;
                zone.Yield.OilYield.RecoveryEfficiencySample = 0.3;
                prospect.Data.Zones.Add(zone);
            }
            return prospect;
        }

        /// <summary>Sets the sub-chances of a zone's geologic chance, component by component.</summary>
        private static void SetChances(IZone zone, params double[] componentChances)
        {
            for (var i = 0; i < componentChances.Length; i++)
            {
                foreach (var simple in zone.Chances.GeologicChance.Components[i].Components)
                {
                    simple.Chance = componentChances[i];
                }
            }
        }

        // Zones are added to and removed from the prospect.
        [Fact]
        public void ZonesAreAddedAndRemoved()
        {
            var prospect = NewProspect(LoadConfig(NewSerializer()), "Zone 1", "Zone 2", "Zone 3");
            var second = prospect.Data.Zones[1];
            var third = prospect.Data.Zones[2];

            prospect.Data.Zones.Remove(second);

            Assert.Equal(new[] { "Zone 1", "Zone 3" }, prospect.Data.Zones.Select(z => z.Name));
            Assert.Same(third, prospect.Data.Zones[third.Uid]);
        }

        // The rock volume of a zone from known net rock volume inputs.
        [Fact]
        public void RockVolumeFromKnownInputs()
        {
            var prospect = NewProspect(LoadConfig(NewSerializer()), "Zone A");
            var zone = prospect.Data.Zones[0];
            zone.Volume.NetRockVolume.OilProportionPercentSample = 0.25;

            var result = new ZoneResult(zone).CalculateZoneSummaryResults(prospect.Config);

            // 1000 x 0.6 net-to-gross x 0.5 fill = 300, a quarter of it oil.
            Assert.Equal(1000, result.Resources.GrossRockVolume, 9);
            Assert.Equal(300, result.Resources.NetRockVolume, 9);
            Assert.Equal(75, result.Resources.NetOilRockVolume, 9);
            Assert.Equal(225, result.Resources.NetGasRockVolume, 9);
        }

        // The oil yield from known reservoir properties.
        [Fact]
        public void YieldFromKnownReservoirProperties()
        {
            var prospect = NewProspect(LoadConfig(NewSerializer()), "Zone A");
            var zone = prospect.Data.Zones[0];

            var result = new ZoneResult(zone).CalculateZoneSummaryResults(prospect.Config);

            // 0.2 porosity x 0.8 saturation / 1.25 FVF x 7758 bbl per acre-foot = 993.024 in place,
            // 30 % of it recoverable, over 300 acre-feet of net oil rock, reported in millions of
            // barrels.
            Assert.Equal(993.024, result.OilInPlace, 9);
            Assert.Equal(297.9072, result.OilRecoverable, 9);
            Assert.Equal(297.9072 * 300 / 1e6, result.Resources.OilEUR, 12);
            Assert.Equal(993.024 * 300 / 1e6, result.Resources.InPlaceOilEUR, 12);
        }

        // The chance of each zone and of the prospect as a whole.
        [Fact]
        public void ZoneAndAggregateChance()
        {
            var prospect = NewProspect(LoadConfig(NewSerializer()), "Zone A", "Zone B");
            SetChances(prospect.Data.Zones[0], 0.8, 1.0, 0.5, 1.0);
            SetChances(prospect.Data.Zones[1], 1.0, 0.5, 1.0, 1.0);
            var calculator = new ChanceCalculator { Prospect = prospect };

            calculator.CreateZoneCombinations();

            Assert.Equal(0.4, prospect.Data.Zones[0].Chances.GeologicChance.Chance, 12);
            Assert.Equal(0.5, prospect.Data.Zones[1].Chances.GeologicChance.Chance, 12);
            // At least one of two independent zones: 1 - 0.6 x 0.5.
            Assert.Equal(0.7, prospect.Data.ProspectAggregateChance, 12);
            var rows = calculator.ZoneCombinationProbabilities.Where(x => !x.IsGamblersRuin).ToList();
            Assert.Equal(1.0, rows.Sum(x => x.NormalizedCombinationProbability), 12);
        }

        // A simulation run with correlated inputs gives results whose statistics match
        // the inputs.
        [Fact]
        public void CorrelatedSimulationMatchesItsInputs()
        {
            const int trials = 4000;
            var serializer = NewSerializer();
            var config = LoadConfig(serializer);
            var prospect = NewProspect(config, "Zone A");
            var zone = prospect.Data.Zones[0];
            zone.Random.RandomNumberSequenceOption = RandomNumberSequenceGenerationOptions.UseFixedSequence;
            var grvPath = zone.To(nameof(Zone.Volume), nameof(VolumeModel.NetRockVolume), nameof(NetRockVolumeModel.GrossRockVolumeSample));
            var ntgPath = zone.To(nameof(Zone.Volume), nameof(VolumeModel.NetRockVolume), nameof(NetRockVolumeModel.NetToGrossRatioSample));
            prospect.Distributions.Add(new DistributionMapping { Property = grvPath, Parameters = new NormalParameters.WithMeanStdDev(1000, 100), IsEnabled = true, IsActive = true });
            prospect.Distributions.Add(new DistributionMapping { Property = ntgPath, Parameters = new NormalParameters.WithMeanStdDev(0.6, 0.05), IsEnabled = true, IsActive = true });
            prospect.Correlations.Add(new Correlation(grvPath, ntgPath, 0.8));

            // As App.GetSimulator and App.LoadDistributionsFromMap join them.
            var simulator = new Simulator(config, new BsonEncodedTrialDataStorage { SerializerSettings = serializer.Settings() }, _ => zone.Random.VolumeRNG);
            simulator.LoadDistributionsFromMap(prospect.Distributions, (IProspect)prospect, DistributionFactory.Default, zone.Random.MonteCarloRNG,
                mapping => ZenmeTix.Helpers.Reflection.ExpressionFromString<IProspect>(prospect, mapping.Property),
                mapping => mapping.IsEnabled && mapping.Property.Contains(zone.Uid.ToString()));
            simulator.AddCorrelations(prospect.Correlations);
            var calculator = new Calculator { Prospect = prospect, TrialNumberRnd = new System.Random(1981), NumberOfTrials = trials };
            calculator.ChanceCalculator.Prospect = prospect;
            calculator.ChanceCalculator.CreateZoneCombinations();
            calculator.ChanceCalculator.UpdateTrialList(trials);
            var grv = new List<double>();
            var ntg = new List<double>();
            var nrv = new List<double>();
            var pseudoTrials = new List<int>();
            simulator.Engine.Trials = trials;
            simulator.Engine.Calculations.Add(_ =>
            {
                calculator.Calculate();
                grv.Add(zone.Volume.NetRockVolume.GrossRockVolumeSample);
                ntg.Add(zone.Volume.NetRockVolume.NetToGrossRatioSample);
                nrv.Add(prospect.Results.ZoneResults[zone.Uid].Resources.NetRockVolume);
                pseudoTrials.Add(prospect.Results.PseudoTrialNumber);
            });

            simulator.Engine.Run();

            Assert.Equal(trials, nrv.Count);
            Assert.InRange(grv.Average(), 990, 1010);
            Assert.InRange(StdDev(grv), 95, 105);
            Assert.InRange(ntg.Average(), 0.595, 0.605);
            Assert.InRange(Correlation(grv, ntg), 0.75, 0.85);
            // E[GRV x NTG] = 1000 x 0.6 + 0.8 x 100 x 0.05 = 604, times the 0.5 fill.
            Assert.InRange(nrv.Average(), 302 - 3, 302 + 3);
            Assert.Equal(grv.Zip(ntg, (g, n) => g * n * 0.5), nrv);
            // Each trial gets its own pseudo trial number, drawn without replacement.
            Assert.Equal(Enumerable.Range(1, trials), pseudoTrials.OrderBy(x => x));
        }

        // The rules opening a prospect rests on: text that is not a whole prospect file fails, and
        // the post-load actions (the App sets each zone's random sequence there) see linked zones.
        [Fact]
        public void DataLoader_OpeningRules()
        {
            var serializer = NewSerializer();
            var loader = new DataLoader(serializer);
            var prospect = NewProspect(LoadConfig(serializer), "Zone A", "Zone B");
            prospect.Data.Metadata.SetAppVersion("1.3.20221003");
            var json = JsonConvert.SerializeObject(prospect, serializer.Settings());

            Assert.ThrowsAny<JsonException>(() => loader.FromJson("this is not a prospect"));
            Assert.ThrowsAny<JsonException>(() => loader.FromJson(json.Substring(0, json.Length / 2)));

            var linked = new List<bool>();
            loader.PostLoadActions.Add(p => linked.AddRange(p.Data.Zones.Select(z => z.Prospect == p)));
            loader.FromJson(json);
            Assert.Equal(new[] { true, true }, linked);
        }

        // What the App reads from a config file: nothing for a blank path, a missing file throws
        // unless told not to, and the shipped default config holds what the App and views look up.
        [Fact]
        public void AppConfig_LoadRules()
        {
            var settings = NewSerializer().Settings();
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

            Assert.Null(AppConfig.LoadFromFile(" ", settings));
            Assert.Throws<FileNotFoundException>(() => AppConfig.LoadFromFile(missing, settings));
            Assert.Null(AppConfig.LoadFromFile(missing, settings, shouldThrow: false));

            var config = AppConfig.LoadFromFile("config.json", settings);
            Assert.Equal("v1.3.20221003", config.Version);
            Assert.NotNull(config.CustomProspectConfig);
            Assert.NotNull(config.TextInputLibrary);
            Assert.Equal(config.LocalGeologicChanceTemplates["Universal"].Components.Count, config.SharedChanceTemplates["Universal"].Components.Count);
            Assert.Contains("lognormal (P90 & P10)", config.AllowedDistributions["RockVolume.NRV.GrossRockVolume"].Distributions);
            // Keys the file leaves out keep the class defaults.
            Assert.Equal(10, config.MaxPayZones);
            Assert.True(config.ExcludeSharedChance);
        }

        // A zone's generators repeat their sequence from the saved seeds.
        [Fact]
        public void ZoneRandom_FixedSequenceRules()
        {
            var random = new ZoneRandom { RandomNumberSequenceOption = RandomNumberSequenceGenerationOptions.UseFixedSequence };
            var first = Enumerable.Range(0, 5).Select(_ => random.VolumeRNG.NextDouble()).ToArray();

            random.ResetAllRNGs();
            Assert.Equal(first, Enumerable.Range(0, 5).Select(_ => random.VolumeRNG.NextDouble()));

            var reopened = new ZoneRandom { VolumeSeed = random.VolumeSeed };
            Assert.Equal(first, Enumerable.Range(0, 5).Select(_ => reopened.VolumeRNG.NextDouble()));
        }

        // How chances combine: weakest link or product, a missing component counts as certain and
        // an empty aggregate is certain.
        [Fact]
        public void AggregateChance_StrategyRules()
        {
            var components = new List<SimpleChance> { new SimpleChance(0.9), new SimpleChance(0.6), null };

            Assert.Equal(0.6, new AggregateChance<SimpleChance> { Strategy = ChanceAggregationStrategy.WeakestLink, Components = components }.Chance, 12);
            Assert.Equal(0.54, new AggregateChance<SimpleChance> { Strategy = ChanceAggregationStrategy.Product, Components = components }.Chance, 12);
            Assert.Equal(1.0, new AggregateChance<SimpleChance> { Components = new List<SimpleChance>() }.Chance, 12);
        }

        // The trial list repeats each zone-success row in proportion to its weight.
        [Fact]
        public void ChanceCalculator_TrialListFollowsRowWeights()
        {
            var prospect = NewProspect(LoadConfig(NewSerializer()), "Zone A", "Zone B");
            SetChances(prospect.Data.Zones[0], 0.4, 1.0, 1.0, 1.0);
            SetChances(prospect.Data.Zones[1], 0.5, 1.0, 1.0, 1.0);
            var calculator = new ChanceCalculator { Prospect = prospect };
            calculator.CreateZoneCombinations();

            calculator.UpdateTrialList(1000);

            var trials = Enumerable.Range(0, 1000).Select(calculator.GetNext).ToList();
            var zoneA = prospect.Data.Zones[0].Uid;
            // P(A | at least one success) = 0.4 / 0.7.
            Assert.InRange(trials.Count(t => t.ZoneChances.Single(z => z.Uid == zoneA).isSuccesful), 570, 573);
            Assert.DoesNotContain(trials, t => t.ZoneChances.All(z => !z.isSuccesful));
        }

        // Net rock volume: the direct method takes the sample as it is; a zero net-to-gross or fill
        // is raised to 0.01.
        [Fact]
        public void NetRockVolume_MethodRules()
        {
            var direct = new NetRockVolumeModel { Method = NetRockVolumeMethod.NRVDirect, NetRockVolumeSample = 420, OilProportionPercentSample = 0.5 };
            direct.Calculate();
            Assert.Equal(420, direct.NetRockVolume, 9);
            Assert.Equal(210, direct.NetOilRockVolume, 9);

            var gross = new NetRockVolumeModel { Method = NetRockVolumeMethod.GRVNet2GrossPctFill, GrossRockVolumeSample = 1000, NetToGrossRatioSample = 0, PercentFillSample = 0, OilProportionPercentSample = 1 };
            gross.Calculate();
            Assert.Equal(0.1, gross.NetRockVolume, 9);
        }

        // Building the zone combinations again, as the build command does, replaces the rows
        // instead of appending a second set; a build with no observer runs to its end.
        [Fact]
        public void ChanceCalculator_RebuildReplacesTheRows()
        {
            var prospect = NewProspect(LoadConfig(NewSerializer()), "Zone A", "Zone B");
            SetChances(prospect.Data.Zones[0], 0.4, 1.0, 1.0, 1.0);
            SetChances(prospect.Data.Zones[1], 0.5, 1.0, 1.0, 1.0);
            var calculator = new ChanceCalculator { Prospect = prospect };

            calculator.CreateZoneCombinations();
            calculator.CreateZoneCombinations();
            calculator.BuildTruthTable();

            // Four zone rows and one shared-failure row.
            Assert.Equal(5, calculator.ZoneCombinationProbabilities.Count);
            Assert.Equal(1.0, calculator.ZoneCombinationProbabilities.Where(x => !x.IsGamblersRuin).Sum(x => x.NormalizedCombinationProbability), 12);
        }

        // Rock volume splits: gross oil and gas add up to the gross rock volume after a complex
        // trap scales it, and after the area x net pay volumes are converted (metres to feet).
        [Fact]
        public void RockVolume_GrossOilAndGasAddUpToGross()
        {
            var net = new NetRockVolumeModel { Method = NetRockVolumeMethod.GRVNet2GrossPctFill, GrossRockVolumeSample = 1000, NetToGrossRatioSample = 0.6, PercentFillSample = 0.5, OilProportionPercentSample = 0.25 };
            net.ComplexTrap = new ComplexTrapModel { Option = RockVolumeOption.ComplexTrap1, P99 = 10, P01 = 1000, ComplexTrapElement1 = 100, ComplexTrapChance1 = 0.5, ComplexTrapChanceRoll = 0.9 };
            net.Calculate();
            // 1000 is scaled to the element, 100.
            Assert.Equal(100, net.GrossRockVolume, 9);
            Assert.Equal(25, net.GrossOilRockVolume, 9);
            Assert.Equal(75, net.GrossGasRockVolume, 9);

            var area = new AreaXNetPayModel { AreaMethod = AreaMethods.Direct, NetPayMethod = NetPayMethods.LegacyGCF, ProductiveAreaSample = 100, GrossIntervalSample = 50, NetToGrossSample = 0.6, GeometricCorrectionFactorSample = 0.8, OilProportionPercentSample = 0.25 };
            area.GlobalOptions.DepthAndThicknessUnits = ProspectUnitsTypes.DepthAndThicknessUnits.Metres;
            area.Calculate();
            // 100 acres x 50 m x 0.8 = 4000 acre-metres, 13123.36 acre-feet.
            Assert.Equal(4000 * 3.2808399, area.GrossRockVolume, 6);
            Assert.Equal(0.25 * area.GrossRockVolume, area.GrossOilRockVolume, 6);
            Assert.Equal(area.GrossRockVolume, area.GrossOilRockVolume + area.GrossGasRockVolume, 6);
            // One pay zone of 100 acres.
            Assert.Equal(100, area.ProductiveAreaAverage, 9);
        }

        // Area vs depth based correction: a zero productive area gives a zero column and no rock
        // volume, not NaN.
        [Fact]
        public void AreaXNetPay_ZeroColumnGivesNoRockVolume()
        {
            var area = new AreaXNetPayModel { AreaMethod = AreaMethods.Direct, NetPayMethod = NetPayMethods.AvDBasedGCF, TrapStyle = TrapStyle.Anticline, AreaP01 = 200, ProductiveAreaSample = 0, CrestalDepthSample = 2000, MaximumSpillPointSample = 2400, GrossIntervalSample = 50, NetToGrossSample = 0.6, OilProportionPercentSample = 1 };

            area.Calculate();

            Assert.Equal(0, area.GrossRockVolume);
            Assert.Equal(0, area.NetRockVolume);
        }

        // CO2 mass units: each unit counts its tons, and the gas volume (BCF, at 17.83569 MCF per
        // ton) of the same mass is the same whatever the unit.
        [Fact]
        public void ProspectUnits_CO2MassUnitsScaleToTonsAndGas()
        {
            var units = new ProspectUnitsModel();
            var amounts = new[]
            {
                (Unit: ProspectUnitsTypes.CO2Units.ton, Amount: 1e6),
                (Unit: ProspectUnitsTypes.CO2Units.kiloton, Amount: 1e3),
                (Unit: ProspectUnitsTypes.CO2Units.Megaton, Amount: 1.0),
                (Unit: ProspectUnitsTypes.CO2Units.Gigaton, Amount: 1e-3),
            };
            foreach (var (unit, amount) in amounts)
            {
                units.CO2Units = unit;
                Assert.Equal(1e6, amount * units.CO2_Mass_Conversion_Factor, 6);
                Assert.Equal(17.83569, units.ConvertCO2toGas(amount), 9);
            }
        }

        // A copy of a zone's yield links its parts to the copy: a recovery efficiency set on the
        // copy under CO2 EOR reaches the copy's CO2 yield, not the original's. A prospect copy
        // keeps its reference date.
        [Fact]
        public void Copies_KeepTheirOwnLinksAndDate()
        {
            var config = LoadConfig(NewSerializer());
            var yield = NewProspect(config, "Zone A").Data.Zones[0].Yield;
            yield.CO2Yield.CO2_Method = ProductTypes.CO2InjectionStorageMethod.CO2EnhancedOilRecovery;
            yield.OilYield.RecoveryEfficiencySample = 0.3;

            var copy = yield.Copy();
            copy.OilYield.RecoveryEfficiencySample = 0.6;

            Assert.Equal(0.3, yield.CO2Yield.IncrementalOilRecoveryEfficiencySample, 12);
            Assert.Equal(0.6, copy.CO2Yield.IncrementalOilRecoveryEfficiencySample, 12);

            var date = new DateTime(2021, 6, 30);
            var data = ProspectData.CreateDefault("Dated", date, config);
            Assert.Equal(date, data.Date);
            Assert.Equal(date, ((ProspectData)data).Copy().Date);
        }

        // Copies of the text library, a prospect segment, a stratigraphic level and a well hold their
        // own pick lists, text inputs and members: editing the copy leaves the source as it was.
        [Fact]
        public void Copies_DoNotShareTextInputsOrMembers()
        {
            var library = new TextInputLibraryModel();
            library.PS_TrapType.Items.Add(new StringItem("Anticline"));
            var libraryCopy = library.Copy();
            libraryCopy.PS_TrapType.Items[0].Value = "Dome";
            libraryCopy.PS_TrapType.Items.Add(new StringItem("Fault"));
            Assert.Equal(new[] { "Anticline" }, library.PS_TrapType.Items.Select(x => x.Value));

            var segment = new ProspectSegmentModel();
            segment.TextInputs.TrapType = "Anticline";
            segment.Copy().TextInputs.TrapType = "Fault";
            Assert.Equal("Anticline", segment.TextInputs.TrapType);

            var level = new StratigraphicLevelModel();
            level.TextInputs.PlayName = "Upper";
            var levelCopy = level.Copy();
            levelCopy.TextInputs.PlayName = "Lower";
            levelCopy.ZoneMembers.Add(Guid.NewGuid());
            Assert.Equal("Upper", level.TextInputs.PlayName);
            Assert.Empty(level.ZoneMembers);

            var well = new WellModel();
            well.TextInputs.Operator = "North";
            var wellCopy = well.Copy();
            wellCopy.TextInputs.Operator = "South";
            wellCopy.ZoneMembers.Add(Guid.NewGuid());
            Assert.Equal("North", well.TextInputs.Operator);
            Assert.Empty(well.ZoneMembers);
        }

        // A zone name is read from a path even when it holds a dot; a path with no zone gives none.
        [Fact]
        public void DataPathHelper_ZoneNameFromPath()
        {
            Assert.Equal("Upper.Sand", DataPathHelper.GetZoneName("x.Data.Zones['Upper.Sand'].Volume.NetRockVolume"));
            Assert.Null(DataPathHelper.GetZoneName("x.Data.SharedChance.Chance"));
        }

        private static double StdDev(IReadOnlyCollection<double> values)
        {
            var mean = values.Average();
            return Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (values.Count - 1));
        }

        private static double Correlation(IReadOnlyList<double> x, IReadOnlyList<double> y)
        {
            var mx = x.Average();
            var my = y.Average();
            var cov = x.Zip(y, (a, b) => (a - mx) * (b - my)).Sum();
            return cov / Math.Sqrt(x.Sum(a => (a - mx) * (a - mx)) * y.Sum(b => (b - my) * (b - my)));
        }
    }
}
