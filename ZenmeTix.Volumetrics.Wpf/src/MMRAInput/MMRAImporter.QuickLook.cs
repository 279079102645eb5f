/*
 * Copies the Quick Look block of an MMRA workbook into one zone and into the prospect that owns
 * it. The importer's RockVolumeEstimatingMethod picks one of two routes: area times net pay, or
 * gross rock volume times net-to-gross. That choice governs the unit cells read, where the oil
 * proportion is stored and which volume inputs are imported. Each ranged input is read as a
 * P90/P10 pair. Equal values become a fixed scalar; unequal values become a lognormal distribution
 * that is registered on Prospect.Distributions and whose mean is written back to the zone. Yield
 * values taken as text are recorded only as a zone note, and a modal alert is shown when the
 * workbook says yields were not built from components.
 */
using System;
using System.ComponentModel;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using Options = ZenmeTix.Volumetrics.Models.Options;
using Volume = ZenmeTix.Volumetrics.Models.Volume;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    /// <summary>
    /// Helper class that has the ability to import or reference values stored in Excel, MMRA export files.
    /// </summary>
    public partial class MMRAImporter : INotifyPropertyChanged
    {
        /// <summary>
        /// Fills tmpZone from named Quick Look cells and also changes shared prospect state: the
        /// unit settings in Prospect.Config and the Prospect.Distributions list. MMRAWorkbook,
        /// Prospect, RNG and RockVolumeEstimatingMethod must be ready before the call, and the
        /// zone's Volume, ProductIdentification, Yield and Notes members must exist. Calling it
        /// twice for the same zone adds a second set of distributions and notes, because nothing
        /// here removes earlier ones.
        /// </summary>
        public void LoadQuickLookZone(Models.Zone tmpZone)
        {
            // The AreaXNet method is kept only when the importer's method is exactly
            // that value. Any other method leaves the zone on NetRockVolume with net-to-gross
            // sampling.
            if (RockVolumeEstimatingMethod == Volume.VolumeEvaluationMethod.AreaXNet)
            {
                // Both area and net pay are set to Direct, so the imported area and net pay values
                // are used as given.
                tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod = Volume.NetPayMethods.Direct;
                tmpZone.Volume.AreaXNetPayRockVolume.AreaMethod = Volume.AreaMethods.Direct;
                // Each line assigns StatusMessage and logs the same text in one expression, so the
                // status shown and the log stay in step.
                Logger.Write(StatusMessage = "SET: Rock Volume Productive Area Method: " + tmpZone.Volume.AreaXNetPayRockVolume.AreaMethod.ToString());
                Logger.Write(StatusMessage = "SET: Rock Volume Net Pay Method: " + tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod.ToString());
                tmpZone.Volume.RockVolumeEvaluationMethod = Volume.VolumeEvaluationMethod.AreaXNet;
            }
            else
            {
                tmpZone.Volume.RockVolumeEvaluationMethod = Volume.VolumeEvaluationMethod.NetRockVolume;
                tmpZone.Volume.NetRockVolume.Method = Volume.NetRockVolumeMethod.GRVNet2GrossPctFill;
                Logger.Write(StatusMessage = "SET: Rock Volume NRV Method: " + tmpZone.Volume.NetRockVolume.Method.ToString());
            }

            //=C446 1
            // Set prospect units
            if (RockVolumeEstimatingMethod == Volume.VolumeEvaluationMethod.AreaXNet)
            {
                // The unit code is compared as text. "1" selects feet and acres, and "2" selects
                // metres and hectares. Any other text, such as "3" or an empty cell, falls to
                // metres and square kilometres. This route sets no RockVolumeUnits, so that
                // setting keeps whatever value the prospect already had.
                switch (((MMRAWorkbook).Cell("QL_ATY_Units").Value).ToString())
                {
                    case "1":
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = Options.ProspectUnitsTypes.DepthAndThicknessUnits.Feet;
                        Prospect.Config.ProspectUnits.AreaUnits = Options.ProspectUnitsTypes.AreaUnits.Acres;
                        break;
                    case "2":
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = Options.ProspectUnitsTypes.DepthAndThicknessUnits.Metres;
                        Prospect.Config.ProspectUnits.AreaUnits = Options.ProspectUnitsTypes.AreaUnits.Hectares;
                        break;
                    default:
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = Options.ProspectUnitsTypes.DepthAndThicknessUnits.Metres;
                        Prospect.Config.ProspectUnits.AreaUnits = Options.ProspectUnitsTypes.AreaUnits.SquareKm;
                        break;
                }
            }
            else
            {
                // The NRV route reads its own unit cell and also sets rock volume units. "1" gives
                // acre-feet, feet and acres. "2" gives thousands of cubic metres with feet and
                // acres. "3" gives thousands of acre-feet with metres and hectares. Any other
                // value gives millions of cubic metres, metres and square kilometres.
                switch (((MMRAWorkbook).Cell("QL_NRV_Units").Value).ToString())
                {
                    case "1":
                        Prospect.Config.ProspectUnits.RockVolumeUnits = Options.ProspectUnitsTypes.RockVolumeUnits.AcreFeet;
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = Options.ProspectUnitsTypes.DepthAndThicknessUnits.Feet;
                        Prospect.Config.ProspectUnits.AreaUnits = Options.ProspectUnitsTypes.AreaUnits.Acres;
                        break;
                    case "2":
                        Prospect.Config.ProspectUnits.RockVolumeUnits = Options.ProspectUnitsTypes.RockVolumeUnits.ThousandsOfCubicMetres;
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = Options.ProspectUnitsTypes.DepthAndThicknessUnits.Feet;
                        Prospect.Config.ProspectUnits.AreaUnits = Options.ProspectUnitsTypes.AreaUnits.Acres;
                        break;
                    case "3":
                        Prospect.Config.ProspectUnits.RockVolumeUnits = Options.ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet;
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = Options.ProspectUnitsTypes.DepthAndThicknessUnits.Metres;
                        Prospect.Config.ProspectUnits.AreaUnits = Options.ProspectUnitsTypes.AreaUnits.Hectares;
                        break;
                    default:
                        Prospect.Config.ProspectUnits.RockVolumeUnits = Options.ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres;
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = Options.ProspectUnitsTypes.DepthAndThicknessUnits.Metres;
                        Prospect.Config.ProspectUnits.AreaUnits = Options.ProspectUnitsTypes.AreaUnits.SquareKm;
                        break;
                }
            }

            //=C447
            double OilProportion = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_OilProportion").Value) / 100;
            // The cell holds a percentage, so 100 gives 1, 0 gives 0 and 40 gives 0.4. The
            // comparisons are exact. At 1 only oil is added, and gas is not removed if it is
            // already in the set. At 0 oil is removed and gas is added. Any value in between adds
            // both products.
            if (OilProportion == 1)
            {
                // The product set built here drives the NA masking of the yield note further down,
                // so this step has to come first.
                tmpZone.ProductIdentification.Products.AddSafely(Products.PrimaryOil);
            }
            else if (OilProportion == 0)
            {
                tmpZone.ProductIdentification.Products.Remove(Products.PrimaryOil);
                tmpZone.ProductIdentification.Products.AddSafely(Products.PrimaryGas);
            }
            else
            {
                tmpZone.ProductIdentification.Products.AddSafely(Products.PrimaryOil);
                tmpZone.ProductIdentification.Products.AddSafely(Products.PrimaryGas);
            }

            if (RockVolumeEstimatingMethod == Volume.VolumeEvaluationMethod.AreaXNet)
            {
                // The fraction (0 to 1), not the raw percentage, goes to whichever volume model
                // the method chose above.
                tmpZone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = OilProportion;
            }
            else
            {
                tmpZone.Volume.NetRockVolume.OilProportionPercentSample = OilProportion;
            }

            // These three locals are scratch space shared by every ranged input below.
            // NameRowsData is one object whose fields are overwritten before each
            // BuildDistribution call, so every branch sets all six fields rather than relying on
            // earlier values.
            string NameRowsPath = "";
            MMRA_Distribution NameRowsData = new MMRA_Distribution();
            ZenmeTix.MonteCarlo.DistributionMapping DistributionData = new ZenmeTix.MonteCarlo.DistributionMapping();

            if (RockVolumeEstimatingMethod == Volume.VolumeEvaluationMethod.AreaXNet)
            {
                //A1387 bb.QL_Area_P90
                double AreaP90 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_Area_P90").Value);
                double AreaP10 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_Area_P10").Value);
                // When P90 and P10 are equal, for example 250 and 250, the value is stored as a
                // plain scalar and no distribution is registered. Otherwise the pair becomes a
                // lognormal distribution.
                if (AreaP90 == AreaP10)
                {
                    tmpZone.Volume.AreaXNetPayRockVolume.ProductiveAreaSample = AreaP90;
                }
                else
                {
                    // The path names the target property, and the zone is identified by its Guid
                    // in "B" format, which wraps the hyphenated digits in braces.
                    NameRowsPath = string.Format("x.Data.Zones[{0}].Volume.AreaXNetPayRockVolume.ProductiveAreaSampleArray", tmpZone.Guid.ToString("B"));
                    NameRowsData.P90 = AreaP90;
                    NameRowsData.P10 = AreaP10;
                    NameRowsData.HClip = Double.PositiveInfinity;
                    // The lower clip of 0.0001 and the open upper clip bound the distribution
                    // between a small positive value and infinity.
                    NameRowsData.LClip = 0.0001;
                    NameRowsData.IsDeterministic = false;
                    NameRowsData.Shape = "LOGNORMAL";
                    DistributionData = BuildDistribution(NameRowsData, NameRowsPath, true, false);
                    Prospect.Distributions.Add(DistributionData);
                    // The sampled flag is set only on this branch. A deterministic area leaves the
                    // flag at its existing value.
                    tmpZone.Volume.AreaXNetPayRockVolume.isProductiveAreaSampled = true;
                    // The stored scalar is the mean returned by GetMean using the Sampled method,
                    // with the importer's RNG and 10000 as arguments. It is therefore not the P90
                    // or P10 typed in the workbook, and it can vary between runs that draw
                    // different numbers from RNG.
                    tmpZone.Volume.AreaXNetPayRockVolume.ProductiveAreaSample = DistributionData.GetMean(ZenmeTix.MonteCarlo.DistributionMeanCalculationMethod.Sampled, null, RNG, 10000);
                    Logger.Write("SET: AxNP Productive Area");
                }

                //A1388 bb.QL_NetPay_P90
                double NetPayP90 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_NetPay_P90").Value);
                double NetPayP10 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_NetPay_P10").Value);
                // Net pay is handled like productive area. Equal values are stored directly;
                // unequal values add a lognormal distribution and set isNetPaySampled.
                if (NetPayP90 == NetPayP10)
                {
                    tmpZone.Volume.AreaXNetPayRockVolume.NetPaySample = NetPayP10;
                }
                else
                {
                    NameRowsPath = string.Format("x.Data.Zones[{0}].Volume.AreaXNetPayRockVolume.NetPaySampleArray", tmpZone.Guid.ToString("B"));
                    NameRowsData.P90 = NetPayP90;
                    NameRowsData.P10 = NetPayP10;
                    NameRowsData.HClip = Double.PositiveInfinity;
                    NameRowsData.LClip = 0.0001;
                    NameRowsData.IsDeterministic = false;
                    NameRowsData.Shape = "LOGNORMAL";
                    DistributionData = BuildDistribution(NameRowsData, NameRowsPath, true, false);
                    Prospect.Distributions.Add(DistributionData);
                    tmpZone.Volume.AreaXNetPayRockVolume.isNetPaySampled = true;
                    tmpZone.Volume.AreaXNetPayRockVolume.NetPaySample = DistributionData.GetMean(ZenmeTix.MonteCarlo.DistributionMeanCalculationMethod.Sampled, null, RNG, 10000);
                    Logger.Write("SET: AxNP NetPay");
                }
            }
            else
            {

                // Fill is fixed at 1 and not read from the workbook. On this route gross rock
                // volume and net-to-gross are the only ranged volume inputs imported.
                tmpZone.Volume.NetRockVolume.PercentFillSample = 1;
                //A1392 bb.QL_GRV_P90
                double GRVP90 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_GRV_P90").Value);
                double GRVP10 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_GRV_P10").Value);
                if (GRVP90 == GRVP10)
                {
                    // On this route no sampled flag is set, whether the value is fixed or ranged.
                    tmpZone.Volume.NetRockVolume.GrossRockVolumeSample = GRVP90;
                }
                else
                {
                    NameRowsPath = string.Format("x.Data.Zones[{0}].Volume.NetRockVolume.GrossRockVolumeSample", tmpZone.Guid.ToString("B"));
                    NameRowsData.P90 = GRVP90;
                    NameRowsData.P10 = GRVP10;
                    NameRowsData.HClip = Double.PositiveInfinity;
                    NameRowsData.LClip = 0.0001;
                    NameRowsData.IsDeterministic = false;
                    NameRowsData.Shape = "LOGNORMAL";
                    DistributionData = BuildDistribution(NameRowsData, NameRowsPath, true, false);
                    Prospect.Distributions.Add(DistributionData);
                    tmpZone.Volume.NetRockVolume.GrossRockVolumeSample = DistributionData.GetMean(ZenmeTix.MonteCarlo.DistributionMeanCalculationMethod.Sampled, null, RNG, 10000);
                    Logger.Write("SET: NRV Gross Rock Volume");
                }

                //A1393 bb.QL_NetGross_P90
                double NetGRVP90 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_NetGross_P90").Value) / 100;
                double NetGRVP10 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_NetGross_P10").Value) / 100;
                if (NetGRVP90 == NetGRVP10)
                {
                    tmpZone.Volume.NetRockVolume.NetToGrossRatioSample = NetGRVP90;
                }
                else
                {
                    NameRowsPath = string.Format("x.Data.Zones[{0}].Volume.NetRockVolume.NetToGrossRatioSample", tmpZone.Guid.ToString("B"));
                    NameRowsData.P90 = NetGRVP90;
                    NameRowsData.P10 = NetGRVP10;
                    NameRowsData.HClip = Double.PositiveInfinity;
                    NameRowsData.LClip = 0.0001;
                    NameRowsData.IsDeterministic = false;
                    NameRowsData.Shape = "LOGNORMAL";
                    DistributionData = BuildDistribution(NameRowsData, NameRowsPath, true, false);
                    Prospect.Distributions.Add(DistributionData);
                    tmpZone.Volume.NetRockVolume.NetToGrossRatioSample = DistributionData.GetMean(ZenmeTix.MonteCarlo.DistributionMeanCalculationMethod.Sampled, null, RNG, 10000);
                    Logger.Write("SET: NRV Net Rock Volume");
                }
            }


            //A1397 bb.QL_OilYield_P90
            string OilYieldP90 = (MMRAWorkbook).Cell("QL_OilYield_P90").Value.ToString();
            string OilYieldP10 = (MMRAWorkbook).Cell("QL_OilYield_P10").Value.ToString();
            string GasYieldP90 = (MMRAWorkbook).Cell("QL_GasYield_P90").Value.ToString();
            string GasYieldP10 = (MMRAWorkbook).Cell("QL_GasYield_P10").Value.ToString();
            // The flag is upper-cased so that "False" or "false" in the workbook still matches the
            // "FALSE" test further down.
            string IsYieldFromComponents = (MMRAWorkbook).Cell("QL_Yield_From_Components").Value.ToString().ToUpper();
            // A zone carrying only primary oil shows NA for the gas yields in the note, and a
            // gas-only zone shows NA for the oil yields. A zone with both products keeps all four
            // values as read.
            if (tmpZone.ProductIdentification.Products.IsPrimaryOilOnly())
            {
                GasYieldP90 = "NA";
                GasYieldP10 = "NA";
            }

            if (tmpZone.ProductIdentification.Products.IsPrimaryGasOnly())
            {
                OilYieldP90 = "NA";
                OilYieldP10 = "NA";
            }

            // The note records the workbook's yield figures under the "Yield" context. This is
            // where the alert below sends the user to find them.
            tmpZone.Notes.Add(
                            new ZenmeTix.Note
                            {
                                Context = "Yield",
                                Author = "MMRA Import",
                                Text = "Values from MMRA: " + Environment.NewLine +
                               "QL_OilYield_P90: " + OilYieldP90 + Environment.NewLine +
                               "QL_OilYield_P10: " + OilYieldP10 + Environment.NewLine +
                               "QL_GasYield_P90: " + GasYieldP90 + Environment.NewLine +
                               "QL_GasYield_P10: " + GasYieldP10 + Environment.NewLine +
                               "QL_Yield_From_Components: " + IsYieldFromComponents
                            }
                            );

            //=C478 'QL_SolnGas
            double SolutionGas = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_SolnGas").Value);
            // The GOR is stored even when it is zero or negative. The SolutionGas product is added
            // only for a positive value, and a zero value does not remove a product that is
            // already there.
            tmpZone.Yield.OilYield.SolutionGasGORSample = SolutionGas;
            if (SolutionGas > 0)
            {
                tmpZone.ProductIdentification.Products.AddSafely(Products.SolutionGas);
            }

            //=C479 'QL_Cond1
            double CondensateFromFreeGas = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_Cond1").Value);
            // Condensate follows the same rule: it is always stored, and the product is added only
            // when the value is above zero.
            tmpZone.Yield.GasYield.CondensateSample = CondensateFromFreeGas;
            if (CondensateFromFreeGas > 0)
            {
                tmpZone.ProductIdentification.Products.AddSafely(Products.CondensateFromFreeGas);
            }

            // Only the exact text "FALSE" raises the alert. "TRUE", an empty cell or any other
            // text passes silently. The message box is modal, so the import stops until the user
            // presses OK.
            if (IsYieldFromComponents == "FALSE")
            {
                System.Windows.MessageBox.Show("Incoming MMRA Quick Look values were modeled using Direct Entry Yield values and did not use any Yield Components.  The incoming Yield values are populated to the Yield Notes section.  Imported Yield Component values will need to be updated to properly represent the MMRA Quick Look Yield.", "Alert!", System.Windows.MessageBoxButton.OK);
            }

            //=C480  'QL_Porosity_P90
            double PorosityP90 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_Porosity_P90").Value) / 100;
            double PorosityP10 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_Porosity_P10").Value) / 100;
            if (PorosityP90 == PorosityP10)
            {
                tmpZone.Yield.PorositySample = PorosityP90;
            }
            else
            {
                NameRowsPath = string.Format("x.Data.Zones[{0}].Yield.PorositySample", tmpZone.Guid.ToString("B"));
                NameRowsData.P90 = PorosityP90;
                NameRowsData.P10 = PorosityP10;
                NameRowsData.HClip = Double.PositiveInfinity;
                NameRowsData.LClip = 0.0001;
                NameRowsData.IsDeterministic = false;
                NameRowsData.Shape = "LOGNORMAL";
                DistributionData = BuildDistribution(NameRowsData, NameRowsPath, true, false);
                Prospect.Distributions.Add(DistributionData);
                tmpZone.Yield.PorositySample = DistributionData.GetMean(ZenmeTix.MonteCarlo.DistributionMeanCalculationMethod.Sampled, null, RNG, 10000);
                Logger.Write("SET: Yield Porosity");
            }

            //=C481  'QL_Saturation_P90
            double SaturationP90 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_Saturation_P90").Value) / 100;
            double SaturationP10 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_Saturation_P10").Value) / 100;
            if (SaturationP90 == SaturationP10)
            {
                tmpZone.Yield.SaturationSample = SaturationP90;
            }
            else
            {
                NameRowsPath = string.Format("x.Data.Zones[{0}].Yield.SaturationSample", tmpZone.Guid.ToString("B"));
                NameRowsData.P90 = SaturationP90;
                NameRowsData.P10 = SaturationP10;
                NameRowsData.HClip = Double.PositiveInfinity;
                NameRowsData.LClip = 0.0001;
                NameRowsData.IsDeterministic = false;
                NameRowsData.Shape = "LOGNORMAL";
                DistributionData = BuildDistribution(NameRowsData, NameRowsPath, true, false);
                Prospect.Distributions.Add(DistributionData);
                tmpZone.Yield.SaturationSample = DistributionData.GetMean(ZenmeTix.MonteCarlo.DistributionMeanCalculationMethod.Sampled, null, RNG, 10000);
                Logger.Write("SET: Yield SaturationSample");
            }

            //=C482   'QL_FVF_P90
            double FVFP90 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_FVF_P90").Value);
            double FVFP10 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_FVF_P10").Value);
            if (FVFP90 == FVFP10)
            {
                tmpZone.Yield.OilYield.FormationVolumeFactorSample = FVFP90;
            }
            else
            {
                NameRowsPath = string.Format("x.Data.Zones[{0}].Yield.OilYield.FormationVolumeFactorSample", tmpZone.Guid.ToString("B"));
                NameRowsData.P90 = FVFP90;
                NameRowsData.P10 = FVFP10;
                NameRowsData.HClip = Double.PositiveInfinity;
                NameRowsData.LClip = 0.0001;
                NameRowsData.IsDeterministic = false;
                NameRowsData.Shape = "LOGNORMAL";
                DistributionData = BuildDistribution(NameRowsData, NameRowsPath, true, false);
                Prospect.Distributions.Add(DistributionData);
                tmpZone.Yield.OilYield.FormationVolumeFactorSample = DistributionData.GetMean(ZenmeTix.MonteCarlo.DistributionMeanCalculationMethod.Sampled, null, RNG, 10000);
                Logger.Write("SET: FVF");
            }

            //=C483   'QL_RE_Oil_P90
            double RE_OIL_P90 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_RE_Oil_P90").Value) / 100;
            double RE_OIL_P10 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_RE_Oil_P10").Value) / 100;
            if (RE_OIL_P90 == RE_OIL_P10)
            {
                tmpZone.Yield.OilYield.RecoveryEfficiencySample = RE_OIL_P90;
            }
            else
            {
                NameRowsPath = string.Format("x.Data.Zones[{0}].Yield.OilYield.RecoveryEfficiencySample", tmpZone.Guid.ToString("B"));
                NameRowsData.P90 = RE_OIL_P90;
                NameRowsData.P10 = RE_OIL_P10;
                NameRowsData.HClip = Double.PositiveInfinity;
                NameRowsData.LClip = 0.0001;
                NameRowsData.IsDeterministic = false;
                NameRowsData.Shape = "LOGNORMAL";
                DistributionData = BuildDistribution(NameRowsData, NameRowsPath, true, false);
                Prospect.Distributions.Add(DistributionData);
                tmpZone.Yield.OilYield.RecoveryEfficiencySample = DistributionData.GetMean(ZenmeTix.MonteCarlo.DistributionMeanCalculationMethod.Sampled, null, RNG, 10000);
                Logger.Write("SET: Oil Recovery Efficiency");
            }

            //=C484   'QL_RE_Gas_P90
            double RE_Gas_P90 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_RE_Gas_P90").Value) / 100;
            double RE_Gas_P10 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_RE_Gas_P10").Value) / 100;
            if (RE_Gas_P90 == RE_Gas_P10)
            {
                tmpZone.Yield.GasYield.RecoveryEfficiencySample = RE_Gas_P90;
            }
            else
            {
                NameRowsPath = string.Format("x.Data.Zones[{0}].Yield.GasYield.RecoveryEfficiencySample", tmpZone.Guid.ToString("B"));
                NameRowsData.P90 = RE_Gas_P90;
                NameRowsData.P10 = RE_Gas_P10;
                NameRowsData.HClip = Double.PositiveInfinity;
                NameRowsData.LClip = 0.0001;
                NameRowsData.IsDeterministic = false;
                NameRowsData.Shape = "LOGNORMAL";
                DistributionData = BuildDistribution(NameRowsData, NameRowsPath, true, false);
                Prospect.Distributions.Add(DistributionData);
                tmpZone.Yield.GasYield.RecoveryEfficiencySample = DistributionData.GetMean(ZenmeTix.MonteCarlo.DistributionMeanCalculationMethod.Sampled, null, RNG, 10000);
                Logger.Write("SET: Gas Recovery Efficiency");
            }

            //=C485   'QL_GER_P90
            double GER_P90 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_GER_P90").Value);
            double GER_P10 = ZenmeTixConvert.ToDouble((MMRAWorkbook).Cell("QL_GER_P10").Value);
            if (GER_P90 == GER_P10)
            {
                tmpZone.Yield.GasYield.GasExpansionFactorSample = GER_P10;
            }
            else
            {
                NameRowsPath = string.Format("x.Data.Zones[{0}].Yield.GasYield.GasExpansionFactorSample", tmpZone.Guid.ToString("B"));
                NameRowsData.P90 = GER_P90;
                NameRowsData.P10 = GER_P10;
                NameRowsData.HClip = Double.PositiveInfinity;
                NameRowsData.LClip = 0.0001;
                NameRowsData.IsDeterministic = false;
                NameRowsData.Shape = "LOGNORMAL";
                DistributionData = BuildDistribution(NameRowsData, NameRowsPath, true, false);
                Prospect.Distributions.Add(DistributionData);
                // This is the last ranged input. After it, Prospect.Distributions holds one new
                // entry for each P90/P10 pair that differed during this call.
                tmpZone.Yield.GasYield.GasExpansionFactorSample = DistributionData.GetMean(ZenmeTix.MonteCarlo.DistributionMeanCalculationMethod.Sampled, null, RNG, 10000);
                Logger.Write("SET: Gas ExpansionFactorSample");
            }
        }
    }
}
