using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using Xunit;
using ZenmeTix.Json;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.DataExport.ExcelExporter;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Volumetrics.Wpf.Views.MMRAInput;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics;

namespace ZenmeTix.Tests
{
    /// <summary>
    /// ZenmeTix.Volumetrics.Wpf (the main volumetrics program). Its view models read the running volumetrics App
    /// through ZenmeTixApp.GetCurrent, and that App cannot be built here (its constructor holds
    /// MessageBox calls, a WPF type); MainViewModel also reads Application.Current. So the tests
    /// reach the logic beneath the screens: the modernizer check before a saved prospect opens,
    /// the statistics the results tables show from the trial data a run stores, the Excel export
    /// as the result-table exporter calls it, and the one MMRA import rule that needs no App.
    /// </summary>
    public class VolumetricsWpfTests
    {
        // Area calculated as closed area times percent fill: the low percentile of the product is
        // taken from independent draws of the two inputs. Two U(0,1) inputs drawn independently
        // give a P01 near 0.0013; the same draws for both would give 0.01 * 0.01 = 0.0001.
        [Fact]
        public void CalculatedAreaP01_DrawsClosedAreaAndFillIndependently()
        {
            var serializer = VolumetricsTests.NewSerializer();
            var config = AppConfig.LoadFromFile("config.json", serializer.Settings());
            var prospect = Prospect.CreateDefault("New Prospect", DateTime.Now, config);
            var zone = new Zone("Zone 1", prospect) { Random = new ZoneRandom() };
            prospect.Data.Zones.Add(zone);

            var vm = new ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP.OptionAreaCalculatedViewModel(zone);
            vm.ClosedAreaMap = new DistributionMapping { Parameters = new UniformParameters.WithMinMax(0, 1) };
            vm.PercentFillMap = new DistributionMapping { Parameters = new UniformParameters.WithMinMax(0, 1) };

            Assert.InRange(zone.Volume.AreaXNetPayRockVolume.AreaP01, 0.0009, 0.0018);
        }

        // The CO2 efficiency combo box clearing its selection writes null back through the
        // binding: the zone keeps its method and nothing throws.
        [Fact]
        public void EfficiencyComboBox_NullSelectionKeepsTheZoneMethod()
        {
            var prospect = Prospect.CreateDefault("CO2", null, AppConfig.LoadFromFile("config.json", VolumetricsTests.NewSerializer().Settings()));
            var zone = new Zone("Zone A", prospect);
            prospect.Data.Zones.Add(zone);
            var vm = new ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views.VolumetricAndDisplacementEfficiencyComboBoxViewModel(zone);

            vm.SelectedVolumetricAndDisplacementEfficiencyMethod = null;

            Assert.Equal(ZenmeTix.Volumetrics.Models.Yield.VolumetricAndDisplacementEfficiencyType.oneParameter, zone.Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod);
        }

        // A new prospect, set up as MainViewModel creates it and stamped with the program's
        // version as the running App stamps it, is saved and opens again without the modernizer
        // (the check MainViewModel runs before it opens a file); an older file would go to it.
        [Fact]
        public void NewProspectSavedWithTheProgramVersionOpensWithoutModernizing()
        {
            var serializer = VolumetricsTests.NewSerializer();
            var config = AppConfig.LoadFromFile("config.json", serializer.Settings());
            var prospect = Prospect.CreateDefault("New Prospect", DateTime.Now, config);
            var zone = new Zone("Zone 1", prospect) { Random = new ZoneRandom() };
            zone.Chances.SharedChance = config.SharedChanceTemplates["Universal"].Copy();
            zone.Chances.GeologicChance = config.LocalGeologicChanceTemplates["Universal"].Copy();
            prospect.Data.Zones.Add(zone);
            var grvPath = zone.To(nameof(Zone.Volume), nameof(VolumeModel.NetRockVolume), nameof(NetRockVolumeModel.GrossRockVolumeSample));
            var ntgPath = zone.To(nameof(Zone.Volume), nameof(VolumeModel.NetRockVolume), nameof(NetRockVolumeModel.NetToGrossRatioSample));
            prospect.Correlations.Add(new Correlation(grvPath, ntgPath, 0.8));
            var version = typeof(MMRAImporter).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
            prospect.Data.Metadata.SetAppVersion(version);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rosera");
            try
            {
                Assert.True(prospect.TrySaveToDisk(path, serializer));

                Assert.False(ZenmeTix.Volumetrics.Modernizer.Helpers.ShouldUpdate(path, ZenmeTix.Volumetrics.Modernizer.Models.FileType.ProspectFile));
                var opened = new DataLoader(serializer).FromJson(File.ReadAllText(path));
                Assert.Equal("New Prospect", opened.Data.Metadata.Name);
                Assert.Equal(zone.Uid, opened.Data.Zones.Single().Uid);
                Assert.Equal(0.8, opened.Correlations.Single().CorrelationMatrix[0, 1], 12);

                prospect.Data.Metadata.SetAppVersion("1.2.20220101");
                Assert.True(prospect.TrySaveToDisk(path, serializer));
                Assert.True(ZenmeTix.Volumetrics.Modernizer.Helpers.ShouldUpdate(path, ZenmeTix.Volumetrics.Modernizer.Models.FileType.ProspectFile));
            }
            finally
            {
                File.Delete(path);
            }
        }

