/*
 * Turns correlation coefficients stored as percentages in named cells of the MMRA workbook into
 * Correlation objects for one zone, and builds a uniform distribution mapping from an MMRA
 * distribution's clip values. SetCorrelations reads all of its coefficients first. It then builds
 * five groups in a fixed order. For each group it starts from an identity matrix sized to the
 * group's parameter count and ties each parameter to a zone sample path keyed by the zone's Uid.
 * It writes symmetric off-diagonal entries, calls ForceConsistency when the matrix reports itself
 * inconsistent, and appends the result to Prospect.Correlations. BuildLegacyGcfDistributionMapping
 * is static and uses only its arguments.
 */
using System;
using System.ComponentModel;
using ZenmeTix.Volumetrics.Models;
using MathNet.Numerics.LinearAlgebra;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.MonteCarlo;
using ReactiveUI;
using ClosedXML.Excel;
using Telerik.Windows.Controls;
using NetPayMethods = ZenmeTix.Volumetrics.Models.Volume.NetPayMethods;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public partial class MMRAImporter : INotifyPropertyChanged
    {
        #region MMRA Workbook related properties and methods

        /// <summary>
        /// Appends five correlations for tmpZone to Prospect.Correlations, in this order:
        /// area-times-net-pay rock volume, AvD rock volume, GRV versus net-to-gross, yield, and GOR
        /// versus FVF. Nothing here checks for or removes earlier entries, so calling it twice for
        /// the same zone appends ten. It relies on the named cells below existing in MMRAWorkbook;
        /// only the two PVT reads are guarded.
        /// </summary>
        public void SetCorrelations(Zone tmpZone)
        {
            // Do RockVolume correlation start values
            double NetGross_Prod_Corr = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Lsim_GrossNG_Correl").Value);
            // These cells hold percentages. Each value is divided by 100 only inside the branch
            // that applies it, so a cell value of 60 becomes a coefficient of 0.6.
            double NetGross_Prod_Corr2 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Lsim_AreaPay_Correl").Value);
            double NetGross_Prod_Corr3 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Lsim_SandsThickness_Correl").Value);
            double NetGross_Prod_Corr4 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Lsim_GRV_NG_Correl").Value);
            double NetGross_Prod_Corr5 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Lsim_Crosscheck_Correl").Value);

            // LWizard volumetrics start values
            double Sow_poro_corr = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_SatPor_Correl").Value);
            double Oil_poro_corr = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_OilRecPor_Correl").Value);
            double Con_poro_corr = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_Cond1Por_Correl").Value);
            double Gas_poro_corr = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_GasRecPor_Correl").Value);

            // LWizard PVT volumetrics start values  
            double PVT_fvf_corr = 90.0;
            // These are the fallbacks for when the PVT cells cannot be read. With the 90.0
            // default, the FVF-to-GOR coefficient becomes 0.9 further down.
            double PVT_sgor_gry_oy_corr = 0.0;
            
            // Both reads share one try block. If the first read throws, both values keep their
            // defaults. If only the second throws, the FVF value already read is kept.
            try
            {
                PVT_fvf_corr = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_FVFGOR_Correl").Value);
                PVT_sgor_gry_oy_corr = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_SolnGas_RecYield_OilYield_Correl").Value);
            }
            catch (Exception)
            {
                // ignored
            }

            // These stay 0 unless the checkbox cell reads TRUE in any letter case. A zero skips
            // all three AvD net-to-gross entries below.
            double NetGross_ProdArea_Corr = 0.0, NetGross_ColumnHeight_Corr = 0.0, NetGross_GRV_Corr = 0.0;
            if (MMRAWorkbook.Cell("NetGross_Correlation_CheckBox").Value.ToString().ToUpper() == "TRUE")
            {
                NetGross_ProdArea_Corr = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Correlation_NG_to_ProdArea_Value").Value);
                NetGross_ColumnHeight_Corr = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Correlation_NG_to_ColumnHeight_Value").Value);
                NetGross_GRV_Corr = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Correlation_NG_to_GRV_Value").Value);
            }
                        
            // Define the correlation groups, with matrices and parameters
            
            double[,] _volumetricsYield_CorrelationStartMatrix =
            {
                {1, 0, 0, 0, 0, 0, 0},
                {0, 1, 0, 0, 0, 0, 0},
                {0, 0, 1, 0, 0, 0, 0},
                {0, 0, 0, 1, 0, 0, 0},
                {0, 0, 0, 0, 1, 0, 0},
                {0, 0, 0, 0, 0, 1, 0},
                {0, 0, 0, 0, 0, 0, 1},
            };

            // This 8x8 identity has one row per parameter in the yield group built below.
            double[,] _rockVolNrv_CorrelationStartMatrix =
            {
                {1, 0, 0, 0, 0, 0, 0, 0},
                {0, 1, 0, 0, 0, 0, 0, 0},
                {0, 0, 1, 0, 0, 0, 0, 0},
                {0, 0, 0, 1, 0, 0, 0, 0},
                {0, 0, 0, 0, 1, 0, 0, 0},
                {0, 0, 0, 0, 0, 1, 0, 0},
                {0, 0, 0, 0, 0, 0, 1, 0},
                {0, 0, 0, 0, 0, 0, 0, 1},
            };

            // This 9x9 identity has one row per parameter in the AvD group built below.
            double[,] _volumetricsStocTiip_CorrelationStartMatrix = 
            {
                {1, 0, 0, 0, 0, 0, 0, 0, 0},
                {0, 1, 0, 0, 0, 0, 0, 0, 0},
                {0, 0, 1, 0, 0, 0, 0, 0, 0},
                {0, 0, 0, 1, 0, 0, 0, 0, 0},
                {0, 0, 0, 0, 1, 0, 0, 0, 0},
                {0, 0, 0, 0, 0, 1, 0, 0, 0},
                {0, 0, 0, 0, 0, 0, 1, 0, 0},
                {0, 0, 0, 0, 0, 0, 0, 1, 0},
                {0, 0, 0, 0, 0, 0, 0, 0, 1},
            };

            // This 2x2 identity is for the GRV versus net-to-gross pair.
            double[,] _volumetricsGrvNet2Gross_CorrelationStartMatrix =
            {
                {1, 0},
                {0, 1},
            };

            // This 2x2 identity is for the solution GOR versus FVF pair.
            double[,] _volumetricsGoRatio_CorrelationStartMatrix =
            {
                {1, 0},
                {0, 1},
            };

            // Create correlation object for the reservoir parameters SCL Correlation Group A
            var rockVolAxNPCorrelation =
                new Correlation
                {
                    CorrelationMatrix = Matrix<double>.Build.DenseOfArray(_volumetricsYield_CorrelationStartMatrix),
                };
            // The tripled braces emit literal braces around the Uid, so a Uid of abc gives
            // "x.Data.Zones[{abc}]...". Matrix indices used below follow the order of these adds:
            // 0 productive area, 1 net pay, 2 gross interval, 3 average net thickness, 4
            // net-to-gross, 5 geometric correction factor, 6 number of pay zones.
            rockVolAxNPCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AreaXNetPayRockVolume.ProductiveAreaSampleArray", "RockVolume.AxNP.ProductiveAreaSample");
            rockVolAxNPCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AreaXNetPayRockVolume.NetPaySampleArray", "RockVolume.AxNP.NetPaySample");
            rockVolAxNPCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AreaXNetPayRockVolume.GrossIntervalSampleArray", "RockVolume.AxNP.GrossIntervalSample");
            rockVolAxNPCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AreaXNetPayRockVolume.AverageNetThicknessSampleArray", "RockVolume.AxNP.AvgNetThickness");
            rockVolAxNPCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AreaXNetPayRockVolume.NetToGrossSampleArray", "RockVolume.AxNP.NetToGrossSample");
            rockVolAxNPCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AreaXNetPayRockVolume.GeometricCorrectionFactorSampleArray", "RockVolume.GeometricCorrectionSample_Legacy");
            rockVolAxNPCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AreaXNetPayRockVolume.NumberOfPayZonesSample", "RockVolume.NumberOfPayZonesSample");

            // A zero cell leaves the identity zeros in place, so this test only skips the write
            // and the log line. Each pair of writes keeps the matrix symmetric.
            if (NetGross_Prod_Corr2 != 0)
            {
                NetGross_Prod_Corr2 = NetGross_Prod_Corr2 / 100;
                rockVolAxNPCorrelation.CorrelationMatrix[0, 1] = NetGross_Prod_Corr2;
                rockVolAxNPCorrelation.CorrelationMatrix[1, 0] = NetGross_Prod_Corr2;
                Logger.Write("SET: Area vs Net Pay Correlation");

                // The same area-versus-net-pay value is also used for area versus average net
                // thickness.
                rockVolAxNPCorrelation.CorrelationMatrix[0, 3] = NetGross_Prod_Corr2;
                rockVolAxNPCorrelation.CorrelationMatrix[3, 0] = NetGross_Prod_Corr2;
                Logger.Write("SET: Area vs Avg Net Thickness Correlation");
            }

            // The gross-interval-versus-net-to-gross cell value goes into entries (2,4) and (4,2).
            if (NetGross_Prod_Corr != 0)
            {
                NetGross_Prod_Corr = NetGross_Prod_Corr / 100;
                rockVolAxNPCorrelation.CorrelationMatrix[2, 4] = NetGross_Prod_Corr;
                rockVolAxNPCorrelation.CorrelationMatrix[4, 2] = NetGross_Prod_Corr;
                Logger.Write("SET: Gross Interval vs Net to Gross Ratio Correlation");
            }

            if (NetGross_Prod_Corr3 != 0)
            {
                // This divides by 100 before the switch, so every case writes the same fraction.
                NetGross_Prod_Corr3 = NetGross_Prod_Corr3 / 100;
                // Number of pay zones (6) is correlated with whichever thickness parameter the
                // zone's net pay method samples. Both gross-interval methods (LegacyGCF, AvDBasedGCF) use gross interval
                // (2). Any method not listed leaves the sands correlation unset.
                switch (tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod)
                {
                    case NetPayMethods.GCF:
                        rockVolAxNPCorrelation.CorrelationMatrix[3, 6] = NetGross_Prod_Corr3;
                        rockVolAxNPCorrelation.CorrelationMatrix[6, 3] = NetGross_Prod_Corr3;
                        break;
                    case NetPayMethods.Direct:
                        rockVolAxNPCorrelation.CorrelationMatrix[1, 6] = NetGross_Prod_Corr3;
                        rockVolAxNPCorrelation.CorrelationMatrix[6, 1] = NetGross_Prod_Corr3;
                        break;
                    case NetPayMethods.LegacyGCF:
                        rockVolAxNPCorrelation.CorrelationMatrix[2, 6] = NetGross_Prod_Corr3;
                        rockVolAxNPCorrelation.CorrelationMatrix[6, 2] = NetGross_Prod_Corr3;
                        break;
                    case NetPayMethods.AvDBasedGCF:
                        rockVolAxNPCorrelation.CorrelationMatrix[2, 6] = NetGross_Prod_Corr3;
                        rockVolAxNPCorrelation.CorrelationMatrix[6, 2] = NetGross_Prod_Corr3;
                        break;
                }
            }

            // These two GCF entries are always set to -0.9, whatever the workbook holds. They can
            // combine with the workbook values to make the matrix inconsistent, which is handled
            // below.
            rockVolAxNPCorrelation.CorrelationMatrix[2, 5] = -0.9;
            rockVolAxNPCorrelation.CorrelationMatrix[5, 2] = -0.9;
            Logger.Write("SET: Gross Interval to GCF Correlation");

            rockVolAxNPCorrelation.CorrelationMatrix[3, 5] = -0.9;
            rockVolAxNPCorrelation.CorrelationMatrix[5, 3] = -0.9;
            Logger.Write("SET: Net Thickness to GCF Correlation");
            
            // For each net pay method, the pair passed here is the same sands-thickness entry that
            // the switch above writes for that method. If the net pay method is none of these
            // four, no repair call is made and the matrix is added as it stands.
            if (!rockVolAxNPCorrelation.IsInternallyConsistent)
            {
                switch (tmpZone.Volume.AreaXNetPayRockVolume.NetPayMethod)
                {
                    case NetPayMethods.Direct:
                        rockVolAxNPCorrelation.ForceConsistency((1, 6));
                        break;
                    case NetPayMethods.GCF:
                        rockVolAxNPCorrelation.ForceConsistency((3, 6));
                        break;
                    case NetPayMethods.LegacyGCF:
                        rockVolAxNPCorrelation.ForceConsistency((2, 6));
                        break;
                    case NetPayMethods.AvDBasedGCF:
                        rockVolAxNPCorrelation.ForceConsistency((2, 6));
                        break;
                }
            }
            // This adds the group to the prospect only after any repair, so the stored matrix is
            // the one that passed through ForceConsistency when it was needed.
            Prospect.Correlations.Add(rockVolAxNPCorrelation);

            // Create correlation object for the reservoir parameters SCL Correlation Group B
            var rockVolAvDCorrelation =
                new Correlation
                {
                    CorrelationMatrix = Matrix<double>.Build.DenseOfArray(_volumetricsStocTiip_CorrelationStartMatrix),
                };
            // Indices follow the order of these adds: 0 GRV, 1 net-to-gross, 2 productive area, 3
            // column height, 4 gross interval, 5 percent fill, then 6 to 8 the gas-water, gas-oil
            // and oil-water contacts. Only row and column 1 receive values from the workbook.
            rockVolAvDCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AvDRockVolume.GrossRockVolumeSample", "RockVolume.AvD.GrossRockVolume");
            rockVolAvDCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AvDRockVolume.NetToGrossSample", "RockVolume.AvD.NetToGross");
            rockVolAvDCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AvDRockVolume.ProductiveAreaSample", "RockVolume.AvD.ProductiveArea");
            rockVolAvDCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AvDRockVolume.ColumnHeightSample", "RockVolume.AvD.ColumnHeight");
            rockVolAvDCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AvDRockVolume.GrossIntervalSample", "RockVolume.AvD.GrossInterval");
            rockVolAvDCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AvDRockVolume.PercentFillSample", "RockVolume.AvD.PercentFill");
            rockVolAvDCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AvDRockVolume.GasWaterContactSample", "RockVolume.AvD.GasWaterContact");
            rockVolAvDCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AvDRockVolume.GasOilContactSample", "RockVolume.AvD.GasOilContact");
            rockVolAvDCorrelation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.AvDRockVolume.OilWaterContactSample", "RockVolume.AvD.OilWaterContact");

            // These three values are nonzero only when the checkbox branch above read them.
            // Example: a cell value of -40 gives -0.4 at (1,2) and (2,1).
            if (NetGross_ProdArea_Corr != 0)
            {
                NetGross_ProdArea_Corr /= 100;
                rockVolAvDCorrelation.CorrelationMatrix[1, 2] = NetGross_ProdArea_Corr;
                rockVolAvDCorrelation.CorrelationMatrix[2, 1] = NetGross_ProdArea_Corr;
                Logger.Write("SET: Net to Gross vs Productive Area Correlation");
            }

            if (NetGross_ColumnHeight_Corr != 0)
            {
                NetGross_ColumnHeight_Corr /= 100;
                rockVolAvDCorrelation.CorrelationMatrix[1, 3] = NetGross_ColumnHeight_Corr;
                rockVolAvDCorrelation.CorrelationMatrix[3, 1] = NetGross_ColumnHeight_Corr;
                Logger.Write("SET: Net to Gross vs Column Height Correlation");
            }

            if (NetGross_GRV_Corr != 0)
            {
                NetGross_GRV_Corr /= 100;
                // Net-to-gross against GRV is written at (1,0) and (0,1), the first two parameters
                // added above.
                rockVolAvDCorrelation.CorrelationMatrix[1, 0] = NetGross_GRV_Corr;
                rockVolAvDCorrelation.CorrelationMatrix[0, 1] = NetGross_GRV_Corr;
                Logger.Write("SET: Net to Gross vs GRV Correlation");
            }
            
            // This call to ForceConsistency takes no index pair.
            if (!rockVolAvDCorrelation.IsInternallyConsistent)
            {
                rockVolAvDCorrelation.ForceConsistency();
            }
            Prospect.Correlations.Add(rockVolAvDCorrelation);

            // Rows are 0 GRV and 1 net-to-gross ratio of the net rock volume, in the order of the
            // two adds below.
            var volumetricsGrvNet2Gross_Correlation =
                new Correlation
                {
                    CorrelationMatrix = Matrix<double>.Build.DenseOfArray(_volumetricsGrvNet2Gross_CorrelationStartMatrix),
                };
            volumetricsGrvNet2Gross_Correlation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.NetRockVolume.GrossRockVolumeSample", "RockVolume.NRV.GrossRockVolume");
            volumetricsGrvNet2Gross_Correlation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Volume.NetRockVolume.NetToGrossRatioSample", "RockVolume.NRV.NetToGrossRatio");

            // This is the only workbook value for this group. A value of 0 leaves the parameters
            // uncorrelated.
            if (NetGross_Prod_Corr4 != 0)
            {
                NetGross_Prod_Corr4 /= 100;
                volumetricsGrvNet2Gross_Correlation.CorrelationMatrix[1, 0] = NetGross_Prod_Corr4;
                volumetricsGrvNet2Gross_Correlation.CorrelationMatrix[0, 1] = NetGross_Prod_Corr4;
                Logger.Write("SET: GRV vs Net to Gross Correlation");
            }
            
            if (!volumetricsGrvNet2Gross_Correlation.IsInternallyConsistent)
            {
                volumetricsGrvNet2Gross_Correlation.ForceConsistency();
            }
            Prospect.Correlations.Add(volumetricsGrvNet2Gross_Correlation);

            // Create the Yield correlation
            var volumetricsStocTiip_Correlation =
                new Correlation
                {
                    CorrelationMatrix = Matrix<double>.Build.DenseOfArray(_rockVolNrv_CorrelationStartMatrix),
                };
            // Indices follow the order of these adds: 0 porosity, 1 saturation, 2 oil recovery
            // efficiency, 3 gas recovery efficiency, 4 solution gas recovery efficiency, 5
            // condensate recovery efficiency, 6 condensate yield, 7 free gas shrinkage. Every
            // workbook entry below pairs a parameter with porosity, except saturation, which sits
            // at (1,0).
            volumetricsStocTiip_Correlation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Yield.PorositySample", "ReservoirProperties.Porosity");
            volumetricsStocTiip_Correlation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Yield.SaturationSample", "ReservoirProperties.HydrocarbonSaturation");
            volumetricsStocTiip_Correlation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Yield.OilYield.RecoveryEfficiencySample", "Yield.OilRecoveryEfficiency");
            volumetricsStocTiip_Correlation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Yield.GasYield.RecoveryEfficiencySample", "Yield.GasRecoveryEfficiency");
            volumetricsStocTiip_Correlation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Yield.OilYield.SolutionGasRecoveryEfficiencySample", "Yield.SolutionGasRecoveryEfficiency");
            volumetricsStocTiip_Correlation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Yield.GasYield.CondensateRecoveryEfficiencySample", "Yield.CondensateRecoveryEfficiency");
            volumetricsStocTiip_Correlation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Yield.GasYield.CondensateSample", "Yield.CondensateYield");
            volumetricsStocTiip_Correlation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Yield.GasYield.FreeGasShrinkageSample", "Yield.CondensateFreeGasShrinkage");

            if (Sow_poro_corr != 0)
            {
                Sow_poro_corr = Sow_poro_corr / 100;
                volumetricsStocTiip_Correlation.CorrelationMatrix[1, 0] = Sow_poro_corr;
                volumetricsStocTiip_Correlation.CorrelationMatrix[0, 1] = Sow_poro_corr;
                Logger.Write("SET: Saturation vs Porosity Correlation");
            }

            // Oil recovery efficiency is index 2, so this value fills (0,2) and (2,0).
            if (Oil_poro_corr != 0)
            {
                Oil_poro_corr = Oil_poro_corr / 100;
                volumetricsStocTiip_Correlation.CorrelationMatrix[0, 2] = Oil_poro_corr;
                volumetricsStocTiip_Correlation.CorrelationMatrix[2, 0] = Oil_poro_corr;
                Logger.Write("SET: Oil Recovery Efficiency vs Porosity");
            }

            // This value from the condensate cell goes to index 5, the condensate recovery
            // efficiency sample, not to the condensate yield at index 6.
            if (Con_poro_corr != 0)
            {
                Con_poro_corr = Con_poro_corr / 100;
                volumetricsStocTiip_Correlation.CorrelationMatrix[0, 5] = Con_poro_corr;
                volumetricsStocTiip_Correlation.CorrelationMatrix[5, 0] = Con_poro_corr;
                Logger.Write("SET: Condensate vs Porosity");
            }

            // Gas recovery efficiency is index 3.
            if (Gas_poro_corr != 0)
            {
                Gas_poro_corr = Gas_poro_corr / 100;
                volumetricsStocTiip_Correlation.CorrelationMatrix[0, 3] = Gas_poro_corr;
                volumetricsStocTiip_Correlation.CorrelationMatrix[3, 0] = Gas_poro_corr;
                Logger.Write("SET: Gas Recovery Efficiency vs Porosity");
            }

            // When several porosity pairs are set high at once, the matrix can fail the
            // consistency check. The repair then runs without an index pair.
            if (!volumetricsStocTiip_Correlation.IsInternallyConsistent)
            {
                volumetricsStocTiip_Correlation.ForceConsistency();
            }
            Prospect.Correlations.Add(volumetricsStocTiip_Correlation);

            var volumetricsGoRatio_Correlation =
                new Correlation
                {
                    CorrelationMatrix = Matrix<double>.Build.DenseOfArray(_volumetricsGoRatio_CorrelationStartMatrix),
                };
            // Row 0 is the solution gas GOR and row 1 is the FVF.
            volumetricsGoRatio_Correlation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Yield.OilYield.SolutionGasGORSample", "Volumetrics.SolutionGasGOR");
            volumetricsGoRatio_Correlation.Parameters.Add($"x.Data.Zones[{{{tmpZone.Uid}}}].Yield.OilYield.FormationVolumeFactorSample", "Volumetrics.FormationVolumeFactor");

            // When the PVT cell could not be read, this still fires with the 90.0 default and
            // writes 0.9.
            if (PVT_fvf_corr != 0)
            {
                PVT_fvf_corr = PVT_fvf_corr / 100;
                volumetricsGoRatio_Correlation.CorrelationMatrix[0, 1] = PVT_fvf_corr;
                volumetricsGoRatio_Correlation.CorrelationMatrix[1, 0] = PVT_fvf_corr;
                Logger.Write("SET: FVF vs Solution Gas GOR");
            }
            
            if (!volumetricsGoRatio_Correlation.IsInternallyConsistent)
            {
                volumetricsGoRatio_Correlation.ForceConsistency();
            }
            // This is the last group added for the zone.
            Prospect.Correlations.Add(volumetricsGoRatio_Correlation);
        }
        #endregion

        #region Distribution Mapping Related methods

        /// <summary>
        /// Builds an enabled, active mapping for property from a uniform distribution. The
        /// distribution is fixed by two percentile points: (0.9, dist.LClip) and (0.1, dist.HClip).
        /// The same LClip and HClip are also passed as the lower and upper bounds to
        /// SpikingDistributionParameters.CreateNew. No other field of dist is read.
        /// </summary>
        public static DistributionMapping BuildLegacyGcfDistributionMapping(MMRA_Distribution dist, string property)
        {
            // Example: LClip 0.5 and HClip 1.5 give the percentile pairs (0.9, 0.5) and (0.1,
            // 1.5), with bounds 0.5 to 1.5.
            var mapping = new DistributionMapping
            {
                Parameters = SpikingDistributionParameters
                    .CreateNew<UniformParameters.WithPercentiles.P90P10>(
                        new UniformParameters.WithPercentiles.P90P10(.9, dist.LClip, .1, dist.HClip),
                        dist.LClip, dist.HClip),
                Property = property,
                IsEnabled = true,
                IsActive = true
            };
            
            // The mapping is not stored anywhere here; the caller receives it.
            return mapping;
        }
        #endregion
    }
}
