/*
 * Flattens the statistics shown in the results views into rows of StatsExport, one row per
 * statistic, and tags each row as geologic or commercial and as input or output. There are two
 * GetStats overloads, one for InputOutputViewModel and one for PwellResultsViewModel. Both read
 * the prospect threshold switch from Prospect.Config to decide whether commercial rows are
 * included. SanitizeStats copies a distribution's statistics with NaN replaced by zero.
 * FillZoneCombinationData starts zone-combination loading through a published observable and
 * replaces any earlier connection.
 */
using ClosedXML.Excel;
using DynamicData;
using DynamicData.Binding;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Wpf.Helpers;
using ZenmeTix.Volumetrics.Wpf.Views.Results;
using ZenmeTix.Volumetrics.Wpf.Views.Results.InputOutputTable;
using ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using ZenmeTix.Volumetrics.Models;


namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class ResultsViewModel : ReactiveObject
    {
        /// <summary>
        /// Rows come out in block order: resources less dry holes first, then either commercial
        /// rows (non-zone selection) or rock volume, yield and CO2 rows (zone selection), never
        /// both. SelectedResult must be non-null because its Type is read to choose the branch.
        /// </summary>
        List<StatsExport> GetStats(InputOutputViewModel vm)
        {
            List<StatsExport> CSVContent = new List<StatsExport>();
            StatsExport stats = new StatsExport();

            #region Resources Evaluated Statistics - Write to CSV
            foreach (var statistic in vm.ResourcesLessDryHolesViewModel.ResultStatistics)
            {
                 // A fresh instance is required for every row because the list stores references,
                 // so reusing one object would leave every entry showing the last statistic's
                 // values.
                 stats = new StatsExport();

                stats.Commerciality = GeologicOrCommercial.Geologic;
                // Category is the text before the first '|' in LongDescription, so "A|B|C" gives
                // "A" and a description with no '|' is used whole. LongDescription must be
                // non-null, since Split is called on it.
                stats.Category = statistic.LongDescription.Split('|').FirstOrDefault();
                stats.SubCategory = statistic.Category;
                stats.FriendlyName = statistic.Name;
                stats.CodeName = statistic.Key;
                stats.DisplayString = statistic.Name;
                stats.Units = statistic.Unit;
                stats.Statistics = statistic.Statistics;

                // Resource rows carry no correlation or distribution shape and are always marked
                // Output.
                stats.Type = StatisticsExportType.Output;

                CSVContent.Add(stats);
            }
            #endregion

            #region Commercial Resources Statistics - Write to CSV

            // Commercial rows are written only for non-zone selections, and only when the prospect
            // threshold is active; otherwise this block adds nothing.
            if (vm.SelectedResult.Type != ResultsSelectionType.Zone)
            {
                if (Prospect.Config.ProspectThreshold.IsActive)
                {
                    foreach (var statistic in vm.CommercialResourcesViewModel.ResultStatistics)
                    {
                        stats = new StatsExport();

                        stats.Commerciality = GeologicOrCommercial.Commercial;
                        stats.Category = statistic.LongDescription.Split('|').FirstOrDefault();
                        stats.SubCategory = statistic.Category;
                        stats.FriendlyName = statistic.Name;
                        stats.CodeName = statistic.Key;
                        stats.DisplayString = statistic.Name;
                        stats.Units = statistic.Unit;
                        stats.Statistics = statistic.Statistics;
                        stats.CorrelationData = statistic.CorrelString;
                        stats.DistributionShape = statistic.DistributionShape;
                        stats.Type = StatisticsExportType.Output;
                        CSVContent.Add(stats);
                    }
                }
            }
            #endregion

            #region Rock Volumes
            // Rows in this block leave SubCategory unset, unlike the resource and commercial rows.
            if (vm.SelectedResult.Type == ResultsSelectionType.Zone)
            {
                foreach (var statistic in vm.RockVolumeViewModel.ResultStatistics)
                {
                    stats = new StatsExport();

                    stats.Commerciality = GeologicOrCommercial.Geologic;
                    stats.Category = statistic.LongDescription.Split('|').FirstOrDefault();
                    stats.FriendlyName = statistic.Name;
                    stats.CodeName = statistic.Key;
                    stats.DisplayString = statistic.Name;
                    stats.Units = statistic.Unit;
                    stats.Statistics = statistic.Statistics;
                    stats.DistributionShape = statistic.DistributionShape;
                    stats.CorrelationData = statistic.CorrelString;
                    // Here the Input or Output tag follows the statistic's IsInput flag, so zone
                    // exports can mix input and output rows.
                    stats.Type = statistic.IsInput ? StatisticsExportType.Input : StatisticsExportType.Output;

                    CSVContent.Add(stats);
                }
                // A null YieldViewModel falls back to an empty list, so a missing yield view
                // simply contributes no rows instead of throwing.
                foreach (var statistic in vm.YieldViewModel?.ResultStatistics ?? new List<Views.Results.ResultStatistics.ResultStatisticsModel>())
                {
                    stats = new StatsExport();

                    stats.Commerciality = GeologicOrCommercial.Geologic;
                    stats.Category = statistic.LongDescription.Split('|').FirstOrDefault();
                    stats.FriendlyName = statistic.Name;
                    stats.CodeName = statistic.Key;
                    stats.DisplayString = statistic.Name;
                    stats.Units = statistic.Unit;
                    stats.Statistics = statistic.Statistics;
                    stats.CorrelationData = statistic.CorrelString;
                    stats.DistributionShape = statistic.DistributionShape;
                    stats.Type = statistic.IsInput ? StatisticsExportType.Input : StatisticsExportType.Output;

                    CSVContent.Add(stats);
                }
                // CO2 statistics get the same null-tolerant handling as yield, so either view may
                // be absent.
                foreach (var statistic in vm.CO2ViewModel?.ResultStatistics ?? new List<Views.Results.ResultStatistics.ResultStatisticsModel>())
                {
                    stats = new StatsExport();

                    stats.Commerciality = GeologicOrCommercial.Geologic;
                    stats.Category = statistic.LongDescription.Split('|').FirstOrDefault();
                    stats.FriendlyName = statistic.Name;
                    stats.CodeName = statistic.Key;
                    stats.DisplayString = statistic.Name;
                    stats.Units = statistic.Unit;
                    stats.Statistics = statistic.Statistics;
                    stats.CorrelationData = statistic.CorrelString;
                    stats.DistributionShape = statistic.DistributionShape;
                    stats.Type = statistic.IsInput ? StatisticsExportType.Input : StatisticsExportType.Output;

                    CSVContent.Add(stats);
                }
            }
            #endregion

            return CSVContent;
        }

        /// <summary>
        /// Unlike the InputOutputViewModel overload, this one has no selection-type branch:
        /// resource, rock volume and yield blocks are always written, commercial rows depend only
        /// on the threshold switch, and there is no CO2 block.
        /// </summary>
        List<StatsExport> GetStats(PwellResultsViewModel vm)
        {
            List<StatsExport> CSVContent = new List<StatsExport>();
            StatsExport stats = new StatsExport();

            #region Resources Evaluated Statistics - Write to CSV
            foreach (var statistic in vm.ResourcesLessDryHolesViewModel.ResultStatistics)
            {
                stats = new StatsExport();

                stats.Commerciality = GeologicOrCommercial.Geologic;
                stats.Category = statistic.LongDescription.Split('|').FirstOrDefault();
                stats.SubCategory = statistic.Category;
                stats.FriendlyName = statistic.Name;
                stats.CodeName = statistic.Key;
                stats.DisplayString = statistic.Name;
                stats.Units = statistic.Unit;
                stats.Statistics = statistic.Statistics;

                stats.Type = StatisticsExportType.Output;

                CSVContent.Add(stats);
            }
            #endregion

            #region Commercial Resources Statistics - Write to CSV
            // Commercial rows are gated solely by the shared threshold switch in Prospect.Config.
            if (Prospect.Config.ProspectThreshold.IsActive)
            {
                foreach (var statistic in vm.CommercialResourcesViewModel.ResultStatistics)
                {
                    stats = new StatsExport();

                    stats.Commerciality = GeologicOrCommercial.Commercial;
                    stats.Category = statistic.LongDescription.Split('|').FirstOrDefault();
                    stats.SubCategory = statistic.Category;
                    stats.FriendlyName = statistic.Name;
                    stats.CodeName = statistic.Key;
                    stats.DisplayString = statistic.Name;
                    stats.Units = statistic.Unit;
                    stats.Statistics = statistic.Statistics;
                    stats.CorrelationData = statistic.CorrelString;
                    stats.DistributionShape = statistic.DistributionShape;
                    stats.Type = StatisticsExportType.Output;
                    CSVContent.Add(stats);
                }
            }
            #endregion

            #region Rock Volumes
            // Rock volume rows here are always tagged Output, whatever their IsInput flag says.
            foreach (var statistic in vm.RockVolumeViewModel.ResultStatistics)
            {
                stats = new StatsExport();

                stats.Commerciality = GeologicOrCommercial.Geologic;
                stats.Category = statistic.LongDescription.Split('|').FirstOrDefault();
                stats.FriendlyName = statistic.Name;
                stats.CodeName = statistic.Key;
                stats.DisplayString = statistic.Name;
                stats.Units = statistic.Unit;
                stats.Statistics = statistic.Statistics;
                stats.DistributionShape = statistic.DistributionShape;
                stats.CorrelationData = statistic.CorrelString;
                stats.Type = StatisticsExportType.Output;

                CSVContent.Add(stats);
            }
            // YieldViewModel is dereferenced directly here, so it must be non-null for this
            // overload to succeed.
            foreach (var statistic in vm.YieldViewModel.ResultStatistics)
            {
                stats = new StatsExport();

                stats.Commerciality = GeologicOrCommercial.Geologic;
                stats.Category = statistic.LongDescription.Split('|').FirstOrDefault();
                stats.FriendlyName = statistic.Name;
                stats.CodeName = statistic.Key;
                stats.DisplayString = statistic.Name;
                stats.Units = statistic.Unit;
                stats.Statistics = statistic.Statistics;
                stats.CorrelationData = statistic.CorrelString;
                stats.DistributionShape = statistic.DistributionShape;
                stats.Type = StatisticsExportType.Output;

                CSVContent.Add(stats);
            }

            #endregion

            return CSVContent;
        }

        /// <summary>
        /// Returns a new object, leaving the input untouched. Only NaN is replaced: infinities and
        /// negative values pass through as they are. For example, P10 = NaN and P50 = 5.2 become
        /// P10 = 0 and P50 = 5.2.
        /// </summary>
        public Results.ResultStatistics.DistributionStatisticsExtended SanitizeStats(IDistributionStatistics stats)
        {
            var clean = new Results.ResultStatistics.DistributionStatisticsExtended();
            clean.Maximum = double.IsNaN(stats.Maximum) ? 0 : stats.Maximum;
            clean.P01 = double.IsNaN(stats.P01) ? 0 : stats.P01;
            clean.P10 = double.IsNaN(stats.P10) ? 0 : stats.P10;
            clean.P50 = double.IsNaN(stats.P50) ? 0 : stats.P50;
            clean.Mean = double.IsNaN(stats.Mean) ? 0 : stats.Mean;
            clean.ClippedMean = double.IsNaN(stats.ClippedMean) ? 0 : stats.ClippedMean;
            clean.P90 = double.IsNaN(stats.P90) ? 0 : stats.P90;
            clean.P99 = double.IsNaN(stats.P99) ? 0 : stats.P99;
            // The ratio is sanitized on its own and is not recomputed from the cleaned P10 and
            // P90, so a NaN ratio becomes 0 even when both percentiles are finite.
            clean.P10P90Ratio = double.IsNaN(stats.P10P90Ratio) ? 0 : stats.P10P90Ratio;
            clean.Minimum = double.IsNaN(stats.Minimum) ? 0 : stats.Minimum;
            clean.PMean = double.IsNaN(stats.PMean) ? 0 : stats.PMean;
            return clean;
        }

        /// <summary>
        /// Returns true once loading has been connected, not when it has finished;
        /// IsZoneComboDataLoaded is also set to true at that point, before any data arrives.
        /// zoneComboObservableDisposable must already hold a disposable, because it is disposed
        /// unconditionally.
        /// </summary>
        public bool FillZoneCombinationData()
        {
            try
            {
                // Observable.Create is lazy, so fillZoneCombinationData does not run here. Publish
                // wraps it so that a single run is shared by every subscriber to
                // _ZoneComboDataLoadingState.
                _ZoneComboDataLoadingState = Observable.Create<long>(observer =>
                {
                    // The disposable returned by fillZoneCombinationData is what gets disposed
                    // when the connection is later torn down.
                    return fillZoneCombinationData(observer);
                }).Publish();
                // Disposing the previous connection before connecting the new one stops the
                // earlier run, so two loads are never connected at the same time.
                zoneComboObservableDisposable.Dispose();
                // Connect is what actually subscribes and starts the load. Keeping the returned
                // handle lets the next call, or teardown, stop it.
                zoneComboObservableDisposable = _ZoneComboDataLoadingState.Connect();
                IsZoneComboDataLoaded = true;
                return true;
            }
            catch
            {
                // Any exception while setting up or connecting is swallowed and reported only as
                // false; the previous connection is already disposed by then if the failure came
                // after the Dispose call.
                return false;
            }
        }



    }
}
