/*
 * Builds the read-only grid columns for the filtered trial table and supplies four groups of
 * yes/no conditions over a trial's results. GetBindedColumn makes each column: it binds the cell
 * to a property path, keeps a value-reading delegate in Tag, and applies a header colour. When the
 * column sits under a merged header, it also takes that header's colour and redraws the header's
 * title. The condition methods share one signature, taking an IProspectResult and an int and
 * returning bool. Each reads the commercial outcome of one entry in a result dictionary, keyed by
 * the Guid of the currently selected result, so they depend on SelectedResult being set.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ClosedXML.Excel;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using Microsoft.Win32;
using ReactiveUI;
using Xceed.Wpf.DataGrid;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public partial class FilteredTrialTableViewModel : ReactiveObject
    {
        #region HelperFunctions
        /// <summary>
        /// Builds one read-only, unsortable grid column bound to the property path; the delegate is
        /// kept in Tag so each row's value can also be read without the binding. An empty parentColor
        /// falls back to a light grey, and an empty stringFormat leaves values unformatted.
        /// </summary>
        private Column GetBindedColumn(string field, string inputFieldMethod, Func<TrialDataWithInfo<IProspectResult>, object> method, string stringFormat, MergedColumn parent = null, string parentColor = "")
        {
            // FieldName joins the display text with the parent's FieldName and strips spaces; for
            // example "Net Pay" under a parent named "Zone A" gives "NetPayZoneA". With no parent,
            // parent?.FieldName is null, which string concatenation treats as empty, so it gives
            // "NetPay". Title and Description keep the spaced text. The binding path
            // (inputFieldMethod) and the Tag delegate (method) are passed separately, and nothing
            // here checks that they read the same value.
            var column = new Column
            {
                FieldName = (field + parent?.FieldName).Replace(" ", ""),
                Description = field,
                Title = field,
                TextWrapping = TextWrapping.WrapWithOverflow,
                DisplayMemberBindingInfo = new DataGridBindingInfo() { Path = new PropertyPath(inputFieldMethod), ReadOnly = true },
                ReadOnly = true,
                Tag = method
            };
            // Only an exact empty string skips formatting; a null stringFormat goes to the else
            // branch and yields "{0:}".
            if (stringFormat == "")
            {
                // A null CellContentStringFormat makes the grid show the bound value with its
                // default ToString text.
                column.CellContentStringFormat = null;
            }
            else
            {
                // The caller passes only the format specifier, and it is wrapped here as a
                // composite format item; for example "N2" becomes "{0:N2}", which shows 1234.5 as
                // "1,234.50" under an en-US culture.
                column.CellContentStringFormat = "{0:" + stringFormat + "}";
            }
            // Sorting is switched off for every column built here, whatever the arguments.
            column.AllowSort = false;
            if (parent != null)
            {
                // This link must be set before the later parent branch, because that branch writes
                // through column.ParentMergedColumn and would otherwise dereference null.
                column.ParentMergedColumn = parent;
            }

            if (parentColor == "")
            {
                // After this step parentColor holds the colour actually used, and that value is
                // stored under HeaderColorHex below. An empty argument is therefore stored as the
                // grey, not as an empty string. A null argument is not equal to "" and passes
                // through unchanged.
                parentColor = "#F5F6F7";
            }

            // The resolved colour feeds both the cell template and the title template, so a
            // column's cells and its header are drawn from the same hex value. The cell template
            // also receives 0.2.
            column.CellContentTemplate = VolumetricsUiHelpers.CreateCellContentTemplate(parentColor, 0.2);
            column.TitleTemplate = VolumetricsUiHelpers.CreateTitleContentTemplate(parentColor);

            if (parent != null)
            {
                // A WPF ResourceDictionary returns null for a missing key, so a parent without
                // ParentColorHex yields null here. The ?. and ?? then fall back to "#FFFFFF" and
                // keep the ToString call below from failing. The child copies the parent's colour
                // into its own resources under the same key.
                column.Resources["ParentColorHex"] = parent.Resources["ParentColorHex"]?.ToString() ?? "#FFFFFF";
                // The merged parent's title template is rebuilt every time a child column is
                // created under it. With several children it is replaced once per child, each time
                // from the same parent colour, so the last child built decides the final template
                // object.
                column.ParentMergedColumn.TitleTemplate = VolumetricsUiHelpers.CreateTitleContentTemplate(column.Resources["ParentColorHex"].ToString());
            }

            // Other code can read the resolved header colour from the column itself without
            // recomputing the grey fallback.
            column.Resources["HeaderColorHex"] = parentColor;
            // This stores the raw specifier, such as "N2", not the braced "{0:N2}" form, so an
            // empty argument is kept here as an empty string even though the cell format above was
            // set to null.
            column.Resources["ColumnNumberFormat"] = stringFormat;
            // The returned column is not added to any grid here; the caller places it.
            return column;
        }
        #endregion

        #region ProspectConditions
        /// <summary>
        /// Every ProspectCondition method has this same body. Each looks up ProspectSegmentResults
        /// by SelectedResult.Guid and returns whether that entry's commercial outcome succeeded.
        /// The result depends only on the results argument and the selection at call time, so
        /// changing SelectedResult between calls can change the answer for the same trial.
        /// </summary>
        bool ProspectCondition1(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition2(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition3(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition4(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition5(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition6(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition7(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition8(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition9(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition10(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition11(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition12(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition13(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition14(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition15(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition16(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition17(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition18(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ProspectCondition19(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        /// <summary>
        /// Twenty prospect conditions end here; which number is used does not change the result,
        /// because all twenty read the same entry.
        /// </summary>
        bool ProspectCondition20(IProspectResult results, int n) { return results.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        #endregion

        #region WellConditions
        /// <summary>
        /// The WellCondition methods follow the prospect pattern but index WellResults, so
        /// SelectedResult.Guid must be a key of the well result dictionary for these to find an
        /// entry.
        /// </summary>
        bool WellCondition1(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition2(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition3(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition4(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition5(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition6(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition7(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition8(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition9(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition10(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition11(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition12(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition13(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition14(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition15(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool WellCondition16(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        /// <summary>
        /// There are seventeen well conditions, all with this same body, so any one of them answers
        /// the same way for a given trial and selection.
        /// </summary>
        bool WellCondition17(IProspectResult results, int n) { return results.WellResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        #endregion

        #region StratLevelConditions
        /// <summary>
        /// The StratLevelCondition methods read StratigraphicLevelResults with the same selected
        /// Guid, so they test the stratigraphic-level outcome rather than a well or segment
        /// outcome.
        /// </summary>
        bool StratLevelCondition1(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition2(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition3(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition4(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition5(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition6(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition7(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition8(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition9(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition10(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition11(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition12(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition13(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition14(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition15(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition16(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool StratLevelCondition17(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        /// <summary>
        /// There are eighteen stratigraphic-level conditions, and each gives the same answer as the
        /// first for the same inputs.
        /// </summary>
        bool StratLevelCondition18(IProspectResult results, int n) { return results.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        #endregion

        #region ZoneConditions
        /// <summary>
        /// The ZoneCondition methods index BookResults, not a dictionary named for zones. They test
        /// that entry's commercial outcome with the same selected Guid.
        /// </summary>
        bool ZoneCondition1(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition2(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition3(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition4(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition5(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition6(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition7(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition8(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition9(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition10(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition11(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition12(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition13(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition14(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition15(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition16(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition17(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition18(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        bool ZoneCondition19(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        /// <summary>
        /// There are twenty zone conditions with identical bodies; like the other groups, each one
        /// reads SelectedResult when it is called, not when a column is built.
        /// </summary>
        bool ZoneCondition20(IProspectResult results, int n) { return results.BookResults[SelectedResult.Guid].CommercialOutcome.IsSuccessful; }
        #endregion
    }
}
