/*
 * Computes a fixed set of chance and volume statistics for one selected result (the whole
 * prospect, a stratigraphic level, a prospect segment or a well) from the stored Monte Carlo
 * trials. It exposes them as reactive properties and as a DataTable. The constructor stores its
 * inputs and calls SetProperties once, and this class never recomputes the values afterwards.
 * SetProperties reads the trials, calls GetPthreshold and GetOilToGasCorrelation, and derives the
 * commercial chance and the chance-weighted means from their results. GetDataTable only reads the
 * properties already computed, so it relies on SetProperties having run, which the constructor
 * ensures.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using MathNet.Numerics.Statistics;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static ZenmeTix.Volumetrics.Models.Options.ProductTypes;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    /// <summary>
    /// Implements ICanReturnDataTable through GetDataTable. The setters raise change notifications
    /// through ReactiveUI, but nothing in this class reacts to them, so assigning SelectedResult
    /// after construction does not refresh the statistics.
    /// </summary>
    public class ChanceStatistics_AggregateViewModel : ReactiveObject, ICanReturnDataTable
    {
        /// <summary>
        /// SetProperties uses both view model arguments immediately, so they must be non-null and
        /// resultsVM must already hold the trial data. titlePostfix may be null; concatenating a
        /// null string adds no text to Title.
        /// </summary>
        public ChanceStatistics_AggregateViewModel(ResultsViewModel resultsVM, ResultsSelectionItem selectedResult, string titlePostfix = null)
        {
            ResultsViewModel = resultsVM;
            SelectedResult = selectedResult;
            _titlePostfix = titlePostfix;
            SetProperties();
        }

        /// <summary>
        /// Appended verbatim to the end of Title, with no separator added.
        /// </summary>
        private readonly string _titlePostfix;

        private ResultsViewModel _ResultsViewModel;
        public ResultsViewModel ResultsViewModel
        {
            get { return _ResultsViewModel; }
            set { this.RaiseAndSetIfChanged(ref _ResultsViewModel, value); }
        }

        private ResultsSelectionItem _SelectedResult;
        public ResultsSelectionItem SelectedResult
        {
            get { return _SelectedResult; }
            set { this.RaiseAndSetIfChanged(ref _SelectedResult, value); }
        }

        private string _AggregateTypeString;
        public string AggregateTypeString
        {
            get { return _AggregateTypeString; }
            set { this.RaiseAndSetIfChanged(ref _AggregateTypeString, value); }
        }

        /// <summary>
        /// Geologic chance for the selected item, read from the prospect model rather than counted
        /// from trials.
        /// </summary>
        private double _AggregatePg;
        public double AggregatePg
        {
            get { return _AggregatePg; }
            set { this.RaiseAndSetIfChanged(ref _AggregatePg, value); }
        }

        /// <summary>
        /// Commercial chance, derived as AggregatePthreshold times AggregatePg at the end of
        /// SetProperties.
        /// </summary>
        private double _AggregatePc;
        public double AggregatePc
        {
            get { return _AggregatePc; }
            set { this.RaiseAndSetIfChanged(ref _AggregatePc, value); }
        }

        /// <summary>
        /// Fraction of geologically successful trials that are also commercially successful, as
        /// returned by GetPthreshold.
        /// </summary>
        private double _AggregatePthreshold;
        public double AggregatePthreshold
        {
            get { return _AggregatePthreshold; }
            set { this.RaiseAndSetIfChanged(ref _AggregatePthreshold, value); }
        }

        /// <summary>
        /// 1 when the prospect's components are fully independent, otherwise the prospect's
        /// component-implied shared chance.
        /// </summary>
        private double _SharedChance;
        public double SharedChance
        {
            get { return _SharedChance; }
            set { this.RaiseAndSetIfChanged(ref _SharedChance, value); }
        }

        private double _GeologicMean;
        public double GeologicMean
        {
            get { return _GeologicMean; }
            set { this.RaiseAndSetIfChanged(ref _GeologicMean, value); }
        }

        private double _CommercialMean;
        public double CommercialMean
        {
            get { return _CommercialMean; }
            set { this.RaiseAndSetIfChanged(ref _CommercialMean, value); }
        }

        /// <summary>
        /// Geologic mean scaled by AggregatePg.
        /// </summary>
        private double _ChanceWeightedMean;
        public double ChanceWeightedMean
        {
            get { return _ChanceWeightedMean; }
            set { this.RaiseAndSetIfChanged(ref _ChanceWeightedMean, value); }
        }

        /// <summary>
        /// Commercial mean scaled by AggregatePc, not by AggregatePg.
        /// </summary>
        private double _CommercialChanceWeightedMean;
        public double CommercialChanceWeightedMean
        {
            get { return _CommercialChanceWeightedMean; }
            set { this.RaiseAndSetIfChanged(ref _CommercialChanceWeightedMean, value); }
        }

        /// <summary>
        /// Pearson correlation of total liquids and total gas across the filtered successful
        /// trials, or 1 when either series is entirely zero.
        /// </summary>
        private double _OilGasCorrelation;
        public double OilGasCorrelation
        {
            get { return _OilGasCorrelation; }
            set { this.RaiseAndSetIfChanged(ref _OilGasCorrelation, value); }
        }

        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { this.RaiseAndSetIfChanged(ref _Title, value); }
        }

        /// <summary>
        /// Mirrors whether the prospect threshold is active. It chooses the title wording and
        /// whether the commercial rows appear in the table, but the commercial values are computed
        /// either way.
        /// </summary>
        private bool _HasCommercial;
        public bool HasCommercial
        {
            get { return _HasCommercial; }
            set { this.RaiseAndSetIfChanged(ref _HasCommercial, value); }
        }

        /// <summary>
        /// Each selection type has its own block, and the blocks differ only in which part of a
        /// trial result they read: the trial itself for the prospect aggregate, or the entry keyed
        /// by SelectedResult.Guid in the level, segment or well results. The blocks are independent
        /// ifs. For any other type none of them runs, so AggregatePg, AggregatePthreshold and
        /// OilGasCorrelation keep their defaults and both means stay 0.
        /// </summary>
        private void SetProperties()
        {
            // Read once so that every block below uses the same mean type.
            var distributionMeanType = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionMean;
            // Skip(1) drops the first stored trial. GetPthreshold applies the same Skip(1), so its
            // counts start from the same trials.
            var prospcetResultsUnsorted = ResultsViewModel.UnfilteredTrialDataStorage.GetTrialData(ResultsViewModel.Prospect, x => x.Results).Skip(1);
            // Keeps trials that are geologically successful and whose Notes do not contain
            // "LocFail". A trial whose Notes is null is dropped too, because the null-conditional
            // Contains yields null and null == false is false. ToList materialises the list once,
            // since each block enumerates it several times.
            var geoSuccessList = prospcetResultsUnsorted.Where(x => x.GeologicOutcome.IsSuccessful && x.GeologicOutcome.Notes?.Contains("LocFail") == false).ToList();

            // These stay 0 when no block below runs.
            double geologicalMean = 0, commercialMean = 0;

            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                AggregateTypeString = "Prospect";
                AggregatePg = ResultsViewModel.Prospect.Data.ProspectAggregateChance;
                // Must be set before AggregatePc is computed at the end of the method, where it is
                // multiplied by AggregatePg.
                AggregatePthreshold = GetPthreshold();

                // AverageOfAll selects the plain mean, and any other value selects ClippedMean.
                // The same switch is applied to both the geologic and the commercial mean, so the
                // two stay comparable.
                if (distributionMeanType == Models.Options.DistributionMeanType.AverageOfAll)
                {
                    // Only positive EUR values enter the mean, so trials with zero resources do
                    // not pull it down. If none remain, the array is empty and the statistic comes
                    // back as NaN, which is reset to 0 below.
                    geologicalMean = geoSuccessList.Select(x => x.Resources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().Mean;
                    commercialMean = geoSuccessList.Select(x => x.CommercialResources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().Mean;
                }
                else
                {
                    geologicalMean = geoSuccessList.Select(x => x.Resources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().ClippedMean;
                    commercialMean = geoSuccessList.Select(x => x.CommercialResources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().ClippedMean;
                }
                // Unlike the means, the correlation uses every filtered trial, including those
                // with zero liquids or gas.
                OilGasCorrelation = GetOilToGasCorrelation(geoSuccessList.Select(r => r.Resources.TotalLiquids).ToList(), geoSuccessList.Select(r => r.Resources.TotalGas).ToList());
            }
            if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                AggregateTypeString = "Stratigraphic Level";
                // The selected Guid must appear in StratigraphicLevels, and every trial's
                // StratigraphicLevelResults must hold an entry for it, or these lookups fail. The
                // same holds for segments and wells in the blocks below.
                AggregatePg = ResultsViewModel.Prospect.Data.StratigraphicLevels.Where(x => x.Guid == SelectedResult.Guid).FirstOrDefault().AggregateChance;
                AggregatePthreshold = GetPthreshold();

                if (distributionMeanType == Models.Options.DistributionMeanType.AverageOfAll)
                {
                    geologicalMean = geoSuccessList.Select(x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().Mean;
                    commercialMean = geoSuccessList.Select(x => x.StratigraphicLevelResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().Mean;
                }
                else
                {
                    geologicalMean = geoSuccessList.Select(x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().ClippedMean;
                    commercialMean = geoSuccessList.Select(x => x.StratigraphicLevelResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().ClippedMean;
                }
                OilGasCorrelation = GetOilToGasCorrelation(geoSuccessList.Select(r => r.StratigraphicLevelResults[SelectedResult.Guid].Resources.TotalLiquids).ToList(), geoSuccessList.Select(r => r.StratigraphicLevelResults[SelectedResult.Guid].Resources.TotalGas).ToList());
            }
            if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                AggregateTypeString = "Prospect Segment";
                AggregatePg = ResultsViewModel.Prospect.Data.ProspectSegments.Where(x => x.Guid == SelectedResult.Guid).FirstOrDefault().AggregateChance;
                AggregatePthreshold = GetPthreshold();

                if (distributionMeanType == Models.Options.DistributionMeanType.AverageOfAll)
                {
                    geologicalMean = geoSuccessList.Select(x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().Mean;
                    commercialMean = geoSuccessList.Select(x => x.ProspectSegmentResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().Mean;
                }
                else
                {
                    geologicalMean = geoSuccessList.Select(x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().ClippedMean;
                    commercialMean = geoSuccessList.Select(x => x.ProspectSegmentResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().ClippedMean;
                }
                OilGasCorrelation = GetOilToGasCorrelation(geoSuccessList.Select(r => r.ProspectSegmentResults[SelectedResult.Guid].Resources.TotalLiquids).ToList(), geoSuccessList.Select(r => r.ProspectSegmentResults[SelectedResult.Guid].Resources.TotalGas).ToList());
            }
            if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                AggregateTypeString = "Well";
                AggregatePg = ResultsViewModel.Prospect.Data.Wells.Where(x => x.Guid == SelectedResult.Guid).FirstOrDefault().AggregateChance;
                AggregatePthreshold = GetPthreshold();

                if (distributionMeanType == Models.Options.DistributionMeanType.AverageOfAll)
                {
                    geologicalMean = geoSuccessList.Select(x => x.WellResults[SelectedResult.Guid].Resources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().Mean;
                    commercialMean = geoSuccessList.Select(x => x.WellResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().Mean;
                }
                else
                {
                    geologicalMean = geoSuccessList.Select(x => x.WellResults[SelectedResult.Guid].Resources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().ClippedMean;
                    commercialMean = geoSuccessList.Select(x => x.WellResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR).Where(x => x > 0).ToArray().GetStatistics().ClippedMean;
                }
                OilGasCorrelation = GetOilToGasCorrelation(geoSuccessList.Select(r => r.WellResults[SelectedResult.Guid].Resources.TotalLiquids).ToList(), geoSuccessList.Select(r => r.WellResults[SelectedResult.Guid].Resources.TotalGas).ToList());
            }

            // An empty sample gives NaN from the statistics call. Resetting it to 0 keeps NaN out
            // of the means and the chance-weighted products.
            if (double.IsNaN(geologicalMean)) geologicalMean = 0;
            if (double.IsNaN(commercialMean)) commercialMean = 0;

            // For example, Pg 0.3 and Pthreshold 0.5 give AggregatePc 0.15.
            AggregatePc = AggregatePthreshold * AggregatePg;
            // Comes from the prospect data only, so it is the same for every selection type.
            SharedChance = ResultsViewModel.Prospect.Data.ProspectChanceDependence == ChanceDependence.FullyIndependent ? 1 : ResultsViewModel.Prospect.Data.ComponentImpliedSharedChance;
            // For example, a geologic mean of 50 at Pg 0.3 gives 15.
            ChanceWeightedMean = geologicalMean * AggregatePg;
            // With the example above, a commercial mean of 40 at Pc 0.15 gives 6.
            CommercialChanceWeightedMean = commercialMean * AggregatePc;
            GeologicMean = geologicalMean;
            CommercialMean = commercialMean;
            // Must be set before Title, which reads it on the next line.
            HasCommercial = ResultsViewModel.Prospect.Config.ProspectThreshold.IsActive;

            // For example, a stratigraphic level with an active threshold and no postfix gives
            // "Stratigraphic Level Chance (Geologic & Commercial)".
            Title = AggregateTypeString + (HasCommercial ? " Chance (Geologic & Commercial)" : " Chance (Geologic)") + _titlePostfix;
        }

        /// <summary>
        /// Reads the trial data afresh with the same Skip(1), but counts over all remaining trials,
        /// without the "LocFail" filter used for the means. The result is commercial successes
        /// divided by geologic successes for the selected item; for example, 240 out of 600 gives
        /// 0.4. The division is done in double, so zero geologic successes gives NaN, or infinity
        /// when there are commercial successes, rather than an exception.
        /// </summary>
        private double GetPthreshold()
        {
            var trialResults = ResultsViewModel.UnfilteredTrialDataStorage.GetTrialData(ResultsViewModel.Prospect, x => x.Results).Skip(1).ToList();

            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                // Prospect-level outcomes are read from the trial itself.
                var commercialSuccessNumber = trialResults.Count(x => x.CommercialOutcome.IsSuccessful);
                var geologicalSuccessNumber = trialResults.Count(x => x.GeologicOutcome.IsSuccessful);

                return (double)commercialSuccessNumber / geologicalSuccessNumber;
            }
            if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                // For the other types the outcomes come from the per-item entry keyed by
                // SelectedResult.Guid.
                var successNumber = trialResults.Select(x => x.StratigraphicLevelResults[SelectedResult.Guid]).Count(x => x.CommercialOutcome.IsSuccessful);
                var geologicalSuccessNumber = trialResults.Select(x => x.StratigraphicLevelResults[SelectedResult.Guid]).Count(x => x.GeologicOutcome.IsSuccessful);

                return (double)successNumber / geologicalSuccessNumber;
            }
            if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                var successNumber = trialResults.Select(x => x.ProspectSegmentResults[SelectedResult.Guid]).Count(x => x.CommercialOutcome.IsSuccessful);
                var geologicalSuccessNumber = trialResults.Select(x => x.ProspectSegmentResults[SelectedResult.Guid]).Count(x => x.GeologicOutcome.IsSuccessful);

                return (double)successNumber / geologicalSuccessNumber;
            }
            if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                var successNumber = trialResults.Select(x => x.WellResults[SelectedResult.Guid]).Count(x => x.CommercialOutcome.IsSuccessful);
                var geologicalSuccessNumber = trialResults.Select(x => x.WellResults[SelectedResult.Guid]).Count(x => x.GeologicOutcome.IsSuccessful);

                return (double)successNumber / geologicalSuccessNumber;
            }
            // Reached only for a selection type that none of the blocks handle. SetProperties
            // calls this method only from inside its own matching blocks, so it never receives -1.
            return -1;
        }

        /// <summary>
        /// Works on any two lists. The callers here pass liquids first and gas second, taken from
        /// the same trials in the same order, so the two lists have equal length.
        /// </summary>
        public double GetOilToGasCorrelation(List<double> data1, List<double> data2)
        {
            // A series of zeros has no variance, so no Pearson coefficient is defined for it, and
            // the method returns 1 instead. An empty list also satisfies All, so having no trials
            // gives 1.
            if (data1.All(x => x == 0) || data2.All(x => x == 0)) return 1;
            // Otherwise MathNet returns a coefficient between -1 and 1.
            return MathNet.Numerics.Statistics.Correlation.Pearson(data1, data2);
        }

        /// <summary>
        /// Builds a new table on each call from the properties set in SetProperties. Only the
        /// chances, the threshold EUR and the correlation are exported; the means and
        /// chance-weighted means are not included.
        /// </summary>
        public DataTable GetDataTable()
        {
            DataTable table = new DataTable();
            table.TableName = Title;
            // These extended properties carry display hints, namely whether to show the title and
            // a grey title colour, for whatever renders the table.
            table.ExtendedProperties["ShowTitle"] = true;
            table.ExtendedProperties["TitleColorHex"] = "#a6a6a6";

            // Grey is used for the prospect aggregate. The other types take the colour of the
            // selected item, and First requires that item to exist.
            string headerColorString = "#a6a6a6";
            if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                headerColorString = ResultsViewModel.Prospect.Data.StratigraphicLevels.First(x => x.Guid == SelectedResult.Guid).ColorHex;
            }
            if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                headerColorString = ResultsViewModel.Prospect.Data.ProspectSegments.First(x => x.Guid == SelectedResult.Guid).ColorHex;
            }
            if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                headerColorString = ResultsViewModel.Prospect.Data.Wells.First(x => x.Guid == SelectedResult.Guid).ColorHex;
            }

            // All four columns carry the same header colour.
            DataColumn column = new DataColumn("Long Descriptor", typeof(string));
            column.ExtendedProperties["HeaderColorHex"] = headerColorString;
            table.Columns.Add(column);

            column = new DataColumn("Description", typeof(string));
            column.ExtendedProperties["HeaderColorHex"] = headerColorString;
            table.Columns.Add(column);

            column = new DataColumn("Unit", typeof(string));
            column.ExtendedProperties["HeaderColorHex"] = headerColorString;
            table.Columns.Add(column);

            column = new DataColumn("Value", typeof(double));
            column.ExtendedProperties["HeaderColorHex"] = headerColorString;
            table.Columns.Add(column);

            // Each row gives Long Descriptor, Description, Unit and Value, where the long
            // descriptor is the description prefixed with "Chance | ".
            table.Rows.Add($"Chance | {AggregateTypeString} Pg - Probability of Geologic Success (>= P99 Resource)", $"{AggregateTypeString} Pg - Probability of Geologic Success (>= P99 Resource)", "fraction", AggregatePg);
            table.Rows.Add("Chance | Prospect Implied Shared Chance", "Prospect Implied Shared Chance", "fraction", SharedChance);
            // The three commercial rows are added only when the threshold is active, so the table
            // has three rows without it and six with it.
            if (HasCommercial)
            {
                table.Rows.Add($"Chance | Pthreshold - Probability of EUR exceeding the Prospect Threshold", $"Pthreshold - Probability of EUR exceeding the Prospect Threshold", "fraction", AggregatePthreshold);
                table.Rows.Add($"Chance | {AggregateTypeString} Probability of Commercial Success (Pg x Pthreshold)", $"{AggregateTypeString} Probability of Commercial Success (Pg x Pthreshold)", "fraction", AggregatePc);
                // The unit is the prospect's equivalent-unit abbreviation, and the value is the
                // threshold's MMBOE_Limit, taken from the configuration rather than from the
                // trials.
                table.Rows.Add($"Chance | {AggregateTypeString} Commercial Threshold EUR", $"{AggregateTypeString} Commercial Threshold EUR", ResultsViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv, ResultsViewModel.Prospect.Config.ProspectThreshold.MMBOE_Limit);
            }
            // Always the last row of the table.
            table.Rows.Add("Chance | Total Liquids to Total Gas Correlation", "Total Liquids to Total Gas Correlation", "fraction", OilGasCorrelation);

            return table;
        }


    }
}
