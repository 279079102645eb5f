/*
 * Declares a builder that turns a base object and stored trial data into chart series, optionally
 * narrowed by a predicate on double values.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    internal interface IDynamicChartSeriesBuilder<TChartSeries>
    {
        IEnumerable<TChartSeries> BuildAllSeries(object baseObject, IReadOnlyTrialDataStorage trialDataStore, Func<double, bool> filterFunc = null);
    }
}
