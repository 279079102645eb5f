/*
 * Turns fetched simulator data into probability line series, one for each item the fetcher yields
 * for a base object and trial store. Each item's values are filtered and may be remapped by a
 * transform looked up under the item's resolver expression string. Each series also gets a title,
 * a color from its book and a unit. The overload without transforms passes null, so values keep
 * their raw values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    internal class DynamicValueColumnProbabilityLineSeriesBuilder : IDynamicChartSeriesBuilder<ValueColumnProbabilityLineSeries>
    {
        private readonly IFetchesDynamicSimulatorData _fetcher;

        public DynamicValueColumnProbabilityLineSeriesBuilder(IFetchesDynamicSimulatorData fetcher)
        {
            _fetcher = fetcher;
        }

        public IEnumerable<ValueColumnProbabilityLineSeries> BuildAllSeries<TBook>(object baseObject, IReadOnlyTrialDataStorage trialDataStore, IDictionary<string, Func<TBook, double, double>> percentMutators, Func<double, bool> filterFunc = null) where TBook : class, IBook
        {
            var allSeries = new List<ValueColumnProbabilityLineSeries>();

            foreach (var dataItem in _fetcher.Fetch(baseObject, trialDataStore))
            {
                var series = this.buildChartSeries<TBook>(dataItem, percentMutators, filterFunc);

                if (series != null)
                {
                    allSeries.Add(series);
                }
            }

            return allSeries;
        }

        public IEnumerable<ValueColumnProbabilityLineSeries> BuildAllSeries(object baseObject, IReadOnlyTrialDataStorage trialDataStore, Func<double, bool> filterFunc = null) => BuildAllSeries<IBook>(baseObject, trialDataStore, null, filterFunc);

        private ValueColumnProbabilityLineSeries buildChartSeries<TBook>(IFetchedDynamicSimulatorDataItem dataItem, IDictionary<string, Func<TBook, double, double>> percentTransforms, Func<double, bool> filterFunc) where TBook : class, IBook
        {
            // The book is null when there is no selector item or its item is not a TBook; the
            // transform then receives null, and the color falls back to "#000".
            var book = dataItem.PortfolioAndBookSelectorItemVm?.Item as TBook;
            var name = dataItem.PropertyResolver.ResolverExpressionString;
            Func<TBook, double, double> percentTransform = null;
            // A null dictionary or a missing key leaves percentTransform null.
            percentTransforms?.TryGetValue(name, out percentTransform);

            // A null filter is replaced by one that keeps every value.
            filterFunc = filterFunc ?? (_ => true);

            // With no transform, the null-conditional call yields null and ?? returns x, so a
            // value of 0.25 stays 0.25.
            return new ValueColumnProbabilityLineSeries(dataItem.Data.Where(x => filterFunc(x)), null, null, x => percentTransform?.Invoke(book, x) ?? x)
            {
                Title = SeriesBuilderHelpers.GetSeriesTitle(book, dataItem.ProductSelectorItemVm, dataItem.PropertySelectorItemVm),
                ColorHex = book?.ColorHex ?? "#000",
                UnitOfMeasurement = SeriesBuilderHelpers.GetUnitOfMeasurement(dataItem.PropertySelectorItemVm, dataItem.ProductSelectorItemVm)
            };
        }
    }
}