        // After a small run, the statistics a results table shows for a zone's net rock
        // volume, read from the stored trial data as the results view models read it.
        [Fact]
        public void ResultStatisticsAfterASmallRun()
        {
            const int trials = 2000;
            var serializer = VolumetricsTests.NewSerializer();
            var config = AppConfig.LoadFromFile("config.json", serializer.Settings());
            var prospect = Prospect.CreateDefault("Small Run", null, config);
            var zone = new Zone("Zone A", prospect) { Random = new ZoneRandom { RandomNumberSequenceOption = RandomNumberSequenceGenerationOptions.UseFixedSequence } };
            zone.Chances.GeologicChance = config.LocalGeologicChanceTemplates["Universal"].Copy();
            zone.Volume.RockVolumeEvaluationMethod = VolumeEvaluationMethod.NetRockVolume;
            zone.Volume.NetRockVolume.Method = NetRockVolumeMethod.GRVNet2GrossPctFill;
            zone.Volume.NetRockVolume.NetToGrossRatioSample = 0.6;
            zone.Volume.NetRockVolume.PercentFillSample = 0.5;
            zone.Volume.NetRockVolume.OilProportionPercentSample = 1.0;
            prospect.Data.Zones.Add(zone);
            var grvPath = zone.To(nameof(Zone.Volume), nameof(VolumeModel.NetRockVolume), nameof(NetRockVolumeModel.GrossRockVolumeSample));
            prospect.Distributions.Add(new DistributionMapping { Property = grvPath, Parameters = new NormalParameters.WithMeanStdDev(1000, 100), IsEnabled = true, IsActive = true });

            // As App.GetSimulator joins them: the App's trial data storage, the prospect results
            // registered for storage, the distributions loaded from the map, the calculator per trial.
            var storage = new BsonEncodedTrialDataStorage { SerializerSettings = serializer.Settings() };
            var simulator = new Simulator(config, storage, _ => zone.Random.VolumeRNG);
            simulator.LoadDistributionsFromMap(prospect.Distributions, (IProspect)prospect, DistributionFactory.Default, zone.Random.MonteCarloRNG,
                mapping => ZenmeTix.Helpers.Reflection.ExpressionFromString<IProspect>(prospect, mapping.Property), mapping => mapping.IsEnabled);
            var calculator = new Calculator { Prospect = prospect, TrialNumberRnd = new System.Random(1981), NumberOfTrials = trials };
            calculator.ChanceCalculator.Prospect = prospect;
            calculator.ChanceCalculator.CreateZoneCombinations();
            calculator.ChanceCalculator.UpdateTrialList(trials);
            simulator.Engine.Trials = trials;
            simulator.Storage.Register<IProspect, IProspectResult>(prospect, x => x.Results, trials);
            simulator.Engine.Calculations.Add(_ => calculator.Calculate());

            simulator.Engine.Run();

            // As ResultsViewModel builds the results: a viewer over the stored trials, limited to
            // the trials whose prospect outcome succeeded; the results tables read through it.
            var viewer = new TrialDataViewer(storage);
            viewer.PreFilterSource((IProspect)prospect, p => p.Results, r => r.ProspectOutcome.IsSuccessful);
            Assert.Equal(trials, viewer.OriginalTrialCount);
            var results = viewer.GetTrialData((IProspect)prospect, x => x.Results).ToList();
            Assert.Equal(storage.GetTrialData(prospect, (IProspect x) => x.Results).Skip(1).Count(x => x.ProspectOutcome.IsSuccessful), results.Count);
            var nrv = results.Select(x => x.ZoneResults[zone.Uid]).Select(y => y.Resources.NetRockVolume).ToArray();
            var stats = nrv.GetStatisticsExtended();

            // NRV = 0.3 x GRV ~ normal(300, 30): P90 (exceeded by 90 %) 300 - 1.2816 x 30.
            Assert.InRange(stats.Mean, 297, 303);
            Assert.InRange(stats.P50, 296, 304);
            Assert.InRange(stats.P90, 261.6 - 4, 261.6 + 4);
            Assert.InRange(stats.P10, 338.4 - 4, 338.4 + 4);
            Assert.True(stats.P99 < stats.P90 && stats.P10 < stats.P01);
            Assert.Equal(stats.P10 / stats.P90, stats.P10P90Ratio, 12);
            Assert.InRange(stats.ClippedMean, stats.Mean - 1, stats.Mean + 1);
            Assert.InRange(stats.PMean, 0.47, 0.53);
        }

