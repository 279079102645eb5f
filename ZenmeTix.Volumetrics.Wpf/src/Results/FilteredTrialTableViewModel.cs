/*
 * Builds the columns of a filtered table of Monte Carlo trial results and exports the filtered
 * trials as a DataTable. The columns depend on which kind of result is selected: prospect
 * aggregate, stratigraphic level, well, prospect segment or zone. Each column pairs a binding path
 * string for the grid with a delegate in its Tag that reads the same value from one trial record.
 * The constructor, and every later change of SelectedResult, registers property selector entries
 * and then rebuilds the shared TableColumns list. GetDataTable evaluates each column's delegate
 * over the filtered trials to fill one row per trial.
 */
using DynamicData;
using ZenmeTix.MonteCarlo;
using static ZenmeTix.Volumetrics.Helpers;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Helpers;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using Xceed.Wpf.DataGrid;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public partial class FilteredTrialTableViewModel : ReactiveObject
    {

        /// <summary>
        /// Prefixes the expression's member path with an indexer on the selected result's Guid, so
        /// the grid binds to that zone's entry in ZoneResults. For x =&gt;
        /// x.GeologicOutcome.OutcomeBinary the result has the same shape as the string built
        /// explicitly in GetOutcomeColumns: Data.ZoneResults[guid].GeologicOutcome.OutcomeBinary.
        /// </summary>
        private string BuildZoneBindingString(Expression<Func<ZoneResult, object>> expression)
        {
            string prefix = "Data.ZoneResults[" + SelectedResult.Guid.ToString() + "].";
            string body = NameOf<ZoneResult>.Full(expression);

            return prefix + body;
        }
        /// <summary>
        /// Requires the selected result to be a zone whose data object is a Zone, because the cast
        /// throws otherwise. A property the zone reports as unused adds no column. An input
        /// property still gets a column, marked with the Description "Input".
        /// </summary>
        private void AddZoneTableColumn(string header, Expression<Func<ZoneResult, object>> expression, Func<TrialDataWithInfo<IProspectResult>, object> propertyExpression, string numberFormat, MergedColumn mergedColumn = null, string colorHex = "")
        {
            var zone = (Zone)ResultsVM.Prospect.Data.Zones[SelectedResult.Guid];
            var usedProperty = zone.IsPropertyUsed(expression);

            if (!(usedProperty == Zone.PropertyStatus.unused))
            {
                var column = GetBindedColumn(header,
                BuildZoneBindingString(expression),
                propertyExpression,
                numberFormat,
                mergedColumn,
                colorHex);

                if (usedProperty == Zone.PropertyStatus.input)
                {
                    column.Description = "Input";
                }

                TableColumns.Add(column);
            }
        }

        /// <summary>
        /// Shared by all column setup code. It is cleared when the selection changes, and its order
        /// fixes the column order that GetDataTable uses.
        /// </summary>
        public List<Column> TableColumns { get; set; } = new List<Column>() { };

        /// <summary>
        /// Field initializers run once per instance, so these " (unit)" suffixes keep the active
        /// prospect's unit strings as they were at construction.
        /// </summary>
        private string CO2StorageYieldStr = " (" + Lookup.ActiveProspect().Config.ProspectUnits.CO2UnitString_CO2StorageYieldStr + ")";
        private string CO2DensityStr = " (" + Lookup.ActiveProspect().Config.ProspectUnits.CO2UnitString_CO2DensityStr + ")";

        public FilteredTrialTableViewModel(ResultsViewModel rvm, TrialDataFilterViewModel<IProspect, IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult> trialFilterVm, ResultsSelectionItem selectedResult)
        {
            ResultsVM = rvm;
            TrialFilterVm = trialFilterVm;
            // Assigns the backing field directly, so setting the initial selection does not itself
            // trigger the rebuild subscription below.
            _SelectedResult = selectedResult;

            // WhenAnyValue emits the current value on subscribe; Skip(1) drops that emission, so
            // the setup the constructor does after this is not done twice.
            this.WhenAnyValue(x => x.SelectedResult)
                .Skip(1)
                .Subscribe((ResultsSelectionItem newResult) => 
                {
                    // A cleared selection leaves the previous columns and selector state in place.
                    if (SelectedResult == null)
                    {
                        return;
                    }

                    // The selector is reset before SetupProperties so that registration fills a
                    // fresh selector. First() then needs at least one registered property, because
                    // it throws on an empty list.
                    TrialFilterVm.ResetPropertySelectorVm();
                    TableColumns.Clear();
                    SetupProperties();
                    TrialFilterVm.PropertySelectorVm.ItemVMs.First().IsSelected = true;
                    TrialFilterVm.PropertySelectorVm.ShouldResetVisualTree = true;
                    // Columns are rebuilt only after the properties for the new selection are
                    // registered and the first one is selected.
                    SetupTableColumns();
                });

            SetupProperties();
            SetupTableColumns();
            TrialFilterVm.PropertySelectorVm.Mode = SelectorMode.MultipleSelection;
        }

        /// <summary>
        /// At most one branch matches a given type; a type not listed here registers nothing.
        /// </summary>
        private void SetupProperties()
        {
            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                RegisterProspectAggregateProperties();
            }
            if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                RegisterStratLevelProperties();
            }
            if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                RegisterWellProperties();
            }
            if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                RegisterProspectSegmentProperties();
            }
            if (SelectedResult.Type == ResultsSelectionType.Zone)
            {
                RegisterZoneProperties();
            }
        }
        /// <summary>
        /// Uses the same dispatch on SelectedResult.Type as SetupProperties, so properties and
        /// columns always come from the same branch.
        /// </summary>
        private void SetupTableColumns()
        {
            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                CreateProspectTableColumns();
            }
            if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                CreateStratLevelColumns();
            }
            if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                CreateWellColumns();
            }
            if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                CreateProspectSegmentColumns();
            }
            if (SelectedResult.Type == ResultsSelectionType.Zone)
            {
                CreateZoneColumns();
            }
        }

        public DataTable GetDataTable()
        {
            // Column titles must be unique, because DataColumnCollection rejects duplicate names.
            var dataTable = new DataTable(SelectedResult.AbbreviatedName);
            var i = -1;

            foreach (var column in TableColumns)
            {
                // A column that has a number format is typed double and one without is typed
                // string; each value is converted to that type when it is stored in a cell.
                dataTable.Columns.Add(new DataColumn(column.Title.ToString(), column.CellContentStringFormat == null ? typeof(string) : typeof(double)));
            }

            // Fills the table column by column. i counts every column, including ones whose Tag
            // holds no delegate, so i always matches the DataTable column index. With three
            // columns where only the middle one has no delegate, columns 0 and 2 are filled and
            // column 1 stays DBNull.
            foreach (var column in TableColumns)
            {
                {
                    i++;
                    var funcExp = (Func<TrialDataWithInfo<IProspectResult>, object>)column.Tag;

                    if (!(funcExp is null))
                    {
                        var j = 0;

                        // FilteredTrialData is enumerated once per column; each list holds one
                        // value per filtered trial, in trial order.
                        var values = TrialFilterVm.FilteredTrialData.Select(funcExp).ToList();

                        foreach (var value in values)
                        {
                            // Rows are added as the first filled column needs them, so the row
                            // count ends up equal to the longest value list.
                            if (dataTable.Rows.Count <= j)
                            {
                                dataTable.Rows.Add();
                            }

                            dataTable.Rows[j][i] = value;
                            j++;
                        }
                    }
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Always starts with the shared prospect outcome column, grouped under its own
        /// MergedColumn. The branch for the selected type then adds one binary outcome column per
        /// active zone and a final notes column, grouped under a second MergedColumn with the same
        /// field name.
        /// </summary>
        private List<Column> GetOutcomeColumns()
        {
            var cols = new List<Column>();

            //Col 0
            var mergedColumn = new MergedColumn { FieldName = "GeologicOutcomes", Description = "Geologic Outcomes", Title = "Geologic Outcomes" };
            mergedColumn.Resources["ParentColorHex"] = "#A6A6A6";
            var colorHex = "#A6A6A6";
            var colorHex2 = "#A6A6A6";
            Func<TrialDataWithInfo<IProspectResult>, object> func = (p) => p.Data.GeologicOutcome.OutcomeBinary;
            var topHeader = "Shared Prospect 1/0";
            var bindingStr = NameOf<TrialDataWithInfo<ProspectResult>>.Full(c => c.Data.GeologicOutcome.OutcomeBinary);
            cols.Add(GetBindedColumn(topHeader, bindingStr, func, "N0", mergedColumn, colorHex2));

            var i = 0;

            //Col 1+
            if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                var j = 0;
                mergedColumn = new MergedColumn { FieldName = "GeologicOutcomes", Description = "Geologic Outcomes", Title = "Geologic Outcomes" };
                mergedColumn.Resources["ParentColorHex"] = "#A6A6A6";
                // Finds the selected level by Guid and walks its zone member Guids. Inactive zones
                // are skipped when adding columns, but they are still iterated.
                foreach (var z in (ResultsVM.Prospect.Data.StratigraphicLevels
                    .Where(x => x.Guid == SelectedResult.Guid)
                    .FirstOrDefault())
                    .ZoneMembers)
                {
                    var zoneAbbreviation = ResultsVM.Prospect.Data.Zones[z].Abbreviation;
                    bindingStr = "Data.ZoneResults[" + z.ToString() + "]." + NameOf<ZoneResult>.Full(x => x.GeologicOutcome.OutcomeBinary);
                    // Since C# 5 a foreach variable is fresh in each iteration, so each delegate
                    // reads its own zone's result.
                    func = p => p.Data.ZoneResults[z, typeof(ZoneResult)].GeologicOutcome.OutcomeBinary;
                    // For a zone abbreviated "A" this gives the header "ZONE A Geol 1/0".
                    topHeader = $"{"ZONE"} {zoneAbbreviation} {"Geol"} {"1/0"}";

                    if (ResultsVM.Prospect.Data.Zones[z].IsActive)
                    {
                        cols.Add(
                            GetBindedColumn(
                            topHeader,
                            bindingStr,
                            func,
                            "N0",
                            mergedColumn,
                            colorHex2));
                    }

                    i++;
                    j++;
                }

                bindingStr = BuildStratLevelBindingString(x => x.GeologicOutcome.Notes);
                topHeader = "Stratigraphic Level Outcome";
                // The lambda reads SelectedResult when it runs, not when it is created, so it
                // looks up whichever result is selected when GetDataTable evaluates it.
                func = p => p.Data.StratigraphicLevelResults[SelectedResult.Guid].GeologicOutcome.Notes;

                cols.Add(GetBindedColumn(topHeader, bindingStr, func, "", mergedColumn, colorHex2));
            }
            if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                var j = 0;
                mergedColumn = new MergedColumn { FieldName = "GeologicOutcomes", Description = "Geologic Outcomes", Title = "Geologic Outcomes" };
                mergedColumn.Resources["ParentColorHex"] = "#A6A6A6";
                // Same pattern as the stratigraphic level branch, applied to the selected prospect
                // segment's zone members.
                foreach (var z in (ResultsVM.Prospect.Data.ProspectSegments
                    .Where(x => x.Guid == SelectedResult.Guid)
                    .FirstOrDefault())
                    .ZoneMembers)
                {
                    var zoneAbbreviation = ResultsVM.Prospect.Data.Zones[z].Abbreviation;
                    bindingStr = "Data.ZoneResults[" + z.ToString() + "]." + NameOf<ZoneResult>.Full(x => x.GeologicOutcome.OutcomeBinary);
                    func = p => p.Data.ZoneResults[z, typeof(ZoneResult)].GeologicOutcome.OutcomeBinary;
                    topHeader = $"{"ZONE"} {zoneAbbreviation} {"Geol"} {"1/0"}";

                    if (ResultsVM.Prospect.Data.Zones[z].IsActive)
                    {
                        cols.Add(
                            GetBindedColumn(
                            topHeader,
                            bindingStr,
                            func,
                            "N0",
                            mergedColumn,
                            colorHex2));
                    }

                    i++;
                    j++;
                }

                bindingStr = BuildProspectSegmentBindingString(x => x.GeologicOutcome.Notes);
                topHeader = "Prospect Segment Outcome";
                // As in the level branch, the segment Guid is read from SelectedResult each time
                // the delegate runs.
                func = p => p.Data.ProspectSegmentResults[SelectedResult.Guid].GeologicOutcome.Notes;

                cols.Add(GetBindedColumn(topHeader, bindingStr, func, "", mergedColumn, colorHex2));
            }
            if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                var j = 0;
                mergedColumn = new MergedColumn { FieldName = "GeologicOutcomes", Description = "Geologic Outcomes", Title = "Geologic Outcomes" };
                mergedColumn.Resources["ParentColorHex"] = "#A6A6A6";
                // Same pattern again, applied to the zone members of the selected well.
                foreach (var z in (ResultsVM.Prospect.Data.Wells
                    .Where(x => x.Guid == SelectedResult.Guid)
                    .FirstOrDefault())
                    .ZoneMembers)
                {
                    var zoneAbbreviation = ResultsVM.Prospect.Data.Zones[z].Abbreviation;
                    bindingStr = "Data.ZoneResults[" + z.ToString() + "]." + NameOf<ZoneResult>.Full(x => x.GeologicOutcome.OutcomeBinary);
                    func = p => p.Data.ZoneResults[z, typeof(ZoneResult)].GeologicOutcome.OutcomeBinary;
                    topHeader = $"{"ZONE"} {zoneAbbreviation} {"Geol"} {"1/0"}";

                    if (ResultsVM.Prospect.Data.Zones[z].IsActive)
                    {
                        cols.Add(
                            GetBindedColumn(
                            topHeader,
                            bindingStr,
                            func,
                            "N0",
                            mergedColumn,
                            colorHex2));
                    }

                    i++;
                    j++;
                }

                bindingStr = BuildWellBindingString(x => x.GeologicOutcome.Notes);
                topHeader = "Well Outcome";
                func = p => p.Data.WellResults[SelectedResult.Guid].GeologicOutcome.Notes;

                cols.Add(GetBindedColumn(topHeader, bindingStr, func, "", mergedColumn, colorHex2));
            }
            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                mergedColumn = new MergedColumn { FieldName = "GeologicOutcomes", Description = "Geologic Outcomes", Title = "Geologic Outcomes" };
                mergedColumn.Resources["ParentColorHex"] = "#A6A6A6";
                // The aggregate covers every active zone of the prospect rather than the members
                // of one container.
                foreach (var z in ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive))
                {
                    var zoneAbbreviation = z.Abbreviation;
                    // The Guid is copied into a local, so each closure keeps the Guid of its own
                    // zone.
                    Guid guid = z.Uid;
                    // Builds the same binding path that BuildZoneBindingString would give, but
                    // with this zone's Guid instead of the selected one:
                    // Data.ZoneResults[guid].GeologicOutcome.OutcomeBinary.
                    bindingStr = string.Format("{0}.{1}[{2}].{3}.{4}", "Data", "ZoneResults", guid, "GeologicOutcome", "OutcomeBinary");
                    func = p => p.Data.ZoneResults[guid, typeof(ZoneResult)].GeologicOutcome.OutcomeBinary;
                    topHeader = string.Format("{0} {1} {2}", "ZONE", zoneAbbreviation, "Geol 1/0");
                    if (z.IsActive)
                    {
                        cols.Add(
                            GetBindedColumn(
                            topHeader,
                            bindingStr,
                            func,
                            "N0",
                            mergedColumn,
                            colorHex2));
                    }
                    i++;
                }

                // The prospect-level notes have no zone index, so the binding path is a fixed
                // string.
                bindingStr = "Data.GeologicOutcome.Notes";
                func = p => p.Data.GeologicOutcome.Notes;
                topHeader = "Prospect Outcome";

                cols.Add(GetBindedColumn(topHeader, bindingStr, func, "", mergedColumn, colorHex2));
            }

            return cols;
        }
    }
}
