/*
 * Builds the statistics view models for one pwell selection, given as a well guid, a zone guid and
 * a dip direction. A change to SelectedPwell rebuilds every child view model from the stored trial
 * data and then applies the hide-or-show rule for zero means. A change to HideEmptyStatLines only
 * applies that rule again to the children that already exist. When building, the zone's trial
 * results are split by productive area against the pwell's area. The area-split list feeds the
 * resource, rock volume, yield and CO₂ children, and the list from before the split feeds the
 * chance child. FillExcelWorkSheet stacks the children's data tables into a row layout, so a
 * selection must be built before it is called.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics;
using ZenmeTix.Wpf;
using MahApps.Metro.Controls;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell
{
    
    public class PwellResultsViewModel : ReactiveObject, IHasResultStatistics
    {
        #region Constructors
        public PwellResultsViewModel(
            ResultsViewModel resultsViewModel)
        {
            ResultsViewModel = resultsViewModel;
            // WhenAnyValue emits the current value when it subscribes, so this runs once during
            // construction. The default tuple's zone guid equals Guid.Empty at that point, so
            // BuildViewModels and ShowHideEmptyLines both return without doing anything.
            this.WhenAnyValue(x => x.SelectedPwell)
                .Subscribe(selectedPwell =>
                {
                    BuildViewModels(); 
                    ShowHideEmptyLines();
                });
            // Skip(1) drops the emission made at subscription, so the rule is applied only when
            // the flag actually changes. Its starting value is true.
            this.WhenAnyValue(x => x.HideEmptyStatLines)
                .Skip(1)
                .Subscribe(hide =>
                {
                    // Don't build view models, just show or hide lines
                    ShowHideEmptyLines();
                });
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Hiding replaces each statistic whose Mean is exactly 0 with a new DistributionStatistics
        /// that carries only Mean = NaN. Showing replaces each NaN mean with a default
        /// DistributionStatistics. That default is not the object that was replaced, so other
        /// fields that held values before hiding are not brought back. A selection with Guid.Empty
        /// as its zone guid leaves everything as it is.
        /// </summary>
        private void ShowHideEmptyLines()
        {
            if (SelectedPwell.Item2 == Guid.Empty)
            {
                //nothing currently selected so ignore request to show/hide stats
            }
            else if (HideEmptyStatLines)
            {
                //Hide the results
                //Replace all Zero x.statistics.Mean results with new x.statistics() Mean = double.NaN
                foreach (var resultStatistic in ResourcesLessDryHolesViewModel.ResultStatistics)
                {
                    // The comparison is exact, so a mean of 0.0001 stays visible and only a true
                    // zero is hidden.
                    if (resultStatistic.Statistics.Mean == 0)
                    {
                        resultStatistic.Statistics = new DistributionStatistics { Mean = double.NaN };
                    }
                }
                // This child is null when neither the zone threshold nor the prospect threshold is
                // active, so it is guarded here. The other four children are dereferenced without
                // a check.
                if (CommercialResourcesViewModel != null)
                {
                    foreach (var resultStatistic in CommercialResourcesViewModel.ResultStatistics)
                    {
                        if (resultStatistic.Statistics.Mean == 0)
                        {
                            resultStatistic.Statistics = new DistributionStatistics { Mean = double.NaN };
                        }
                    }
                }
                foreach (var resultStatistic in RockVolumeViewModel.ResultStatistics)
                {
                    if (resultStatistic.Statistics.Mean == 0)
                    {
                        resultStatistic.Statistics = new DistributionStatistics { Mean = double.NaN };
                    }
                }
                foreach (var resultStatistic in YieldViewModel.ResultStatistics)
                {
                    if (resultStatistic.Statistics.Mean == 0)
                    {
                        resultStatistic.Statistics = new DistributionStatistics { Mean = double.NaN };
                    }
                }
                foreach (var resultStatistic in CO2ViewModel.ResultStatistics)
                {
                    if (resultStatistic.Statistics.Mean == 0)
                    {
                        resultStatistic.Statistics = new DistributionStatistics { Mean = double.NaN };
                    }
                }
                // These four counters go up once per call, after all the swaps, even if no mean
                // was changed. The commercial child's counter is not touched.
                RockVolumeViewModel.DataLoaded++; //DataLoaded is an int counter each time DataTable is updated.
                YieldViewModel.DataLoaded++;
                CO2ViewModel.DataLoaded++;
                ResourcesLessDryHolesViewModel.DataLoaded++;
            }
            else
            {
                //show all, replace all NaN with Zero
                foreach (var resultStatistic in ResourcesLessDryHolesViewModel.ResultStatistics)
                {
                    // NaN never equals itself, so double.IsNaN is needed here instead of a ==
                    // comparison.
                    if (double.IsNaN(resultStatistic.Statistics.Mean))
                    {
                        resultStatistic.Statistics = new DistributionStatistics();
                    }
                }
                if (CommercialResourcesViewModel != null)
                {
                    foreach (var resultStatistic in CommercialResourcesViewModel.ResultStatistics)
                    {
                        if (double.IsNaN(resultStatistic.Statistics.Mean))
                        {
                            resultStatistic.Statistics = new DistributionStatistics();
                        }
                    }
                }
                foreach (var resultStatistic in RockVolumeViewModel.ResultStatistics)
                {
                    if (double.IsNaN(resultStatistic.Statistics.Mean))
                    {
                        resultStatistic.Statistics = new DistributionStatistics();
                    }
                }
                foreach (var resultStatistic in YieldViewModel.ResultStatistics)
                {
                    if (double.IsNaN(resultStatistic.Statistics.Mean))
                    {
                        resultStatistic.Statistics = new DistributionStatistics();
                    }
                }
                foreach (var resultStatistic in CO2ViewModel.ResultStatistics)
                {
                    if (double.IsNaN(resultStatistic.Statistics.Mean))
                    {
                        resultStatistic.Statistics = new DistributionStatistics();
                    }
                }
                RockVolumeViewModel.DataLoaded++; //DataLoaded is an int counter each time DataTable is updated.
                YieldViewModel.DataLoaded++;
                CO2ViewModel.DataLoaded++;
                ResourcesLessDryHolesViewModel.DataLoaded++;
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Builds the children in a fixed order: chance, resources, commercial, rock volume, yield,
        /// CO₂, then the member zones summary. Each one is assigned through its property, so each
        /// raises its own change notification. buildSilently is passed through to every statistics
        /// constructor except the chance view model and the summary.
        /// </summary>
        private void BuildViewModels(
            bool buildSilently = false)
        {
            // An empty zone guid means nothing is selected, so the existing children are left
            // untouched.
            if (SelectedPwell.Item2 == Guid.Empty) return;
            // First() throws InvalidOperationException if no well matches the well guid. The same
            // holds below if the well has no pwell for the zone guid.
            var well = ResultsViewModel.Prospect.Data.Wells
                .Where(x => x.Guid == SelectedPwell.Item1)
                .First();
            var pwell = well.Pwells
                .Where(x => x.ZoneGuid == SelectedPwell.Item2)
                .First();
            var zone = ResultsViewModel.Prospect.Data.Zones[SelectedPwell.Item2];
            //check results to see if resources are null
            var hasProducts = Lookup.HasPrimaryProducts(new List<Guid> { SelectedPwell.Item2 });
            // This gives a suffix for every title. For example, an abbreviation of A1 becomes "
            // [A1]".
            var zoneAbrvString = string.Concat(zone.Abbreviation);
            zoneAbrvString = " [" + zoneAbrvString + "]";

            //set the correct threshold ( product threshold or prospect threshold)
            var threshold = zone.ZoneThreshold.IsActive ? zone.ZoneThreshold.MMBOE_Limit : Lookup.ActiveProspect().Config.ProspectThreshold.MMBOE_Limit;

            //Get filtered results that simulate a specific pwell results for this zone
            IEnumerable<IZoneResult> filteredResults = ResultsViewModel.UnfilteredTrialDataStorage.GetTrialData(ResultsViewModel.Prospect, x => x.Results)
                .Skip(1)
                .Select(x => x.ZoneResults[SelectedPwell.Item2])
                .Where(y => y.GeologicOutcome.Notes?.Contains("GR") != true);
            // Down keeps the trials whose ProductiveArea is at least the pwell's area, and any
            // other direction keeps the rest. For example, with an area of 500 and trial areas
            // 300, 500 and 800, Down keeps 500 and 800 and the other direction keeps 300. The
            // query above is deferred: it drops the first trial and any trial whose Notes contain
            // "GR", keeps trials with null Notes, and runs again on each ToList. The cast throws
            // if a result is not a ZoneResult.
            var pwellResults = SelectedPwell.Item3 == DipDirection.Down ?
                filteredResults.Where(x => ((ZoneResult)x).ProductiveArea >= pwell.Area).ToList() :
                filteredResults.Where(x => ((ZoneResult)x).ProductiveArea < pwell.Area).ToList();

            // This child receives the results from before the area split, plus the area and the
            // direction, so it sees the trials on both sides of the threshold.
            ChanceStatisticsViewModel = new PwellChanceStatistics_ZoneViewModel(
                $"Pwell Chance of Success{zoneAbrvString}",
                filteredResults.ToList(),
                pwell.Area,
                pwell.ZoneGuid,
                SelectedPwell.Item3);

            ResourcesLessDryHolesViewModel = new ResourceStatisticsViewModel(
                $"Gross Geologic Resources (Success Case, Excludes Dry Holes){zoneAbrvString}",
                "Gross Geologic Resources",
                hasProducts,
                pwellResults
                    .Select(x => x.Resources)
                    .ToList(),
                true, //null commercial
                buildSilently);
            // The label names the zone threshold by default. It switches to the prospect threshold
            // only when the prospect threshold is active and the zone threshold is not. When both
            // are active, the zone threshold label is kept.
            string thresholdUnitString = $"Zone Threshold {zone.ZoneThreshold.MMBOE_Limit.ToString()} {ResultsViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv}";
            if (ResultsViewModel.Prospect.Config.ProspectThreshold.IsActive && zone.ZoneThreshold.IsActive == false)
            {
                thresholdUnitString = $"Prospect Threshold {ResultsViewModel.Prospect.Config.ProspectThreshold.MMBOE_Limit.ToString()} {ResultsViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv}";
            }
            CommercialResourcesViewModel = new ResourceStatisticsViewModel(
                $"Gross Commercial Resources (Success Case, Excludes EUR < {thresholdUnitString}{zoneAbrvString}",
                "Gross Commercial Resources",
                hasProducts,
                pwellResults
                    .Select(x => x.CommercialResources)
                    .ToList(),
                true, //null commercial
                buildSilently);
            // With no threshold active, the commercial child is built and then thrown away. The
            // null it leaves behind is what ShowHideEmptyLines and FillExcelWorkSheet check for.
            if (ResultsViewModel.Prospect.Config.ProspectThreshold.IsActive == false && zone.ZoneThreshold.IsActive == false)
            {
                //disable commercial resources
                CommercialResourcesViewModel = null;
            }

            RockVolumeViewModel = new RockVolumeStatisticsViewModel(
                $"Rock Volume{zoneAbrvString}",
                pwellResults,
                SelectedPwell.Item2,
                true, //checkbox to show prospect-level below
                buildSilently);
            YieldViewModel = new YieldStatisticsViewModel(
                $"Hydrocarbon Yield{zoneAbrvString}",
                pwellResults,
                SelectedPwell.Item2,
                buildSilently);
            CO2ViewModel = new CO2StatisticsViewModel(
                $"CO₂{zoneAbrvString}",
                pwellResults,
                SelectedPwell.Item2,
                buildSilently);
            // The summary is built from ResultsViewModel and a zone-level selection item with an
            // empty name, not from the area-split pwellResults.
            var selectedItem = new ResultsSelectionItem(
                "",
                SelectedPwell.Item2,
                ResultsSelectionType.Zone);
            MemberZonesSummaryViewModel = new MemberZonesSummaryViewModel(
                ResultsViewModel,
                selectedItem);
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Clears the children, then writes the backing field directly so that RaiseAndSetIfChanged
        /// is bypassed. As a result, no SelectedPwell notification is raised, the constructor's
        /// subscription does not run, and the hide rule is not applied after this build.
        /// ChanceStatisticsViewModel is not cleared here, so if the zone guid is empty it keeps its
        /// old value while the other children stay null.
        /// </summary>
        internal void SilentlySetResultAndBuildViewModels((Guid wellGuid, Guid zoneGuid, DipDirection dipDirection) result)
        {
            MemberZonesSummaryViewModel = null;
            ResourcesLessDryHolesViewModel = null;
            CommercialResourcesViewModel = null;
            RockVolumeViewModel = null;
            YieldViewModel = null;
            CO2ViewModel = null;
            _SelectedPwell = result;
            BuildViewModels(buildSilently: true);
        }
        #endregion
        #region Properties
        private (Guid, Guid, DipDirection) _SelectedPwell;
        /// <summary>
        /// RaiseAndSetIfChanged raises only when the tuple differs, so selecting the same well,
        /// zone and direction again does not trigger a rebuild.
        /// </summary>
        public (Guid wellGuid, Guid zoneGuid, DipDirection dipDirection) SelectedPwell
        {
            get
            {
                return _SelectedPwell;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedPwell, value);
            }
        }

        private ResultsViewModel _ResultsViewModel;
        /// <summary>
        /// Supplies the prospect, its wells, zones and configuration, and the unfiltered trial data
        /// storage that BuildViewModels reads.
        /// </summary>
        public ResultsViewModel ResultsViewModel
        {
            get
            {
                return _ResultsViewModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ResultsViewModel, value);
            }
        }

        #region Result Statistics ViewModels
        private PwellChanceStatistics_ZoneViewModel _ChanceStatistics;
        public PwellChanceStatistics_ZoneViewModel ChanceStatisticsViewModel
        {
            get
            {
                return _ChanceStatistics;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ChanceStatistics, value);
            }
        }

        private ResourceStatisticsViewModel _ResourcesLessDryHolesViewModel;
        public ResourceStatisticsViewModel ResourcesLessDryHolesViewModel
        {
            get
            {
                return _ResourcesLessDryHolesViewModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ResourcesLessDryHolesViewModel, value);
            }
        }

        private ResourceStatisticsViewModel _CommercialResourcesViewModel;
        public ResourceStatisticsViewModel CommercialResourcesViewModel
        {
            get
            {
                return _CommercialResourcesViewModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _CommercialResourcesViewModel, value);
            }
        }

        private RockVolumeStatisticsViewModel _RockVolumeViewModel;
        public RockVolumeStatisticsViewModel RockVolumeViewModel
        {
            get
            {
                return _RockVolumeViewModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _RockVolumeViewModel, value);
            }
        }

        private YieldStatisticsViewModel _YieldViewModel;
        public YieldStatisticsViewModel YieldViewModel
        {
            get
            {
                return _YieldViewModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _YieldViewModel, value);
            }
        }

        private CO2StatisticsViewModel _CO2ViewModel;
        public CO2StatisticsViewModel CO2ViewModel
        {
            get
            {
                return _CO2ViewModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _CO2ViewModel, value);
            }
        }

        private ICanReturnDataTable _MemberZonesSummaryViewModel;
        /// <summary>
        /// Typed only as ICanReturnDataTable. It is not part of the hide rule and is not written by
        /// FillExcelWorkSheet.
        /// </summary>
        public ICanReturnDataTable MemberZonesSummaryViewModel
        {
            get
            {
                return _MemberZonesSummaryViewModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _MemberZonesSummaryViewModel, value);
            }
        }
        #endregion

        /// <summary>
        /// Starts as true, so zero means are hidden as soon as the first selection is built through
        /// the setter.
        /// </summary>
        private bool _HideEmptyStatLines = true;
        /// <summary>
        /// If True will hide non-relevant statistics, i.e., empty statistics with a mean of 0.
        /// If False will dispaly a mean of 0 for all rows, which can clutter some results e.g., product mix.
        /// </summary>
        public bool HideEmptyStatLines
        {
            get
            {
                return _HideEmptyStatLines;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _HideEmptyStatLines, value);
            }
        }
        #endregion
        #region Export Excel Work Sheets
        /// <summary>
        /// Build 2D list of results to pass to Open XML library that write Excel files.
        /// Each 2D object that is returned is an object containing the settings info the Excel writer needs (ItemTuple<DataTable,int,int>).
        /// </summary>
        /// <param name="pwellName"></param>
        /// <returns></returns>
        public List<(DataTable results, int startRow, int startCol)> FillExcelWorkSheet(string pwellName)
        {
            // Row positions start at 1 and each table is placed in column 1. The header table
            // takes row 1, and every later table starts at currRow, which then moves forward by
            // that table's row count plus 2. For example, a 10-row resources table placed at row 2
            // means the next table starts at row 14. Every child except the commercial one must be
            // non-null here, or a NullReferenceException is thrown.
            var dataTables = new List<(DataTable results, int startRow, int startCol)>();
            var currRow = 1;
            //need headers
            var headersTable = new DataTable();
            headersTable = new DataTable();
            var distributionSettings = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Config.DistributionSettings;
            headersTable.Columns.Add("Long Descriptor", typeof(string));
            headersTable.Columns.Add($"{pwellName}", typeof(string));
            headersTable.Columns.Add("Unit", typeof(string));
            headersTable.Columns.Add("P99", typeof(string));
            headersTable.Columns.Add("P90", typeof(string));
            headersTable.Columns.Add("P50", typeof(string));
            // The mean column header follows the app's DistributionMean setting: it reads "Mean"
            // for AverageOfAll and "P99-P01 Mean" for any other value.
            headersTable.Columns.Add(distributionSettings.DistributionMean == Models.Options.DistributionMeanType.AverageOfAll ? "Mean" : "P99-P01 Mean", typeof(string));
            headersTable.Columns.Add("P10", typeof(string));
            headersTable.Columns.Add("P01", typeof(string));
            headersTable.Columns.Add("P10:P90 Ratio", typeof(string));
            //set header color
            foreach (DataColumn col in headersTable.Columns)
            {
                // Each header column is tagged with a grey hex colour under the HeaderColorHex key
                // in its ExtendedProperties.
                col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
            }
            // Copies are added so the returned tables are separate DataTable instances from those
            // used by the header and the children.
            dataTables.Add((headersTable.Copy(), currRow, 1));
            currRow++;
            //resources less ratio
            var dataTable = ResourcesLessDryHolesViewModel.GetDataTable();
            dataTables.Add((dataTable.Copy(), currRow, 1));
            currRow = currRow + dataTable.Rows.Count + 2;
            // When no threshold is active the commercial table is skipped, and the tables after it
            // move up to close the gap.
            if(CommercialResourcesViewModel != null)
            {
                dataTable = CommercialResourcesViewModel.GetDataTable();
                dataTables.Add((dataTable.Copy(), currRow, 1));
                currRow = currRow + dataTable.Rows.Count + 2;
            }           

            dataTable = RockVolumeViewModel.GetDataTable();
            dataTables.Add((dataTable.Copy(), currRow, 1));
            currRow = currRow + dataTable.Rows.Count + 2;

            dataTable = YieldViewModel.GetDataTable();
            dataTables.Add((dataTable.Copy(), currRow, 1));
            currRow = currRow + dataTable.Rows.Count + 2;

            dataTable = CO2ViewModel.GetDataTable();
            dataTables.Add((dataTable.Copy(), currRow, 1));
            currRow = currRow + dataTable.Rows.Count + 2;

            dataTable = ChanceStatisticsViewModel.GetDataTable();
            dataTables.Add((dataTable.Copy(), currRow, 1));
            currRow = currRow + dataTable.Rows.Count + 3;

            return dataTables;
        }
        #endregion
    }
}
