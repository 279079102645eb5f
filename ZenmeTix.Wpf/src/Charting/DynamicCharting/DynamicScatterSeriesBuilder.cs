/*
 * Builds scatter series by pairing the items an x fetcher and a y fetcher return for the same base
 * object and trial store. Each x item is paired with every y item whose book equals its own, or
 * with every y item when both books are null. Each pair becomes one series. Long inputs are
 * thinned by taking every nth point on both axes with one shared stride, so x and y values stay
 * aligned by index. Pairs whose x or y data is empty produce no series.
 */
using ZenmeTix.Wpf.Controls;
using ZenmeTix.MonteCarlo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Media;
using static MoreLinq.Extensions.TakeEveryExtension;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    /// <summary>
    /// Encapsulates the process that derives a set of <c>ScatterSeries</c> objects from the data of an x and a y data fetcher.
    /// </summary>
    internal class DynamicScatterSeriesBuilder : IDynamicChartSeriesBuilder<ScatterSeries>
    {
        /// <summary>
        /// Thinning starts only when the x count exceeds twice this value, and it then aims at
        /// roughly this many points.
        /// </summary>
        private const int MAX_POINT_COUNT = 2500;

        private readonly IFetchesDynamicSimulatorData _xDataFetcher;
        private readonly IFetchesDynamicSimulatorData _yDataFetcher;

        public DynamicScatterSeriesBuilder(IFetchesDynamicSimulatorData xDataFetcher, IFetchesDynamicSimulatorData yDataFetcher)
        {
            _xDataFetcher = xDataFetcher;
            _yDataFetcher = yDataFetcher;
        }

        public IEnumerable<ScatterSeries> BuildAllSeries(
            object baseObject,
            IReadOnlyTrialDataStorage trialDataStore,
            Func<double, bool> filterFunc = null)
        {

            var series = new List<ScatterSeries>();
            var xItems = _xDataFetcher.Fetch(baseObject, trialDataStore);
            // yItems is enumerated again for every x item by the Where inside the loop.
            var yItems = _yDataFetcher.Fetch(baseObject, trialDataStore);

            foreach (var xDataItem in xItems)
            {
                var pairedItems = yItems.Where(y => shouldPairUp(xDataItem, y));
                foreach (var yDataItem in pairedItems)
                {
                    var buildOutput = buildChartSeries(xDataItem, yDataItem);
                    if (buildOutput != null)
                    { series.Add(buildOutput); }
                }
            }

            return series;
        }

        private bool shouldPairUp(IFetchedDynamicSimulatorDataItem xItem, IFetchedDynamicSimulatorDataItem yItem)
        {
            bool output = false;
            // Two items without a book count as a pair. PortfolioAndBookSelectorItemVm itself is
            // dereferenced without a check, so each item must carry one.
            if (xItem.PortfolioAndBookSelectorItemVm.Item == null && yItem.PortfolioAndBookSelectorItemVm.Item == null)
            {
                output = true;
            }
            else if (xItem.PortfolioAndBookSelectorItemVm.Item?.Equals(yItem.PortfolioAndBookSelectorItemVm.Item) ?? false)
            {
                output = true;
            }

            return output;
        }


        private ScatterSeries buildChartSeries(IFetchedDynamicSimulatorDataItem xDataItem, IFetchedDynamicSimulatorDataItem yDataItem)
        {
            // An empty x or y sequence produces no series, and BuildAllSeries skips the null.
            if (xDataItem?.Data?.Count() < 1 || yDataItem?.Data?.Count() < 1) { return null; }

            // The stride comes from the x count alone and is applied to y as well. For example,
            // 12,000 points give 12000 / 2500 = 4.8, rounded to 5, which leaves 2,400 points.
            // Exactly 5,000 points is not above the limit, so the stride stays 1. Math.Round uses
            // banker's rounding, so 6,250 points give 2.5, which rounds to 2.
            int takeEveryItemizer = xDataItem.Data.Count() > MAX_POINT_COUNT * 2
                ? Convert.ToInt32(Math.Round(Convert.ToDouble(xDataItem.Data.Count()) / MAX_POINT_COUNT, 0))
                : 1;

            var series = new ScatterSeries(
                                xDataItem.Data.TakeEvery(takeEveryItemizer),
                                yDataItem.Data.TakeEvery(takeEveryItemizer));

            // The key is the pair of property selector items, so the same properties under
            // different books share a key.
            series.Key = (xDataItem.PropertySelectorItemVm, yDataItem.PropertySelectorItemVm);
            // The book is taken from the x item. Its paired y item has an equal book, or both are
            // null.
            var book = xDataItem.PortfolioAndBookSelectorItemVm?.Item;
            series.XTitle = SeriesBuilderHelpers.GetSeriesTitle(book,
                xDataItem.ProductSelectorItemVm,
                xDataItem.PropertySelectorItemVm);
            series.YTitle = SeriesBuilderHelpers.GetSeriesTitle(book,
                yDataItem.ProductSelectorItemVm,
                yDataItem.PropertySelectorItemVm);

            // Placeholder text stands in when no portfolio alias is configured.
            var selectedPortfolioAlias = ZenmeTixApp.UiConfig.Aliases.Portfolio ?? "*** PORTFOLIO ALIAS UNSET ***";
            // The title is the book name, or the portfolio alias when there is no book, followed
            // by the x and y property names joined by " -vs- ".
            series.Title = (book?.Name ?? selectedPortfolioAlias ?? "")
                            + ": " + xDataItem.PropertySelectorItemVm.DisplayString
                            + " -vs- " + yDataItem.PropertySelectorItemVm.DisplayString;
            series.Color = Observable.Return(
                            (Color)ColorConverter.ConvertFromString(book?.ColorHex ?? "#000"));
            series.MarkerStroke = series.Color;
            // Each axis gets its own unit from its own property and product.
            series.XUnitOfMeasurement = SeriesBuilderHelpers.GetUnitOfMeasurement(
                                        xDataItem.PropertySelectorItemVm,
                                        xDataItem.ProductSelectorItemVm);
            series.YUnitOfMeasurement = SeriesBuilderHelpers.GetUnitOfMeasurement(
                                        yDataItem.PropertySelectorItemVm,
                                        yDataItem.ProductSelectorItemVm);

            // Tracker formatting;
            series.TrackerFormatString = (book?.Name ?? selectedPortfolioAlias ?? "") + "\n" + series.TrackerFormatString;

            return series;
        }
    }
}
