/*
 * Turns each data item a fetcher returns for a base object and trial store into one probit chart
 * series, with its values filtered and its key, title, colour, marker stroke and unit attached.
 * BuildAllSeries fetches once and builds one series per item. The per-item step always returns a
 * new series, so every fetched item yields one. Units whose abbreviation contains a percent sign
 * get a tracker format that shows values as percentages.
 */
using ZenmeTix.Wpf.Controls;
using ZenmeTix.MonteCarlo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Media;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    internal class DynamicProbitSeriesBuilder : IDynamicChartSeriesBuilder<ProbitSeries>
    {
        private readonly IFetchesDynamicSimulatorData _fetcher;


        public DynamicProbitSeriesBuilder(IFetchesDynamicSimulatorData fetcher)
        {
            _fetcher = fetcher;
        }


        public IEnumerable<ProbitSeries> BuildAllSeries(
            object baseObject,
            IReadOnlyTrialDataStorage trialDataStore,
            Func<double, bool> filterFunc = null)
        {
            var series = new List<ProbitSeries>();
            foreach (var dataItem in _fetcher.Fetch(baseObject, trialDataStore))
            {
                var buildOutput = buildChartSeries(dataItem, filterFunc);
                if (buildOutput != null)
                { series.Add(buildOutput); }
            }
            return series;
        }


        private ProbitSeries buildChartSeries(IFetchedDynamicSimulatorDataItem dataItem, Func<double, bool> filterFunc)
        {
            // A missing filter becomes one that keeps every value, so the Where below never calls
            // a null delegate.
            filterFunc = filterFunc ?? (x => true);
            var series = new ProbitSeries
                (
                    dataItem.Data.Where(x => filterFunc(x)),
                    null
                );

            series.Key = dataItem.PropertySelectorItemVm;
            IBook book = dataItem.PortfolioAndBookSelectorItemVm?.Item;
            series.Title = SeriesBuilderHelpers.GetSeriesTitle(
                            book, dataItem.ProductSelectorItemVm,
                            dataItem.PropertySelectorItemVm);
            // The colour is a single-value observable. Without a book, or without a ColorHex on
            // it, the series falls back to "#000".
            series.Color = Observable.Return(
                            (Color)ColorConverter.ConvertFromString(book?.ColorHex ?? "#000"));
            // The marker stroke reuses the same observable as the series colour.
            series.MarkerStroke = series.Color;
            series.UnitOfMeasurement = SeriesBuilderHelpers.GetUnitOfMeasurement(
                                        dataItem.PropertySelectorItemVm,
                                        dataItem.ProductSelectorItemVm);

            // Any abbreviation containing "%" switches the tracker format; otherwise the series
            // keeps its own default.
            if (series.UnitOfMeasurement.Abbreviation.Contains("%"))
            {
                // P1 formats with one decimal, so a fraction such as 0.253 is shown as roughly
                // 25.3 %.
                series.TrackerFormatString = "{0}\nP{4:P1} = {2:P1}";
            }

            return series;
        }
    }
}
