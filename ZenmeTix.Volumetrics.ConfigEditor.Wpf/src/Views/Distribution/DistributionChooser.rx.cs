/*
 * Builds, for a chosen region name, the groups of distribution parameters a user can pick from.
 * Setting SelectedRegion triggers a subscription that clears SubRegions and refills it with fixed
 * groups, whose entries are looked up by key in the application's AllowedDistributions dictionary.
 * It then selects the first group. SelectedSubRegion and SelectedParameter hold the remaining
 * levels of the choice, and AppDistributions supplies a fixed list of distribution type labels.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ReactiveUI;
using ReactiveUI.Events;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution
{
    /// <summary>
    /// Three-level selection state: a region name, then a sub-region group, then a single
    /// parameter. Each setter raises change notifications, so bound views and the constructor's
    /// subscription react.
    /// </summary>
    public class DistributionChooserViewModel : ReactiveObject
    {
        private string _SelectedRegion;
        private SubRegionDistributions _SelectedSubRegion;
        private DistributionInfo _SelectedParameter;

        /// <summary>
        /// A public field rather than a property; it is cleared and refilled in place, so views
        /// bound to it see collection-change notifications instead of receiving a new list.
        /// </summary>
        public ReactiveUI.Legacy.ReactiveList<SubRegionDistributions> SubRegions = new ReactiveUI.Legacy.ReactiveList<SubRegionDistributions> { ChangeTrackingEnabled = true };

        public DistributionChooserViewModel()
        {
            // The subscription below reads this property each time it runs, so replacing it later
            // changes which dictionary the next region change looks keys up in.
            AllowedDistributions = UIHelpers.CurrentApp().CustomConfig.AllowedDistributions;
            // WhenAnyValue emits the current value on subscription, so WhereNotNull skips the
            // initial null and the list is first built only when a region is set; each later
            // change rebuilds it.
            this.WhenAnyValue(x => x.SelectedRegion).WhereNotNull().Subscribe(_ =>
            {
                // Clearing first keeps groups from piling up across region changes; switching from
                // "Yield" to "CO₂" leaves exactly one group.
                SubRegions.Clear();
                // The comparison is ordinal and case-sensitive, so names must match exactly,
                // including the subscript character in "CO₂"; "co₂" or "CO2" matches none of the
                // branches.
                if (SelectedRegion.Equals("Rock Volume"))
                {
                    // Every key must exist in AllowedDistributions, because the dictionary indexer
                    // throws KeyNotFoundException for a missing key; entries are stored in the
                    // order written here.
                    SubRegions.Add(new SubRegionDistributions
                    {
                        Name = "Area/GRV vs Depth",
                        Distributions = new List<DistributionInfo> {
                            AllowedDistributions["RockVolume.AvD.ProductiveArea"],
                            AllowedDistributions["RockVolume.AvD.GrossInterval"],
                            AllowedDistributions["RockVolume.AvD.NetToGross"],
                            AllowedDistributions["RockVolume.AvD.ColumnHeight"],
                            AllowedDistributions["RockVolume.AvD.PercentFill"],
                            AllowedDistributions["RockVolume.AvD.GrossRockVolume"],
                            AllowedDistributions["RockVolume.AvD.OilWaterContact"],
                            AllowedDistributions["RockVolume.AvD.GasWaterContact"],
                            AllowedDistributions["RockVolume.AvD.GasOilContact"],
                            AllowedDistributions["RockVolume.AvD.OilProportionPercent"]
                        }
                    });
                    SubRegions.Add(new SubRegionDistributions
                    {
                        Name = "Area x Net Pay",
                        Distributions = new List<DistributionInfo> {
                            AllowedDistributions["RockVolume.AxNP.ProductiveArea"],
                            AllowedDistributions["RockVolume.AxNP.ClosedArea"],
                            AllowedDistributions["RockVolume.AxNP.PercentFill"],
                            AllowedDistributions["RockVolume.AxNP.GrossInterval"],
                            AllowedDistributions["RockVolume.AxNP.NetToGross"],
                            AllowedDistributions["RockVolume.AxNP.NetPay"],
                            AllowedDistributions["RockVolume.AxNP.AvgNetThickness"],
                            AllowedDistributions["RockVolume.AxNP.GeometricCorrection_Legacy"],
                            AllowedDistributions["RockVolume.AxNP.CrestalDepth"],
                            AllowedDistributions["RockVolume.AxNP.MaxSpillPoint"],
                            AllowedDistributions["RockVolume.AxNP.OilProportionPercent"],
                            AllowedDistributions["RockVolume.AxNP.NumberOfPayZones"]
                        }
                    });
                    // "Rock Volume" therefore yields three groups, holding 10, 12 and 5 parameters
                    // in this order.
                    SubRegions.Add(new SubRegionDistributions
                    {
                        Name = "NRV",
                        Distributions = new List<DistributionInfo> {
                            AllowedDistributions["RockVolume.NRV.NetRockVolume"],
                            AllowedDistributions["RockVolume.NRV.GrossRockVolume"],
                            AllowedDistributions["RockVolume.NRV.NetToGross"],
                            AllowedDistributions["RockVolume.NRV.PercentFill"],
                            AllowedDistributions["RockVolume.NRV.OilProportionPercent"]
                        }
                    });
                }
                else if (SelectedRegion.Equals("Yield"))
                {
                    // "Yield" also yields three groups; this first one uses keys outside the Yield
                    // prefix, so one dictionary serves several regions.
                    SubRegions.Add(new SubRegionDistributions
                    {
                        Name = "Reservoir Parameters",
                        Distributions = new List<DistributionInfo> {
                            AllowedDistributions["ReservoirProperties.Porosity"],
                            AllowedDistributions["ReservoirProperties.HydrocarbonSaturation"]
                        }
                    });
                    SubRegions.Add(new SubRegionDistributions
                    {
                        Name = "Oil Yield",
                        Distributions = new List<DistributionInfo> {
                            AllowedDistributions["Yield.FormationVolumeFactor"],
                            AllowedDistributions["Yield.OilRecoveryEfficiency"],
                            AllowedDistributions["Yield.SolutionGasGOR"],
                            AllowedDistributions["Yield.SolutionGasRecoveryEfficiency"],
                            AllowedDistributions["Yield.CondensateFromSolutionGas"],
                            AllowedDistributions["Yield.SGCondensateRecoveryEfficiency"],
                            AllowedDistributions["Yield.CondensateSolutionGasShrinkage"]
                        }
                    });
                    SubRegions.Add(new SubRegionDistributions
                    {
                        Name = "Gas Yield",
                        Distributions = new List<DistributionInfo> {
                            AllowedDistributions["Yield.GasExpansionFactor"],
                            AllowedDistributions["Yield.GasRecoveryEfficiency"],
                            AllowedDistributions["Yield.CondensateYield"],
                            AllowedDistributions["Yield.CondensateRecoveryEfficiency"],
                            AllowedDistributions["Yield.CondensateFreeGasShrinkage"],
                            AllowedDistributions["Yield.SurfaceLossFuelFlared"],
                            AllowedDistributions["Yield.SurfaceLossInerts"]
                        }
                    });
                }
                else if (SelectedRegion.Equals("CO₂"))
                {
                    // "CO₂" yields a single group holding all 21 CO2-prefixed keys.
                    SubRegions.Add(new SubRegionDistributions
                    {
                        Name = "CO₂ Parameters",
                        Distributions = new List<DistributionInfo> {
                            AllowedDistributions["CO2.Porosity"],
                            AllowedDistributions["CO2.CO2Density"],
                            AllowedDistributions["CO2.StorageEfficiency"],
                            AllowedDistributions["CO2.VolumetricAndDisplacementEfficiency"],
                            AllowedDistributions["CO2.HorizontalDisplacementEfficiency"],
                            AllowedDistributions["CO2.VerticalDisplacementEfficiency"],
                            AllowedDistributions["CO2.Accessibility"],
                            AllowedDistributions["CO2.MicroscopicDisplacementEfficiency"],
                            AllowedDistributions["CO2.FinalCO2Saturation"],
                            AllowedDistributions["CO2.InitialOilSaturation"],
                            AllowedDistributions["CO2.SwellingFactor"],
                            AllowedDistributions["CO2.IncrementalOilRecoveryEfficiency"],
                            AllowedDistributions["CO2.FinalBrineCO2Concentration"],
                            AllowedDistributions["CO2.FinalOilCO2Concentration"],
                            AllowedDistributions["CO2.WaterCompressibility"],
                            AllowedDistributions["CO2.BulkRockCompressibility"],
                            AllowedDistributions["CO2.InitialReservoirPressure"],
                            AllowedDistributions["CO2.FinalReservoirPressure"],
                            AllowedDistributions["CO2.FinalGasSaturation"],
                            AllowedDistributions["CO2.CO2CompressibilityFactor"],
                            AllowedDistributions["CO2.OriginalGasCompressibilityFactor"]
                        }
                    });
                }
                // Resets the sub-region choice to the first group of the rebuilt list whenever the
                // region changes, e.g. "Area/GRV vs Depth" for "Rock Volume" and "CO₂ Parameters"
                // for "CO₂", so a group object from the previous region is never kept.
                SelectedSubRegion = SubRegions[0];
            });
        }

        /// <summary>
        /// RaiseAndSetIfChanged only notifies when the value differs, so assigning the same region
        /// string again does not rebuild SubRegions.
        /// </summary>
        public string SelectedRegion
        {
            get => _SelectedRegion;
            set => this.RaiseAndSetIfChanged(ref _SelectedRegion, value);
        }

        public SubRegionDistributions SelectedSubRegion
        {
            get => _SelectedSubRegion;
            set => this.RaiseAndSetIfChanged(ref _SelectedSubRegion, value);
        }

        /// <summary>
        /// Not touched by the rebuild logic, so it keeps its value after a region change until
        /// something else sets it.
        /// </summary>
        public DistributionInfo SelectedParameter
        {
            get => _SelectedParameter;
            set => this.RaiseAndSetIfChanged(ref _SelectedParameter, value);
        }

        public IDictionary<string, DistributionInfo> AllowedDistributions { get; set; }

        /// <summary>
        /// Fixed list of ten distribution labels, created once per view model and exposed through a
        /// getter-only property; the list object itself is still mutable.
        /// </summary>
        public List<string> AppDistributions { get; } =
            new List<string>
            {
                "lognormal (P90 & P10)",
                "lognormal (Mean & P10/P90 Ratio)",
                "lognormal with p01, p10:p90",
                "normal (P90 & P10)",
                "beta (P90 & P10)",
                "beta-pert (min, mode, max)",
                "beta-pert (percentiles)",
                "uniform",
                "uniform (P90 & P10)",
                "empirical"
            };
    }

    /// <summary>
    /// Plain data holder without change notification: a group's display name and its parameter
    /// list.
    /// </summary>
    public class SubRegionDistributions
    {
        public string Name { get; set; }
        public List<DistributionInfo> Distributions { get; set; }
    }

    public class DistributionInfoList : List<DistributionInfo>
    {
        /// <summary>
        /// Hides List's indexer: an index at or beyond Count returns null instead of throwing, e.g.
        /// with three items [3] gives null and [1] the second item. Negative indexes still reach
        /// base and throw. The hiding only applies when the object is accessed as
        /// DistributionInfoList, not through a List&lt;DistributionInfo&gt; reference.
        /// </summary>
        public new DistributionInfo this[int index] => index >= Count ? null : base[index];
    }
}
