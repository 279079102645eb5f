/*
 * Builds the bar-chart series for the discrete probability of how many zones succeed across a set
 * of zone combinations. Assigning ZoneCombinations, normally through Reset, triggers
 * BuildChartSeries. That method sums each combination's probability by its success count and
 * publishes a new DataSeries list for the view. Under chance weighting it sums
 * ZoneCombinationProbability, and a separate Failure point at x = 0 carries the remaining
 * probability. Otherwise it sums normalized probabilities and produces no Failure series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.Volumetrics.Models.Results;
using ReactiveUI;
using SciChart.Charting.Model.DataSeries;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    public class ZC_DiscreteProbabilityChartViewModel : ReactiveObject
    {
        private ResultsViewModel _ResultsViewModel;
        private ChanceWeightedOrSuccessOnly _selectedWeighting;
        private List<ZoneCombinationResult> _ZoneCombinations;
        private List<XyDataSeries<double, double>> _DataSeries =
            new List<XyDataSeries<double, double>>();

        public ResultsViewModel ResultsViewModel
        {
            get => _ResultsViewModel;
            set => this.RaiseAndSetIfChanged(ref _ResultsViewModel, value);
        }

        public ChanceWeightedOrSuccessOnly SelectedWeighting
        {
            get => _selectedWeighting;
            set => this.RaiseAndSetIfChanged(ref _selectedWeighting, value);
        }

        public List<ZoneCombinationResult> ZoneCombinations
        {
            get => _ZoneCombinations;
            set => this.RaiseAndSetIfChanged(ref _ZoneCombinations, value);
        }

        public List<XyDataSeries<double, double>> DataSeries
        {
            get => _DataSeries;
            set => this.RaiseAndSetIfChanged(ref _DataSeries, value);
        }

        public ZC_DiscreteProbabilityChartViewModel(ResultsViewModel rvm)
        {
            this.ResultsViewModel = rvm;
            // WhenAnyValue also emits the current value when subscribed, which is null here. The
            // guards below make that first emission and any empty list do nothing, so the previous
            // series stays as it was.
            this.WhenAnyValue(x => x.ZoneCombinations)
                .Subscribe(_ =>
                {
                    if (this.ZoneCombinations == null)
                        return;
                    if (this.ZoneCombinations.Count == 0)
                        return;

                    this.BuildChartSeries();
                });
        }

        private void BuildChartSeries()
        {
            // Setting the property to null first raises a change, so a bound chart drops the old
            // series before the rebuilt list is assigned at the end.
            this.DataSeries = null;
            List<XyDataSeries<double, double>> dataSeries = new List<XyDataSeries<double, double>>();

            List<(int No, double Probability)> values = new List<(int No,double Probability)>();
            // The first combination's ZoneData count fixes the x range. With 3 zones the loop
            // produces points for 1, 2 and 3 successful zones, and a count that no combination has
            // sums to 0.
            var zoneCount = this.ZoneCombinations.First().ZoneData.Count();
            for (int i = 1; i <= zoneCount; i++)
            {
                double value = 0.0;
                if (SelectedWeighting == ChanceWeightedOrSuccessOnly.ChanceWeighted)
                {
                    // Example: combinations with SuccessZonesCount 1 and probabilities 0.12 and
                    // 0.08 give the point (1, 0.20).
                    value = ZoneCombinations
                        .Where(x => x.SuccessZonesCount == i)
                        .Sum(y => y.ZoneCombinationProbability);
                }
                else
                {
                    value = ZoneCombinations
                        .Where(x => x.SuccessZonesCount == i)
                        .Sum(y => y.NormalizedZoneCombinationProbability);
                }

                values.Add((i, value)); 
            }

            int successCountStart = 1;
            if (SelectedWeighting == ChanceWeightedOrSuccessOnly.ChanceWeighted)
            {
                var zoneGuids = this.ZoneCombinations.First().ZoneData.Select(x => x.Guid);
                List<ZenmeTix.Volumetrics.Models.IZone> zones = new List<Models.IZone>();
                foreach (var guid in zoneGuids)
                {
                    zones.Add(this.ResultsViewModel.Prospect.Data.Zones[guid]);
                }

                var charg_dependency =
                    this.ResultsViewModel.Prospect.Data.ProspectChanceDependence !=
                    Models.Options.ProductTypes.ChanceDependence.FullyIndependent
                        ? this.ResultsViewModel.Prospect.Data.ComponentImpliedSharedChance
                        : 1.0;

                var gcgilc_product = 1.0;
                foreach (var item in zones)
                {
                    double itemGc = 0.0;
                    itemGc = item.Chances.GeologicChance?.Chance ?? 1.0;

                    gcgilc_product *= (1.0 - itemGc);
                }

                var scs_gcgilc_product = 1 - charg_dependency * (1 - gcgilc_product);
                double scs_pIndependent = 0.0;
                double scs_pShFailIndependent = 0.0;

                if (scs_gcgilc_product == 0)
                {
                    scs_pIndependent = 0.0;
                }
                else
                {
                    scs_pIndependent = charg_dependency * scs_gcgilc_product;
                }

                scs_pShFailIndependent = 1.0 - charg_dependency;

                XyDataSeries<double, double> s = new XyDataSeries<double, double>
                {
                    SeriesName = "Failure"
                };

                // Failure is the probability that no combination covers. If the weighted
                // probabilities sum to 0.35, the bar at x = 0 is 0.65.
                var f = 1.0 - ZoneCombinations.Sum(x => x.ZoneCombinationProbability);

                s.Append(0.0, f);
                dataSeries.Add(s);
            }

            XyDataSeries<double, double> success = new XyDataSeries<double, double>
            {
                SeriesName = "Successes"
            };
            // X values come from the running counter starting at 1, in the order the values were
            // added. The Successes bars therefore sit at 1..zoneCount, next to the Failure bar at
            // 0.
            foreach ((int No, double Probability) tuple in values)
            {
                success.Append(successCountStart, tuple.Probability);
                successCountStart++;
            }

            dataSeries.Add(success);
            this.DataSeries = dataSeries;
        }

        internal void Reset(
            List<ZoneCombinationResult> zoneCombinations,
            ChanceWeightedOrSuccessOnly selectedWeighting)
        {
            // Clearing ZoneCombinations first makes the next assignment raise a change even when
            // the same list instance is passed. The weighting is set in between so the rebuild
            // reads the new value.
            this.ZoneCombinations = null;
            this.SelectedWeighting = selectedWeighting;
            this.ZoneCombinations = zoneCombinations;
        } 
    }
}
