/*
 * Turns each data item that the fetcher returns for a base object and trial store into a 50-bar
 * histogram series, optionally filtering the sample values first. BuildAllSeries runs the loop and
 * collects the non-null results. buildChartSeries takes the data, name and key from the item's
 * property selector, and gets the title and unit from SeriesBuilderHelpers. It colors the series
 * with the book's hex color, or black when there is no book or color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Media;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    internal class DynamicHistogramSeriesBuilder : IDynamicChartSeriesBuilder<HistogramSeries>
    {
        /// <summary>
        /// Supplies the data items for every build; set once in the constructor.
        /// </summary>
        private readonly IFetchesDynamicSimulatorData _fetcher;

        public DynamicHistogramSeriesBuilder(IFetchesDynamicSimulatorData fetcher)
        {
            _fetcher = fetcher;
        }

        public IEnumerable<HistogramSeries> BuildAllSeries(
            object baseObject,
            IReadOnlyTrialDataStorage trialDataStore,
            Func<double, bool> filterFunc = null)
        {
            var allSeries = new List<HistogramSeries>();
            // Fetch is called once per build, and series keep the order of the fetched items.
            foreach (var dataItem in _fetcher.Fetch(baseObject, trialDataStore))
            {
                var series = buildChartSeries(dataItem, filterFunc);
                if (series != null)
                    allSeries.Add(series);
            }

            return allSeries;
        }

        private HistogramSeries buildChartSeries(IFetchedDynamicSimulatorDataItem dataItem, Func<double, bool> filterFunc)
        {
            // Without a filter every value is kept; otherwise only values where filterFunc returns
            // true, e.g. x => x > 0 on [-1, 2, 3] gives [2, 3].
            var series = new HistogramSeries(
                    data: filterFunc == null ? dataItem.Data.ToList() : dataItem.Data.Where(filterFunc).ToList(),
                    yAxisIsPercent: false,
                    variableChange: null,
                    unitOfMeasurement: null,
                    name: dataItem.PropertySelectorItemVm.DisplayString,
                    numBars: 50)
                {
                    Key = dataItem.PropertySelectorItemVm
                };

            // May be null when no portfolio or book is selected; null then flows into the title
            // helper and the color fallback.
            var book = dataItem.PortfolioAndBookSelectorItemVm?.Item;

            series.Title
                = ZenmeTix.Wpf.Charting.DynamicCharting.SeriesBuilderHelpers.GetSeriesTitle(
                    book,
                    dataItem.ProductSelectorItemVm,
                    dataItem.PropertySelectorItemVm);

            // Wraps the single color in an observable that emits once.
            series.Color
                = Observable.Return(
                              (Color)ColorConverter.ConvertFromString(book?.ColorHex ?? "#000"));

            series.MarkerColor
                = (Color)ColorConverter.ConvertFromString(book?.ColorHex ?? "#000");

            series.UnitOfMeasurement
                = ZenmeTix.Wpf.Charting.DynamicCharting.SeriesBuilderHelpers.GetUnitOfMeasurement(
                     dataItem.PropertySelectorItemVm, dataItem.ProductSelectorItemVm);

            return series;
        }
    }
}
