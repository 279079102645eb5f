/*
 * Builds chart data for the chance of each exact count of successful zones. Reset sets the
 * weighting and then the combination list, and the ZoneCombinations subscription rebuilds the
 * series for any non-empty list. Per-count probabilities come from SuccessCountBreakdownHelper
 * using the selected weighting. With chance weighting, two series at x = 0 split total probability
 * into success and failure. DataSeries goes to null before the new list is assigned.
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
    public class ZC_DiscreteProbabilityChartViewModel : ReactiveObject
    {
        private ResultsViewModel _ResultsViewModel;
        public ResultsViewModel ResultsViewModel
        {
            get => _ResultsViewModel;
            set => this.RaiseAndSetIfChanged(ref _ResultsViewModel, value);
        }


        private List<ZoneCombinationResult> _ZoneCombinations;
        public List<ZoneCombinationResult> ZoneCombinations
        {
            get => _ZoneCombinations;
            set => this.RaiseAndSetIfChanged(ref _ZoneCombinations, value);
        }

        private List<XyDataSeries<Double, Double>>  _DataSeries = new List<XyDataSeries<double, double>>();
        public List<XyDataSeries<Double, Double>> DataSeries
        {
            get => _DataSeries;
            set => this.RaiseAndSetIfChanged(ref _DataSeries, value);
        }



        private ChanceWeightedOrSuccessOnly _selectedWeighting ;
        public ChanceWeightedOrSuccessOnly SelectedWeighting
        {
            get => _selectedWeighting;
            set => this.RaiseAndSetIfChanged(ref _selectedWeighting, value);
        }

        public ZC_DiscreteProbabilityChartViewModel()
        {


            // Also fires at subscription with the current null list, which the guards below
            // ignore.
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

            var numberOfSuccessfulZones = 1;

            int numberOfZones = ZoneCombinations.First().ZoneData.Count();

            // These x = 0 series are added only for chance weighting.
            if (SelectedWeighting == ChanceWeightedOrSuccessOnly.ChanceWeighted)
            {
                XyDataSeries<double, double> failureSeries = new XyDataSeries<double, double>() { SeriesName = "Failure" };

                // Probability not covered by any combination counts as failure; combinations
                // summing to 0.35 leave 0.65.
                var probOfEventsWhereNoZonesAreSuccessful = 1 - ZoneCombinations.Sum(x => x.ZoneCombinationProbability);

                var placeHolder = new XyDataSeries<double, double>() { SeriesName = "bump" };

                // "bump" holds 1 minus failure, the summed combination probability, and precedes
                // "Failure" in the list.
                placeHolder.Append(0, 1 - probOfEventsWhereNoZonesAreSuccessful);
                series.Add(placeHolder);

                failureSeries.Append(0, probOfEventsWhereNoZonesAreSuccessful);
                series.Add(failureSeries);
            }



            XyDataSeries<double, double> dataSeries = new XyDataSeries<double, double>() { SeriesName = "Successes" };

            // X positions come from the counter starting at 1, not from successCount, so the
            // helper's order decides where each bar sits.
            foreach (var (successCount, probability) in new SuccessCountBreakdownHelper().GetSuccessCountPercentages(ZoneCombinations,SelectedWeighting)   )
            {
                dataSeries.Append(numberOfSuccessfulZones, probability);
                numberOfSuccessfulZones++;


            }

            series.Add(dataSeries);

            DataSeries = series;


        }


        /// <summary>
        /// Nulling first makes the subscription fire even for the same list instance; the weighting
        /// is set before the list so the rebuild uses it.
        /// </summary>
        internal void Reset(List<ZoneCombinationResult> zoneCombinations, ChanceWeightedOrSuccessOnly selectedWeighting)
        {


            ZoneCombinations = null;
            SelectedWeighting = selectedWeighting;
            ZoneCombinations = zoneCombinations;



        }
    }
}
