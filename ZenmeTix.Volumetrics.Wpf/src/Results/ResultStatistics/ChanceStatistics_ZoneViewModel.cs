/*
 * Computes chance and resource statistics for one zone of a prospect from stored Monte Carlo trial
 * results, and exposes them as change-notifying properties. All the computing happens in the
 * constructor. It reads two lists of trials, each skipping the first record, and derives geologic
 * and commercial chance, success-conditional and chance-weighted means, and a liquids-to-gas
 * correlation. The chance values must be set before the means are weighted by them. GetDataTable
 * later turns the stored values into a colored table: it rereads the zone for colors, components
 * and thresholds but recomputes no statistic.
 */
using System;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using MathNet.Numerics.Statistics;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    public class ChanceStatistics_ZoneViewModel : ReactiveObject, ICanReturnDataTable
    {
        private ResultsViewModel _ResultsViewModel;
        private ResultsSelectionItem _SelectedResult;
        private double _ZonePg;
        /// <summary>
        /// These starting values are always replaced, because the constructor assigns every
        /// statistic except ZoneThreshold, which stays 0 when the zone threshold is inactive.
        /// </summary>
        private double _ZoneConditionalPg = double.PositiveInfinity;
        private double _Zonethreshold;
        private double _ZonePthreshold = 1d;
        private double _ZonePCommercialSuccess = 1d;
        private double _SharedChance;
        private double _GeologicMean;
        private double _CommercialMean;
        private double _ChanceWeightedMean;
        private double _CommercialChanceWeightedMean;
        private double _OilGasCorrelation;
        private string _Title;
        private bool _HasCommercial;

        public ChanceStatistics_ZoneViewModel(ResultsViewModel resultsVM, ResultsSelectionItem selectedResult, string titlePostfix = null)
        {
            ResultsViewModel = resultsVM;
            SelectedResult = selectedResult;

            // The configured mean type decides below whether the plain mean or the clipped mean of
            // the positive EUR values is used.
            var distMeanType = ZenmeTix.Wpf.ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Config.DistributionSettings.DistributionMean;
            // Trials used for the means and the correlation skip the first record and keep only
            // trials whose notes exist and lack "LocFail"; a null Notes yields null, which is not
            // equal to false, so those trials are dropped as well.
            var trialResults = ResultsViewModel.UnfilteredTrialDataStorage.GetTrialData(ResultsViewModel.Prospect, x => x.Results)
                                             .Skip(1)
                                             .Where(x => x.GeologicOutcome.Notes?.Contains("LocFail") == false).ToList();

            var faultBlock = ResultsViewModel.Prospect.Data.Zones[SelectedResult.Guid];
            // The threshold ratio uses a second list of the same trials, again minus the first
            // record but without the LocFail filter, and looks the zone up by its Uid.
            var trialResultFaultBlocks = ResultsViewModel.UnfilteredTrialDataStorage.GetTrialData(ResultsViewModel.Prospect, x => x.Results)
                                                       .Skip(1)
                                                       .Select(x => x.ZoneResults[faultBlock.Uid])
                                                       .ToList();

            // A zone with no geologic chance object counts as certain, so Pg = 1.
            ZonePg = faultBlock.Chances.GeologicChance?.Chance ?? 1d;
            // For fully independent chance, nothing is shared (shared = 1) and the local chance
            // equals the zone Pg; otherwise both come from the prospect's and the zone's
            // dependence values.
            SharedChance = ResultsViewModel.Prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.FullyIndependent ? 1 : ResultsViewModel.Prospect.Data.ComponentImpliedSharedChance;
            ZoneConditionalPg = ResultsViewModel.Prospect.Data.ProspectChanceDependence == ProductTypes.ChanceDependence.FullyIndependent ?
               ZonePg : faultBlock.Chances.ZoneVariableChanceDependence;
            // This is the fraction of geologically successful trials that were also commercially
            // successful, e.g. 300 / 1200 = 0.25; the cast makes it a floating division, so zero
            // geologic successes give NaN or infinity instead of an exception.
            ZonePthreshold = (double)trialResultFaultBlocks.Count(x => x.CommercialOutcome.IsSuccessful) / trialResultFaultBlocks.Count(x => x.GeologicOutcome.IsSuccessful);
            // This is the unconditional commercial chance, e.g. Pg 0.4 × 0.25 = 0.1.
            ZonePCommercialSuccess = ZonePg * ZonePthreshold;

            // Only positive EUR values enter the mean, so it is conditional on a non-zero outcome;
            // it is held in ChanceWeightedMean for now and rescaled further down.
            if (distMeanType == Models.Options.DistributionMeanType.AverageOfAll)
                ChanceWeightedMean = trialResults.Select(x => ((IHasZoneResultsCollection)x).ZoneResults[SelectedResult.Guid].Resources.HCEquivalentEUR)
                                         .Where(x => x > 0).ToArray().GetStatistics().Mean;
            else
                ChanceWeightedMean = trialResults.Select(x => ((IHasZoneResultsCollection)x).ZoneResults[SelectedResult.Guid].Resources.HCEquivalentEUR)
                                         .Where(x => x > 0).ToArray().GetStatistics().ClippedMean;

            if (distMeanType == Models.Options.DistributionMeanType.AverageOfAll)
                CommercialChanceWeightedMean = trialResults.Select(x => ((IHasZoneResultsCollection)x).ZoneResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR)
                                              .Where(x => x > 0).ToArray().GetStatistics().Mean;
            else
                CommercialChanceWeightedMean = trialResults.Select(x => ((IHasZoneResultsCollection)x).ZoneResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR)
                                                        .Where(x => x > 0).ToArray().GetStatistics().ClippedMean;

            // A NaN mean is replaced by 0 so the chance-weighted products below and the table stay
            // numeric.
            if (double.IsNaN(ChanceWeightedMean))
                ChanceWeightedMean = 0;
            if (double.IsNaN(CommercialChanceWeightedMean))
                CommercialChanceWeightedMean = 0;

            // Order matters here: the unweighted mean must be copied out before the property is
            // overwritten with its chance-weighted value, e.g. mean 50 × Pg 0.4 = 20.
            GeologicMean = ChanceWeightedMean;
            ChanceWeightedMean = ChanceWeightedMean * ZonePg;

            CommercialMean = CommercialChanceWeightedMean;
            // The commercial mean is weighted by the commercial chance rather than Pg, e.g. 80 ×
            // 0.1 = 8.
            CommercialChanceWeightedMean = CommercialChanceWeightedMean * ZonePCommercialSuccess;

            // ZoneThreshold is only set when the threshold is active; otherwise it keeps its
            // default of 0.
            HasCommercial = faultBlock.ZoneThreshold.IsActive;
            if (faultBlock.ZoneThreshold.IsActive)
                ZoneThreshold = faultBlock.ZoneThreshold.MMBOE_Limit;

            // A null titlePostfix concatenates as an empty string.
            if (HasCommercial)
                Title = "Zone Chance (Geologic & Commercial)" + titlePostfix;
            else
                Title = "Zone Chance (Geologic)" + titlePostfix;

            // Both lists come from the same trial list in the same order, so they have equal
            // length and pair values trial by trial, as Pearson needs; zero-valued trials are kept
            // here, unlike in the means.
            OilGasCorrelation = GetOilToGasCorrelation(trialResults.Select(r => ((IHasZoneResultsCollection)r).ZoneResults[SelectedResult.Guid].Resources.TotalLiquids).ToList(),
                                                    trialResults.Select(r => ((IHasZoneResultsCollection)r).ZoneResults[SelectedResult.Guid].Resources.TotalGas).ToList());
        }

        /// <summary>
        /// Returns the Pearson correlation of the two series, or 1 when either series is entirely
        /// zero; an empty list also counts as all zero and gives 1.
        /// </summary>
        public double GetOilToGasCorrelation(System.Collections.Generic.List<double> data1, System.Collections.Generic.List<double> data2)
        {
            // If either zone has no liquids or no gas return a correlation of 1 because it is 100% dependent at that point
            if (data1.All(x => x == 0) || data2.All(x => x == 0))
            {
                return 1;
            }
            return MathNet.Numerics.Statistics.Correlation.Pearson(data1, data2);
        }

        /// <summary>
        /// Each setter raises a property-change notification only when the new value differs from
        /// the stored one.
        /// </summary>
        public ResultsViewModel ResultsViewModel
        {
            get => _ResultsViewModel;
            set => this.RaiseAndSetIfChanged(ref _ResultsViewModel, value);
        }

        public ResultsSelectionItem SelectedResult
        {
            get => _SelectedResult;
            set => this.RaiseAndSetIfChanged(ref _SelectedResult, value);
        }

        public double ZonePg
        {
            get => _ZonePg;
            set => this.RaiseAndSetIfChanged(ref _ZonePg, value);
        }

        public double ZoneConditionalPg
        {
            get => _ZoneConditionalPg;
            set => this.RaiseAndSetIfChanged(ref _ZoneConditionalPg, value);
        }

        public double ZoneThreshold
        {
            get => _Zonethreshold;
            set => this.RaiseAndSetIfChanged(ref _Zonethreshold, value);
        }

        public double ZonePthreshold
        {
            get => _ZonePthreshold;
            set => this.RaiseAndSetIfChanged(ref _ZonePthreshold, value);
        }

        public double ZonePCommercialSuccess
        {
            get => _ZonePCommercialSuccess;
            set => this.RaiseAndSetIfChanged(ref _ZonePCommercialSuccess, value);
        }

        public double SharedChance
        {
            get => _SharedChance;
            set => this.RaiseAndSetIfChanged(ref _SharedChance, value);
        }

        public double GeologicMean
        {
            get => _GeologicMean;
            set => this.RaiseAndSetIfChanged(ref _GeologicMean, value);
        }

        public double CommercialMean
        {
            get => _CommercialMean;
            set => this.RaiseAndSetIfChanged(ref _CommercialMean, value);
        }

        public double ChanceWeightedMean
        {
            get => _ChanceWeightedMean;
            set => this.RaiseAndSetIfChanged(ref _ChanceWeightedMean, value);
        }

        public double CommercialChanceWeightedMean
        {
            get => _CommercialChanceWeightedMean;
            set => this.RaiseAndSetIfChanged(ref _CommercialChanceWeightedMean, value);
        }

        public double OilGasCorrelation
        {
            get => _OilGasCorrelation;
            set => this.RaiseAndSetIfChanged(ref _OilGasCorrelation, value);
        }

        public string Title
        {
            get => _Title;
            set => this.RaiseAndSetIfChanged(ref _Title, value);
        }

        public bool HasCommercial
        {
            get => _HasCommercial;
            set => this.RaiseAndSetIfChanged(ref _HasCommercial, value);
        }

        /// <summary>
        /// Builds a table of chance and threshold rows from the numbers computed at construction,
        /// while the color, components and thresholds are read from the zone on each call.
        /// </summary>
        public DataTable GetDataTable()
        {
            var t = new DataTable();
            t.TableName = this.Title;

            var rowPrefix = "Chance | ";

            // The zone is looked up by the same Guid as in the constructor, and its color tags the
            // title and every column header.
            var faultBlock = this.ResultsViewModel.Prospect.Data.Zones[SelectedResult.Guid];
            var faultColor = faultBlock.ColorHex;
            t.ExtendedProperties["ShowTitle"] = true;
            t.ExtendedProperties["TitleColorHex"] = faultColor;

            var column = new DataColumn("Long Descriptor", typeof(string));
            column.ExtendedProperties["HeaderColorHex"] = faultColor;
            t.Columns.Add(column);
            column = new DataColumn("Description", typeof(string));
            column.ExtendedProperties["HeaderColorHex"] = faultColor;
            t.Columns.Add(column);
            column = new DataColumn("Unit", typeof(string));
            column.ExtendedProperties["HeaderColorHex"] = faultColor;
            t.Columns.Add(column);
            column = new DataColumn("Total Chance", typeof(double));
            column.ExtendedProperties["HeaderColorHex"] = faultColor;
            t.Columns.Add(column);
            column = new DataColumn("Shared Chance", typeof(double));
            column.ExtendedProperties["HeaderColorHex"] = faultColor;
            t.Columns.Add(column);
            column = new DataColumn("Local Chance", typeof(double));
            column.ExtendedProperties["HeaderColorHex"] = faultColor;
            t.Columns.Add(column);

            // Only the Pg row fills all six columns, giving total, shared and local chance side by
            // side.
            t.Rows.Add(new object[] { rowPrefix + "Zone Pg - Probability of Geologic Success (>= P99 Resource)",
                                      "Zone Pg - Probability of Geologic Success (>= P99 Resource)",
                                      "fraction",
                                      ZonePg, SharedChance, ZoneConditionalPg });

            // Like ZonePg, component rows are only written when GeologicChance is present.
            if (faultBlock.Chances.GeologicChance != null)
            foreach (var x in faultBlock.Chances.GeologicChance.Components)
            {
                // Component rows supply four values, so their Shared Chance and Local Chance cells
                // are left empty.
                var rowDesc = "Zone P(" + x.Name + ")";
                t.Rows.Add(new object[] { rowPrefix + rowDesc,
                                          rowDesc,
                                          "fraction",
                                          x.Chance });
            }

            t.Rows.Add(new object[] {rowPrefix + "Total Liquids to Total Gas Correlation",
                "Total Liquids to Total Gas Correlation",
                "fraction",
                OilGasCorrelation});

            // Threshold rows appear only for zones with an active threshold, which matches the
            // title chosen in the constructor.
            if (HasCommercial)
            {
                // Both threshold EUR rows use the prospect's equivalent unit abbreviation, and the
                // zone row reads the limit straight from the zone rather than from the
                // ZoneThreshold property.
                t.Rows.Add(new object[] {rowPrefix + "Prospect Commercial Threshold EUR",
                                         "Prospect Commercial Threshold EUR",
                                         ResultsViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv,
                                         ResultsViewModel.Prospect.Config.ProspectThreshold.MMBOE_Limit});

                t.Rows.Add(new object[] {rowPrefix + "Zone Commercial Threshold EUR",
                                         "Zone Commercial Threshold EUR",
                                         ResultsViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv,
                                         faultBlock.ZoneThreshold.MMBOE_Limit});

                t.Rows.Add(new object[] { rowPrefix + "Pthreshold - Probability of EUR excededing the Zone Threshold",
                    "Pthreshold - Probability of EUR excededing the Zone Threshold",
                    "fraction",
                    ZonePthreshold });

                t.Rows.Add(new object[] { rowPrefix + "Probability of Commercial Success (Pg x Pthreshold)",
                    "Probability of Commercial Success (Pg x Pthreshold)",
                    "fraction",
                    ZonePCommercialSuccess });
            }

            return t;
        }
    }
}
