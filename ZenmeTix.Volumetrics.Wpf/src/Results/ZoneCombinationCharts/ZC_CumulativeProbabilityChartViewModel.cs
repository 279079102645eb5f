/*
 * Builds chart data for the chance of at least N successful zones. Reset sets the weighting and
 * then the combination list; the ZoneCombinations subscription rebuilds the series whenever a
 * non-empty list arrives. BuildChartSeries sums combination probabilities for each N from 1 to the
 * zone count, using raw or normalized probabilities by weighting. With chance weighting it also
 * adds two series at x = 0 splitting total probability into success and failure. DataSeries is set
 * to null before the new list is assigned.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Results;
using ReactiveUI;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    public class ZC_CumulativeProbabilityChartViewModel : ReactiveObject
    {
        private ResultsViewModel _ResultsViewModel;
        public ResultsViewModel ResultsViewModel
        {
            get => _ResultsViewModel;
            set => this.RaiseAndSetIfChanged(ref _ResultsViewModel, value);
        }

        private ChanceWeightedOrSuccessOnly _selectedWeighting ;
        public ChanceWeightedOrSuccessOnly SelectedWeighting
        {
            get => _selectedWeighting;
            set => this.RaiseAndSetIfChanged(ref _selectedWeighting, value);
        }

        private List<ZoneCombinationResult> _ZoneCombinations ;
        public List<ZoneCombinationResult> ZoneCombinations
        {
            get => _ZoneCombinations;
            set => this.RaiseAndSetIfChanged(ref _ZoneCombinations, value);
        }


        /// <summary>
        /// Starts as an empty list; after a rebuild it holds the series in the order they were
        /// added.
        /// </summary>
        private List<XyDataSeries<Double, Double>> _DataSeries = new List<XyDataSeries<double, double>>();
        public List<XyDataSeries<Double, Double>> DataSeries
        {
            get => _DataSeries;
            set => this.RaiseAndSetIfChanged(ref _DataSeries, value);
        }

        public ZC_CumulativeProbabilityChartViewModel()
        {


            // WhenAnyValue also fires at subscription with the current null list, which the guards
            // below ignore.
            this.WhenAnyValue(x => x.ZoneCombinations)
                  .Subscribe(_ =>
                  {
                      if (ZoneCombinations == null) return;
                      if (ZoneCombinations.Count == 0) return;

                      BuildChartSeries();
                  });

        }

        private void BuildChartSeries()
        {


            DataSeries = null;



            List<XyDataSeries<double, double>> series = new List<XyDataSeries<double, double>>();


            List<(int successMinimum, double percentOfCombinationsThatHaveMinimumSuccesses)> successPercentages = new List<(int successMinimum, double percentOfCombinationsThatHaveMinimumSuccesses)>();

            // The zone count comes from the first combination, so every combination is taken to
            // carry the same number of zones.
            int numberOfZones = ZoneCombinations.First().ZoneData.Count();

            // Cumulative sum per threshold. Example with three combinations having 1, 2 and 3
            // successes and probabilities 0.2, 0.1 and 0.05: N = 1 gives 0.35, N = 2 gives 0.15, N
            // = 3 gives 0.05, so values never rise as N grows.
            for (int numberOfSuccessfulZones = 1; numberOfSuccessfulZones <= numberOfZones; numberOfSuccessfulZones++)
            {
                double sumProb = 0;

                // Chance weighted uses each combination's own probability; the other option uses
                // its normalized probability.
                if (SelectedWeighting == ChanceWeightedOrSuccessOnly.ChanceWeighted)
                {
                    sumProb = ZoneCombinations.Where(x => x.SuccessZonesCount >= numberOfSuccessfulZones).Sum(y => y.ZoneCombinationProbability);
                }
                else
                {
                    sumProb = ZoneCombinations.Where(x => x.SuccessZonesCount >= numberOfSuccessfulZones).Sum(y => y.NormalizedZoneCombinationProbability);
                }

                successPercentages.Add((numberOfSuccessfulZones, sumProb));

            }




            if (SelectedWeighting == ChanceWeightedOrSuccessOnly.ChanceWeighted)
            {
                var failureSeries = new XyDataSeries<double, double>() { SeriesName = "Failure" };
                // Whatever probability the combinations do not cover is treated as no zone
                // succeeding; with the example above this is 1 - 0.35 = 0.65.
                var probOfEventsWhereNoZonesAreSuccessful = 1 - ZoneCombinations.Sum(x => x.ZoneCombinationProbability);

                var placeHolder = new XyDataSeries<double, double>() { SeriesName = "bump" };

                // The "bump" value is 1 minus failure, which equals the summed combination
                // probability (0.35 in the example), and it is added before "Failure" in the list.
                placeHolder.Append(0, 1 - probOfEventsWhereNoZonesAreSuccessful);
                series.Add(placeHolder);

                failureSeries.Append(0, probOfEventsWhereNoZonesAreSuccessful);
                series.Add(failureSeries);
            }

            var seriesNames = new XyDataSeries<double, double>() { SeriesName = "Successes" };
            // X starts at 1 and rises by one per entry, matching successMinimum because the list
            // was filled from 1 upward.
            var numberOfEvents = 1;


            foreach (var (successMinimum, percentOfCombinationsThatHaveMinimumSuccesses) in successPercentages)
            {


                seriesNames.Append(numberOfEvents, percentOfCombinationsThatHaveMinimumSuccesses);
                numberOfEvents++;

            }


            series.Add(seriesNames);




            DataSeries = series;

        }




        /// <summary>
        /// Nulling ZoneCombinations first makes the subscription fire even when the same list
        /// instance is passed again, since RaiseAndSetIfChanged ignores an equal value. The
        /// weighting is set before the list so the rebuild sees the new weighting.
        /// </summary>
        internal void Reset(List<ZoneCombinationResult> zoneCombinations, ChanceWeightedOrSuccessOnly selectedWeighting)
        {


            ZoneCombinations = null;
            SelectedWeighting = selectedWeighting;
            ZoneCombinations = zoneCombinations;



        }

    }
}
