/*
 * Supplies the distribution chooser with the app's custom config, a fixed list of distribution
 * names and a chain of selections. Setting SelectedRegion swaps SubRegions for the matching
 * region's collection in the config and resets SelectedSubRegion to its first entry. The view
 * reads the parameters from that sub-region and binds SelectedParameter on top of it. Config is
 * read once in the constructor, and the SelectedRegion setter reads it.
 */
using ReactiveUI;

using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;


using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ReactiveUI.Legacy;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution
{
    public class DistributionChooserViewModel : ReactiveObject
    {
        public AppConfig Config { get; set; }
        public List<DistributionInfo> Distributions { get; set; }

        /// <summary>
        /// Splitting on single spaces gives twelve names, which fill the list of distributions the
        /// user can add.
        /// </summary>
        public List<string> AppDistributions = "beta-pert lognormal lognormal-p10-p90 lognormal-p01-p10-p90 shifted-lognormal truncated-lognormal truncated-beta constant empirical normal uniform-p10-p90 triangular".Split(' ').ToList();

        /// <summary>
        /// Starts empty with change tracking on. The SelectedRegion setter replaces the whole
        /// collection instead of editing this one.
        /// </summary>
        ReactiveList<SubRegionDistributions> _SubRegions = new ReactiveList<SubRegionDistributions>() { ChangeTrackingEnabled = true };
        public ReactiveList<SubRegionDistributions> SubRegions
        {
            get { return _SubRegions; }
            set { this.RaiseAndSetIfChanged(ref _SubRegions, value); }
        }
        public List<DistributionInfo> DistributionInfos { get; set; } = new List<DistributionInfo>();


        string _SelectedRegion;
        public string SelectedRegion
        {
            get { return _SelectedRegion; }
            set
            {
                // The region change is raised before SubRegions is swapped, so observers of
                // SelectedRegion run while the previous region's sub-regions are still in place.
                this.RaiseAndSetIfChanged(ref _SelectedRegion, value);

                // A region string that matches no case leaves SubRegions as it was, and the reset
                // below then picks that list's first entry again.
                switch (value)
                {
                    case "(Default)":
                        SubRegions = Config.Defaults.SubRegionDistributions;
                        break;
                    case "Global":
                        SubRegions = Config.Global.SubRegionDistributions;
                        break;
                    case "Africa":
                        SubRegions = Config.Africa.SubRegionDistributions;
                        break;
                    case "Europe(except North Sea)":
                        SubRegions = Config.EuropeExceptNorthSea.SubRegionDistributions;
                        break;
                    case "North Sea":
                        SubRegions = Config.NorthSea.SubRegionDistributions;
                        break;
                    case "China":
                        SubRegions = Config.China.SubRegionDistributions;
                        break;
                    case "Former Soviet Union":
                        SubRegions = Config.FormerSovietUnion.SubRegionDistributions;
                        break;
                    case "Middle East":
                        SubRegions = Config.MiddleEast.SubRegionDistributions;
                        break;
                    case "North America":
                        SubRegions = Config.NorthAmerica.SubRegionDistributions;
                        break;
                    case "Large North American Oil Accumulations":
                        SubRegions = Config.LargeNorthAmericanOilAccumulations.SubRegionDistributions;
                        break;
                    case "Oceania and Bulge of Africa":
                        SubRegions = Config.OceaniaAndBulgeOfAfrica.SubRegionDistributions;
                        break;
                }

                // FirstOrDefault gives null for an empty region, which leaves the bound parameter
                // list without a source.
                this.SelectedSubRegion = SubRegions.FirstOrDefault();
            }
        }

        SubRegionDistributions _SelectedSubRegion;
        public SubRegionDistributions SelectedSubRegion
        {
            get { return _SelectedSubRegion; }
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedSubRegion, value);
            }
        }

        DistributionInfo _SelectedParameter;
        public DistributionInfo SelectedParameter
        {
            get { return _SelectedParameter; }
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedParameter, value);
            }
        }

        public DistributionChooserViewModel()
        {
            // The config is taken from the current application at construction, before any region
            // is set, because the SelectedRegion setter reads the region collections from it.
            this.Config = UIHelpers.CurrentApp().CustomConfig;
        }
    }
}
