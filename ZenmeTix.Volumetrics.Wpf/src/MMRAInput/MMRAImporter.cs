/*
 * Imports a prospect and its zones from an MMRA Excel workbook into the application's models.
 * Validate opens the workbook named by FileName and accepts it only if its document comments
 * contain "MMRA". LoadProspect and LoadZone then read from the opened workbook in MMRAWorkbook, so
 * Validate must succeed first. LoadProspect sets prospect-wide options by one of two routes: a
 * QuickLook route that reads a few named cells, or the normal route. Each LoadZone call builds one
 * Zone, seeds its random streams from workbook properties, fills its inputs and appends it to
 * Prospect.Data.Zones. Progress is written both to Logger and to the bindable StatusMessage.
 */
using ClosedXML.Excel;
using MathNet.Numerics;
using MathNet.Numerics.Random;
using System;
using System.ComponentModel;
using System.Windows;
using ZenmeTix;
using static ZenmeTix.Extensions.INotifyPropertyChangedExtensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Yield;
using ZenmeTix.Volumetrics.Models.Volume;
using System.Linq;
using Serilog;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Helpers;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public partial class MMRAImporter : INotifyPropertyChanged
    {
        private string _StatusMessage;
        /// <summary>
        /// Progress text for the view; the load methods assign it inline inside Logger.Write calls,
        /// so the status line and the log entry carry the same text.
        /// </summary>
        public string StatusMessage { get => _StatusMessage; set => this.MutateAndNotify(ref _StatusMessage, value, RaisePropertyChanged); }
        public MMRAImportLogger Logger { get; set; }

        private string _FileName;
        public string FileName { get => _FileName; set => this.MutateAndNotify(ref _FileName, value, RaisePropertyChanged); }

        private VolumeEvaluationMethod _RockVolumeEstimatingMethod;
        public VolumeEvaluationMethod RockVolumeEstimatingMethod { get => _RockVolumeEstimatingMethod; set => this.MutateAndNotify(ref _RockVolumeEstimatingMethod, value, RaisePropertyChanged); }

        private Prospect _Prospect = new Prospect();
        public Prospect Prospect { get => _Prospect; set => this.MutateAndNotify(ref _Prospect, value, RaisePropertyChanged); }

        private Zone _Zone = new Zone();
        public Zone Zone { get => _Zone; set => this.MutateAndNotify(ref _Zone, value, RaisePropertyChanged); }

        private XLWorkbook _MMRAWorkbook;
        public XLWorkbook MMRAWorkbook { get => _MMRAWorkbook; set => this.MutateAndNotify(ref _MMRAWorkbook, value, RaisePropertyChanged); }
        public event PropertyChangedEventHandler PropertyChanged;
        protected System.Action<PropertyChangedEventArgs> RaisePropertyChanged => (PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
        /// <summary>
        /// Created with a fixed seed, so the sequence it produces is the same for every importer
        /// instance and every run.
        /// </summary>
        public System.Random RNG = new SystemRandomSource(24601);

        /// <summary>
        /// Takes the distribution settings from the current app's config, and the allowed units too
        /// when the app has a custom prospect config.
        /// </summary>
        public MMRAImporter()
        {
            Logger = new MMRAImportLogger();
            Prospect.Config.DistributionSettings = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings;
            if (ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig != null)
            {
                Prospect.Config.ProspectUnits.AllowedUnits = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.CustomProspectConfig.ProspectUnits.AllowedUnits;
            }
        }

        /// <summary>
        /// Read at the end of the normal LoadZone route to warn that triangular inputs became
        /// Beta-PERT. LoadZone never resets it, so once it is true every later zone import by this
        /// instance repeats the warning.
        /// </summary>
        public bool _didConvertTriangular = false;
        /// <summary>
        /// An empty FileName is rejected before any file access. A null name is not equal to "", so
        /// it reaches the workbook constructor, and any exception there is turned into
        /// StatusMessage with a false result. A rejected workbook still stays assigned to
        /// MMRAWorkbook.
        /// </summary>
        public bool Validate()
        {
            if (FileName == "")
            {
                return false;
            }
            try
            {
                MMRAWorkbook = new XLWorkbook(FileName);
                if (!MMRAWorkbook.Properties.Comments.Contains("MMRA"))
                {
                    System.Windows.MessageBox.Show("Not a valid MMRA file", "Error", MessageBoxButton.OK);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                StatusMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Trial count is fixed at 5000 whatever the file holds. The prospect name is the first
        /// ';'-separated part of the workbook keywords, so "North;Block 7" gives "North".
        /// </summary>
        public void LoadProspect()
        {
            Prospect.Config.SimulationTrials = 5000;
            Logger.Init();
            Logger.Write(StatusMessage = $"Opening File {FileName}" + Environment.NewLine);
            Prospect.Data.Metadata.Name = MMRAWorkbook.Properties.Keywords.Split(';')[0];
            Prospect.Config.DistributionSettings.IsViewTypeExpanded = true;
            var AppConfig = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config;

            Prospect.Config.DistributionSettings.DistributionLimitOption = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionLimitOption;

            Logger.WriteHeader("Prospect Text Inputs");
            LoadProspectTextInputs();

            IsQuicklook = CheckQuicklook();
            if (IsQuicklook)
            {
                Logger.WriteHeader("Bypassing normal import. Entering QuickLook import.");

                // A blank or non-numeric cell yields NaN, and NaN > 0 is false. So, like zero or a
                // negative value, it leaves the threshold inactive.
                var CommercialThreshold_OOIP = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("QL_Truncation").Value, double.NaN);
                if (CommercialThreshold_OOIP > 0)
                {
                    Prospect.Config.ProspectThreshold.IsActive = true;
                    Prospect.Config.ProspectThreshold.MMBOE_Limit = CommercialThreshold_OOIP;
                    Logger.Write(StatusMessage = "SET: Commercial Threshold: " + CommercialThreshold_OOIP);
                }

                string Units = MMRAWorkbook.Cell("QL_Units").Value.ToString();
                string EquivTo = MMRAWorkbook.Cell("QL_Equiv_Units").Value.ToString().ToUpper();
                // The comparison runs on the upper-cased value, so "mmboe" also selects oil.
                // Anything else, including an empty cell, selects gas.
                if (EquivTo == "MMBOE")
                {
                    Prospect.Config.ProspectUnits.EquivalentResource = Models.Options.ProspectUnitsTypes.EquivalentResource.Oil;
                    Prospect.Config.ProspectUnits.LiquidUnit = Models.Options.ProspectUnitsTypes.ResourceUnits.MBO;
                    Logger.Write("SET: Equivalent Resource: OIL");
                }
                else
                {
                    Prospect.Config.ProspectUnits.EquivalentResource = Models.Options.ProspectUnitsTypes.EquivalentResource.Gas;
                    Prospect.Config.ProspectUnits.GasUnit = Models.Options.ProspectUnitsTypes.ResourceUnits.MMCubicF;
                    Logger.Write("SET: Equivalent Resource: GAS");
                }

                string Calc_Mode = MMRAWorkbook.Cell("Lsim_Estimating_Mode").Value.ToString().ToUpper();
                // Only CLASSIC_ATY, in any letter case, maps to AreaXNet; every other value, empty
                // included, falls back to NetRockVolume.
                if (Calc_Mode == "CLASSIC_ATY")
                {
                    RockVolumeEstimatingMethod = VolumeEvaluationMethod.AreaXNet;
                }
                else
                {
                    RockVolumeEstimatingMethod = VolumeEvaluationMethod.NetRockVolume; ;
                }
            }
            else
            {

                // Normal route: threshold, estimating method and units are set in this order from
                // the full workbook layout.
                Logger.WriteHeader("Prospect Commercial Treshold");
                SetThresholds();

                SetRockVolumeEstimatingMethod();

                Logger.WriteHeader("Units");
                SetUnits();
            }
        }

        /// <summary>
        /// Each call makes a new Zone tied to Prospect, adds it to Prospect.Data.Zones and returns
        /// it. Calling it twice adds two zones.
        /// </summary>
        public Zone LoadZone()
        {
            Logger.Init();
            Logger.Write(StatusMessage = $"Opening File {FileName}" + Environment.NewLine);
            Logger.WriteHeader($"New Zone");
            Zone Z = new Zone("", Prospect);
            bool sharedParse;
            double PgSharedOverride;
            // Parsing uses the current culture. A blank cell fails to parse, so the overrides note
            // is only touched when at least one cell holds a number.
            sharedParse = Double.TryParse(MMRAWorkbook.Cell("Pg_Override_SH").Value.ToString(), out PgSharedOverride);
            bool localParse;
            double PgLocalOverride;
            localParse = Double.TryParse(MMRAWorkbook.Cell("Pg_Override_LOC").Value.ToString(), out PgLocalOverride);
            if (sharedParse || localParse)
            {
                System.Windows.MessageBox.Show("This MMRA file contains Pg Overrides which are not imported into CyleDex. Chance Overrides are written to Chance comments.", "Warning", MessageBoxButton.OK);
                // The note is created only when the lookup returns null, so existing chance
                // comments are appended to rather than replaced.
                if(Z.Notes["ZoneChance"] == null)
                {
                    Z.Notes.Add(new Note("ZoneChance"));
                }
                if(sharedParse)
                {
                    // "P2" formats as a percentage with two decimals, so 0.35 is written as
                    // 35.00%.
                    Z.Notes["ZoneChance"].Text += "Pg Shared Override = " + PgSharedOverride.ToString("P2") + Environment.NewLine;
                }
                if(localParse)
                {
                    Z.Notes["ZoneChance"].Text += "Pg Local Override = " + PgLocalOverride.ToString("P2");
                }

            }
            Z.Random = new ZoneRandom();

            // The zone seed is built from the keywords string. Each letter adds its index in
            // alphabetList, each digit its value, each listed symbol its index in specialList, and
            // any other character adds 1. For example "Ab1" gives 0 + 27 + 1 = 28.
            string Volumetrics_Seed_String = MMRAWorkbook.Properties.Keywords;
            string alphabetList = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";//52
            string numericList = "0123456789";//10
            string specialList = ",.;:'\"[]{ }-_=+!@#$%^&*()";//25
            int count = 0;
            foreach (char c in Volumetrics_Seed_String)
            {
                if (alphabetList.Contains(c))
                {
                    count += alphabetList.IndexOf(c);
                }
                else if (numericList.Contains(c))
                {
                    count += numericList.IndexOf(c);
                }
                else if (specialList.Contains(c))
                {
                    count += specialList.IndexOf(c);
                }
                else
                {
                    count++;
                }
            }
            // An even sum adds the workbook's creation day, month and year, and an odd sum
            // subtracts them. The result may be negative, which System.Random still accepts as a
            // seed.
            if (count.IsEven())
            {
                count += MMRAWorkbook.Properties.Created.Day;
                count += MMRAWorkbook.Properties.Created.Month;
                count += MMRAWorkbook.Properties.Created.Year;
            }
            else
            {
                count -= MMRAWorkbook.Properties.Created.Day;
                count -= MMRAWorkbook.Properties.Created.Month;
                count -= MMRAWorkbook.Properties.Created.Year;
            }

            // The same keywords and creation date always give the same seven seeds, so
            // re-importing a file reproduces its zone's random streams. The seeds are drawn in
            // this fixed order, so reordering these lines would change which stream gets which
            // seed.
            System.Random ZoneRNG = new System.Random(count);
            Z.Random.ComplexTrapSeed = ZoneRNG.Next();
            Z.Random.LocalChanceSeed = ZoneRNG.Next();
            Z.Random.MonteCarloSimulatorSeed = ZoneRNG.Next();
            Z.Random.SharedChanceSeed = ZoneRNG.Next();
            Z.Random.VolumeSeed = ZoneRNG.Next();
            Z.Random.YieldSeed = ZoneRNG.Next();
            Z.Random.ZoneChanceSeed = ZoneRNG.Next();

            Z.Random.RandomNumberSequenceOption = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.RandomNumberSequenceOption;
            // Chance settings start from the app's "Universal" local geologic chance template.
            Z.Chances.GeologicChance = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.LocalGeologicChanceTemplates["Universal"].Copy();


            string ZoneName = MMRAWorkbook.Cell("Objective_Name").Value.ToString();
            if (ZoneName == "")
            {
                ZoneName = "Unnamed Zone";
            }
            // For example, keywords "North;Block 7" with an empty objective cell give
            // "North:Unnamed Zone".
            Z.Name = MMRAWorkbook.Properties.Keywords.Split(';')[0] + ":" + ZoneName;

            // The colour is picked by how many zones the prospect already holds, before Z is
            // added, and wraps around the palette. With eight default colours, the ninth zone
            // reuses the first colour.
            Z.ColorHex = ColorHelpers.DefaultColors[Prospect.Data.Zones.Count % ColorHelpers.DefaultColors.Count];

            LoadZoneTextInputs(Z);
            SetChanceChecklist(Z);

            // QuickLook is checked again for each zone rather than reusing LoadProspect's result.
            // A QuickLook zone is added and returned here, so it skips the normal loading below
            // and the triangular warning.
            IsQuicklook = CheckQuicklook();
            if (IsQuicklook)
            {
                LoadQuickLookZone(Z);


                Prospect.Data.Zones.Add(Z);
                return Z;
            }
            // The method is read again here and stored on the zone before the switch, because
            // area–depth pairs are loaded only for the three AvD methods.
            SetRockVolumeEstimatingMethod();
            Z.Volume.RockVolumeEvaluationMethod = RockVolumeEstimatingMethod;

            switch (RockVolumeEstimatingMethod)
            {
                case VolumeEvaluationMethod.AvDTopDepth:
                case VolumeEvaluationMethod.AvDTopAndBaseDepth:
                case VolumeEvaluationMethod.AvDGRV:
                    LoadAreaDepthPairs(Z);
                    break;
                default:
                    break;
            }

            LoadProducts(Z);
            // A non-numeric cell leaves the factor as NaN, and the log line then shows NaN.
            Z.GasConversionFactor = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("HC_CF_Ratio").Value.ToString(), double.NaN);
            Logger.Write("SET: Default Gas-Oil Conversion Factor: " + Z.GasConversionFactor);

            SetRockVolumeSubMethod(Z);
            SetRockVolumeDistributions(Z);

            LoadAreaCrossCheck(Z);

            SetYieldOptions(Z);
            SetYieldDistributions(Z);

            SetCorrelations(Z);


            // The zone is added before the warning appears, so it stays in the prospect whatever
            // the user does with the message box.
            Prospect.Data.Zones.Add(Z);
            if (_didConvertTriangular == true)
            {
                System.Windows.MessageBox.Show("This MMRA file contains Triangular distributions which are not imported into CyleDex. These distributions were converted to Beta-PERT distributions.", "Warning", MessageBoxButton.OK);
            }
            return Z;
        }
    }
}
