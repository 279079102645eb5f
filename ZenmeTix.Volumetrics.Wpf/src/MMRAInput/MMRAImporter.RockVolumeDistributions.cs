/*
 * Reads the rock-volume inputs for one zone from the MMRA workbook into that zone's volume model,
 * and registers the uncertain inputs as distributions on the prospect. SetRockVolumeDistributions
 * first branches on the zone's RockVolumeEvaluationMethod (area versus depth, net rock volume, or
 * area times net pay), then on sub-options such as the water-contact sample or the net-pay method.
 * For each input it gets an MMRA_Distribution. If that distribution is not deterministic, it
 * builds a DistributionMapping keyed by a path string holding the zone Guid, appends it to
 * Prospect.Distributions and stores the mapping's mean on the zone; otherwise it stores P90
 * directly. Percent-style inputs are scaled to fractions, and each step writes a "SET:" log line.
 */
using System;
using System.ComponentModel;
using ZenmeTix;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using Serilog;
using Volume = ZenmeTix.Volumetrics.Models.Volume;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{

    public partial class MMRAImporter : INotifyPropertyChanged
    {

        /// <summary>
        /// Fills the sample fields of tmpZone.Volume for whichever evaluation method and
        /// sub-methods are already selected on the zone. It reads RockVolumeEvaluationMethod,
        /// NetRockVolume.Method, AreaMethod and NetPayMethod but never assigns them, so the caller
        /// must set them first. The three top-level blocks each test that one enum for equality
        /// against different values, so at most one block runs per call. Every mapping it builds is
        /// appended to Prospect.Distributions, so calling it twice for the same zone adds a second
        /// set of mappings.
        /// </summary>
        public void SetRockVolumeDistributions(Volumetrics.Models.Zone tmpZone)
        {

            // Reused by every section. Each section overwrites Key with the path of the zone
            // property its distribution drives. The path embeds the zone Guid in "B" format: 32
            // hex digits with hyphens, wrapped in braces.
            string Key;
            // Also reused throughout. It holds the distribution currently being handled, which
            // comes either from GetMMRADistribution by cell-name prefix or, for contacts and the
            // geometric correction factor, from values built here out of single cells.
            MMRA_Distribution tmpDistribution;

            // This first instance is only a placeholder. Every branch that adds to
            // Prospect.Distributions first replaces it with the mapping returned by
            // BuildDistribution or BuildLegacyGcfDistributionMapping.
            ZenmeTix.MonteCarlo.DistributionMapping tmpDistMap = new ZenmeTix.MonteCarlo.DistributionMapping();

            //set area wizard variables
            if (tmpZone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopDepth | tmpZone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopAndBaseDepth | tmpZone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDGRV)
            {
                // The water-contact option selects one way of defining the fill: productive area,
                // percent fill, gross rock volume, column height, or explicit fluid contacts. Any
                // other value matches no case and goes straight to the gross interval,
                // net-to-gross and oil proportion inputs that every AvD zone receives below.
                switch (tmpZone.Volume.AvDRockVolume.Options.WaterContactSample)
                {
                    // Productive area: a deterministic input is stored as its P90, and nothing is
                    // added to the prospect. For example, a workbook P90 of 1200 gives
                    // ProductiveAreaSample = 1200.
                    case AvDOptionsTypes.WaterContactSample.ProdArea:
                        Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AvDRockVolume.ProductiveAreaSample";
                        tmpDistribution = GetMMRADistribution("AreaDepth_ProdArea");
                        if (!tmpDistribution.IsDeterministic)
                        {
                            // The third argument is true at every call in this method. The fourth
                            // is true only for the fractional inputs (percent fill, net-to-gross
                            // and oil proportion), which are the same inputs whose deterministic
                            // value is divided by 100.
                            tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                            Prospect.Distributions.Add(tmpDistMap);
                            // The zone keeps the mapping's mean as its representative value. Every
                            // GetMean call here passes the default calculation method, null, the
                            // shared RNG and 10000, so each sampled input is reduced to a single
                            // value the same way.
                            tmpZone.Volume.AvDRockVolume.ProductiveAreaSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        }
                        else
                            tmpZone.Volume.AvDRockVolume.ProductiveAreaSample = tmpDistribution.P90;
                        // Each section logs once, after its value is set, whether that value came
                        // from a distribution or from P90.
                        Logger.Write("SET: AvD Productive Area");
                        break;
                    case AvDOptionsTypes.WaterContactSample.PercentFill:
                        Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AvDRockVolume.PercentFillSample";
                        // Percent fill is entered as a percentage. The deterministic branch
                        // divides it by 100, so a P90 of 65 is stored as 0.65; the sampled branch
                        // stores the mapping mean as it comes back.
                        tmpDistribution = GetMMRADistribution("AreaDepth_PercentFill");
                        if (!tmpDistribution.IsDeterministic)
                        {
                            tmpDistMap = BuildDistribution(tmpDistribution, Key, true, true);
                            Prospect.Distributions.Add(tmpDistMap);
                            tmpZone.Volume.AvDRockVolume.PercentFillSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        }
                        else
                            tmpZone.Volume.AvDRockVolume.PercentFillSample = tmpDistribution.P90 / 100.0d;
                        Logger.Write("SET: AvD Percent Fill");
                        break;
                    // Gross rock volume follows the same pattern as productive area, with no
                    // scaling of the deterministic P90.
                    case AvDOptionsTypes.WaterContactSample.GRV:
                        Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AvDRockVolume.GrossRockVolumeSample";
                        tmpDistribution = GetMMRADistribution("AreaDepth_GRV");
                        if (!tmpDistribution.IsDeterministic)
                        {
                            tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                            Prospect.Distributions.Add(tmpDistMap);
                            tmpZone.Volume.AvDRockVolume.GrossRockVolumeSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        }
                        else
                            tmpZone.Volume.AvDRockVolume.GrossRockVolumeSample = tmpDistribution.P90;
                        Logger.Write("SET: AvD Gross Rock Volume");
                        break;
                    // Column height follows the same pattern, read from the AreaDepth_ColumnHeight
                    // cells and stored unscaled.
                    case AvDOptionsTypes.WaterContactSample.ColumnHeight:
                        Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AvDRockVolume.ColumnHeightSample";
                        tmpDistribution = GetMMRADistribution("AreaDepth_ColumnHeight");
                        if (!tmpDistribution.IsDeterministic)
                        {
                            tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                            Prospect.Distributions.Add(tmpDistMap);
                            tmpZone.Volume.AvDRockVolume.ColumnHeightSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        }
                        else
                            tmpZone.Volume.AvDRockVolume.ColumnHeightSample = tmpDistribution.P90;
                        Logger.Write("SET: AvD Column Height");
                        break;
                    // Contacts are not read through GetMMRADistribution. Each contact uses its own
                    // shape cell plus a shallow cell and a deep cell. The three product checks are
                    // separate ifs rather than else-ifs, so more than one contact can be set for a
                    // zone, or none if no check matches.
                    case AvDOptionsTypes.WaterContactSample.Contacts:
                        // set the gas_water contact
                        if (Products.IsPrimaryGasOnly(tmpZone.ProductIdentification.Products))
                        {
                            string distType = MMRAWorkbook.Cell("Contact_GW_Dist").Value.ToString();
                            // A SINGLE entry is kept exactly as typed, in any letter case, which
                            // is why the test further down upper-cases distType again before
                            // comparing.
                            if (distType.ToUpper() != "SINGLE")
                            {
                                // Maps the shape name after upper-casing it. TRI-SYMMETRIC becomes
                                // BETA-PERT, LOGNORMAL becomes LOGNORMALP99P01 and UNIFORM stays
                                // UNIFORM; any other text also becomes BETA-PERT. After this line
                                // every non-single shape is one of three upper-case names.
                                distType = distType.ToUpper() == "TRI-SYMMETRIC" ? distType = "BETA-PERT" : (distType.ToUpper() == "LOGNORMAL" ? distType = "LOGNORMALP99P01" : (distType.ToUpper() == "UNIFORM" ? distType = "UNIFORM" : "BETA-PERT"));
                            }
                            // The shallow cell feeds probSpill and the deep cell feeds probSeal.
                            // Both are converted with double.NaN as the default passed to the
                            // converter.
                            double probSpill = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Contact_GW_Shallow_Value").Value, double.NaN);
                            double probSeal = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Contact_GW_Deep_Value").Value, double.NaN);

                            // Taking absolute values puts both depths into one sign convention:
                            // -2350 and 2350 both become 2350. The equality test and the
                            // distribution therefore see matching numbers whatever sign the sheet
                            // uses.
                            probSpill = Math.Abs(probSpill);
                            probSeal = Math.Abs(probSeal);

                            if (distType.ToUpper() == "SINGLE")
                            {
                                // A single-valued contact takes the shallow depth and builds no
                                // distribution, so the deep cell is ignored in this case.
                                tmpZone.Volume.AvDRockVolume.GasWaterContactSample = probSpill;
                            }
                            else
                            {
                                // Equal shallow and deep depths form a point value. For example,
                                // 2350 and 2350 store 2350 directly, and nothing is added to
                                // Prospect.Distributions.
                                if (probSeal != probSpill)
                                {
                                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AvDRockVolume.GasWaterContactSample";
                                    // Only the BETA-PERT name goes through the P01/P99 helper;
                                    // UNIFORM and LOGNORMALP99P01 use
                                    // GetMMRADistributionFromMaxAndMin. Both helpers receive the
                                    // deep value first and the shallow value second.
                                    if (distType != "BETA-PERT")
                                    {
                                        tmpDistribution = GetMMRADistributionFromMaxAndMin(probSeal, probSpill);
                                    }
                                    else
                                    {
                                        tmpDistribution = GetMMRADistributionFromMaxAndMinThatIsAlsoTriangularButWeReallyMeanP01AndP99(probSeal, probSpill);
                                    }
                                    // Shape is assigned after the helper returns, so the name
                                    // mapped from the workbook replaces any shape the helper may
                                    // have set.
                                    tmpDistribution.Shape = distType;
                                    tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                                    Prospect.Distributions.Add(tmpDistMap);
                                    // The contact depth stored on the zone is the mean of the new
                                    // mapping, computed with the same arguments as every other
                                    // input.
                                    tmpZone.Volume.AvDRockVolume.GasWaterContactSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                                }
                                else
                                {
                                    // Shallow and deep are equal here, so either value would do;
                                    // the shallow one is used.
                                    tmpZone.Volume.AvDRockVolume.GasWaterContactSample = probSpill;
                                }
                            }
                            Logger.Write("SET: AvD Gas-Water Contact");
                        }
                        // set the oil_water contact
                        if (Products.HasPrimaryOil(tmpZone.ProductIdentification.Products))
                        {
                            // Same steps as the gas-water block. It reads the Contact_OW cells and
                            // writes OilWaterContactSample, and runs whenever HasPrimaryOil is
                            // true for the zone's products.
                            string distType = MMRAWorkbook.Cell("Contact_OW_Dist").Value.ToString();
                            if (distType.ToUpper() != "SINGLE")
                            {
                                distType = distType.ToUpper() == "TRI-SYMMETRIC" ? distType = "BETA-PERT" : (distType.ToUpper() == "LOGNORMAL" ? distType = "LOGNORMALP99P01" : (distType.ToUpper() == "UNIFORM" ? distType = "UNIFORM" : "BETA-PERT"));
                            }
                            double probSpill = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Contact_OW_Shallow_Value").Value, double.NaN);
                            double probSeal = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Contact_OW_Deep_Value").Value, double.NaN);

                            probSpill = Math.Abs(probSpill);
                            probSeal = Math.Abs(probSeal);

                            if (distType.ToUpper() == "SINGLE")
                            {
                                tmpZone.Volume.AvDRockVolume.OilWaterContactSample = probSpill;
                            }
                            else
                            {
                                // As for gas-water, equal depths skip the distribution, and
                                // unequal depths are sampled using the mapped shape.
                                if (probSeal != probSpill)
                                {
                                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AvDRockVolume.OilWaterContactSample";
                                    if (distType != "BETA-PERT")
                                    {
                                        tmpDistribution = GetMMRADistributionFromMaxAndMin(probSeal, probSpill);
                                    }
                                    else
                                    {
                                        tmpDistribution = GetMMRADistributionFromMaxAndMinThatIsAlsoTriangularButWeReallyMeanP01AndP99(probSeal, probSpill);
                                    }
                                    tmpDistribution.Shape = distType;
                                    tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                                    Prospect.Distributions.Add(tmpDistMap);
                                    tmpZone.Volume.AvDRockVolume.OilWaterContactSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                                }
                                else
                                {
                                    tmpZone.Volume.AvDRockVolume.OilWaterContactSample = probSpill;
                                }
                            }
                            // This log line is written only when the oil-water block ran.
                            Logger.Write("SET: Oil-Water Contact");
                        }
                        // set the gas_oil contact
                        if (Products.IsPrimaryOilAndGas(tmpZone.ProductIdentification.Products))
                        {

                            // Same steps again, using the Contact_GO cells and writing
                            // GasOilContactSample. It runs only when IsPrimaryOilAndGas is true.
                            string distType = MMRAWorkbook.Cell("Contact_GO_Dist").Value.ToString();
                            if (distType.ToUpper() != "SINGLE")
                            {
                                distType = distType.ToUpper() == "TRI-SYMMETRIC" ? distType = "BETA-PERT" : (distType.ToUpper() == "LOGNORMAL" ? distType = "LOGNORMALP99P01" : (distType.ToUpper() == "UNIFORM" ? distType = "UNIFORM" : "BETA-PERT"));
                            }
                            double probSpill = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Contact_GO_Shallow_Value").Value, double.NaN);
                            double probSeal = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Contact_GO_Deep_Value").Value, double.NaN);


                            probSpill = Math.Abs(probSpill);
                            probSeal = Math.Abs(probSeal);

                            if (distType.ToUpper() == "SINGLE")
                            {
                                tmpZone.Volume.AvDRockVolume.GasOilContactSample = probSpill;
                            }
                            else
                            {
                                // Differing gas-oil depths become a mapping keyed to
                                // GasOilContactSample; equal depths store the shallow value.
                                if (probSeal != probSpill)
                                {
                                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AvDRockVolume.GasOilContactSample";
                                    if (distType != "BETA-PERT")
                                    {
                                        tmpDistribution = GetMMRADistributionFromMaxAndMin(probSeal, probSpill);
                                    }
                                    else
                                    {
                                        tmpDistribution = GetMMRADistributionFromMaxAndMinThatIsAlsoTriangularButWeReallyMeanP01AndP99(probSeal, probSpill);
                                    }
                                    tmpDistribution.Shape = distType;
                                    tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                                    Prospect.Distributions.Add(tmpDistMap);
                                    tmpZone.Volume.AvDRockVolume.GasOilContactSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                                }
                                else
                                {
                                    tmpZone.Volume.AvDRockVolume.GasOilContactSample = probSpill;
                                }
                            }
                            Logger.Write("SET: AvD Gas-Oil Contact");
                        }
                        // The Contacts case ends here whether or not any product check matched.
                        break;
                }
                // set total height
                Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AvDRockVolume.GrossIntervalSample";
                // Gross interval is read for every AvD zone, whatever water-contact option was
                // handled above, and its deterministic P90 is stored unscaled.
                tmpDistribution = GetMMRADistribution("AreaDepth_GrossInterval");
                if (!tmpDistribution.IsDeterministic)
                {
                    tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                    Prospect.Distributions.Add(tmpDistMap);
                    tmpZone.Volume.AvDRockVolume.GrossIntervalSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                }
                else
                    tmpZone.Volume.AvDRockVolume.GrossIntervalSample = tmpDistribution.P90;
                Logger.Write("SET: AvD Gross Interval");

                // set Net to Gross Ratio
                Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AvDRockVolume.NetToGrossSample";
                // Net-to-gross is a percentage in the workbook. A deterministic P90 of 80 is
                // stored as 0.80, and a sampled one is built with the fourth builder argument
                // true.
                tmpDistribution = GetMMRADistribution("AreaDepth_NetGross");
                if (!tmpDistribution.IsDeterministic)
                {
                    tmpDistMap = BuildDistribution(tmpDistribution, Key, true, true);
                    Prospect.Distributions.Add(tmpDistMap);
                    tmpZone.Volume.AvDRockVolume.NetToGrossSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                }
                else
                    tmpZone.Volume.AvDRockVolume.NetToGrossSample = tmpDistribution.P90 / 100.0d;
                Logger.Write("SET: AvD Net to Gross Ratio");

                // set Oil proportion
                if (Products.IsPrimaryOilAndGas(tmpZone.ProductIdentification.Products))
                {
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AvDRockVolume.OilProportionPercentSample";
                    // Oil proportion is uncertain only when both oil and gas are primary. Gas-only
                    // zones get 0 and oil-only zones get 1, both as fractions. If none of the
                    // three checks matches, the zone keeps whatever value it had before.
                    tmpDistribution = GetMMRADistribution("AreaDepth_OilProp");
                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, true);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AvDRockVolume.OilProportionPercentSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                    }
                    else
                        tmpZone.Volume.AvDRockVolume.OilProportionPercentSample = tmpDistribution.P90 / 100.0d;
                }
                else if (Products.IsPrimaryGasOnly(tmpZone.ProductIdentification.Products))
                    tmpZone.Volume.AvDRockVolume.OilProportionPercentSample = 0.0d;
                else if (Products.IsPrimaryOilOnly(tmpZone.ProductIdentification.Products))
                    tmpZone.Volume.AvDRockVolume.OilProportionPercentSample = 1.0d;
                // Logged even when no oil-proportion branch assigned a value.
                Logger.Write("SET: AvD Oil Proportion");
            }


            // set net rock volume wizard variables
            if (tmpZone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.NetRockVolume)
            {
                // The option cell is upper-cased before the test, so "Complex Trap" in any letter
                // case turns on the complex-trap inputs. Any other text leaves the ComplexTrap
                // settings untouched.
                string complextrap = MMRAWorkbook.Cell("LWizard_NRV_Option").Value.ToString().ToUpper();
                if (complextrap == "COMPLEX TRAP")
                {
                    // A selector of exactly 1 picks ComplexTrap1. Any other number, NaN included,
                    // picks ComplexTrap2.
                    if (ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_NRV_ComplexTrap").Value, double.NaN) == 1d)
                    {
                        tmpZone.Volume.NetRockVolume.ComplexTrap.Option = Volume.RockVolumeOption.ComplexTrap1;
                    }
                    else
                    {
                        tmpZone.Volume.NetRockVolume.ComplexTrap.Option = Volume.RockVolumeOption.ComplexTrap2;
                    }
                    if (tmpZone.Volume.NetRockVolume.ComplexTrap.Option == Volume.RockVolumeOption.ComplexTrap1)
                    {
                        // ComplexTrap1 reads element 1 only, while ComplexTrap2 reads elements 1
                        // and 2. Chances are divided by 100 (40 becomes 0.4), but NRV element
                        // values are stored as read.
                        tmpZone.Volume.NetRockVolume.ComplexTrap.ComplexTrapElement1 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_NRV_Element1_Value").Value, double.NaN);
                        tmpZone.Volume.NetRockVolume.ComplexTrap.ComplexTrapChance1 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_NRV_Element1_chance").Value, double.NaN) / 100.0d;
                    }
                    else if (tmpZone.Volume.NetRockVolume.ComplexTrap.Option == Volume.RockVolumeOption.ComplexTrap2)
                    {
                        // ComplexTrap2 repeats the element-1 reads and adds element 2 with the
                        // same scaling: its chance is divided by 100 and its value is kept
                        // unscaled.
                        tmpZone.Volume.NetRockVolume.ComplexTrap.ComplexTrapElement1 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_NRV_Element1_Value").Value, double.NaN);
                        tmpZone.Volume.NetRockVolume.ComplexTrap.ComplexTrapChance1 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_NRV_Element1_chance").Value, double.NaN) / 100.0d;
                        tmpZone.Volume.NetRockVolume.ComplexTrap.ComplexTrapElement2 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_NRV_Element2_Value").Value, double.NaN);
                        tmpZone.Volume.NetRockVolume.ComplexTrap.ComplexTrapChance2 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_NRV_Element2_chance").Value, double.NaN) / 100.0d;
                    }
                    Logger.Write("SET: NRV Complex Trap");
                }



                // NRVDirect takes net rock volume from a single input. Any other NRV method builds
                // it from gross rock volume, percent fill and net-to-gross, each read from its own
                // Lwizard cells.
                if (tmpZone.Volume.NetRockVolume.Method == Volume.NetRockVolumeMethod.NRVDirect)
                {
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.NetRockVolume.NetRockVolumeSample";
                    tmpDistribution = GetMMRADistribution("Lwizard_DirectNRV");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.NetRockVolume.NetRockVolumeSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                    }
                    else
                        tmpZone.Volume.NetRockVolume.NetRockVolumeSample = tmpDistribution.P90;
                    Logger.Write("SET: NRV Direct");

                }
                else
                {
                    // Gross rock volume for the non-direct NRV path; its deterministic P90 is
                    // stored unscaled.
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.NetRockVolume.GrossRockVolumeSample";
                    tmpDistribution = GetMMRADistribution("Lwizard_GRV");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.NetRockVolume.GrossRockVolumeSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                    }
                    else
                        tmpZone.Volume.NetRockVolume.GrossRockVolumeSample = tmpDistribution.P90;
                    Logger.Write("SET: NRV GRV");

                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.NetRockVolume.PercentFillSample";
                    // Lwizard_PercentFill2 and Lwizard_NetGross2 are different cells from the
                    // LWizard_PercentFill and LWizard_NetGross cells that the area-times-net-pay
                    // block reads, so each method keeps its own inputs.
                    tmpDistribution = GetMMRADistribution("Lwizard_PercentFill2");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, true);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.NetRockVolume.PercentFillSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                    }
                    else
                        tmpZone.Volume.NetRockVolume.PercentFillSample = tmpDistribution.P90 / 100.0d;
                    Logger.Write("SET: NRV Percent Fill");

                    // Net-to-gross for NRV follows the percent rule: a deterministic P90 of 70 is
                    // stored as 0.70.
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.NetRockVolume.NetToGrossRatioSample";
                    tmpDistribution = GetMMRADistribution("Lwizard_NetGross2");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, true);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.NetRockVolume.NetToGrossRatioSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                    }
                    else
                        tmpZone.Volume.NetRockVolume.NetToGrossRatioSample = tmpDistribution.P90 / 100.0d;
                    Logger.Write("SET: NRV Net to Gross Ratio");
                }

                // NRV oil proportion reads Lsim_OilProp, the same cells the area-times-net-pay
                // block uses, and applies the same product rules: sampled for oil and gas, 0 for
                // gas only, 1 for oil only.
                if (Products.IsPrimaryOilAndGas(tmpZone.ProductIdentification.Products))
                {
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.NetRockVolume.OilProportionPercentSample";
                    tmpDistribution = GetMMRADistribution("Lsim_OilProp");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, true);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.NetRockVolume.OilProportionPercentSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                    }
                    else
                        tmpZone.Volume.NetRockVolume.OilProportionPercentSample = tmpDistribution.P90 / 100.0d;
                }
                else if (Products.IsPrimaryGasOnly(tmpZone.ProductIdentification.Products))
                    tmpZone.Volume.NetRockVolume.OilProportionPercentSample = 0.0d;
                else if (Products.IsPrimaryOilOnly(tmpZone.ProductIdentification.Products))
                    tmpZone.Volume.NetRockVolume.OilProportionPercentSample = 1.0d;
                // Logged whether or not any oil-proportion branch matched.
                Logger.Write("SET: NRV Oil Proportion");
            }

            // set area ethod variables
            if (tmpZone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AreaXNet)
            {
                //Set Complex Trap
                if (MMRAWorkbook.Cell("LWizard_ComplexTrap_Checkbox").Value.ToString().ToUpper() == "TRUE")
                {
                    // The checkbox cell is upper-cased and compared with TRUE. The selector then
                    // follows the NRV rule: exactly 1 picks ComplexTrap1 and anything else picks
                    // ComplexTrap2.
                    if (ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_ComplexTrap").Value, double.NaN) == 1d)
                    {
                        tmpZone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option = Volume.RockVolumeOption.ComplexTrap1;
                    }
                    else
                    {
                        tmpZone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option = Volume.RockVolumeOption.ComplexTrap2;
                    }
                    if (tmpZone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option == Volume.RockVolumeOption.ComplexTrap1)
                    {
                        // Unlike the NRV block, element areas here are percentages as well, so
                        // both area and chance are divided by 100. An area of 30 and a chance of
                        // 50 become 0.30 and 0.50.
                        tmpZone.Volume.AreaXNetPayRockVolume.ComplexTrap.ComplexTrapElement1 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_Element1_area").Value, double.NaN) / 100.0d;
                        tmpZone.Volume.AreaXNetPayRockVolume.ComplexTrap.ComplexTrapChance1 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_Element1_chance").Value, double.NaN) / 100.0d;
                    }
                    else if (tmpZone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option == Volume.RockVolumeOption.ComplexTrap2)
                    {
                        // ComplexTrap2 reads both elements, applying the same divide-by-100 rule
                        // to each area and each chance.
                        tmpZone.Volume.AreaXNetPayRockVolume.ComplexTrap.ComplexTrapElement1 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_Element1_area").Value, double.NaN) / 100.0d;
                        tmpZone.Volume.AreaXNetPayRockVolume.ComplexTrap.ComplexTrapChance1 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_Element1_chance").Value, double.NaN) / 100.0d;
                        tmpZone.Volume.AreaXNetPayRockVolume.ComplexTrap.ComplexTrapElement2 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_Element2_area").Value, double.NaN) / 100.0d;
                        tmpZone.Volume.AreaXNetPayRockVolume.ComplexTrap.ComplexTrapChance2 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_Element2_chance").Value, double.NaN) / 100.0d;
                    }
                    Logger.Write("SET: AxNP Area Complex Trap");

                }

                //Set Area
                if (tmpZone.Volume.AreaXNetPayRockVolume.AreaMethod == Volume.AreaMethods.Direct)  //Productive Area
                {
                    // Direct area samples productive area. Any other area method takes the area
                    // from closed area and percent fill instead.
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.ProductiveAreaSampleArray";
                    tmpDistribution = GetMMRADistribution("LWizard_DirectArea");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.ProductiveAreaSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        // The is...Sampled flags are set to true only in sampled branches.
                        // Deterministic branches leave a flag with whatever value it already had.
                        tmpZone.Volume.AreaXNetPayRockVolume.isProductiveAreaSampled = true;
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.ProductiveAreaSample = tmpDistribution.P90;
                    Logger.Write("SET: AxNP Direct Area");

                }
                else
                {
                    // Closed area is stored unscaled. It is paired with the percent fill read
                    // next, which is scaled to a fraction.
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.ClosedAreaSampleArray";
                    tmpDistribution = GetMMRADistribution("LWizard_ClosedArea");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.ClosedAreaSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        tmpZone.Volume.AreaXNetPayRockVolume.isClosedAreaSampled = true;
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.ClosedAreaSample = tmpDistribution.P90;
                    Logger.Write("SET: AxNP Closed Area");

                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.PercentFillSampleArray";
                    // A deterministic percent fill of 60 is stored as 0.60. isPercentFillSampled
                    // is set only when a mapping is built.
                    tmpDistribution = GetMMRADistribution("LWizard_PercentFill");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, true);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.PercentFillSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        tmpZone.Volume.AreaXNetPayRockVolume.isPercentFillSampled = true;
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.PercentFillSample = tmpDistribution.P90 / 100.0d;
                    Logger.Write("SET: AxNP Percent Fill");
                }

                //Set Net Pay
                if (tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod == Volume.NetPayMethods.Direct)
                {

                    // Four net-pay methods are handled: Direct, LegacyGCF, GCF and AvDBasedGCF.
                    // Any other value leaves every net-pay input unset.
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.NetPaySampleArray";
                    tmpDistribution = GetMMRADistribution("LWizard_DirectNetPay");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.NetPaySample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        tmpZone.Volume.AreaXNetPayRockVolume.isNetPaySampled = true;
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.NetPaySample = tmpDistribution.P90;
                    Logger.Write("SET: AxNP Direct Net Pay");

                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSampleArray";
                    // The geometric correction factor has no MMRA distribution of its own. P90
                    // comes from the Large cell and P10 from the Small cell, and both are
                    // converted with double.NaN as the default.
                    tmpDistribution = new MMRA_Distribution();
                    tmpDistribution.P90 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_GC_Large").Value, double.NaN);
                    tmpDistribution.P10 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_GC_Small").Value, double.NaN);

                    // The clips are ordered so HClip is always the larger bound. With Large 0.9
                    // and Small 0.6, P90 > P10, so HClip = 0.9 and LClip = 0.6. With Large 0.5 and
                    // Small 0.8 the first assignments stand, giving HClip = 0.8 and LClip = 0.5.
                    tmpDistribution.HClip = tmpDistribution.P10;
                    tmpDistribution.LClip = tmpDistribution.P90;
                    if (tmpDistribution.P90 > tmpDistribution.P10)
                    {
                        tmpDistribution.HClip = tmpDistribution.P90;
                        tmpDistribution.LClip = tmpDistribution.P10;
                    }
                    tmpDistribution.Shape = "GCFUNIFORM";


                    // Because this distribution is built here rather than read, sampling is
                    // decided by whether the two bounds differ, not by IsDeterministic. Equal
                    // bounds store that single value and register nothing.
                    if (tmpDistribution.P90 != tmpDistribution.P10)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.isGeometricCorrectionFactorSampled = true;
                        tmpZone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSample = tmpDistribution.P90;
                    Logger.Write("SET: AxNP GCF");

                }
                else if (tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod == Volume.NetPayMethods.LegacyGCF)
                {
                    // LegacyGCF reads gross interval, crest and spill-point depths, and
                    // net-to-gross. Unlike the other GCF methods, it builds no geometric
                    // correction factor here.
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.GrossIntervalSampleArray";
                    tmpDistribution = GetMMRADistribution("LWizard_GrossInterval");
                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.GrossIntervalSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        tmpZone.Volume.AreaXNetPayRockVolume.isGrossIntervalSampled = true;
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.GrossIntervalSample = tmpDistribution.P90;

                    Logger.Write("SET: AxNP Gross Interval");

                    // The crest and spill-point depths are passed to SetTextItem by property name,
                    // with typeof(double) and false. No distribution is built for them.
                    SetTextItem(tmpZone.Volume.AreaXNetPayRockVolume, "CrestalDepthSample", MMRAWorkbook.Cell("LWizard_GCF_Depth_Crest").Value, typeof(double), false);
                    SetTextItem(tmpZone.Volume.AreaXNetPayRockVolume, "MaximumSpillPointSample", MMRAWorkbook.Cell("LWizard_GCF_Depth_Spillpoint").Value, typeof(double), false);

                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.NetToGrossSampleArray";
                    // Net-to-gross for LegacyGCF uses the percent rule, and the
                    // isNetToGrossSampled flag is set only when a mapping is built.
                    tmpDistribution = GetMMRADistribution("LWizard_NetGross");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, true);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.NetToGrossSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        tmpZone.Volume.AreaXNetPayRockVolume.isNetToGrossSampled = true;
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.NetToGrossSample = tmpDistribution.P90 / 100.0d;
                    Logger.Write("SET: AxNP Net to Gross Ratio");

                }
                else if (tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod == Volume.NetPayMethods.GCF)
                {
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.AverageNetThicknessSampleArray";
                    // The GCF method reads average net thickness from the same
                    // LWizard_DirectNetPay cells that the Direct method uses for net pay, but keys
                    // it to AverageNetThicknessSampleArray.
                    tmpDistribution = GetMMRADistribution("LWizard_DirectNetPay");
                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.AverageNetThicknessSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        tmpZone.Volume.AreaXNetPayRockVolume.isAverageNetThicknessSampled = true;
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.AverageNetThicknessSample = tmpDistribution.P90;
                    Logger.Write("SET: AxNP Average Net Thickness");

                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.GrossIntervalSampleArray";
                    // Gross interval for the GCF method comes from the same LWizard_GrossInterval
                    // cells as in LegacyGCF.
                    tmpDistribution = GetMMRADistribution("LWizard_GrossInterval");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.GrossIntervalSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        tmpZone.Volume.AreaXNetPayRockVolume.isGrossIntervalSampled = true;
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.GrossIntervalSample = tmpDistribution.P90;
                    Logger.Write("SET: AxNP Net Interval");

                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSampleArray";
                    // The factor is built exactly as in the Direct method: Large and Small cells,
                    // ordered clips, GCFUNIFORM shape, and sampling only when the bounds differ.
                    tmpDistribution = new MMRA_Distribution();
                    tmpDistribution.P90 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_GC_Large").Value, double.NaN);
                    tmpDistribution.P10 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_GC_Small").Value, double.NaN);

                    tmpDistribution.HClip = tmpDistribution.P10;
                    tmpDistribution.LClip = tmpDistribution.P90;
                    if (tmpDistribution.P90 > tmpDistribution.P10)
                    {
                        tmpDistribution.HClip = tmpDistribution.P90;
                        tmpDistribution.LClip = tmpDistribution.P10;
                    }
                    tmpDistribution.Shape = "GCFUNIFORM";


                    if (tmpDistribution.P90 != tmpDistribution.P10)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.isGeometricCorrectionFactorSampled = true;
                        tmpZone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSample = tmpDistribution.P90;
                    Logger.Write("SET: AxNP GCF");

                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.NetToGrossSampleArray";
                    // Net-to-gross for the GCF method, again scaled from a percentage when
                    // deterministic.
                    tmpDistribution = GetMMRADistribution("LWizard_NetGross");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, true);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.NetToGrossSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        tmpZone.Volume.AreaXNetPayRockVolume.isNetToGrossSampled = true;
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.NetToGrossSample = tmpDistribution.P90 / 100.0d;
                    Logger.Write("SET: AxNP Net to Gross Ratio");
                }
                else if (tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod == Volume.NetPayMethods.AvDBasedGCF)
                {
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.GrossIntervalSampleArray";
                    // AvDBasedGCF reads gross interval, the geometric correction factor and
                    // net-to-gross. Its factor handling differs from the GCF method in the NONE
                    // override and in the builder it calls.
                    tmpDistribution = GetMMRADistribution("LWizard_GrossInterval");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.GrossIntervalSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        tmpZone.Volume.AreaXNetPayRockVolume.isGrossIntervalSampled = true;
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.GrossIntervalSample = tmpDistribution.P90;
                    Logger.Write("SET: AxNP Net Interval");

                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSampleArray";
                    tmpDistribution = new MMRA_Distribution();
                    tmpDistribution.P90 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_GC_Large").Value, double.NaN);
                    tmpDistribution.P10 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_GC_Small").Value, double.NaN);
                    // A GCF choice of NONE forces both bounds to 1.0, so the equality test below
                    // stores a factor of exactly 1 and registers no distribution. Any exception
                    // while reading or comparing that cell is swallowed, and the Large and Small
                    // values are kept.
                    try
                    {
                        if (MMRAWorkbook.Cell("Lwizard_GCF_Choice").Value.ToString().ToUpper() == "NONE")
                        {
                            tmpDistribution.P90 = 1.0d;
                            tmpDistribution.P10 = 1.0d;
                        }
                    }
                    catch
                    {

                    }
                    tmpDistribution.HClip = tmpDistribution.P10;
                    tmpDistribution.LClip = tmpDistribution.P90;
                    if (tmpDistribution.P90 > tmpDistribution.P10)
                    {
                        tmpDistribution.HClip = tmpDistribution.P90;
                        tmpDistribution.LClip = tmpDistribution.P10;
                    }
                    tmpDistribution.Shape = "GCFUNIFORM";


                    if (tmpDistribution.P90 != tmpDistribution.P10)
                    {
                        // Only this branch uses BuildLegacyGcfDistributionMapping for the factor;
                        // every other mapping in this method comes from BuildDistribution.
                        tmpDistMap = BuildLegacyGcfDistributionMapping(tmpDistribution, Key);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.isGeometricCorrectionFactorSampled = true;
                        tmpZone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSample = tmpDistribution.P90;
                    Logger.Write("SET: AxNP GCF");

                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.NetToGrossSampleArray";
                    // Net-to-gross for AvDBasedGCF follows the same percent and flag rules as the
                    // other net-pay methods.
                    tmpDistribution = GetMMRADistribution("LWizard_NetGross");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, true);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.NetToGrossSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                        tmpZone.Volume.AreaXNetPayRockVolume.isNetToGrossSampled = true;
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.NetToGrossSample = tmpDistribution.P90 / 100.0d;
                    Logger.Write("SET: AxNP Net to Gross Ratio");

                }
                // Oil proportion for area times net pay reads Lsim_OilProp and applies the same
                // rules as the NRV block: sampled for oil and gas, 0 for gas only, 1 for oil only,
                // and otherwise unchanged.
                if (Products.IsPrimaryOilAndGas(tmpZone.ProductIdentification.Products))
                {
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.OilProportionPercentSample";
                    tmpDistribution = GetMMRADistribution("Lsim_OilProp");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, true);
                        Prospect.Distributions.Add(tmpDistMap);
                        tmpZone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = tmpDistribution.P90 / 100.0d;
                }
                else if (Products.IsPrimaryGasOnly(tmpZone.ProductIdentification.Products))
                    tmpZone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 0.0d;
                else if (Products.IsPrimaryOilOnly(tmpZone.ProductIdentification.Products))
                    tmpZone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample = 1.0d;
                Logger.Write("SET: AxNP Oil Proportion");

                //Set Number of Pay Zones
                if (MMRAWorkbook.Cell("Number_of_Sands_CheckBox").Value.ToString().ToUpper() == "TRUE")
                {
                    // The pay-zone count is used only when the checkbox cell reads TRUE in any
                    // letter case. Otherwise UseNumOfPayZones and NumberOfPayZonesSample are left
                    // as they were.
                    tmpZone.Volume.AreaXNetPayRockVolume.UseNumOfPayZones = true;
                    Key = "x.Data.Zones[" + tmpZone.Guid.ToString("B") + "].Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample";
                    tmpDistribution = GetMMRADistribution("LWizard_Sands");

                    if (!tmpDistribution.IsDeterministic)
                    {
                        tmpDistMap = BuildDistribution(tmpDistribution, Key, true, false);
                        Prospect.Distributions.Add(tmpDistMap);
                        // The mean is stored as returned and is not rounded here, so the count can
                        // be fractional. A deterministic P90 is stored without scaling.
                        tmpZone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample = tmpDistMap.GetMean(default(DistributionMeanCalculationMethod), null, RNG, 10000);
                    }
                    else
                        tmpZone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample = tmpDistribution.P90;
                    // Logged only when the pay-zone checkbox was on.
                    Logger.Write("SET: AxNP Number of Pay Zones");
                }
            }
        }

    }
}
