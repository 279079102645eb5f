/*
 * Builds the statistics tables for one selected result of a prospect's trial results, and turns
 * them into data tables for an Excel export. The constructor loads the prospect results once. Each
 * change of SelectedResult rebuilds the child statistics view models and then applies the
 * empty-line setting to them. These are chance, gross geologic resources and optional commercial
 * resources, plus rock volume, yield and CO₂ for zones. Toggling HideEmptyStatLines re-runs only
 * the hiding pass over the existing tables. SilentlySetResultAndBuildViewModels rebuilds without
 * going through the SelectedResult notification, and FillExcelWorkSheet reads whichever child
 * tables exist when it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics;
using ZenmeTix.Wpf;
using Microsoft.Win32;
using ReactiveUI;
using Splat;
using ClosedXML.Excel;
using System.Data;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.InputOutputTable
{
	public class InputOutputViewModel: ReactiveObject
	{
		public InputOutputViewModel(ResultsViewModel resultsVM)
		{
			ResultsViewModel = resultsVM;
			// The first entry returned by GetTrialData is dropped, so every statistic built by
			// this class comes from the remaining entries only.
			ProspectResults = ResultsViewModel.UnfilteredTrialDataStorage.GetTrialData(ResultsViewModel.Prospect, (IProspect x) => x.Results).Skip(1).ToList();

			// WhenAnyValue emits the current value on subscription, so this runs once immediately
			// with a null SelectedResult, and both methods return early on that. Building must
			// come before the hiding pass, because the pass walks the freshly created child view
			// models.
			this.WhenAnyValue(x => x.SelectedResult).Subscribe(_ => { BuildViewModels(); ShowHideEmptyLines(); });
			// Skip(1) drops the initial emission of the default value; that state is already
			// applied by the SelectedResult handler after each rebuild.
			this.WhenAnyValue(x => x.HideEmptyStatLines).Skip(1).Subscribe(hide => ShowHideEmptyLines());
		}

		// VM Properties
		private ResultsViewModel								_ResultsViewModel;
		/// <summary>
		/// Per-trial prospect results shared by every build; the selection only changes which
		/// sub-result (stratigraphic level, segment, well or zone) is read from each entry.
		/// </summary>
		private List<IProspectResult>							_ProspectResults;
		private ResultsSelectionItem							_SelectedResult;
		private ResourceStatisticsViewModel						_ResourcesLessDryHolesViewModel;
		private ResourceStatisticsViewModel						_CommercialResourcesViewModel;
		private RockVolumeStatisticsViewModel					_RockVolumeViewModel;
		private YieldStatisticsViewModel						_YieldViewModel;
		private CO2StatisticsViewModel							_CO2ViewModel;
		/// <summary>
		/// Typed as the interface because BuildViewModels stores either a zone or an aggregate
		/// chance view model here, and the export needs only GetDataTable from it.
		/// </summary>
		private ICanReturnDataTable								_ChanceStatisticsViewModel;
		private ICanReturnDataTable								_MemberZonesSummaryViewModel;

		public ResultsViewModel ResultsViewModel
		{
			get { return _ResultsViewModel; }
			set { this.RaiseAndSetIfChanged(ref _ResultsViewModel, value); }
		}

		public List<IProspectResult> ProspectResults
		{
			get { return _ProspectResults; }
			set { this.RaiseAndSetIfChanged(ref _ProspectResults, value); }
		}

		public ResultsSelectionItem SelectedResult
		{
			get { return _SelectedResult; }
			set { this.RaiseAndSetIfChanged(ref _SelectedResult, value); }
		}

		public ResourceStatisticsViewModel ResourcesLessDryHolesViewModel
		{
			get { return _ResourcesLessDryHolesViewModel; }
			set { this.RaiseAndSetIfChanged(ref _ResourcesLessDryHolesViewModel, value); }
		}

		public ResourceStatisticsViewModel CommercialResourcesViewModel
		{
			get { return _CommercialResourcesViewModel; }
			set { this.RaiseAndSetIfChanged(ref _CommercialResourcesViewModel, value); }
		}

		public RockVolumeStatisticsViewModel RockVolumeViewModel
		{
			get { return _RockVolumeViewModel; }
			set { this.RaiseAndSetIfChanged(ref _RockVolumeViewModel, value); }
		}

		public YieldStatisticsViewModel YieldViewModel
		{
			get { return _YieldViewModel; }
			set { this.RaiseAndSetIfChanged(ref _YieldViewModel, value); }
		}

		public CO2StatisticsViewModel CO2ViewModel
		{
			get { return _CO2ViewModel; }
			set { this.RaiseAndSetIfChanged(ref _CO2ViewModel, value); }
		}

		public ICanReturnDataTable ChanceStatisticsViewModel
		{
			get { return _ChanceStatisticsViewModel; }
			set { this.RaiseAndSetIfChanged(ref _ChanceStatisticsViewModel, value); }
		}

		public ICanReturnDataTable MemberZonesSummaryViewModel
		{
			get { return _MemberZonesSummaryViewModel; }
			set { this.RaiseAndSetIfChanged(ref _MemberZonesSummaryViewModel, value); }
		}

		//filtering options
		private bool _HideEmptyStatLines=true;
		/// <summary>
		/// Starts as true, so the first build after a selection already hides rows whose mean is
		/// zero.
		/// </summary>
		public bool HideEmptyStatLines
		{
			get { return _HideEmptyStatLines; }
			set { this.RaiseAndSetIfChanged(ref _HideEmptyStatLines, value); }
		}

		// Display logic
		private void ShowHideEmptyLines()
		{
			// Nothing is built until a result is selected, and the child view models dereferenced
			// below would not exist yet.
			if (this.SelectedResult == null)
			{
				return;
			}

			// Any exception thrown inside this block is swallowed. Tables processed before the
			// failure keep their changed rows and their incremented DataLoaded, while later tables
			// are left untouched.
			try
			{
				// toggle empty rows
				if (HideEmptyStatLines)
				{
					// resource (resources table)
					foreach (var statModel in ResourcesLessDryHolesViewModel.ResultStatistics)
					{
						// Exact comparison with zero marks a row as empty. A row already hidden
						// has a NaN mean, and NaN never equals zero, so hiding twice leaves it
						// alone.
						if (statModel.Statistics.Mean == 0)
						{
							statModel.Statistics = new DistributionStatistics { Mean = double.NaN }; // null the stats
						}
					}
					// The counter is incremented once per table per pass; the rows themselves are
					// changed in place by swapping their Statistics object.
					ResourcesLessDryHolesViewModel.DataLoaded++;

					// resources (commercial)
					if (CommercialResourcesViewModel != null)
					{
						// The commercial table exists only when a threshold is active, so a null
						// here is expected and skipped.
						foreach (var statModel in CommercialResourcesViewModel.ResultStatistics)
						{
							if (statModel.Statistics.Mean == 0)
							{
								statModel.Statistics = new DistributionStatistics { Mean = double.NaN }; // null the stats
							}
						}
						CommercialResourcesViewModel.DataLoaded++;
					}

					// these apply only to zone results
					if (this.SelectedResult.Type == ResultsSelectionType.Zone)
					{
						// rock
						foreach (var statModel in RockVolumeViewModel.ResultStatistics)
						{
							if (statModel.Statistics.Mean == 0)
							{
								statModel.Statistics = new DistributionStatistics { Mean = double.NaN }; // null the stats
							}
						}
						RockVolumeViewModel.DataLoaded++;

						// yield
						if (YieldViewModel != null)
						{
							foreach (var statModel in YieldViewModel.ResultStatistics)
							{
								if (statModel.Statistics.Mean == 0)
								{
									statModel.Statistics = new DistributionStatistics { Mean = double.NaN }; // null the stats
								}
							}
							YieldViewModel.DataLoaded++;
						}

						// CO2
						if (CO2ViewModel != null)
						{
							foreach (var statModel in CO2ViewModel.ResultStatistics)
							{
								if (statModel.Statistics.Mean == 0)
								{
									statModel.Statistics = new DistributionStatistics { Mean = double.NaN }; // null the stats
								}
							}
							CO2ViewModel.DataLoaded++;
						}
					}
				}
				else
				{
					// resource (resources table)
					foreach (var statModel in ResourcesLessDryHolesViewModel.ResultStatistics)
					{
						// Rows hidden by the other branch are recognised by their NaN mean. They
						// receive a freshly constructed DistributionStatistics; the object
						// replaced when hiding is not kept anywhere in this class.
						if (Double.IsNaN(statModel.Statistics.Mean))
						{
							statModel.Statistics = new DistributionStatistics(); // restore the stats
						}
					}
					ResourcesLessDryHolesViewModel.DataLoaded++;

					// resources (commercial)
					if (CommercialResourcesViewModel != null)
					{
						foreach (var statModel in CommercialResourcesViewModel.ResultStatistics)
						{
							if (Double.IsNaN(statModel.Statistics.Mean))
							{
								statModel.Statistics = new DistributionStatistics(); // restore the stats
							}
						}
						CommercialResourcesViewModel.DataLoaded++;
					}

					// these apply only to zone results
					if (this.SelectedResult.Type == ResultsSelectionType.Zone)
					{
						// rock
						foreach (var statModel in RockVolumeViewModel.ResultStatistics)
						{
							if (Double.IsNaN(statModel.Statistics.Mean))
							{
								statModel.Statistics = new DistributionStatistics(); // restore the stats
							}
						}
						// Same counter increment as in the hiding branch, so each table is
						// signalled whichever way the setting moves.
						RockVolumeViewModel.DataLoaded++;

						// yield
						if (YieldViewModel != null)
						{
							foreach (var statModel in YieldViewModel.ResultStatistics)
							{
								if (Double.IsNaN(statModel.Statistics.Mean))
								{
									statModel.Statistics = new DistributionStatistics(); // restore the stats
								}
							}
							YieldViewModel.DataLoaded++;
						}

						// CO2
						if (CO2ViewModel != null)
						{
							foreach (var statModel in CO2ViewModel.ResultStatistics)
							{
								if (Double.IsNaN(statModel.Statistics.Mean))
								{
									statModel.Statistics = new DistributionStatistics(); // restore the stats
								}
							}
							CO2ViewModel.DataLoaded++;
						}
					}
				}
			}
			catch { }
		}

		//if build silently, it doesn't change the WasDataLoaded flag
		private void BuildViewModels(bool buildSilently=false)
		{
			// if there's no SelectedResult then escape
			if (this.SelectedResult == null)
			{
				// A null selection leaves all child view models as they were.
				return;
			}

			// primary products
			var primaries = Lookup.HasPrimaryProducts(GetZoneGuids());
		
			// Built first because its zone abbreviations form the title suffix used by every other
			// table below.
			var zoneData = new MemberZonesSummaryViewModel(ResultsViewModel, SelectedResult);
			MemberZonesSummaryViewModel = zoneData;

			// Abbreviations are joined with no separator, for example zones "A" and "B" give "
			// [AB]"; with no zones the suffix is " []".
			string suffix = string.Join("", zoneData.ZoneData.Select(x => x.Abbreviation));
			suffix = " [" + suffix + "]";
			

			// [CHANCE STATISTICS]
			if (this.SelectedResult.Type == ResultsSelectionType.Zone)
			{
				// Zone selections get the zone chance table; all other selection types, including
				// any not matched elsewhere, get the aggregate one.
				ChanceStatisticsViewModel = new ChanceStatistics_ZoneViewModel(ResultsViewModel, SelectedResult, suffix);
			}
			else
			{
				ChanceStatisticsViewModel = new ChanceStatistics_AggregateViewModel(ResultsViewModel, SelectedResult, suffix);
			}


			// get resource data based on selection - if commercial only, filter the data down
			List<ResourceResults> resourceResults = new List<ResourceResults>();

			// attahe the stratigraphic level based on type
			if (this.SelectedResult.Type == ResultsSelectionType.ProspectAggregate)							{ resourceResults = ProspectResults.Where(y => y.GeologicOutcome.IsSuccessful && y.GeologicOutcome.Notes?.Contains("LocFail") == false).Select(x => x.Resources).ToList(); }
			// For the four non-zone types, a trial counts only when the geologic outcome succeeded
			// and its Notes do not contain "LocFail". Null Notes gives null, which is not equal to
			// false, so such trials are excluded as well. If the type matches none of these lines,
			// the list stays empty.
			if (this.SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)						{ resourceResults = ProspectResults.Where(y => y.GeologicOutcome.IsSuccessful && y.GeologicOutcome.Notes?.Contains("LocFail") == false).Select(x => x.StratigraphicLevelResults[this.SelectedResult.Guid].Resources).ToList(); }
			if (this.SelectedResult.Type == ResultsSelectionType.ProspectSegment)							{ resourceResults = ProspectResults.Where(y => y.GeologicOutcome.IsSuccessful && y.GeologicOutcome.Notes?.Contains("LocFail") == false).Select(x => x.ProspectSegmentResults[this.SelectedResult.Guid].Resources).ToList(); }
			if (this.SelectedResult.Type == ResultsSelectionType.Well)										{ resourceResults = ProspectResults.Where(y => y.GeologicOutcome.IsSuccessful && y.GeologicOutcome.Notes?.Contains("LocFail") == false).Select(x => x.WellResults[this.SelectedResult.Guid].Resources).ToList(); }
			// Zone selections take every trial's zone resources with no success filter.
			if (this.SelectedResult.Type == ResultsSelectionType.Zone)										{ resourceResults = ProspectResults.Select(x => x.ZoneResults[this.SelectedResult.Guid]).Select(y => y.Resources).ToList(); }
			
			// [GROSS GEOLOGIC RESOURCES (commercial + sub-commercial)]
			ResourcesLessDryHolesViewModel = new ResourceStatisticsViewModel("Gross Geologic Resources (Success Case, Excludes Dry Holes)"+suffix, "Gross Geologic Resources", primaries, resourceResults, false, buildSilently);
			
			// [GROSS COMMERCIAL RESOURCES (add to results for commercial statistics...)]
			List<ResourceResults> commResults = new List<ResourceResults>();
			// Always overwritten below, by the zone threshold or the prospect threshold.
			string thresholdAmount = "";

			// attahe the stratigraphic level based on type
			if (this.SelectedResult.Type == ResultsSelectionType.ProspectAggregate)							{ commResults = ProspectResults.Where(x => x.CommercialOutcome.IsSuccessful).Select(x => x.CommercialResources).ToList(); }
			if (this.SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)						{ commResults = ProspectResults.Where(x => x.CommercialOutcome.IsSuccessful).Select(x => x.StratigraphicLevelResults[this.SelectedResult.Guid].CommercialResources).ToList(); }
			if (this.SelectedResult.Type == ResultsSelectionType.ProspectSegment)							{ commResults = ProspectResults.Where(x => x.CommercialOutcome.IsSuccessful).Select(x => x.ProspectSegmentResults[this.SelectedResult.Guid].CommercialResources).ToList(); }
			if (this.SelectedResult.Type == ResultsSelectionType.Well)										{ commResults = ProspectResults.Where(x => x.CommercialOutcome.IsSuccessful).Select(x => x.WellResults[this.SelectedResult.Guid].CommercialResources).ToList(); }
			if (this.SelectedResult.Type == ResultsSelectionType.Zone)
			{ 
				// With the zone threshold inactive, a zone is filtered by the prospect-level
				// commercial outcome. With it active, the zone's own commercial outcome decides.
				if (ResultsViewModel.Prospect.Data.Zones[this.SelectedResult.Guid].ZoneThreshold.IsActive == false)	{ commResults = ProspectResults.Where(x => x.CommercialOutcome.IsSuccessful).Select(x => x.ZoneResults[this.SelectedResult.Guid].CommercialResources).ToList(); }
				else																								{ commResults = ProspectResults.Select(x => x.ZoneResults[this.SelectedResult.Guid]).Where(y => y.CommercialOutcome.IsSuccessful).Select(z => z.CommercialResources).ToList(); }
			}

			bool isThresholdActive = false;
			// Zones use their own threshold, and every other type uses the prospect threshold. The
			// limit is turned into text for the table title with the default ToString formatting.
			if (this.SelectedResult.Type == ResultsSelectionType.Zone)  { isThresholdActive = ResultsViewModel.Prospect.Data.Zones[this.SelectedResult.Guid].ZoneThreshold.IsActive; thresholdAmount = ResultsViewModel.Prospect.Data.Zones[this.SelectedResult.Guid].ZoneThreshold.MMBOE_Limit.ToString(); }
			else																        { isThresholdActive = ResultsViewModel.Prospect.Config.ProspectThreshold.IsActive; thresholdAmount = ResultsViewModel.Prospect.Config.ProspectThreshold.MMBOE_Limit.ToString(); }

			// Reset first so that a selection without an active threshold leaves no commercial
			// table from the previous selection.
			CommercialResourcesViewModel = null;
			if (isThresholdActive)
			{
				string thresholdLevelUsed = this.SelectedResult.Type == ResultsSelectionType.Zone ? "Zone" : "Prospect";
				// The title records which threshold applied, e.g. a zone limit of 5 gives
				// "...Excludes EUR < Zone Threshold 5 " followed by the equivalent unit
				// abbreviation and the suffix.
				CommercialResourcesViewModel = new ResourceStatisticsViewModel("Gross Commercial Resources (Success Case, Excludes EUR < " + thresholdLevelUsed + " Threshold " + thresholdAmount + " " + ResultsViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv + ")" + suffix, "Gross Commercial Resources", primaries, commResults, false, buildSilently);
			}
			

			// rock and other zone-only stats
			if (this.SelectedResult.Type == ResultsSelectionType.Zone)
			{
				// [ROCK VOLUME]
				var zone = ResultsViewModel.Prospect.Data.Zones[this.SelectedResult.Guid];
				// The indexer throws if any trial lacks a result for the selected zone Guid, so
				// all entries must carry every zone.
				List<IZoneResult> zoneResults = ProspectResults.Select(x => x.ZoneResults[this.SelectedResult.Guid]).ToList();
				RockVolumeViewModel = new RockVolumeStatisticsViewModel("Rock Volume" + suffix, zoneResults, this.SelectedResult.Guid, false, buildSilently);

				// YIELD (oil/gas only)
				if (ZenmeTix.Volumetrics.Products.HasPrimaryGas(zone.ProductIdentification.Products)
					|| ZenmeTix.Volumetrics.Products.HasPrimaryOil(zone.ProductIdentification.Products))
				{
					YieldViewModel = new YieldStatisticsViewModel("Hydrocarbon Yield" + suffix, zoneResults, this.SelectedResult.Guid, buildSilently);
				}
				else
				{
					YieldViewModel = null;
				}

				// CO2 STORAGE (co2 only)
				if (ZenmeTix.Volumetrics.Products.HasCO2(zone.ProductIdentification.Products))
				{
					CO2ViewModel = new CO2StatisticsViewModel("CO₂ Storage" + suffix, zoneResults, this.SelectedResult.Guid, buildSilently);
				}
				else
				{
					CO2ViewModel = null;
				}
			}
			else
			{
				// Non-zone selections clear all three zone-only tables; ShowHideEmptyLines and the
				// export rely on these being null or rebuilt.
				RockVolumeViewModel = null;
				YieldViewModel = null;
				CO2ViewModel = null;
			}
		}

		/// <summary>
		/// Unlike the SelectedResult setter, this path does not run ShowHideEmptyLines, so the
		/// tables keep their raw zero-mean rows.
		/// </summary>
		internal void SilentlySetResultAndBuildViewModels(ResultsSelectionItem result)
		{
			// for threaded use, we directly fire the result viewmodels but without firing the datachanged signal
			ResourcesLessDryHolesViewModel = null;
			CommercialResourcesViewModel = null;
			RockVolumeViewModel = null;
			YieldViewModel = null;
			CO2ViewModel = null;

			// set the result and build the VM
			this._SelectedResult = result;
			BuildViewModels(true);
		}

		/// <summary>
		/// Reads the prospect from Lookup.ActiveProspect() rather than from
		/// ResultsViewModel.Prospect. First throws if no level, segment or well with the selected
		/// Guid exists there.
		/// </summary>
		private List<Guid> GetZoneGuids()
		{
			if (this.SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
			{
				// The aggregate covers only zones flagged active, unlike the resource lists, which
				// do not filter zones.
				return Lookup.ActiveProspect().Data.Zones.Where(x => x.IsActive).Select(x => x.Guid).ToList();
			}

			if (this.SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
			{
				return Lookup.ActiveProspect().Data.StratigraphicLevels.First(x => x.Guid == this.SelectedResult.Guid).ZoneMembers;
			}
	
			if (this.SelectedResult.Type == ResultsSelectionType.ProspectSegment)
			{
				return Lookup.ActiveProspect().Data.ProspectSegments.First(x => x.Guid == this.SelectedResult.Guid).ZoneMembers;
			}

			if (this.SelectedResult.Type == ResultsSelectionType.Well)
			{
				return Lookup.ActiveProspect().Data.Wells.First(x => x.Guid == this.SelectedResult.Guid).ZoneMembers;
			}

			if (this.SelectedResult.Type == ResultsSelectionType.Zone)
			{
				return new List<Guid>() { this.SelectedResult.Guid };
			}

			// Types not listed above yield an empty list for the primary-product check.
			return new List<Guid>();
		}

		#region Export stuff

		/// <summary>
		/// Builds the datatable collection to use for the excel export
		/// </summary>
		public List<(DataTable dt, int startRow, int fmtCol)> FillExcelWorkSheet()
		{
			var datatables = new List<(DataTable dt, int startRow, int fmtCol)>();

			// constant
			int startRow = 1;
			// The same column value is used for every table.
			int fmtCol = 1;

			// [HEADER]
			var dtThree = new DataTable();
			// The mean column label depends on the application-wide distribution setting: "Mean"
			// for AverageOfAll, "P99-P01 Mean" for anything else.
			DistributionMeanType distType = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionMean;

			dtThree = new DataTable();
			dtThree.Columns.Add("Long Descriptor", typeof(string));
			// The selected result's name is used as a column header, so two tables cannot share
			// the name with "Long Descriptor" or "Unit" without DataTable raising a
			// duplicate-column error.
			dtThree.Columns.Add(SelectedResult.Name, typeof(string));
			dtThree.Columns.Add("Unit", typeof(string));
			dtThree.Columns.Add("P99", typeof(string));
			dtThree.Columns.Add("P90", typeof(string));
			dtThree.Columns.Add("P50", typeof(string));
			dtThree.Columns.Add(distType == DistributionMeanType.AverageOfAll ? "Mean" : "P99-P01 Mean", typeof(string));
			dtThree.Columns.Add("P10", typeof(string));
			dtThree.Columns.Add("P01", typeof(string));
			dtThree.Columns.Add("P10:P90 Ratio", typeof(string));
			dtThree.Columns.Add("PMean", typeof(string));
			dtThree.Columns.Add("Shape", typeof(string));
			dtThree.Columns.Add("Min Clip", typeof(string));
			dtThree.Columns.Add("Max Clip", typeof(string));
			dtThree.Columns.Add("Correls", typeof(string));

			foreach (DataColumn c in dtThree.Columns)
			{
				// The header colour is carried to the writer through each column's
				// ExtendedProperties, not through cell data.
				c.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
			}
			
			// The header table has columns but no rows, so only one sheet row is reserved for it
			// next.
			datatables.Add((dtThree.Copy(), startRow, fmtCol));

			startRow += 1;

			// [GEOLOGIC RESOURCES]
			dtThree = this.ResourcesLessDryHolesViewModel.GetDataTable();
			// Copy snapshots structure and rows, so reassigning dtThree for the next section
			// leaves the listed table unchanged.
			datatables.Add((dtThree.Copy(), startRow, fmtCol));
			// Each section advances by its row count plus two, e.g. a 5-row table starting at row
			// 2 puts the next section at row 9.
			startRow = startRow + dtThree.Rows.Count + 2;

			// [COMMERCIAL RESOURCES]
			if (this.CommercialResourcesViewModel != null)
			{
				dtThree = this.CommercialResourcesViewModel.GetDataTable();
				datatables.Add((dtThree.Copy(), startRow, fmtCol));
				startRow = startRow + dtThree.Rows.Count + 2;
			}

			// The zone-only tables are exported only for zone selections, each skipped when its
			// view model is null.
			if (this.SelectedResult.Type == ResultsSelectionType.Zone)
			{
				// [ROCK VOLUME]
				if (this.RockVolumeViewModel != null)
				{
					dtThree = this.RockVolumeViewModel.GetDataTable();
					datatables.Add((dtThree.Copy(), startRow, fmtCol));
					startRow = startRow + dtThree.Rows.Count + 2;
				}

				// [YIELD]
				if (this.YieldViewModel != null)
				{
					dtThree = this.YieldViewModel.GetDataTable();
					datatables.Add((dtThree.Copy(), startRow, fmtCol));
					startRow = startRow + dtThree.Rows.Count + 2;
				}

				// [CO2 STORAGE]
				if (this.CO2ViewModel != null)
				{
					dtThree = this.CO2ViewModel.GetDataTable();
					datatables.Add((dtThree.Copy(), startRow, fmtCol));
					startRow = startRow + dtThree.Rows.Count + 2;
				}
			}

			// [CHANCE OF GEOLOGIC SUCCESS]
			dtThree = this.ChanceStatisticsViewModel.GetDataTable();
			datatables.Add((dtThree.Copy(), startRow, fmtCol));

			// A wider gap of three rows separates the statistics sections from the metadata that
			// follows.
			startRow = startRow + dtThree.Rows.Count + 3;

			// METADATA
			if (this.SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
			{
				dtThree = this.ResultsViewModel.GetAggregateDescriptiveInformationDataTable();
				datatables.Add((dtThree.Copy(), startRow, fmtCol));
				startRow = startRow + dtThree.Rows.Count + 3;

				dtThree = this.ResultsViewModel.GetProspectMetadataDataTable();
				datatables.Add((dtThree.Copy(), startRow, fmtCol));
			}
			else if (this.SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
			{
				dtThree = this.ResultsViewModel.GetStratLevelMetadataDataTable(this.SelectedResult.Guid);
				datatables.Add((dtThree.Copy(), startRow, fmtCol));
				startRow = startRow + dtThree.Rows.Count + 3;
			}
			else if (this.SelectedResult.Type == ResultsSelectionType.ProspectSegment)
			{
				dtThree = this.ResultsViewModel.GetProspectSegmentMetadataDataTable(this.SelectedResult.Guid);
				datatables.Add((dtThree.Copy(), startRow, fmtCol));
				startRow = startRow + dtThree.Rows.Count + 3;
			}
			else if (this.SelectedResult.Type == ResultsSelectionType.Well)
			{
				dtThree = this.ResultsViewModel.GetWellMetadataDataTable(this.SelectedResult.Guid);
				datatables.Add((dtThree.Copy(), startRow, fmtCol));
				startRow = startRow + dtThree.Rows.Count + 3;
			}
			else if (this.SelectedResult.Type == ResultsSelectionType.Zone)
			{
				dtThree = this.ResultsViewModel.GetZoneDescriptiveInformationDataTable(this.SelectedResult.Guid);
				datatables.Add((dtThree.Copy(), startRow, fmtCol));
				startRow = startRow + dtThree.Rows.Count + 3;

				dtThree = this.ResultsViewModel.GetZoneMetadataDataTable(this.SelectedResult.Guid);
				datatables.Add((dtThree.Copy(), startRow, fmtCol));
				startRow = startRow + dtThree.Rows.Count + 3;

				dtThree = this.ResultsViewModel.GetZoneComments(this.SelectedResult.Guid);
				datatables.Add((dtThree.Copy(), startRow, fmtCol));
				startRow = startRow + dtThree.Rows.Count + 3;
			}

			// The list order is the order the tables were placed on the sheet, with start rows
			// increasing.
			return datatables;
		}
	 
		#endregion
	}
}