        // Result tables exported to Excel as the input/output exporter lays them out (a
        // header table on row 1, then each statistics table with its sub-heading rows, the
        // descriptor column hidden), read back from the file.
        [Fact]
        public void ResultTablesExportToExcel()
        {
            var header = new DataTable();
            header.Columns.Add("Long Descriptor", typeof(string));
            header.Columns.Add("Zone A", typeof(string));
            header.Columns.Add("P90", typeof(string));
            var resources = StatisticsTable("Gross Geologic Resources [A]", ("", "In-Place", null), ("Zone A | In-Place | Oil", "Oil In-Place", 12.5), ("", "Recoverable", null), ("Zone A | Recoverable | Oil", "Oil", 3.75));
            var metadata = new DataTable("Zone Metadata");
            metadata.ExtendedProperties[ExcelExporter.EPKey_ShowTitle] = true;
            metadata.Columns.Add("Long Descriptor", typeof(string));
            metadata.Columns.Add("Description", typeof(string));
            metadata.Rows.Add("Zone Metadata | Zone Name", "Zone A");
            var groups = new List<MultiTableGroup>
            {
                new MultiTableGroup { Title = "Zone A", Tables = { (header, 1, 1), (resources, 2, 1), (metadata, 2 + resources.Rows.Count + 2, 1) } },
                new MultiTableGroup { Title = "Prospect", Tables = { (header.Copy(), 1, 1) } },
            };
            var file = Path.Combine(Path.GetTempPath(), $"VolumetricsWpfTests-{Guid.NewGuid()}.xlsx");
            try
            {
                ExcelExporter.CreateExcelDocument(file, groups, new List<int> { 1 });

                using var workbook = new XLWorkbook(file);
                Assert.Equal(new[] { "Zone A", "Prospect" }, workbook.Worksheets.Select(x => x.Name));
                var sheet = workbook.Worksheet("Zone A");
                Assert.True(sheet.Column(1).IsHidden);
                Assert.Equal("P90", sheet.Cell(1, 3).GetString());
                Assert.Equal("Gross Geologic Resources [A]", sheet.Cell(2, 2).GetString());
                Assert.Equal("In-Place", sheet.Cell(3, 2).GetString());
                Assert.True(sheet.Row(3).Style.Font.Bold);
                Assert.Equal(12.5, sheet.Cell(4, 3).GetDouble());
                Assert.Equal("Zone A | Recoverable | Oil", sheet.Cell(6, 1).GetString());
                Assert.Equal(3.75, sheet.Cell(6, 3).GetDouble());
                Assert.True(sheet.Row(5).Style.Font.Bold);
                Assert.Equal("Zone Metadata", sheet.Cell(8, 1).GetString());
                Assert.Equal("Zone A", sheet.Cell(10, 2).GetString());
                Assert.Equal("P90", workbook.Worksheet("Prospect").Cell(1, 3).GetString());
            }
            finally
            {
                File.Delete(file);
            }
        }

