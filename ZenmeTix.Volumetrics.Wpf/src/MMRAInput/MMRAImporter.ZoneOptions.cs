/*
 * Reads the choices stored in named cells of an MMRA workbook (MMRAWorkbook, a ClosedXML workbook)
 * and copies them into a Zone, into the prospect's configuration, or into newly created
 * stratigraphic level, prospect segment and well models. Most methods read cell text, compare it
 * with fixed keywords, set an enum or flag, then assign StatusMessage and pass the same string to
 * Logger.Write, so the last message stays visible. SetRockVolumeSubMethod and LoadAreaDepthPairs
 * both branch on RockVolumeEstimatingMethod, so that must hold the zone's rock volume method
 * before either is called. SetChanceChecklist builds each leaf chance from GetChanceValue, which
 * multiplies a category cell by its sub-category cell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ClosedXML.Excel;
using System.Xml.XPath;
using ZenmeTix.Volumetrics.Models.Options;
using ReactiveUI;
using ZenmeTix.Volumetrics.Models.Volume;
using System.Security;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public partial class MMRAImporter : INotifyPropertyChanged
    {
        /// <summary>
        /// Plain auto-property. CheckQuicklook returns the workbook's quicklook answer but does not
        /// store it here.
        /// </summary>
        public bool IsQuicklook { get; set; }

        /// <summary>
        /// Sets the Rock Volume MMRA inputs that fall uder the main options
        /// </summary>
        public void SetRockVolumeSubMethod(Zone tmpZone)
        {
            // All three area-versus-depth methods share one workbook cell that picks how the water
            // contact is sampled.
            if (RockVolumeEstimatingMethod == VolumeEvaluationMethod.AvDTopDepth ||
                RockVolumeEstimatingMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth ||
                RockVolumeEstimatingMethod == VolumeEvaluationMethod.AvDGRV)
            {
                string temp = MMRAWorkbook.Cell("AreaDepth_SampleType").Value.ToString();

                // Each comparison is exact and case-sensitive. If the text matches none of the
                // five keywords, WaterContactSample keeps the value it already had, and the log
                // below reports that value.
                if (temp == "Sample_ProdArea")
                {
                    tmpZone.Volume.AvDRockVolume.Options.WaterContactSample = AvDOptionsTypes.WaterContactSample.ProdArea;
                }
                if (temp == "Sample_ColumnHeight")
                {
                    tmpZone.Volume.AvDRockVolume.Options.WaterContactSample = AvDOptionsTypes.WaterContactSample.ColumnHeight;
                }
                if (temp == "Sample_GRV")
                {
                    tmpZone.Volume.AvDRockVolume.Options.WaterContactSample = AvDOptionsTypes.WaterContactSample.GRV;
                }
                if (temp == "Sample_PercentFill")
                {
                    tmpZone.Volume.AvDRockVolume.Options.WaterContactSample = AvDOptionsTypes.WaterContactSample.PercentFill;
                }
                if (temp == "Sample_Contacts")
                {
                    tmpZone.Volume.AvDRockVolume.Options.WaterContactSample = AvDOptionsTypes.WaterContactSample.Contacts;
                }

                // The assignment inside the call sets StatusMessage and logs the same text in one
                // step. The same pattern is used throughout the file.
                Logger.Write(StatusMessage = "SET: Rock Volume Fluid Contact Method: " + tmpZone.Volume.AvDRockVolume.Options.WaterContactSample.ToString());
            }


            if (RockVolumeEstimatingMethod == VolumeEvaluationMethod.AreaXNet)
            {
                string areaChoice = MMRAWorkbook.Cell("Lwizard_area_mode").Value.ToString();
                // Only the exact text "DirectEntry" selects Direct. Anything else, including an
                // empty cell, selects Calculated.
                if (areaChoice == "DirectEntry")
                {
                    tmpZone.Volume.AreaXNetPayRockVolume.AreaMethod = AreaMethods.Direct;
                }
                else
                {
                    tmpZone.Volume.AreaXNetPayRockVolume.AreaMethod = AreaMethods.Calculated;
                }

                Logger.Write(StatusMessage = "SET: Rock Volume Productive Area Method: " + tmpZone.Volume.AreaXNetPayRockVolume.AreaMethod.ToString());


                // Starts empty so that a failed read below leaves "" and falls into the first case
                // of the switch.
                string gcfChoice = "";

                // Any exception from reading this cell is swallowed, so a workbook without the GCF
                // choice cell is handled like one whose cell is blank.
                try
                {
                    gcfChoice = MMRAWorkbook.Cell("LWizard_GCF_Choice").Value.ToString();
                }
                catch { }

                // Read outside the try, so a failure here is not caught by this method.
                string netPayChoice = MMRAWorkbook.Cell("Lwizard_thickness_mode").Value.ToString();
                switch (gcfChoice)
                {
                    // A blank GCF choice is resolved from the thickness mode. With direct entry,
                    // the large and small geometric correction values decide it. Mode text other
                    // than the two checked leaves NetPayMethod unchanged.
                    case "":
                        // if None
                        if (netPayChoice == "DirectEntry")
                        {
                            double gclarge = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_GC_Large").Value, double.NaN);
                            double gcsmall = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_GC_Small").Value, double.NaN);

                            // Direct is chosen only when both factors are exactly 1. For example,
                            // large 1 and small 0.8 gives GCF, and a non-numeric cell converts to
                            // NaN, fails the equality, and also gives GCF.
                            if (gclarge == 1 && gcsmall == 1)
                            {
                                tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod = NetPayMethods.Direct;
                            }
                            else
                            {
                                tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod = NetPayMethods.GCF;
                            }
                        }

                        if (netPayChoice == "GrossIntRatio")
                        {
                            tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod = NetPayMethods.LegacyGCF;
                        }
                        break;

                    case "None":
                        // Explicitly no correction, whatever the thickness mode says.
                        tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod = NetPayMethods.Direct;
                        break;

                    case "GCF_TrapStyle":

                        // The net pay method is set before the trap style is read, so it stays
                        // AvDBasedGCF even if the trap style code is not recognised.
                        tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod = NetPayMethods.AvDBasedGCF;

                        // The cell holds a code from "1" to "5". Any other text leaves TrapStyle
                        // at its previous value.
                        switch (MMRAWorkbook.Cell("LWizard_GCF_TrapStyle").Value.ToString())
                        {
                            case "1":
                                tmpZone.Volume.AreaXNetPayRockVolume.TrapStyle = TrapStyle.SteepeningUpward;
                                break;
                            case "2":
                                tmpZone.Volume.AreaXNetPayRockVolume.TrapStyle = TrapStyle.FaultBlock;
                                break;
                            case "3":
                                tmpZone.Volume.AreaXNetPayRockVolume.TrapStyle = TrapStyle.Anticline;
                                break;
                            case "4":
                                tmpZone.Volume.AreaXNetPayRockVolume.TrapStyle = TrapStyle.HorstBlock;
                                break;
                            case "5":
                                tmpZone.Volume.AreaXNetPayRockVolume.TrapStyle = TrapStyle.TruncatedHorstBlock;
                                break;
                        }

                        break;
                    // Mirrors the blank case but skips the factor check: direct entry always maps
                    // to GCF here, never to Direct. A GCF choice matching none of the four cases
                    // sets nothing.
                    case "GCF_Legacy":
                        // Use netpaychoice to determine what was used
                        if (netPayChoice == "DirectEntry")
                        {
                            tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod = NetPayMethods.GCF;
                        }
                        if (netPayChoice == "GrossIntRatio")
                        {
                            tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod = NetPayMethods.LegacyGCF;
                        }

                        break;
                }

                Logger.Write(StatusMessage = "SET: Rock Volume Net Pay Method: " + tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod.ToString());


                // Checkbox cells are upper-cased before the comparison, so "True" and "true" both
                // count. Any other text, including blank, counts as unticked.
                string checker = MMRAWorkbook.Cell("Number_of_Sands_CheckBox").Value.ToString().ToUpper();
                if (checker == "TRUE")
                {
                    tmpZone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones = true;
                }
                else
                {
                    tmpZone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones = false;
                }

                Logger.Write(StatusMessage = "SET: Use Number of Pay Zones: " + tmpZone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones.ToString());

                string maxlimitCheckbox = MMRAWorkbook.Cell("Lwizard_NetPay_MaxLimit_Checkbox").Value.ToString().ToUpper();

                // The maximum interval thickness is applied only when pay-zone counting is on as
                // well. Otherwise UseMaxIntervalThickness is not touched, so it is not reset to
                // false.
                if (maxlimitCheckbox == "TRUE" && tmpZone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones)
                {
                    tmpZone.Volume.AreaXNetPayRockVolume.UseMaxIntervalThickness = true;
                    // A non-numeric limit cell converts to NaN and is stored as NaN.
                    tmpZone.Volume.AreaXNetPayRockVolume.MaximumIntervalThickness = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Lwizard_NetPay_MaxLimit_Value").Value, double.NaN);
                }
            }

            if (RockVolumeEstimatingMethod == VolumeEvaluationMethod.NetRockVolume)
            {
                // A ticked components box selects the GRV, net-to-gross and fill method. Anything
                // else selects NRV entered directly.
                string checker = MMRAWorkbook.Cell("Lwizard_NRV_Components").Value.ToString().ToUpper();
                if (checker == "TRUE")
                {
                    tmpZone.Volume.NetRockVolume.Method = NetRockVolumeMethod.GRVNet2GrossPctFill;
                }
                else
                {
                    tmpZone.Volume.NetRockVolume.Method = NetRockVolumeMethod.NRVDirect;
                }

                Logger.Write(StatusMessage = "SET: Rock Volume NRV Method: " + tmpZone.Volume.NetRockVolume.Method.ToString());
            }

        }

        /// <summary>
        /// Sets Yield Options based on Pressure Support and Retrograde checkboxes
        /// </summary>
        public void SetYieldOptions(Zone tmpZone)
        {
            // The yield unit always comes from the prospect configuration, whatever the checkboxes
            // say. This method writes no log messages.
            tmpZone.Yield.YieldUnit = Prospect.Config.ProspectUnits.YieldUnits;

            // Each checkbox gives a two-way choice: only "TRUE" (any case) selects the first
            // option, and everything else selects the alternative.
            string checker = MMRAWorkbook.Cell("LWizard_PressureSupport").Value.ToString().ToUpper();
            if (checker == "TRUE")
            {
                tmpZone.Yield.OilYield.SolutionGasRecoveryType = SolutionGasRecoveryType.PressureSupport;
            }
            else
            {
                tmpZone.Yield.OilYield.SolutionGasRecoveryType = SolutionGasRecoveryType.PressureDepletion;
            }

            checker = MMRAWorkbook.Cell("LWizard_Retrograde").Value.ToString().ToUpper();
            if (checker == "TRUE")
            {
                tmpZone.Yield.GasYield.CondensateRecoveryType = CondensateRecoveryType.Retrograde;
            }
            else
            {
                tmpZone.Yield.GasYield.CondensateRecoveryType = CondensateRecoveryType.NonRetrograde;
            }
        }

        /// <summary>
        /// The mode text is upper-cased, so "classic_aty" and "Classic_NRV" also return true. Every
        /// other mode, including blank, returns false.
        /// </summary>
        public bool CheckQuicklook()
        {
            string checker = MMRAWorkbook.Cell("Lsim_Estimating_Mode").Value.ToString().ToUpper();
            if (checker == "CLASSIC_ATY")
            {
                return true;
            }

            if (checker == "CLASSIC_NRV")
            {
                return true;
            }

            return false;
        }



        public void LoadProducts(Zone tmpZone)
        {
            // Clearing first means a repeated call replaces the product list instead of adding to
            // it. The shrinkage and surface loss flags below are only ever set to true here, never
            // cleared.
            tmpZone.ProductIdentification.Products.Clear();

            bool isOil = MMRAWorkbook.Cell("Lwizard_Product_oil").Value.ToString().ToUpper().Equals("TRUE");
            bool isGas = MMRAWorkbook.Cell("Lwizard_product_gas").Value.ToString().ToUpper().Equals("TRUE");
            bool isCond1 = MMRAWorkbook.Cell("Lwizard_Product_Cond1").Value.ToString().ToUpper().Equals("TRUE");
            bool isSolnGas = MMRAWorkbook.Cell("Lwizard_Product_SolnGas").Value.ToString().ToUpper().Equals("TRUE");
            bool isCond2 = MMRAWorkbook.Cell("Lwizard_Product_Cond2").Value.ToString().ToUpper().Equals("TRUE");

            // These three cells name the causes of surface loss. They decide the surface loss
            // flags instead of adding products.
            bool isInert = MMRAWorkbook.Cell("Lsim_SurfLoss_Cause_NonHC").Value.ToString().ToUpper().Equals("TRUE");
            bool isFlared = MMRAWorkbook.Cell("Lsim_SurfLoss_Cause_Flared").Value.ToString().ToUpper().Equals("TRUE");
            bool isDiesel = MMRAWorkbook.Cell("Lsim_SurfLoss_Cause_Condensate").Value.ToString().ToUpper().Equals("TRUE");

            // Products are added in a fixed order: oil, gas, condensate from free gas, solution
            // gas, condensate from solution gas. Either condensate product also turns on
            // CondensateShrinkage.
            if (isOil)
            {
                tmpZone.ProductIdentification.Products.AddSafely(Products.PrimaryOil);
            }

            if (isGas)
            {
                tmpZone.ProductIdentification.Products.AddSafely(Products.PrimaryGas);
            }

            if (isCond1)
            {
                tmpZone.ProductIdentification.Products.AddSafely(Products.CondensateFromFreeGas);
                tmpZone.ProductIdentification.CondensateShrinkage = true;
            }

            if (isSolnGas)
            {
                tmpZone.ProductIdentification.Products.AddSafely(Products.SolutionGas);
            }

            if (isCond2)
            {
                tmpZone.ProductIdentification.Products.AddSafely(Products.CondensateFromSolutionGas);
                tmpZone.ProductIdentification.CondensateShrinkage = true;
            }

            // When the condensate cause is ticked, neither surface loss flag is set. Otherwise an
            // inert cause sets SurfaceLossInerts whether or not flaring is ticked, and flaring
            // alone sets SurfaceLossFuelFlared. For example, inert true and flared true sets only
            // SurfaceLossInerts, while inert false and flared true sets only the flared flag.
            if (isDiesel == false)
            {
                if (isInert && isFlared)
                {
                    tmpZone.ProductIdentification.SurfaceLossInerts = true;
                }
                else if (isInert && !isFlared)
                {
                    tmpZone.ProductIdentification.SurfaceLossInerts = true;
                }
                else if (!isInert && isFlared)
                {
                    tmpZone.ProductIdentification.SurfaceLossFuelFlared = true;
                }
                else if (isInert && isFlared)
                {
                    tmpZone.ProductIdentification.SurfaceLossInerts = true;
                }
            }

            // Each primary product ticked gets its own log line. The remaining flags are logged as
            // True/False whether set or not.
            if (isOil)
            {
                Logger.Write(StatusMessage = "SET: Primary Product: Oil");
            }

            if (isGas)
            {
                Logger.Write(StatusMessage = "SET: Primary Product: Gas");
            }
            Logger.Write(StatusMessage = "SET: Condensate from Non-Associated Gas: " + isCond1.ToString());
            Logger.Write(StatusMessage = "SET: Solution Gas: " + isSolnGas.ToString());
            Logger.Write(StatusMessage = "SET: Condensate from Solution Gas: " + isCond2.ToString());
            Logger.Write(StatusMessage = "SET: Surface Loss (Non-HC): " + isInert.ToString());
            Logger.Write(StatusMessage = "SET: Surface Loss (Fuel, Flared): " + isFlared.ToString());
        }

        public void SetThresholds()
        {
            // Non-numeric cells convert to NaN. Because NaN > 0 is false, such a value never
            // activates a threshold.
            double valueOne = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Lsim_threshold_value_1").Value, double.NaN);
            double valueOneB = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Lsim_threshold_value_1b").Value, double.NaN);
            double valueTwo = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Lsim_threshold_value_2").Value, double.NaN);
            string threshComponent = MMRAWorkbook.Cell("Lsim_Threshold_Components").Value.ToString();

            // The component keyword selects which value becomes the limit: the gas-equivalent
            // option uses value 1b and the oil-equivalent option uses value 1. For example,
            // "Trunc_EquivOil" with value 1 equal to 50 sets IsActive and a limit of 50. If
            // neither case applies, the threshold configuration is left exactly as it was, not
            // deactivated.
            if (threshComponent.Equals("Trunc_EquivGas") && valueOneB > 0)
            {
                Prospect.Config.ProspectThreshold.IsActive = true;
                Prospect.Config.ProspectThreshold.MMBOE_Limit = valueOneB;

                Logger.Write(StatusMessage = "SET: Commercial Threshold: " + valueOneB.ToString());
            }

            if (threshComponent.Equals("Trunc_EquivOil") && valueOne > 0)
            {
                Prospect.Config.ProspectThreshold.IsActive = true;
                Prospect.Config.ProspectThreshold.MMBOE_Limit = valueOne;

                Logger.Write(StatusMessage = "SET: Commercial Threshold: " + valueOne.ToString());
            }
        }

        public void SetChanceChecklist(Zone tmpZone)
        {
            // The checklist is written only when the zone's geologic chance tree has the exact
            // shape expected: 5 categories holding 3, 4, 3, 3 and 4 items. Any other shape skips
            // the whole method with no log message.
            bool isProper = true;

            if (tmpZone.Chances.GeologicChance.Components.Count != 5)
            {
                isProper = false;
            }
            else if (tmpZone.Chances.GeologicChance.Components[0].Components.Count != 3)
            {
                isProper = false;
            }
            else if (tmpZone.Chances.GeologicChance.Components[1].Components.Count != 4)
            {
                isProper = false;
            }
            else if (tmpZone.Chances.GeologicChance.Components[2].Components.Count != 3)
            {
                isProper = false;
            }
            else if (tmpZone.Chances.GeologicChance.Components[3].Components.Count != 3)
            {
                isProper = false;
            }
            else if (tmpZone.Chances.GeologicChance.Components[4].Components.Count != 4)
            {
                isProper = false;
            }

            // Addresses map to the tree by position: the digit is the category index plus one, and
            // the letter is the item index (A for 0). For example, "2C" fills
            // Components[1].Components[2]. Each value set is logged with the item's own name.
            if (isProper)
            {
                Logger.Write(StatusMessage = "SETTING: Chance Checklist");

                tmpZone.Chances.GeologicChance.Components[0].Components[0].Chance = GetChanceValue("1A");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[0].Components[0].Name + ":" + tmpZone.Chances.GeologicChance.Components[0].Components[0].Chance.ToString());
                tmpZone.Chances.GeologicChance.Components[0].Components[1].Chance = GetChanceValue("1B");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[0].Components[1].Name + ":" + tmpZone.Chances.GeologicChance.Components[0].Components[1].Chance.ToString());
                tmpZone.Chances.GeologicChance.Components[0].Components[2].Chance = GetChanceValue("1C");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[0].Components[2].Name + ":" + tmpZone.Chances.GeologicChance.Components[0].Components[2].Chance.ToString());

                tmpZone.Chances.GeologicChance.Components[1].Components[0].Chance = GetChanceValue("2A");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[1].Components[0].Name + ":" + tmpZone.Chances.GeologicChance.Components[1].Components[0].Chance.ToString());
                tmpZone.Chances.GeologicChance.Components[1].Components[1].Chance = GetChanceValue("2B");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[1].Components[1].Name + ":" + tmpZone.Chances.GeologicChance.Components[1].Components[1].Chance.ToString());
                tmpZone.Chances.GeologicChance.Components[1].Components[2].Chance = GetChanceValue("2C");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[1].Components[2].Name + ":" + tmpZone.Chances.GeologicChance.Components[1].Components[2].Chance.ToString());
                tmpZone.Chances.GeologicChance.Components[1].Components[3].Chance = GetChanceValue("2D");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[1].Components[3].Name + ":" + tmpZone.Chances.GeologicChance.Components[1].Components[3].Chance.ToString());

                tmpZone.Chances.GeologicChance.Components[2].Components[0].Chance = GetChanceValue("3A");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[2].Components[0].Name + ":" + tmpZone.Chances.GeologicChance.Components[2].Components[0].Chance.ToString());
                tmpZone.Chances.GeologicChance.Components[2].Components[1].Chance = GetChanceValue("3B");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[2].Components[1].Name + ":" + tmpZone.Chances.GeologicChance.Components[2].Components[1].Chance.ToString());
                tmpZone.Chances.GeologicChance.Components[2].Components[2].Chance = GetChanceValue("3C");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[2].Components[2].Name + ":" + tmpZone.Chances.GeologicChance.Components[2].Components[2].Chance.ToString());

                tmpZone.Chances.GeologicChance.Components[3].Components[0].Chance = GetChanceValue("4A");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[3].Components[0].Name + ":" + tmpZone.Chances.GeologicChance.Components[3].Components[0].Chance.ToString());
                tmpZone.Chances.GeologicChance.Components[3].Components[1].Chance = GetChanceValue("4B");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[3].Components[1].Name + ":" + tmpZone.Chances.GeologicChance.Components[3].Components[1].Chance.ToString());
                tmpZone.Chances.GeologicChance.Components[3].Components[2].Chance = GetChanceValue("4C");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[3].Components[2].Name + ":" + tmpZone.Chances.GeologicChance.Components[3].Components[2].Chance.ToString());

                tmpZone.Chances.GeologicChance.Components[4].Components[0].Chance = GetChanceValue("5A");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[4].Components[0].Name + ":" + tmpZone.Chances.GeologicChance.Components[4].Components[0].Chance.ToString());
                tmpZone.Chances.GeologicChance.Components[4].Components[1].Chance = GetChanceValue("5B");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[4].Components[1].Name + ":" + tmpZone.Chances.GeologicChance.Components[4].Components[1].Chance.ToString());
                tmpZone.Chances.GeologicChance.Components[4].Components[2].Chance = GetChanceValue("5C");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[4].Components[2].Name + ":" + tmpZone.Chances.GeologicChance.Components[4].Components[2].Chance.ToString());
                tmpZone.Chances.GeologicChance.Components[4].Components[3].Chance = GetChanceValue("5D");
                Logger.Write(StatusMessage = "SET: " + tmpZone.Chances.GeologicChance.Components[4].Components[3].Name + ":" + tmpZone.Chances.GeologicChance.Components[4].Components[3].Chance.ToString());

                Logger.Write(StatusMessage = "SET: Chance Checklist");
            }
        }

        /// <summary>
        /// Reads the pair of cells named "Chance_Category" + address + "_Value" and the same name
        /// with "_Value_SH". For address "3B" these are "Chance_Category3B_Value" and
        /// "Chance_Category3B_Value_SH".
        /// </summary>
        private double GetChanceValue(string address)
        {
            string tempCatChance_T1 = "Chance_Category" + address + "_Value";
            string tempCatChance_SH = "Chance_Category" + address + "_Value_SH";

            string catChance = MMRAWorkbook.Cell(tempCatChance_T1).Value.ToString();
            string subChance = MMRAWorkbook.Cell(tempCatChance_SH).Value.ToString();

            double categoryChance = 0;
            double subcategoryChance = 0;

            // Category Chance
            if (catChance == "")
            {
                categoryChance = 1;
            }
            else
            {
                categoryChance = ZenmeTixConvert.ToDouble(catChance, double.NaN);
            }

            // Sub-Category Chance
            if (subChance == "")
            {
                subcategoryChance = 1;
            }
            else
            {
                subcategoryChance = ZenmeTixConvert.ToDouble(subChance, double.NaN);
            }

            // For example, a category of 0.8 with a blank sub-category returns 0.8, and 0.8 with
            // 0.5 returns 0.4. A non-numeric cell converts to NaN, which makes the result NaN.
            return categoryChance * subcategoryChance;
        }

        // Pairs and List Tables

        public void LoadAreaDepthPairs(Zone tmpZone)
        {
            // Pair tables on the "Area Depth Input" sheet start at row 15. The last row is taken
            // from the used cells in the range ending at row 20000.
            int startingRow = 15;
            int endingRow = 15;

            // The top-depth table uses column B (2) for area and column C (3) for depth. Unlike
            // the other two branches, this one has no try/catch, so a failure here leaves the
            // method.
            if (RockVolumeEstimatingMethod == VolumeEvaluationMethod.AvDTopDepth)
            {
                IXLWorksheet temp_areadepthinput = MMRAWorkbook.Worksheet("Area Depth Input");
                IXLRangeRows areaDepthInput = temp_areadepthinput.Range("B15:B20000").Rows();

                endingRow = MMRAWorkbook.Worksheet("Area Depth Input").Range("B15:B20000").LastRowUsed().RowNumber();

                // One scratch object is reused for every row. The list is given its Copy() each
                // time instead of the scratch object itself.
                var areaDepthPairNew = new AvDAreaDepthPair();

                for (int i = startingRow; i <= endingRow; i++)
                {
                    areaDepthPairNew.Area = ZenmeTixConvert.ToDouble(MMRAWorkbook.Worksheet("Area Depth Input").Cell(i, 2).Value, double.NaN);
                    // Depths are stored as absolute values, so a depth typed as -2500 is stored as
                    // 2500. The same applies in every branch below.
                    areaDepthPairNew.Depth = Math.Abs(ZenmeTixConvert.ToDouble(MMRAWorkbook.Worksheet("Area Depth Input").Cell(i, 3).Value, double.NaN));
                    tmpZone.Volume.AvDRockVolume.TopReservoirInputs.Add(areaDepthPairNew.Copy());
                }
            }

            else if (RockVolumeEstimatingMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth)
            {
                // Top-and-base tables use columns B to E. The ending row is the larger of the last
                // used rows in B and D. For example, if B ends at 40 and D at 55, rows 15 to 55
                // are read, and rows 41 to 55 take Area1 and Depth1 from blank cells.
                int indexAreaLast = MMRAWorkbook.Worksheet("Area Depth Input").Range("B15:B20000").LastRowUsed().RowNumber();
                int indexDepthLast = MMRAWorkbook.Worksheet("Area Depth Input").Range("D15:D20000").LastRowUsed().RowNumber();
                endingRow = Math.Max(indexAreaLast, indexDepthLast);


                // If a row throws, the pairs already added stay in the zone. The error is logged
                // and the remaining rows are not read.
                try
                {
                    var areaDepthPairSet = new AvDAreaDepthPairSet();

                    for (int j = startingRow; j <= endingRow; j++)
                    {
                        areaDepthPairSet.Area1 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Worksheet("Area Depth Input").Cell(j, 2).Value, double.NaN); // Area
                        areaDepthPairSet.Depth1 = Math.Abs(ZenmeTixConvert.ToDouble(MMRAWorkbook.Worksheet("Area Depth Input").Cell(j, 3).Value, double.NaN)); // Depth

                        areaDepthPairSet.Area2 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Worksheet("Area Depth Input").Cell(j, 4).Value, double.NaN); // Area
                        areaDepthPairSet.Depth2 = Math.Abs(ZenmeTixConvert.ToDouble(MMRAWorkbook.Worksheet("Area Depth Input").Cell(j, 5).Value, double.NaN)); // Depth

                        tmpZone.Volume.AvDRockVolume.TopAndBaseReservoirInputs.Add(areaDepthPairSet.Copy());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(StatusMessage = "ERROR: Loading Area-Depth/GRV-Depth Pairs FAILED");
                    Logger.Write(StatusMessage = "ERROR: " + ex);
                }
            }
            else
            {
                // Every other method, including the GRV method, reads column B as gross rock
                // volume and column C as depth.
                try
                {
                    endingRow = MMRAWorkbook.Worksheet("Area Depth Input").Range("B15:B20000").LastRowUsed().RowNumber();

                    var grvDepthPair = new AvDGRVDepthPair();

                    for (int i = startingRow; i <= endingRow; i++)
                    {
                        grvDepthPair.GRV = ZenmeTixConvert.ToDouble(MMRAWorkbook.Worksheet("Area Depth Input").Cell(i, 2).Value, double.NaN);
                        grvDepthPair.Depth = Math.Abs(ZenmeTixConvert.ToDouble(MMRAWorkbook.Worksheet("Area Depth Input").Cell(i, 3).Value, double.NaN));
                        tmpZone.Volume.AvDRockVolume.GrvListInputs.Add(grvDepthPair.Copy());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(StatusMessage = "ERROR: Loading Area-Depth/GRV-Depth Pairs FAILED");
                    Logger.Write(StatusMessage = "ERROR: " + ex);
                }
            }

            // Logged after every branch, including one that ended with a logged error.
            Logger.Write(StatusMessage = "SET: Area-Depth/GRV-Depth Pairs Loaded");
        }

        // Entity Objects
        public StratigraphicLevelModel CreateStratLevel()
        {
            // Index 0, a new Guid, a random colour and a default name are set before the
            // text-input loader runs, so anything that loader assigns replaces these defaults.
            var newStratLevel = new StratigraphicLevelModel();
            newStratLevel.Index = 0;
            newStratLevel.Guid = Guid.NewGuid();
            newStratLevel.ColorHex = Random.ColorGenerator.NewHex();
            newStratLevel.Name = "Strat Level created from MMRA";

            LoadStratLevelTextInputs(newStratLevel);

            // Added to the prospect only after its inputs are loaded. The new object is also
            // returned so the caller can link it to the zone.
            Prospect.Data.StratigraphicLevels.Add(newStratLevel);

            Logger.Write(StatusMessage = "SET: Created new Stratigraphic Level");

            return newStratLevel;
        }

        public ProspectSegmentModel CreateProspectSegment()
        {
            // Built the same way as the stratigraphic level: defaults first, then the workbook
            // text inputs, then it is added to the prospect's segment list.
            var newProspectSegment = new ProspectSegmentModel();
            newProspectSegment.Index = 0;
            newProspectSegment.Guid = Guid.NewGuid();
            newProspectSegment.ColorHex = Random.ColorGenerator.NewHex();
            newProspectSegment.Name = "Prospect Segment created from MMRA";

            LoadProspectSegmentTextInputs(newProspectSegment);

            Prospect.Data.ProspectSegments.Add(newProspectSegment);

            Logger.Write(StatusMessage = "SET: Created new Prospect Segment");

            return newProspectSegment;
        }

        public WellModel CreateWell()
        {
            // Built the same way again, ending with the well added to the prospect's well list and
            // returned.
            var newWell = new WellModel();
            newWell.Index = 0;
            newWell.Guid = Guid.NewGuid();
            newWell.ColorHex = Random.ColorGenerator.NewHex();
            newWell.Name = "Well created from MMRA";

            LoadWellTextInputs(newWell);

            Prospect.Data.Wells.Add(newWell);

            Logger.Write(StatusMessage = "SET: Created new Well");

            return newWell;
        }
    }
}
