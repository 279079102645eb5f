/*
 * Reads uncertain input parameters from named cells of the MMRA workbook and turns them into
 * MMRA_Distribution objects for the prospect. LoadAreaCrossCheck reads the cross-check option,
 * flags the zone and builds a lognormal productive-area distribution. A stochastic distribution is
 * registered in Prospect.Distributions and sampled for a mean; a deterministic one is stored as a
 * fixed value. GetMMRADistribution builds a cell name from a base name and an optional fluid
 * suffix, fills defaults for missing clips and can switch on prospect-wide clipping. Two helpers
 * derive distributions from a maximum and minimum.
 */
using System.Linq;
using System;
using ClosedXML.Excel;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.MonteCarlo;
using MathNet.Numerics.Distributions;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public partial class MMRAImporter : INotifyPropertyChanged
    {
        public void LoadAreaCrossCheck(Zone tmpZone)
        {
            // IF Area Cross-Check
            var nrvOption = MMRAWorkbook.Cell("LWizard_NRV_Option").Value.ToString();
            // The comparison is exact and case-sensitive, so any other text, including different
            // casing, leaves the zone untouched.
            if (nrvOption != "Cross Check")
            {
                return;
            }

            tmpZone.Volume.NetRockVolume.UseAreaCrossCheck = true;

            // The cell holds a percentage, so 80 becomes 0.8; an unreadable cell gives NaN, which
            // stays NaN after the division.
            tmpZone.Volume.NetRockVolume.ProductiveAreaNetPayCorrelation =
                ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("Lsim_Crosscheck_Correl").Value, double.NaN)
                /
                100d;


            var p90 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_NRV_Area_Crosscheck_P90").Value, double.NaN);
            var p10 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell("LWizard_NRV_Area_Crosscheck_P10").Value, double.NaN);

            // This is bounded below at 0 with no upper clip, while GetMMRADistribution uses 0.0001
            // as its default lower clip.
            MMRA_Distribution nrvAreaCrossCheckDistribution = new MMRA_Distribution
            {
                P90 = p90, 
                P10 = p10,
                HClip = double.PositiveInfinity,
                LClip = 0,
                Shape = "LOGNORMAL" 
            };

            // Equal P90 and P10 mean a single fixed value. NaN never equals NaN, so two unreadable
            // cells count as non-deterministic.
            if (nrvAreaCrossCheckDistribution.P90 == nrvAreaCrossCheckDistribution.P10)
            {
                nrvAreaCrossCheckDistribution.IsDeterministic = true;
            }
            else
            {
                nrvAreaCrossCheckDistribution.IsDeterministic = false;
            }

            var nrvAreaCrossCheckMapping = new DistributionMapping();
            // The "B" format wraps the Guid in braces, so the member path names this zone
            // uniquely.
            var nrvAreaCrossCheckMember = string.Format("x.Data.Zones[{0}].Volume.NetRockVolume.ProductiveAreaSample",
                tmpZone.Guid.ToString("B"));

            // Only stochastic distributions are registered with the prospect; a deterministic area
            // needs no mapping.
            if (!nrvAreaCrossCheckDistribution.IsDeterministic)
            {
                nrvAreaCrossCheckMapping = BuildDistribution(
                    nrvAreaCrossCheckDistribution, 
                    nrvAreaCrossCheckMember, 
                    true,
                    false);

                Prospect.Distributions.Add(nrvAreaCrossCheckMapping);

                // The mean is estimated from 10000 draws on the shared RNG, so the stored value
                // depends on that generator's state.
                tmpZone.Volume.NetRockVolume.CrossCheckProductiveAreaSample = nrvAreaCrossCheckMapping.GetMean(
                    meanMethod: DistributionMeanCalculationMethod.Sampled,
                    recipe:     null,
                    rng:        RNG,
                    sampleSize: 10000);
                
            }
            else
            {
                // For a deterministic area P90 equals P10, so either one is the value.
                tmpZone.Volume.NetRockVolume.CrossCheckProductiveAreaSample = nrvAreaCrossCheckDistribution.P90;
            }

            Logger.Write("SET: NRV Productive Area");

            // Units are applied only while the prospect has no zones, so later calls leave
            // existing units unchanged.
            if (Prospect.Data.Zones.Count == 0)
            {
                // Upper-casing lets "Feet" or "feet" match. An unrecognised value leaves the
                // previous units as they were.
                switch (MMRAWorkbook.Cell("Lwizard_NRV_Crosscheck_ThicknessUnits").Value.ToString().ToUpper())
                {
                    case "FEET":
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = ProspectUnitsTypes.DepthAndThicknessUnits.Feet;
                        break;
                    case "METRES":
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = ProspectUnitsTypes.DepthAndThicknessUnits.Metres;
                        break;
                    default:
                        break;
                }
                Logger.Write("SET: Thickness Units: " + Prospect.Config.ProspectUnits.DepthAndThicknessUnits.ToString().ToUpper());

                // Spaces are stripped as well, so "Sq Km" matches SQKM.
                switch (MMRAWorkbook.Cell("Lwizard_NRV_Crosscheck_AreaUnits").Value.ToString().ToUpper().Replace(" ", ""))
                {
                    case "ACRES":
                        Prospect.Config.ProspectUnits.AreaUnits = ProspectUnitsTypes.AreaUnits.Acres;
                        break;
                    case "HECTARES":
                        Prospect.Config.ProspectUnits.AreaUnits = ProspectUnitsTypes.AreaUnits.Hectares;
                        break;
                    case "SQKM":
                        Prospect.Config.ProspectUnits.AreaUnits = ProspectUnitsTypes.AreaUnits.SquareKm;
                        break;
                    default:
                        break;
                }
                Logger.Write("SET: Area Units: " + Prospect.Config.ProspectUnits.AreaUnits.ToString());
            }
        }

        /// <summary>
        /// Reads, parses, and returns a <see cref="MMRA_Distribution"/> object from the MMRA Workbook for a 
        /// given <paramref name="name"/> string.
        /// </summary>
        public MMRA_Distribution GetMMRADistribution(string name, string oilOrGas = "")
        {
            var oilOrGasString = oilOrGas;
            // For example, name "X" with oilOrGas "oil" reads "X_P90_OIL"; an empty oilOrGas reads
            // "X_P90".
            if (oilOrGas != "")
            {
                oilOrGasString = "_" + oilOrGas.ToUpper();
            }
            MMRA_Distribution parsedMMRADistribution = new MMRA_Distribution();

            parsedMMRADistribution.P90 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell(name + "_P90" + oilOrGasString).Value, double.NaN);
            parsedMMRADistribution.P10 = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell(name + "_P10" + oilOrGasString).Value, double.NaN);
            parsedMMRADistribution.Mode = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell(name + "_Mode" + oilOrGasString).Value, double.NaN);
            parsedMMRADistribution.HClip = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell(name + "_HClip" + oilOrGasString).Value, double.NaN);
            parsedMMRADistribution.LClip = ZenmeTixConvert.ToDouble(MMRAWorkbook.Cell(name + "_LClip" + oilOrGasString).Value, double.NaN);
            parsedMMRADistribution.Shape = MMRAWorkbook.Cell(name + "_Dist" + oilOrGasString).Value.ToString();

            // If either clip cell holds a number, clipping is enabled for the whole prospect
            // config. Nothing here turns it back off.
            if (double.IsNaN(parsedMMRADistribution.HClip) == false || double.IsNaN(parsedMMRADistribution.LClip) == false)
            {
               Prospect.Config.ShouldAllowClips = true;
            }

            if (double.IsNaN(parsedMMRADistribution.HClip))
            {
                // A missing high clip means no upper bound.
                parsedMMRADistribution.HClip = double.PositiveInfinity;
            }

            if (double.IsNaN(parsedMMRADistribution.LClip))
            {
                // A missing low clip becomes a small positive floor rather than zero.
                parsedMMRADistribution.LClip = 0.0001;
            }

            if (parsedMMRADistribution.P90 == parsedMMRADistribution.P10)
            {
                parsedMMRADistribution.IsDeterministic = true;
            }
            else
            {
                parsedMMRADistribution.IsDeterministic = false;
            }

            return parsedMMRADistribution;
        }

        /// <summary>
        /// Treats max and min as symmetric quantiles in log space. mu is the log of their geometric
        /// mean, so max 100 and min 1 give a median of 10.
        /// </summary>
        public MMRA_Distribution GetMMRADistributionFromMaxAndMin(double max, double min)
        {
            double mu = (Math.Log(max) + Math.Log(min)) / 2;
            double sigma = (Math.Log(max) - Math.Log(min)) / 4.6526957480816815; // Distance between P99 and P01 in standard deviations
            // P10 and P90 follow the exceedance convention: the 90th percentile is the value
            // exceeded only 10% of the time.
            double high = LogNormal.InvCDF(mu, sigma, 0.9); // our 'P10'
            double low = LogNormal.InvCDF(mu, sigma, 0.1); // our 'P90'

            // Shape is not set, and the clips are the raw max and min.
            return new MMRA_Distribution
            {
                P90 = low,
                P10 = high,
                HClip = max,
                LClip = min
            };
        }

        /// <summary>
        /// Only clips and mode are set, so P90 and P10 keep their defaults. The mode is the
        /// arithmetic midpoint: min 2 and max 10 give 6.
        /// </summary>
        public MMRA_Distribution GetMMRADistributionFromMaxAndMinThatIsAlsoTriangularButWeReallyMeanP01AndP99(double max, double min)
        {
            double mode = (min + max) / 2;
            return new MMRA_Distribution
            {
                HClip = max,
                LClip = min,
                Mode = mode
            };
        }
    }
}
