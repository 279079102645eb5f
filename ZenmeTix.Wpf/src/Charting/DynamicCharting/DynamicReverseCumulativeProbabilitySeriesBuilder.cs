/*
 * Builds reverse-cumulative probability series, one per item a fetcher returns for a base object
 * and trial store, and can reshape each value with a per-property transform. The generic
 * BuildAllSeries takes a dictionary of transforms keyed by property resolver. The non-generic
 * overload passes null, so values reach the series unchanged. For each item, the book is cast to
 * TBook and the transform is looked up by the item's resolver. That transform then receives the
 * book together with each value. Key, title, colour and unit are attached afterwards.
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
    internal class DynamicReverseCumulativeProbabilitySeriesBuilder : IDynamicChartSeriesBuilder<ReverseCumulativeProbabilitySeries>
    {
        private readonly IFetchesDynamicSimulatorData _fetcher;


        public DynamicReverseCumulativeProbabilitySeriesBuilder(IFetchesDynamicSimulatorData fetcher)
        {
            _fetcher = fetcher;
        }


        public IEnumerable<ReverseCumulativeProbabilitySeries> BuildAllSeries<TBook>(
            object baseObject,
            IReadOnlyTrialDataStorage trialDataStore,
            IDictionary<IDynamicPropertyResolver, Func<TBook, double, double>> probabilityTransforms,
            Func<double, bool> filterFunc = null)
            where TBook : class, IBook
        {
            var series = new List<ReverseCumulativeProbabilitySeries>();
            foreach (var dataItem in _fetcher.Fetch(baseObject, trialDataStore))
            {
                var buildOutput = buildChartSeries<TBook>(
                    dataItem,
                    probabilityTransforms,
                    filterFunc);
                if (buildOutput != null)
                { series.Add(buildOutput); }
            }
            return series;
        }


        public IEnumerable<ReverseCumulativeProbabilitySeries> BuildAllSeries(
            object baseObject,
            IReadOnlyTrialDataStorage trialDataStore,
            Func<double, bool> filterFunc = null)
        {
            // IBook satisfies the TBook constraint, and the null dictionary means no transform is
            // ever found.
            return BuildAllSeries<IBook>(
                baseObject,
                trialDataStore,
                null,
                filterFunc);
        }


        private ReverseCumulativeProbabilitySeries buildChartSeries<TBook>(
            IFetchedDynamicSimulatorDataItem dataItem,
            IDictionary<IDynamicPropertyResolver, Func<TBook, double, double>> probabilityTransforms,
            Func<double, bool> filterFunc)
            where TBook : class, IBook
        {
            // `as` gives null both when the item has no book and when the book is not a TBook. In
            // either case a found transform is called with a null book.
            var book = dataItem.PortfolioAndBookSelectorItemVm?.Item as TBook;
            Func<TBook, double, double> probabilityTransform = null;
            // The `?.` skips the lookup when no dictionary is given. TryGetValue leaves the
            // transform null when the resolver has no entry.
            probabilityTransforms?.TryGetValue(dataItem.PropertyResolver,
                out probabilityTransform);
            // The filter is defaulted here and applied to the data.
            filterFunc = filterFunc ?? (x => true);

            var series = new ReverseCumulativeProbabilitySeries
                (
                    dataItem.Data.Where(x => filterFunc(x)),
                    null,
                    CumulativeProbabilityMode.ReverseCumulative,
                    x => probabilityTransform?.Invoke(book, x) ?? x
                );

            series.Key = dataItem.PropertySelectorItemVm;
            series.Title = SeriesBuilderHelpers.GetSeriesTitle(
                            book, dataItem.ProductSelectorItemVm,
                            dataItem.PropertySelectorItemVm);
            // With no book, or a book without ColorHex, the colour falls back to "#000".
            series.Color = Observable.Return(
                            (Color)ColorConverter.ConvertFromString(book?.ColorHex ?? "#000"));
            series.UnitOfMeasurement = SeriesBuilderHelpers.GetUnitOfMeasurement(
                                        dataItem.PropertySelectorItemVm,
                                        dataItem.ProductSelectorItemVm);

            return series;
        }
    }
}
