/*
 * Builds the column layout for a table of unfiltered trial results and turns it into a DataTable.
 * The constructor loads the stored trial results and builds columns for the starting selection.
 * Each later non-null change of SelectedResult clears and rebuilds the columns, then increments
 * UpdateColumns so observers know the layout changed. SilentlySetResultAndBuildColumns rebuilds
 * without raising either notification. GetDataTable turns each column into a DataColumn and fills
 * one row per result using the function stored in each column's Tag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using Xceed.Wpf.DataGrid;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable
{
    public partial class UnfilteredTrialTableViewModel : ReactiveObject
    {
        /// <summary>
        /// Column order matters: GetDataTable relies on position here matching DataColumn position,
        /// and every rebuild clears this list first so columns are not appended twice.
        /// </summary>
        public List<Column> TableColumns { get; set; } = new List<Column>();

        public ResultsViewModel ResultsVM { get; set; }

        private ResultsSelectionItem _SelectedResult;
        public ResultsSelectionItem SelectedResult
        {
            get => _SelectedResult;
            set => this.RaiseAndSetIfChanged(ref _SelectedResult, value);
        }

        /// <summary>
        /// Only the change matters, not the number itself; it is bumped after each notified rebuild
        /// so bound views can refresh their columns.
        /// </summary>
        private int _UpdateColumns;
        public int UpdateColumns
        {
            get => _UpdateColumns;
            set => this.RaiseAndSetIfChanged(ref _UpdateColumns, value);
        }

        /// <summary>
        /// Each entry becomes one row of the table built by GetDataTable.
        /// </summary>
        private List<IProspectResult> _Resources;
        public List<IProspectResult> Resources
        {
            get => _Resources;
            set => this.RaiseAndSetIfChanged(ref _Resources, value);
        }

        #region String Properties
        /// <summary>
        /// These properties read ResultsVM on every access, so they reflect the prospect's current
        /// unit settings.
        /// </summary>
        private string GasProductStr => $" ({ResultsVM.Prospect.Config.ProspectUnits.GasBaseUnitString})";

        private string OilProductStr => $" ({ResultsVM.Prospect.Config.ProspectUnits.OilBaseUnitString})";

        private string EURAbbreviation => $" ({ResultsVM.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv})";

        private string OilEURTotalString => $" ({ResultsVM.Prospect.Config.ProspectUnits.GetEquivalentStringAbrv(ResultsVM.Prospect.Config.ProspectUnits.LiquidUnit)})";

        private string GasEURTotalString => $" ({ResultsVM.Prospect.Config.ProspectUnits.GetEquivalentStringAbrv(ResultsVM.Prospect.Config.ProspectUnits.GasUnit)})";

        private string OilProductTotalString => $" ({ResultsVM.Prospect.Config.ProspectUnits.LiquidUnitStringAbrv})";

        private string GasProductTotalString => $" ({ResultsVM.Prospect.Config.ProspectUnits.GasUnitStringAbrv})";

        private string CO2TotalString => $" ({ResultsVM.Prospect.Config.ProspectUnits.CO2UnitsStringAbrv})";

        private string CO2TotalByAreaString => $" ({ResultsVM.Prospect.Config.ProspectUnits.CO2UnitsStringAbrv}/{ResultsVM.Prospect.Config.ProspectUnits.AreaUnitsStringAbrv})";

        private string CO2TotalGasString => $" (BCF)";

        private string CO2TotalGasByAreaString => $" (BCF/{ResultsVM.Prospect.Config.ProspectUnits.AreaUnitsStringAbrv})";

        private string PercentStr => $" (%)";

        private string AreaStr => $" ({ResultsVM.Prospect.Config.ProspectUnits.AreaUnitsString})";

        private string DepthStr => $" ({ResultsVM.Prospect.Config.ProspectUnits.DepthAndThicknessUnitsString})";

        private string VolumeStr => $" ({ResultsVM.Prospect.Config.ProspectUnits.RockVolumeUnitsString})";

        private string GasYieldStr => $" ({ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_Gas})";

        private string OilYieldStr => $" ({ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_Oil})";

        private string SolGasStr => $" ({ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_SolutionGas})";

        private string CondStr => $" ({ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_Cond})";

        private string FVFStr => $" ({ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_FVF})";

        private string GEFStr => $" ({ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_GEF})";

        /// <summary>
        /// Unlike the properties above, these fields are evaluated once, before the constructor
        /// body runs, from Lookup.ActiveProspect() rather than ResultsVM, so later unit changes do
        /// not reach them.
        /// </summary>
        private string CO2StorageYieldStr = $" ({(Lookup.ActiveProspect()).Config.ProspectUnits.CO2UnitString_CO2StorageYieldStr})";

        private string CO2MassStr = $" ({(Lookup.ActiveProspect()).Config.ProspectUnits.CO2UnitsStringAbrv})";

        private string CO2DensityStr = $" ({(Lookup.ActiveProspect()).Config.ProspectUnits.CO2UnitString_CO2DensityStr})";

        private string PressureStr = $" ({(Lookup.ActiveProspect()).Config.ProspectUnits.PressureUnitStr})";

        private string CompressibilityStr = $" ({(Lookup.ActiveProspect()).Config.ProspectUnits.CompressibilityUnitStr})";

        #endregion

        public UnfilteredTrialTableViewModel(ResultsViewModel resultsViewModel, ResultsSelectionItem selectedResult)
        {
            ResultsVM = resultsViewModel;
            _SelectedResult = selectedResult;
            // Skip(1) drops the first stored trial entry, so only the remaining entries become
            // table rows.
            Resources = ResultsVM.UnfilteredTrialDataStorage.GetTrialData(
                ResultsVM.Prospect, x => x.Results)
                .Skip(1).ToList();
            // Skip(1) ignores the value WhenAnyValue emits on subscription, so the columns are not
            // built twice; the call below handles the initial build. A null selection keeps the
            // current columns.
            this.WhenAnyValue(x => x.SelectedResult).Skip(1).Subscribe(_ =>
            {
                if (SelectedResult == null) return;
                TableColumns.Clear();
                SetupTableColumns();
            });
            SetupTableColumns();
        }

        /// <summary>
        /// Each type is checked separately. A selection type that matches no branch adds no
        /// columns, but the counter is still bumped when notifying.
        /// </summary>
        private void SetupTableColumns(bool notifyUpdateCounter = true)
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

            if (notifyUpdateCounter) UpdateColumns++;
        }

        /// <summary>
        /// Writing the backing field skips RaiseAndSetIfChanged, so the WhenAnyValue subscription
        /// does not fire. Passing false also leaves UpdateColumns unchanged.
        /// </summary>
        internal void SilentlySetResultAndBuildColumns(ResultsSelectionItem result)
        {
            TableColumns.Clear();
            _SelectedResult = result;
            SetupTableColumns(false);
        }

        public DataTable GetDataTable()
        {
            DataTable table = new DataTable(SelectedResult.AbbreviatedName);
            table.ExtendedProperties["HasParents"] = true;
            table.ExtendedProperties["UseParentAndHeaderBorders"] = true;

            foreach (Column column in this.TableColumns)
            {
                // The name joins parent and header titles with a pilcrow, so the same header under
                // different parents stays unique within the DataTable. For example, parent "Oil"
                // and title "P50" give "Oil¶P50". A column with a format string is typed double,
                // otherwise string.
                var toAdd = new DataColumn(column.ParentMergedColumn.Title.ToString() + "¶" + column.Title.ToString(), column.CellContentStringFormat == null? typeof(string) : typeof(double));

                toAdd.ExtendedProperties["HeaderTitle"] = column.Title.ToString();
                toAdd.ExtendedProperties["ParentTitle"] = column.ParentMergedColumn.Title.ToString();

                // A missing or null resource entry becomes an empty string, so export code always
                // finds a value.
                toAdd.ExtendedProperties["ParentColorHex"] = column.Resources["ParentColorHex"]?.ToString() ?? "";
                toAdd.ExtendedProperties["HeaderColorHex"] = column.Resources["HeaderColorHex"]?.ToString() ?? "";
                toAdd.ExtendedProperties["ColumnNumberFormat"] = column.Resources["ColumnNumberFormat"]?.ToString() ?? "";
                toAdd.ExtendedProperties["UseColumnBorders"] = true;
                toAdd.ExtendedProperties["UseHeaderWrap"] = true;

                table.Columns.Add(toAdd);
            }

            // The index advances for every column, including those without a function, so it stays
            // aligned with the DataTable column order.
            int colIndex = -1;
            foreach (Column column in this.TableColumns)
            {
                colIndex++;
                // Tag must hold a Func<IProspectResult, object> or null. This cast sits outside
                // the try block, so any other type throws.
                var function = (Func<IProspectResult, object>)column.Tag;
                if (function != null)
                {
                    int rowIndex = 0;
                    try
                    {
                        // ToList runs the function over every result before anything is written.
                        // If any result throws, that whole column stays empty while other columns
                        // still fill.
                        var results = Resources.Select(function).ToList();
                        foreach (var result in results)
                        {
                            // Rows are added by the first column that has values, and later
                            // columns write into those same rows. For example, with three results
                            // the first function column adds rows 0–2 and each later one fills
                            // them.
                            if (table.Rows.Count <= rowIndex) table.Rows.Add(Array.Empty<object>());
                            table.Rows[rowIndex][colIndex] = result;
                            rowIndex++;
                        }
                    }
                    catch (Exception)
                    {
                        //Value not available
                    }

                }

            }
            // Cells whose column had no function, or whose function failed, remain DBNull.
            return table;
        }
    }
}
