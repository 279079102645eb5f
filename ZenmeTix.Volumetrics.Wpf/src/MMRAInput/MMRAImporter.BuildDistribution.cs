/*
 * Turns one exported MMRA distribution record into a DistributionMapping for the named property,
 * dividing every value read from the record by 100 when isPercent is set. The upper-cased Shape
 * decides which parameter set is filled. Lognormal, beta and normal shapes, and any unrecognised
 * shape, are fitted from P90 and P10 and bounded by the record's clips, which can be tightened to
 * the fitted P01 and P99. BETA-PERT and TRIANGULAR both become a beta-PERT fitted at 0.99 and
 * 0.01, UNIFORM takes P90 and P10 as its bounds, and GCFUNIFORM is handed to
 * BuildLegacyGcfDistributionMapping. Each call replaces the class's RNG, reads the prospect's
 * limit option and may set _didConvertTriangular.
 */
using System;
using System.Linq;
using System.ComponentModel;

using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Wpf;
using ZenmeTix.Volumetrics.Models;

using ZenmeTix.Wpf.Controls;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public partial class MMRAImporter : INotifyPropertyChanged
    {
        // This will take any exportable MMRA distribution spec (a flat record with various properties specific
        // to each of five distribution shapes implemented as 'permissible' by MMRA...LogNormal, LogNormalWithP-value definitions
        // Beta, BetaPert, and Uniform at the time of this code.

        public DistributionMapping BuildDistribution(MMRA_Distribution dist,string property, bool isEnabled, bool isPercent = false)
        {
            // Fresh parameter holders are built on every call, so no limits or base distribution
            // carry over from an earlier record; each case fills only the holder it needs.
            SpikingDistributionParameters<LognormalParameters.WithPercentiles> spikeLogNormal =
                new SpikingDistributionParameters<LognormalParameters.WithPercentiles>();
            SpikingDistributionParameters<LognormalParameters.WithPercentiles.P99P01> spikeP99P01Normal =
                new SpikingDistributionParameters<LognormalParameters.WithPercentiles.P99P01>();

            SpikingDistributionParameters<BetaParameters.WithPercentiles> spikeBeta =
                new SpikingDistributionParameters<BetaParameters.WithPercentiles>();

            SpikingDistributionParameters<NormalParameters.WithPercentiles> spikeNormal = new SpikingDistributionParameters<NormalParameters.WithPercentiles>();
            SpikingDistributionParameters<BetaPertParameters.WithPercentiles> spikeBetaPert = new SpikingDistributionParameters<BetaPertParameters.WithPercentiles>();
        
            var uniform = new UniformParameters.WithMinMax();
            var uniformP10P90 = new UniformParameters.WithPercentiles.P90P10();
            
            var trianglular = new TriangularParameters();

            var map = new DistributionMapping();

            var inverted = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Config.P10IsLargerValue;

            // Either P99/P01 limit option triggers the same percentile-based tightening of Minimum
            // and Maximum below; any other option keeps the record's LClip and HClip as they are.
            bool truncateToLimits = (Prospect.Config.DistributionSettings.DistributionLimitOption == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01
                                     ||
                                     Prospect.Config.DistributionSettings.DistributionLimitOption == DistributionLimitOptions
                                         .ReadOnlyMinMaxAndLimitToP99andP01);
            
            // Every value read from the record is divided by denom, so with isPercent a P90 of 25
            // becomes 0.25, while other records pass through unchanged.
            double denom = 1;
            if (isPercent) { denom = 100.0; }

            // The RNG member is replaced on every call by a source built from a fixed seed, and
            // that source is what the truncating cases pass to DistributionFactory, so repeated
            // imports start from the same random sequence.
            RNG = new SystemRandomSource(24601);

            // Shape is upper-cased before matching, so "LogNormal" and "lognormal" reach the same
            // case; a null Shape throws here before any case runs.
            switch (dist.Shape.ToUpper())
            {
                case "LOGNORMAL":
                    SpikingDistributionParameters<LognormalParameters.WithPercentiles> logN = spikeLogNormal;
                    LognormalParameters.WithPercentiles lgdp = new LognormalParameters.WithPercentiles();
                    // The P90 value is paired with percentile 0.9 and the P10 value with 0.1, so
                    // the lognormal is fitted through those two points.
                    lgdp.Percentile1 = (double)0.9;
                    lgdp.Value1 = dist.P90 / denom;
                    lgdp.Percentile2 = 0.1;
                    lgdp.Value2 = dist.P10 / denom;
                    logN.BaseDistribution = lgdp;
                    // HClip and LClip become the spiking limits before any tightening, scaled by
                    // denom like the percentiles.
                    logN.Maximum = dist.HClip / denom;
                    logN.Minimum = dist.LClip / denom;

                    //See if we clip ALL physically impossible values
                    if (truncateToLimits)
                    {
                        //Take the distribution as it stands and see if it hits P01 and P99
                        IDistribution tdist = DistributionFactory.Default.CreateDistribution(logN.BaseDistribution,RNG);

                        //Compute statistics to see where P01 and P99 fall
                        var stat = (tdist as IContinuousDistribution).GetStatistics();

                        //Truncate limits if P01 and P99 fall outside physical limits
                        logN.Maximum = Math.Min(stat.P01, logN.Maximum);
                        // The Minimum is raised to the fitted P99 when that lies above LClip. For
                        // example, LClip 0 with a fitted P99 of 12 gives a Minimum of 12, just as
                        // HClip 500 with a fitted P01 of 420 gives the Maximum of 420 set above; a
                        // clip already inside that span is kept.
                        logN.Minimum = Math.Max(stat.P99, logN.Minimum);
                    }
                    //Assign spiking dist params to our mapping
                    map.Parameters = logN;
                    break;
                // Here the record's clips are themselves the fit points, with LClip paired with
                // percentile 0.99 and HClip with 0.01, and the same clips are set as Minimum and
                // Maximum; this case has no truncation step.
                case "LOGNORMALP99P01":
                    SpikingDistributionParameters<LognormalParameters.WithPercentiles.P99P01> logNp99P01 = spikeP99P01Normal;
                    LognormalParameters.WithPercentiles.P99P01 lgdp99p01 = new LognormalParameters.WithPercentiles.P99P01();
                    lgdp99p01.Percentile1 = 0.99;
                    lgdp99p01.Value1 = dist.LClip / denom;
                    lgdp99p01.Percentile2 = 0.01;
                    lgdp99p01.Value2 = dist.HClip / denom;
                    logNp99P01.BaseDistribution = lgdp99p01;
                    logNp99P01.Maximum = dist.HClip / denom;
                    logNp99P01.Minimum = dist.LClip / denom;

                    map.Parameters = logNp99P01;
                    break;


                // Beta follows the lognormal pattern: P90 and P10 are fitted at 0.9 and 0.1, the
                // clips become the limits, and those limits can be tightened to the fitted P01 and
                // P99.
                case "BETA":
                    SpikingDistributionParameters<BetaParameters.WithPercentiles> beta = spikeBeta;
                    BetaParameters.WithPercentiles bpar = new BetaParameters.WithPercentiles();
                    bpar.Percentile1 = (double)0.9;
                    bpar.Value1 = dist.P90 / denom;
                    bpar.Percentile2 = 0.1;
                    bpar.Value2 = dist.P10 / denom;
                    beta.BaseDistribution = bpar;
                    beta.Maximum = dist.HClip / denom;
                    beta.Minimum = dist.LClip / denom;


                    //See if we clip ALL physically impossible values
                    if (truncateToLimits)
                    {
                        //Take the distribution as it stands and see if it hits P01 and P99
                        IDistribution tdist = DistributionFactory.Default.CreateDistribution(beta.BaseDistribution, RNG);

                        //Compute statistics to see where P01 and P99 fall
                        var stat = (tdist as IContinuousDistribution).GetStatistics();

                        //Truncate limits if P01 and P99 fall outside physical limits
                        beta.Maximum = Math.Min(stat.P01, beta.Maximum);
                        // As in the lognormal case, the larger of the fitted P99 and LClip becomes
                        // the Minimum.
                        beta.Minimum = Math.Max(stat.P99, beta.Minimum);
                    }

                    map.Parameters = beta;
                    break;
                // Normal is fitted the same way, and when truncating, any limit lying beyond the
                // fitted P01 or P99 is pulled in to it.
                case "NORMAL":
                    SpikingDistributionParameters<NormalParameters.WithPercentiles> normal = spikeNormal;
                    NormalParameters.WithPercentiles ndp = new NormalParameters.WithPercentiles();
                    ndp.Percentile1 = 0.9;
                    ndp.Value1 = dist.P90 / denom;
                    ndp.Percentile2 = 0.1;
                    ndp.Value2 = dist.P10 / denom;
                    normal.BaseDistribution = ndp;
                    normal.Maximum = dist.HClip / denom;
                    normal.Minimum = dist.LClip / denom;


                    //See if we clip ALL physically impossible values
                    if (truncateToLimits)
                    {
                        
                        //Take the distribution as it stands and see if it hits P01 and P99
                        IDistribution tdist = DistributionFactory.Default.CreateDistribution(normal.BaseDistribution, RNG);

                        //Compute statistics to see where P01 and P99 fall
                        var stat = (tdist as IContinuousDistribution).GetStatistics();

                        //Truncate limits if P01 and P99 fall outside physical limits
                        normal.Maximum = Math.Min(stat.P01, normal.Maximum);
                        normal.Minimum = Math.Max(stat.P99, normal.Minimum);
                    }

                    map.Parameters = normal;
                    break;
                case "BETA-PERT":
                    // double.IsInfinity is true for either infinity, so an unbounded HClip of
                    // either sign selects the percentile-based fit.
                    if (double.IsInfinity(dist.HClip)) //This is a cost attribute.
                    {
                        SpikingDistributionParameters<BetaPertParameters.WithPercentiles> betaPert = spikeBetaPert;
                        BetaPertParameters.WithPercentiles bpp = new BetaPertParameters.WithPercentiles();
                        // The P90 value is paired with percentile 0.99 and the P10 value with
                        // 0.01, not the 0.9 and 0.1 the other shapes use; the mode becomes the
                        // most likely value.
                        bpp.Value1 = dist.P90 / denom;
                        bpp.Percentile1 = 0.99;
                        bpp.Value2 = dist.P10 / denom;
                        bpp.Percentile2 = 0.01;
                        bpp.Likeliest = dist.Mode / denom;
                        betaPert.BaseDistribution = bpp;
                    }

                    else
                    {
                        // With a finite HClip, LClip is fitted at 0.99 and HClip at 0.01, so the
                        // clips serve as the near-extreme points of the beta-PERT.
                        SpikingDistributionParameters<BetaPertParameters.WithPercentiles> betaPert = spikeBetaPert;
                        BetaPertParameters.WithPercentiles bpp = new BetaPertParameters.WithPercentiles();
                        bpp.Value1 = dist.LClip / denom;
                        bpp.Percentile1 = 0.99;
                        bpp.Value2 = dist.HClip / denom;
                        bpp.Percentile2 = 0.01;
                        bpp.Likeliest = dist.Mode / denom;
                        betaPert.BaseDistribution = bpp;
                    }

                    // Both branches filled the same spikeBetaPert object through the local alias,
                    // so that object is assigned here; no Minimum or Maximum is set for this
                    // shape.
                    map.Parameters = spikeBetaPert;
                    break;

                // Uniform bounds come straight from the percentiles with no clips, P90 as Minimum
                // and P10 as Maximum, so P90 25 and P10 75 give a uniform from 25 to 75.
                case "UNIFORM":
                    uniform = new UniformParameters.WithMinMax();
                    uniform.Maximum = dist.P10 / denom;
                    uniform.Minimum = dist.P90 / denom;

                    map.Parameters = uniform;
                    break;
                // The legacy helper returns a whole new mapping that replaces map, and the
                // property, enabled and active settings after the switch are still stamped onto
                // it.
                case "GCFUNIFORM":
                    map = BuildLegacyGcfDistributionMapping(dist, property);
                    break;
                case "TRIANGULAR":

                    // Only a positive infinite HClip selects the percentile fit here; any other
                    // HClip, negative infinity included, uses the clips, whereas BETA-PERT treats
                    // both infinities alike.
                    if (dist.HClip != double.PositiveInfinity)
                    {
                        // Triangular records are not built as triangles: they become a beta-PERT
                        // filled the same way the BETA-PERT case fills it.
                        SpikingDistributionParameters<BetaPertParameters.WithPercentiles> betaPert = spikeBetaPert;
                        BetaPertParameters.WithPercentiles bpp = new BetaPertParameters.WithPercentiles();
                        bpp.Value1 = dist.LClip / denom;
                        bpp.Percentile1 = 0.99;
                        bpp.Value2 = dist.HClip / denom;
                        bpp.Percentile2 = 0.01;
                        bpp.Likeliest = dist.Mode / denom;
                        betaPert.BaseDistribution = bpp;

                    }
                    else
                    {
                        SpikingDistributionParameters<BetaPertParameters.WithPercentiles> betaPert = spikeBetaPert;
                        BetaPertParameters.WithPercentiles bpp = new BetaPertParameters.WithPercentiles();
                        bpp.Value1 = dist.P90 / denom;
                        bpp.Percentile1 = 0.99;
                        bpp.Value2 = dist.P10 / denom;
                        bpp.Percentile2 = 0.01;
                        bpp.Likeliest = dist.Mode / denom;
                        betaPert.BaseDistribution = bpp;
                    }

                    map.Parameters = spikeBetaPert;
                    // Raises the class's _didConvertTriangular flag; this method only ever sets it
                    // and never clears it.
                    _didConvertTriangular = true;
                    break;

                default:
                    //Unknown shapes fall back to a lognormal defined by P90 and P10
                    SpikingDistributionParameters<LognormalParameters.WithPercentiles> fallbackLogN = spikeLogNormal;
                    // The fallback reuses the lognormal holder and repeats the LOGNORMAL case step
                    // for step, so an unrecognised or misspelled shape still gets lognormal
                    // parameters instead of leaving Parameters unset.
                    LognormalParameters.WithPercentiles fallbackLgdp = new LognormalParameters.WithPercentiles();
                    fallbackLgdp.Percentile1 = 0.9;
                    fallbackLgdp.Value1 = dist.P90 / denom;
                    fallbackLgdp.Percentile2 = 0.1;
                    fallbackLgdp.Value2 = dist.P10 / denom;
                    fallbackLogN.BaseDistribution = fallbackLgdp;
                    fallbackLogN.Maximum = dist.HClip / denom;
                    fallbackLogN.Minimum = dist.LClip / denom;

                    //See if we clip ALL physically impossible values
                    if (truncateToLimits)
                    {
                        IDistribution tdist = DistributionFactory.Default.CreateDistribution(fallbackLogN.BaseDistribution, RNG);

                        var stat = (tdist as IContinuousDistribution).GetStatistics();

                        fallbackLogN.Maximum = Math.Min(stat.P01, fallbackLogN.Maximum);
                        fallbackLogN.Minimum = Math.Max(stat.P99, fallbackLogN.Minimum);
                    }

                    map.Parameters = fallbackLogN;
                    break;
            }

            // These settings run after every case, GCFUNIFORM included, so the caller's property
            // name and isEnabled always win and IsActive always ends up true.
            map.Property = property;
            map.IsEnabled = isEnabled;
            map.IsActive = true;

            return map;

        }

        
    }
}