        // The statistics rules the results tables rest on: percentiles by exceedance (P90 low,
        // P10 high), a mean clipped of 1 % at each end, and NaN statistics for no data.
        [Fact]
        public void ResultStatistics_Rules()
        {
            var stats = Enumerable.Range(1, 100).Select(x => (double)x).ToArray().GetStatisticsExtended();
            Assert.Equal(10.9, stats.P90, 9);
            Assert.Equal(50.5, stats.P50, 9);
            Assert.Equal(90.1, stats.P10, 9);
            Assert.Equal(50.5, stats.Mean, 9);
            Assert.Equal(50.5, stats.ClippedMean, 9);
            Assert.Equal(0.5, stats.PMean, 9);

            var skewed = Enumerable.Repeat(1.0, 99).Append(1001.0).ToArray().GetStatisticsExtended();
            Assert.Equal(11, skewed.Mean, 9);
            Assert.Equal(1, skewed.ClippedMean, 9);

            Assert.Equal(7, new[] { 7.0 }.GetStatisticsExtended().ClippedMean, 9);
            Assert.True(double.IsNaN(new double[0].GetStatisticsExtended().Mean));
            Assert.True(double.IsNaN(((double[])null).GetStatisticsExtended().P50));
        }

        // The rule the MMRA import of a legacy geometric correction factor rests on: a uniform
        // with its P90 at the low clip and its P10 at the high clip, spiked at both clips; it
        // stays so when the imported prospect is saved and opened again. The two factors are
        // read from the workbook's named cells as the importer reads them.
        [Fact]
        public void MMRAImport_LegacyGcfMappingRules()
        {
            var serializer = VolumetricsTests.NewSerializer();
            var prospect = Prospect.CreateDefault("Imported", null, AppConfig.LoadFromFile("config.json", serializer.Settings()));
            prospect.Data.Metadata.SetAppVersion("1.3.20221003");
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cyledex");
            var workbookPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                using (var written = new XLWorkbook())
                {
                    var sheet = written.AddWorksheet("LWizard");
                    sheet.Cell("B2").Value = 0.9;
                    sheet.Cell("B3").Value = 0.6;
                    written.DefinedNames.Add("LWizard_GC_Large", sheet.Range("B2"));
                    written.DefinedNames.Add("LWizard_GC_Small", sheet.Range("B3"));
                    written.SaveAs(workbookPath);
                }
                using (var workbook = new XLWorkbook(workbookPath))
                {
                    var large = ZenmeTixConvert.ToDouble(workbook.Cell("LWizard_GC_Large").Value, double.NaN);
                    var small = ZenmeTixConvert.ToDouble(workbook.Cell("LWizard_GC_Small").Value, double.NaN);
                    Assert.Equal((0.9, 0.6), (large, small));
                    prospect.Distributions.Add(MMRAImporter.BuildLegacyGcfDistributionMapping(new MMRA_Distribution { LClip = small, HClip = large }, "x.GCF"));
                }
                Assert.True(prospect.TrySaveToDisk(path, serializer));
                var mapping = new DataLoader(serializer).FromJson(File.ReadAllText(path)).Distributions.Single();

                Assert.Equal("x.GCF", mapping.Property);
                Assert.True(mapping.IsEnabled && mapping.IsActive);
                var distribution = (MathNet.Numerics.Distributions.IContinuousDistribution)DistributionFactory.Default.CreateDistribution(mapping.Parameters);
                distribution.RandomSource = new System.Random(7);
                var samples = Enumerable.Range(0, 20000).Select(_ => distribution.Sample()).ToList();
                Assert.Equal(0.6, samples.Min(), 12);
                Assert.Equal(0.9, samples.Max(), 12);
                // Uniform over 0.5625..0.9375: a tenth of it below each clip, spiked onto it.
                Assert.InRange(samples.Count(x => x == 0.6) / 20000.0, 0.09, 0.11);
                Assert.InRange(samples.Count(x => x == 0.9) / 20000.0, 0.09, 0.11);
            }
            finally
            {
                File.Delete(path);
                File.Delete(workbookPath);
            }
        }


