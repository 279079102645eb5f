using System;
using System.IO;
using System.Linq;
using Xunit;
using ZenmeTix.Json;
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Tests
{
    /// <summary>
    /// Prospect setup, commercial thresholds and Pwell inputs beneath their screens
    /// (ZenmeTix.Volumetrics.Wpf), joined as VolumetricsTests joins the App's pieces:
    /// its container registrations and Serializer, the shipped config, the Calculator and the
    /// DataLoader. Each zone: GRV x 0.6 net-to-gross x 0.5 fill, all oil, 0.2 porosity, 0.8
    /// saturation, 1.25 FVF, 30 % recovery: 993.024 x 0.3 = 297.9072 bbl per acre-foot.
    /// </summary>
    public class VolumetricsSetupTests
    {
        private static Prospect NewProspect(Serializer serializer, params double[] grossRockVolumes)
        {
            var config = AppConfig.LoadFromFile("config.json", serializer.Settings());
            var prospect = Prospect.CreateDefault("Setup", null, config);
            foreach (var grv in grossRockVolumes)
            {
                var zone = new Zone("Zone " + (prospect.Data.Zones.Count + 1), prospect) { Random = new ZoneRandom() };
                zone.Chances.GeologicChance = config.LocalGeologicChanceTemplates["Universal"].Copy();
                foreach (var simple in zone.Chances.GeologicChance.Components.SelectMany(c => c.Components))
                    simple.Chance = 1.0;
                zone.Volume.RockVolumeEvaluationMethod = VolumeEvaluationMethod.NetRockVolume;
                zone.Volume.NetRockVolume.Method = NetRockVolumeMethod.GRVNet2GrossPctFill;
                zone.Volume.NetRockVolume.GrossRockVolumeSample = grv;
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

        private static IProspect SaveAndReopen(Prospect prospect, Serializer serializer)
        {
            // As the running App stamps a prospect before it saves it.
            prospect.Data.Metadata.SetAppVersion("1.3.20221003");
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cyledex");
            try
            {
                Assert.True(prospect.TrySaveToDisk(path, serializer));
                return new DataLoader(serializer).FromJson(File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        // Prospect setup: text input, units, products and a note committed as the note editor does are
        // saved, read back, and the reopened prospect reports its resources in the chosen units.
        [Fact]
        public void ProspectSetupIsSavedAndSetsTheResultUnits()
        {
            var serializer = VolumetricsTests.NewSerializer();
            var prospect = NewProspect(serializer, 1000);
            var zone = prospect.Data.Zones[0];
            prospect.Data.ProspectTextInputs.Country = "Norway";
            prospect.Config.ProspectUnits.LiquidUnit = ProspectUnitsTypes.ResourceUnits.MBO;
            zone.ProductIdentification.Products.Add(ZenmeTix.Volumetrics.Products.SolutionGas);
            var editor = new NoteEditViewModel("IdentifyProducts", prospect.Data, "Identify Products");
            editor.DoNoteLookupOrCreate.Execute().Subscribe();
            editor.WorkingCopy.Text = "Oil with solution gas";
            editor.Commit.Execute().Subscribe();

            var opened = SaveAndReopen(prospect, serializer);
            var openedZone = opened.Data.Zones.Single();

            Assert.Equal("Norway", opened.Data.ProspectTextInputs.Country);
            Assert.Equal("Oil with solution gas", opened.Data.Notes["IdentifyProducts"].Text);
            Assert.Equal(new[] { ZenmeTix.Volumetrics.Products.PrimaryOil, ZenmeTix.Volumetrics.Products.SolutionGas }, openedZone.ProductIdentification.Products);
            Assert.Equal(ProspectUnitsTypes.ResourceUnits.MBO, opened.Config.ProspectUnits.LiquidUnit);
            var result = new ZoneResult(openedZone).CalculateZoneSummaryResults(opened.Config);
            // 297.9072 bbl/acre-foot x 300 acre-feet, in thousands of barrels.
            Assert.Equal(89.37216, result.Resources.OilEUR, 9);
        }

        // Commercial thresholds: each zone is judged against its own threshold (strictly above), the prospect
        // against its threshold on the sum of its commercial zones.
        [Fact]
        public void ThresholdsClassifyATrialCommercially()
        {
            var prospect = NewProspect(VolumetricsTests.NewSerializer(), 1000, 2000);
            foreach (var zone in prospect.Data.Zones)
                zone.ZoneThreshold = new Threshold { IsActive = true, MMBOE_Limit = 0.1 };
            prospect.Config.ProspectThreshold.IsActive = true;
            prospect.Config.ProspectThreshold.MMBOE_Limit = 0.15;
            var calculator = new Calculator { Prospect = prospect, TrialNumberRnd = new System.Random(1), NumberOfTrials = 1 };
            calculator.ChanceCalculator.Prospect = prospect;
            calculator.ChanceCalculator.CreateZoneCombinations();
            calculator.ChanceCalculator.UpdateTrialList(1);

            var results = calculator.Calculate().Results;

            var small = results.ZoneResults[prospect.Data.Zones[0].Uid];
            var large = results.ZoneResults[prospect.Data.Zones[1].Uid];
            // 0.08937216 and 0.17874432 MMBO against 0.1.
            Assert.Equal(0.08937216, small.Resources.HCEquivalentEUR, 12);
            Assert.False(small.CommercialOutcome.IsSuccessful);
            Assert.True(large.CommercialOutcome.IsSuccessful);
            Assert.False(small.PgByPcmcfsOutcome.IsSuccessful);
            Assert.True(large.PgByPcmcfsOutcome.IsSuccessful);
            // Only the large zone counts commercially: 0.17874432 > 0.15.
            Assert.Equal(0.17874432, results.CommercialResources.HCEquivalentEUR, 12);
            Assert.True(results.CommercialOutcome.IsSuccessful);
        }

        // Commercial thresholds: a prospect below its threshold reports no commercial resources, in-place
        // equivalents included.
        [Fact]
        public void AFailedProspectReportsNoCommercialResources()
        {
            var prospect = NewProspect(VolumetricsTests.NewSerializer(), 1000, 2000);
            prospect.Config.ProspectThreshold.IsActive = true;
            prospect.Config.ProspectThreshold.MMBOE_Limit = 1.0;
            var calculator = new Calculator { Prospect = prospect, TrialNumberRnd = new System.Random(1), NumberOfTrials = 1 };
            calculator.ChanceCalculator.Prospect = prospect;
            calculator.ChanceCalculator.CreateZoneCombinations();
            calculator.ChanceCalculator.UpdateTrialList(1);

            var results = calculator.Calculate().Results;

            // 0.268 MMBO in all, below 1.0.
            Assert.False(results.CommercialOutcome.IsSuccessful);
            Assert.True(results.Resources.InPlaceOilEquivalent > 0);
            Assert.Equal(0, results.CommercialResources.HCEquivalentEUR);
            Assert.Equal(0, results.CommercialResources.InPlaceOilEquivalent);
            Assert.Equal(0, results.CommercialResources.InPlaceGasEquivalent);
        }

        // The Pwell inputs the matrix holds for a well (one per member zone) are saved and
        // read back with the prospect.
        [Fact]
        public void PwellInputsAreSavedWithTheProspect()
        {
            var serializer = VolumetricsTests.NewSerializer();
            var prospect = NewProspect(serializer, 1000, 2000);
            var zone = prospect.Data.Zones[1];
            var well = new WellModel { Name = "Well 1", IsActive = true };
            well.ZoneMembers.Add(zone.Uid);
            well.Pwells.Add(new PwellModel { ZoneGuid = zone.Guid, WellGuid = well.Guid, Area = 250, IsActive = true });
            prospect.Data.Wells.Add(well);

            var pwell = SaveAndReopen(prospect, serializer).Data.Wells.Single().Pwells.Single();

            Assert.Equal(zone.Guid, pwell.ZoneGuid);
            Assert.Equal(well.Guid, pwell.WellGuid);
            Assert.Equal(250, pwell.Area);
            Assert.True(pwell.IsActive);
        }
    }
}
