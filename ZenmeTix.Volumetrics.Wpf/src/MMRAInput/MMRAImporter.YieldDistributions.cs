/*
 * Copies yield inputs from an MMRA import onto one zone. The zone's product mix and surface-loss
 * flags decide which parameters are read. Each parameter follows one pattern: build a target
 * expression that addresses the zone by its braced Guid, then fetch the named MMRA distribution. A
 * variable entry is registered as a distribution mapping on the prospect, and the zone's sample is
 * seeded from its mode or its parameterized mean; a deterministic entry stores its P90 as a fixed
 * value. Mappings are appended to Prospect.Distributions in the order the blocks run, and each
 * step is logged after its value is set.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ClosedXML.Excel;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    /// <summary>
    /// MMRA Importer implementation.
    /// </summary>
    public partial class MMRAImporter : INotifyPropertyChanged
    {
        #region Public Methods

        /// <summary>
        /// Set the yield distributions from the MMRA import for a specific zone.
        /// </summary>
        /// <param name="tmpZone">The zone to set yield for.</param>
        public void SetYieldDistributions(Zone tmpZone)
        {
            // The three locals are shared by every block below and reassigned at the start of each
            // one, so their initial values are never read. When a later block takes the
            // deterministic path, distMap still holds the mapping built by an earlier block and is
            // simply left unused.
            var expression = "";

            var mmraDistribution = new MMRA_Distribution();

            var distMap = new DistributionMapping();

            {
                #region Reservoir Porosity

                // The "B" format wraps the Guid in braces, so the expression ends in
                // Zones[{guid}].Yield.PorositySample and binds the mapping to this zone's
                // property. Porosity and saturation are set for every zone, whatever its products.
                expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.PorositySample";
                mmraDistribution = GetMMRADistribution("LWizard_Porosity");
                // A non-deterministic entry becomes a live distribution on the prospect. A
                // deterministic entry only sets the fixed sample and adds no mapping, so that
                // parameter stays constant for this zone.
                if (!mmraDistribution.IsDeterministic)
                {
                    // isPercent true matches the division by 100 used on the mode and P90 paths,
                    // so the imported porosity is treated as a percentage while the zone stores a
                    // fraction.
                    distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: true);

                    // The mapping is added before the sample is seeded. The seeding below only
                    // sets the zone's current value, taken from this mapping or from the imported
                    // mode.
                    Prospect.Distributions.Add(distMap);

                    // A mode of 0 is taken to mean no mode was given, and the seed then comes from
                    // the mapping's mean. With Mode 18 the sample becomes 0.18.
                    if (mmraDistribution.Mode != 0)
                    {
                        tmpZone.Yield.PorositySample = mmraDistribution.Mode / 100; // 0-1
                    }
                    else
                    {
                        // The mean is computed by the parameterized method of the mapping just
                        // built, with the importer's shared RNG passed along.
                        tmpZone.Yield.PorositySample = distMap
                            .GetMean(DistributionMeanCalculationMethod.Parameterized, default, RNG); // 0-1
                    }
                }
                else
                {
                    // A deterministic entry carries its value in P90. A P90 of 22 stores 0.22.
                    tmpZone.Yield.PorositySample = mmraDistribution.P90 / 100;
                }

                Logger.Write("SET: Yield Porosity");
                #endregion Reservoir Porosity

                #region Reservoir Saturation

                expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.SaturationSample";
                // Saturation repeats the porosity steps, including the percentage scaling and the
                // fallback to the mean when the mode is 0.
                mmraDistribution = GetMMRADistribution("LWizard_Saturation");
                if (!mmraDistribution.IsDeterministic)
                {
                    distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: true);

                    Prospect.Distributions.Add(distMap);

                    // Porosity, saturation and gas recovery efficiency seed from the mode when one
                    // is present. Every other parameter in this method seeds from the mean even if
                    // a mode exists.
                    if (mmraDistribution.Mode != 0)
                    {
                        tmpZone.Yield.SaturationSample = mmraDistribution.Mode / 100; // 0-1
                    }
                    else
                    {
                        tmpZone.Yield.SaturationSample = distMap
                            .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG);
                    }
                }
                else
                {
                    tmpZone.Yield.SaturationSample = mmraDistribution.P90 / 100;
                }

                Logger.Write("SET: Yield Saturation");

                #endregion Reservoir Saturation
            }

            // A zone that is primarily oil and gas passes both this test and the gas test further
            // down, so it receives both oil and gas yield parameters.
            if (Products.IsPrimaryOilOnly(tmpZone.ProductIdentification.Products) || Products.IsPrimaryOilAndGas(tmpZone.ProductIdentification.Products))
            {
                #region Formation Volume Factor

                expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.OilYield.FormationVolumeFactorSample";
                mmraDistribution = GetMMRADistribution("LWizard_FVF");
                if (!mmraDistribution.IsDeterministic)
                {
                    // The formation volume factor is not a percentage, so the deterministic path
                    // stores P90 unchanged: 1.25 stays 1.25.
                    distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: false);

                    Prospect.Distributions.Add(distMap);

                    tmpZone.Yield.OilYield.FormationVolumeFactorSample = distMap
                        .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG);
                }
                else
                {
                    tmpZone.Yield.OilYield.FormationVolumeFactorSample = mmraDistribution.P90;
                }

                Logger.Write("SET: Yield FVF");
                #endregion Formation Volume Factor

                #region Oil Recovery Efficiency

                expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.OilYield.RecoveryEfficiencySample";
                // The second argument picks the oil entry under the shared recovery name. The gas
                // recovery block reads the same name with "GAS", so the two efficiencies come from
                // separate entries.
                mmraDistribution = GetMMRADistribution("LWizard_Recovery", "OIL");
                if (!mmraDistribution.IsDeterministic)
                {
                    distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: true);

                    Prospect.Distributions.Add(distMap);

                    tmpZone.Yield.OilYield.RecoveryEfficiencySample = distMap
                        .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG); // 0-1
                }
                else
                {
                    // Like the other percentage fields, a P90 of 35 becomes 0.35 here.
                    tmpZone.Yield.OilYield.RecoveryEfficiencySample = mmraDistribution.P90 / 100; // 0-1
                }

                Logger.Write("SET: Yield Oil Recovery Efficiency");
                // Solution gas ratio and recovery are read only when the zone lists solution gas
                // among its products.
                if (tmpZone.ProductIdentification.Products.Contains(Products.SolutionGas))
                {
                    {
                        #region Solution Gas GOR

                        expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.OilYield.SolutionGasGORSample";
                        mmraDistribution = GetMMRADistribution("LWizard_SolnGas");
                        if (!mmraDistribution.IsDeterministic)
                        {
                            distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: false);

                            Prospect.Distributions.Add(distMap);

                            tmpZone.Yield.OilYield.SolutionGasGORSample = distMap
                                .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG);
                        }
                        else
                        {
                            // GOR is stored as read, with no scaling, because isPercent is false
                            // for this entry.
                            tmpZone.Yield.OilYield.SolutionGasGORSample = mmraDistribution.P90;
                        }

                        Logger.Write("SET: Yield Solution Gas GOR");

                        #endregion Solution Gas GOR
                    }

                    // Under pressure support no distribution is read or registered, and the
                    // efficiency is fixed at 1, meaning full recovery as a fraction. The log line
                    // after this branch runs in both cases.
                    if (tmpZone.Yield.OilYield.SolutionGasRecoveryType != SolutionGasRecoveryType.PressureSupport)
                    {
                        #region Solution Gas Recovery Efficiency

                        expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.OilYield.SolutionGasRecoveryEfficiencySample";
                        mmraDistribution = GetMMRADistribution("LWizard_SolnGas_RE");
                        if (!mmraDistribution.IsDeterministic)
                        {
                            distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: true);

                            Prospect.Distributions.Add(distMap);

                            tmpZone.Yield.OilYield.SolutionGasRecoveryEfficiencySample = distMap
                                .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG); // 0-1
                        }
                        else
                        {
                            tmpZone.Yield.OilYield.SolutionGasRecoveryEfficiencySample = mmraDistribution.P90 / 100; // 0-1
                        }

                        #endregion Solution Gas Recovery Efficiency
                    }
                    else
                    {
                        tmpZone.Yield.OilYield.SolutionGasRecoveryEfficiencySample = 1;
                    }

                    Logger.Write("SET: Yield Sol Gas RE");
                }

                #endregion Oil Recovery Efficiency

                // This check sits inside the oil branch, so condensate from solution gas is set
                // only for oil-bearing zones. The solution gas shrinkage block further down tests
                // the same product outside this branch.
                if (tmpZone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas))
                {
                    #region Solution Gas Condensate

                    expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.OilYield.CondensateSample";
                    mmraDistribution = GetMMRADistribution("LWizard_Cond2");
                    if (!mmraDistribution.IsDeterministic)
                    {
                        distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: false);

                        Prospect.Distributions.Add(distMap);

                        tmpZone.Yield.OilYield.CondensateSample = distMap
                            .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG);
                    }
                    else
                    {
                        tmpZone.Yield.OilYield.CondensateSample = mmraDistribution.P90;
                    }

                    Logger.Write("SET: Yield Condensate");

                    #endregion Solution Gas Condensate
                }
            }

            // Gas-only and oil-and-gas zones take this branch, which sets expansion, recovery and
            // condensate values on GasYield.
            if (Products.IsPrimaryGasOnly(tmpZone.ProductIdentification.Products) || Products.IsPrimaryOilAndGas(tmpZone.ProductIdentification.Products))
            {
                #region Gas Expansion Factor

                expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.GasYield.GasExpansionFactorSample";
                mmraDistribution = GetMMRADistribution("LWizard_GER");
                if (!mmraDistribution.IsDeterministic)
                {
                    // The gas expansion factor is not a percentage, so the deterministic path
                    // below keeps P90 as read.
                    distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: false);

                    Prospect.Distributions.Add(distMap);

                    tmpZone.Yield.GasYield.GasExpansionFactorSample = distMap
                        .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG);
                }
                else
                {
                    tmpZone.Yield.GasYield.GasExpansionFactorSample = mmraDistribution.P90;
                }

                Logger.Write("SET: Yield GEF");

                #endregion Gas Expansion Factor

                #region Gas Recovery Efficiency

                expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.GasYield.RecoveryEfficiencySample";
                mmraDistribution = GetMMRADistribution("LWizard_Recovery", "GAS");
                if (!mmraDistribution.IsDeterministic)
                {
                    distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: true);

                    Prospect.Distributions.Add(distMap);

                    // A gas recovery mode of 40 seeds 0.40. A mode of 0 falls back to the
                    // mapping's mean.
                    if (mmraDistribution.Mode != 0)
                    {
                        tmpZone.Yield.GasYield.RecoveryEfficiencySample = mmraDistribution.Mode / 100; // 0-1
                    }
                    else
                    {
                        tmpZone.Yield.GasYield.RecoveryEfficiencySample = distMap
                            .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG); // 0-1
                    }
                }
                else
                {
                    tmpZone.Yield.GasYield.RecoveryEfficiencySample = mmraDistribution.P90 / 100; // 0-1
                }

                Logger.Write("SET: Yield Gas Recovery Effiency");
                #endregion Gas Recovery Efficiency

                {
                    #region Gas Condensate

                    expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.GasYield.CondensateSample";
                    // Gas condensate and its recovery efficiency are read for every zone in this
                    // branch. Unlike solution gas condensate, no product check guards them.
                    mmraDistribution = GetMMRADistribution("LWizard_Cond1");
                    if (!mmraDistribution.IsDeterministic)
                    {
                        distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: false);

                        Prospect.Distributions.Add(distMap);

                        tmpZone.Yield.GasYield.CondensateSample = distMap
                            .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG);
                    }
                    else
                    {
                        tmpZone.Yield.GasYield.CondensateSample = mmraDistribution.P90;
                    }

                    Logger.Write("SET: Yield Condensate from Non-Associated Gas");

                    #endregion Gas Condensate
                }

                {
                    #region Gas Condensate Recovery Efficiency

                    expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.GasYield.CondensateRecoveryEfficiencySample";
                    // This efficiency is a percentage, so both the mapping and the deterministic
                    // P90 path scale it into a fraction.
                    mmraDistribution = GetMMRADistribution("LWizard_Cond1_RE");
                    if (!mmraDistribution.IsDeterministic)
                    {
                        distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: true);

                        Prospect.Distributions.Add(distMap);

                        tmpZone.Yield.GasYield.CondensateRecoveryEfficiencySample = distMap
                            .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG); // 0-1
                    }
                    else
                    {
                        tmpZone.Yield.GasYield.CondensateRecoveryEfficiencySample = mmraDistribution.P90 / 100; // 0-1
                    }

                    Logger.Write("SET: Yield Condensate RE");

                    #endregion Gas Condensate Recovery Efficiency
                }
            }

            // The same "Lsim_SurfLoss" entry feeds this sample and the three surface-loss samples
            // below. Each enabled block builds its own mapping from it, so a zone with several of
            // these conditions adds one mapping per target property, all taken from one input.
            if (tmpZone.ProductIdentification.Products.Contains(Products.CondensateFromFreeGas))
            {
                #region Non-Associated Gas Shrinkage

                expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.GasYield.FreeGasShrinkageSample";
                mmraDistribution = GetMMRADistribution("Lsim_SurfLoss");
                if (!mmraDistribution.IsDeterministic)
                {
                    distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: true);

                    Prospect.Distributions.Add(distMap);

                    tmpZone.Yield.GasYield.FreeGasShrinkageSample = distMap
                        .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG); // 0-1
                }
                else
                {
                    tmpZone.Yield.GasYield.FreeGasShrinkageSample = mmraDistribution.P90 / 100; // 0-1
                }

                Logger.Write("SET: Yield Gas Shrinkage");
                #endregion Non-Associated Gas Shrinkage
            }

            // This runs whenever the zone lists condensate from solution gas, whether or not the
            // oil branch above was taken, and it writes to OilYield.
            if (tmpZone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas))
            {
                #region Solution Gas Shrinkage

                expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.OilYield.SolutionGasShrinkageSample";
                mmraDistribution = GetMMRADistribution("Lsim_SurfLoss");
                if (!mmraDistribution.IsDeterministic)
                {
                    distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: true);

                    Prospect.Distributions.Add(distMap);

                    // The seed is the mean of this block's own mapping, even though it comes from
                    // the same input as the free gas shrinkage.
                    tmpZone.Yield.OilYield.SolutionGasShrinkageSample = distMap.GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG); // 0-1
                }
                else
                {
                    tmpZone.Yield.OilYield.SolutionGasShrinkageSample = mmraDistribution.P90 / 100; // 0-1
                }

                Logger.Write("SET: Solution Gas Shrinkage");
                #endregion Solution Gas Shrinkage
            }

            // Surface losses depend on flags on the zone's product identification rather than on
            // its product list, so gas-only, oil-only and mixed zones can all receive them.
            if (tmpZone.ProductIdentification.SurfaceLossInerts)
            {
                #region Surface Loss Non-HC

                expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.GasYield.SurfaceLossNonHCSample";
                mmraDistribution = GetMMRADistribution("Lsim_SurfLoss");
                if (!mmraDistribution.IsDeterministic)
                {
                    distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: true);

                    Prospect.Distributions.Add(distMap);

                    tmpZone.Yield.GasYield.SurfaceLossNonHCSample = distMap
                        .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG); // 0-1
                }
                else
                {
                    tmpZone.Yield.GasYield.SurfaceLossNonHCSample = mmraDistribution.P90 / 100; // 0-1
                }

                Logger.Write("SET: Surface Loss (Non-HC)");
                #endregion Surface Loss Non-HC
            }

            // Flared and fuel loss is set last. A P90 of 3 stores 0.03 in the deterministic case.
            if (tmpZone.ProductIdentification.SurfaceLossFuelFlared)
            {
                #region Surface Loss Fuel Flared

                expression = $"x.Data.Zones[{tmpZone.Guid.ToString("B")}].Yield.GasYield.SurfaceLossFlaredSample";
                mmraDistribution = GetMMRADistribution("Lsim_SurfLoss");
                if (!mmraDistribution.IsDeterministic)
                {
                    distMap = BuildDistribution(mmraDistribution, expression, isEnabled: true, isPercent: true);

                    Prospect.Distributions.Add(distMap);

                    tmpZone.Yield.GasYield.SurfaceLossFlaredSample = distMap
                        .GetMean(DistributionMeanCalculationMethod.Parameterized, null, RNG); // 0-1
                }
                else
                {
                    tmpZone.Yield.GasYield.SurfaceLossFlaredSample = mmraDistribution.P90 / 100; // 0-1
                }

                Logger.Write("SET: Surface Loss (Fuel, Flared)");
                #endregion Surface Loss Fuel Flared
            }
        }
        #endregion Public Methods
    }
}