        /// <summary>A statistics table laid out as ResourceStatisticsViewModel.GetDataTable builds it.</summary>
        private static DataTable StatisticsTable(string title, params (string Descriptor, string Name, double? P90)[] rows)
        {
            var table = new DataTable(title);
            foreach (var name in new[] { "Long Descriptor", title, "P90" })
            {
                table.Columns.Add(name, name == "P90" ? typeof(double) : typeof(string)).ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
            }
            var subHeads = new List<int>();
            foreach (var row in rows)
            {
                if (row.P90 == null)
                {
                    table.Rows.Add(row.Descriptor, row.Name);
                    subHeads.Add(table.Rows.Count - 1);
                }
                else
                {
                    table.Rows.Add(row.Descriptor, row.Name, row.P90);
                }
            }
            table.ExtendedProperties["SubHeadRows"] = subHeads;
            return table;
        }

        // A variable chance line, as the conditional dependence view builds one per geologic
        // component: with every zone inactive an update changes nothing and does not throw; with
        // an active zone, the zone's component factor is already written when the line's shared
        // chance changes, the change on which the totals line multiplies those factors.
        [Fact]
        public void VariableChanceLine_UpdatesWithoutActiveZonesAndWritesFactorsBeforeTheSharedChance()
        {
            var serializer = VolumetricsTests.NewSerializer();
            var prospect = Prospect.CreateDefault("Chance Lines", null, AppConfig.LoadFromFile("config.json", serializer.Settings()));
            var component = new AggregateChance<SimpleChance>();
            component.Components.Add(new SimpleChance(0.5));
            var zone = new Zone("Zone A", prospect) { IsActive = false };
            zone.Chances.GeologicChance = new AggregateChance<AggregateChance<SimpleChance>>();
            zone.Chances.GeologicChance.Components.Add(component);
            prospect.Data.Zones.Add(zone);
            prospect.Data.ComponentDependenceValues = new List<double> { 0 };
            prospect.Data.ComponentDependenceResults = new List<double> { 0 };
            var line = new ZenmeTix.Volumetrics.Wpf.Views.Chance.VariableChanceLineViewModel(
                ZenmeTix.Volumetrics.Wpf.Views.Chance.VariableChanceLineViewModel.LineType.Components, prospect, 0, 0.5)
            {
                Zones = prospect.Data.Zones,
            };

            line.UpdateChances();
            Assert.Equal(0, component.VariableChanceDependence);

            zone.IsActive = true;
            var factorAtSharedChanceChange = double.NaN;
            line.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(line.SharedChance)) factorAtSharedChanceChange = component.VariableChanceDependence;
            };
            line.UpdateChances();

            // Shared chance 1 - 0.5 x (1 - 0.5) = 0.75; the zone's factor 0.5 / 0.75.
            Assert.Equal(0.75, line.SharedChance, 12);
            Assert.Equal(0.5 / 0.75, factorAtSharedChanceChange, 12);
            Assert.Equal(0.75, prospect.Data.ComponentDependenceResults[0], 12);
        }

        // A mini simulation takes the correlations under its model's path and renames them to
        // its own root; a correlation of a sibling whose name begins the same is left out.
        [Fact]
        public void MiniSimCorrelationSubset_LeavesOutASiblingWhoseNameBeginsTheSame()
        {
            var correlations = new CorrelationList
            {
                new Correlation("x.Zone.Yield.A", "x.Zone.Yield.B", 0.5),
                new Correlation("x.Zone.YieldGas.A", "x.Zone.YieldGas.B", 0.5),
            };

            var subset = ZenmeTix.Volumetrics.Wpf.MiniSimHelpers.Subset(correlations, "x.Zone.Yield", "x.V");

            Assert.Equal("x.V.A", subset.Single().Parameters[0].DataPath.ToString());
        }
    }
}
