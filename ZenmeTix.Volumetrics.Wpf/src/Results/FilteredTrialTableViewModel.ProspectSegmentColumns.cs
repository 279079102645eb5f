/*
 * Builds the grid columns that show one prospect segment's results in the filtered trial table.
 * CreateProspectSegmentColumns creates several merged parent columns that act as header groups.
 * Under each group it adds child columns through GetBindedColumn, giving each a title, a binding
 * path string, a value accessor, a format string, its parent and a color. Every path and accessor
 * except Trial Info indexes ProspectSegmentResults with SelectedResult.Guid, so a SelectedResult
 * must be available before the method runs. After the explicit groups it appends the outcome and
 * zone EUR column sets, then increments the UpdateColumns counter.
 */
using System;
using System.Linq;
using System.Windows;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics;
using static ZenmeTix.Volumetrics.Helpers;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf;
using ReactiveUI;
using Xceed.Wpf.DataGrid;
using System.Collections.Generic;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public partial class FilteredTrialTableViewModel : ReactiveObject
    {
        /*********************
         * Creating Prospect Segment Columns
         */
        private void CreateProspectSegmentColumns()
        {
            // First header group, for the trial number and trial info. FieldName names the group,
            // and Title is the header text.
            var ParentColumn = new MergedColumn()
            {
                FieldName = "TrialInfo",
                Description = "Trial Info",
                Title = "Trial Info"
            };
            // The group's color is stored under the ParentColorHex key in the parent's own
            // Resources, separately from the hex string passed to each child.
            ParentColumn.Resources["ParentColorHex"] = "#A6A6A6";
            // This one value is passed as the color argument for every child column in this
            // method, including the children of the later groups.
            var ParentHexLight = "#A6A6A6";

            // The binding string and the accessor lambda describe the same member by two routes: a
            // text path for the grid and compiled code for reading values. If one changes, the
            // other must match. "N0" is the standard .NET format for a number with group
            // separators and no decimals, so 12345.6 shows as "12,346".
            TableColumns.Add(GetBindedColumn("Trial", BuildProspectSegmentBindingString(c => c.PseudoTrialNumber), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].PseudoTrialNumber, "N0", ParentColumn, ParentHexLight));
            // Trial Info is read from the row's own TrialInfo, not from ProspectSegmentResults, so
            // it builds its path with NameOf directly instead of the segment helper. If NameOf
            // returns null, the path becomes an empty string. The format string is empty.
            TableColumns.Add(GetBindedColumn("Trial Info", NameOf<TrialDataWithInfo<ProspectResult>>.Full(c => c.TrialInfo.ValueAndPercentile) ?? "", x => x.TrialInfo.ValueAndPercentile, "", ParentColumn, ParentHexLight));

            // Second header group, holding the geologic and commercial outcome flags for the
            // segment.
            var ParentColumnOutcome = new MergedColumn()
            {
                FieldName = "ProspectSegmentOutcome",
                Description = "Prospect Segment Outcome",
                Title = "Prospect Segment Outcome"
            };
            ParentColumnOutcome.Resources["ParentColorHex"] = "#A6A6A6";
            // Geologic and commercial outcomes are separate members of the segment result. Each
            // OutcomeBinary value is shown with "N0", so it displays as a whole number.
            TableColumns.Add(GetBindedColumn("Prospect Segment Geologic Outcome", BuildProspectSegmentBindingString(c => c.GeologicOutcome.OutcomeBinary), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].GeologicOutcome.OutcomeBinary, "N0", ParentColumnOutcome, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Prospect Segment Commercial Outcome", BuildProspectSegmentBindingString(c => c.CommercialOutcome.OutcomeBinary), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.OutcomeBinary, "N0", ParentColumnOutcome, ParentHexLight));

            // This group's FieldName, ProspectSegmentEURResources, differs from its Title. Code
            // that looks up the group by field name must use the FieldName.
            var ParentColumnTotalResources = new MergedColumn()
            {
                FieldName = "ProspectSegmentEURResources",
                Description = "Prospect Segment Total Resources",
                Title = "Prospect Segment Total Resources"
            };
            ParentColumnTotalResources.Resources["ParentColorHex"] = "#A6A6A6";

            // Unit suffix strings such as OilEURTotalString are class members appended to the
            // header text. Changing one changes the title of every column that uses it.
            TableColumns.Add(GetBindedColumn("In-Place Oil Equivalent" + OilEURTotalString, BuildProspectSegmentBindingString(c => c.Resources.InPlaceOilEquivalent), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceOilEquivalent, "N0", ParentColumnTotalResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("In-Place Gas Equivalent" + GasEURTotalString, BuildProspectSegmentBindingString(c => c.Resources.InPlaceGasEquivalent), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceGasEquivalent, "N0", ParentColumnTotalResources, ParentHexLight));
            // Geologic columns read from Resources and commercial columns from
            // CommercialResources, so each geologic/commercial pair differs only in that first
            // member of the path.
            TableColumns.Add(GetBindedColumn("Geologic HC Equivalent EUR" + EURAbbreviation, BuildProspectSegmentBindingString(c => c.Resources.HCEquivalentEUR), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.HCEquivalentEUR, "N0", ParentColumnTotalResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Commercial HC Equivalent EUR" + EURAbbreviation, BuildProspectSegmentBindingString(c => c.CommercialResources.HCEquivalentEUR), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR, "N0", ParentColumnTotalResources, ParentHexLight));
            // The liquid and gas totals come in geologic/commercial pairs, added one after the
            // other, so each pair appears side by side in TableColumns.
            TableColumns.Add(GetBindedColumn("Total Liquid Resources" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.TotalLiquids), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.TotalLiquids, "N0", ParentColumnTotalResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Commercial Total Liquid Resources" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.CommercialResources.TotalLiquids), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].CommercialResources.TotalLiquids, "N0", ParentColumnTotalResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Total Gas Resources" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.TotalGas), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.TotalGas, "N0", ParentColumnTotalResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Commercial Total Gas Resources" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.CommercialResources.TotalGas), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].CommercialResources.TotalGas, "N0", ParentColumnTotalResources, ParentHexLight));

            // Third header group, for individual product volumes: in-place amounts first, then the
            // recovered and sales amounts.
            var ParentColumnProductResources = new MergedColumn()
            {
                FieldName = "ProspectSegmentResources",
                Description = "Prospect Segment Product Resources",
                Title = "Prospect Segment Product Resources",
            };
            ParentColumnProductResources.Resources["ParentColorHex"] = "#A6A6A6";
            TableColumns.Add(GetBindedColumn("Oil In-Place" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.InPlaceOilEUR), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceOilEUR, "N0", ParentColumnProductResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Solution Gas In-Place" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.InPlaceSolutionGasEUR), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceSolutionGasEUR, "N0", ParentColumnProductResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Condensate from Solution Gas In-Place", BuildProspectSegmentBindingString(c => c.Resources.InPlaceCondensateFromSolutionGasEUR), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceCondensateFromSolutionGasEUR, "N0", ParentColumnProductResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Gas In-Place" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.InPlaceGasRawEUR), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceGasRawEUR, "N0", ParentColumnProductResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Condensate from Raw Gas In-Place" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.InPlaceCondensateFromRawGasEUR), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceCondensateFromRawGasEUR, "N0", ParentColumnProductResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Oil" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.OilEUR), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.OilEUR, "N0", ParentColumnProductResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Raw Solution Gas from Oil" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.RecoverableRawSolutionGas), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.RecoverableRawSolutionGas, "N0", ParentColumnProductResources, ParentHexLight));
            // Raw solution gas and sales solution gas are separate members,
            // RecoverableRawSolutionGas and SolutionGasSalesCalculated, shown in adjacent columns.
            TableColumns.Add(GetBindedColumn("Sales Solution Gas from Oil" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.SolutionGasSalesCalculated), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.SolutionGasSalesCalculated, "N0", ParentColumnProductResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Condensate from Solution Gas" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.CondensateFromSolutionGasCalculated), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.CondensateFromSolutionGasCalculated, "N0", ParentColumnProductResources, ParentHexLight));
            // Non-associated gas follows the same raw-then-sales order as solution gas above.
            TableColumns.Add(GetBindedColumn("Raw Non-Associated Gas" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.RecoverableRawGasEUR), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.RecoverableRawGasEUR, "N0", ParentColumnProductResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Sales Non-Associated Gas" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.RecoverableSalesGas), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.RecoverableSalesGas, "N0", ParentColumnProductResources, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Condensate from Raw Gas" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.CondensateFromRawGasCalculated), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.CondensateFromRawGasCalculated, "N0", ParentColumnProductResources, ParentHexLight));

            // Fourth header group, for rock volumes. Each title carries the VolumeStr suffix.
            var ParentColumnRockVolumes = new MergedColumn()
            {
                FieldName = "RockVolumes",
                Description = "Rock Volumes",
                Title = "Rock Volumes"
            };
            ParentColumnRockVolumes.Resources["ParentColorHex"] = "#A6A6A6";

            // Rock volumes come in gross and net sets, each listed as total, oil and gas, all read
            // from Resources.
            TableColumns.Add(GetBindedColumn("Gross Rock Volume" + VolumeStr, BuildProspectSegmentBindingString(c => c.Resources.GrossRockVolume), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.GrossRockVolume, "N0", ParentColumnRockVolumes, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Gross Oil Rock Volume" + VolumeStr, BuildProspectSegmentBindingString(c => c.Resources.GrossOilRockVolume), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.GrossOilRockVolume, "N0", ParentColumnRockVolumes, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Gross Gas Rock Volume" + VolumeStr, BuildProspectSegmentBindingString(c => c.Resources.GrossGasRockVolume), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.GrossGasRockVolume, "N0", ParentColumnRockVolumes, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Net Rock Volume" + VolumeStr, BuildProspectSegmentBindingString(c => c.Resources.NetRockVolume), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.NetRockVolume, "N0", ParentColumnRockVolumes, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Net Oil Rock Volume" + VolumeStr, BuildProspectSegmentBindingString(c => c.Resources.NetOilRockVolume), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.NetOilRockVolume, "N0", ParentColumnRockVolumes, ParentHexLight));
            TableColumns.Add(GetBindedColumn("Net Gas Rock Volume" + VolumeStr, BuildProspectSegmentBindingString(c => c.Resources.NetGasRockVolume), x => x.Data.ProspectSegmentResults[SelectedResult.Guid].Resources.NetGasRockVolume, "N0", ParentColumnRockVolumes, ParentHexLight));


            // These helper sets are added after the explicit columns, so in TableColumns they
            // follow the rock volume group in this order: outcomes, zone geologic EUR, zone
            // commercial EUR.
            TableColumns.AddRange(GetOutcomeColumns());
            TableColumns.AddRange(GetZoneGeologicEURColumns());
            TableColumns.AddRange(GetZoneCommercialEURColumns());

            // The counter is incremented only once, after every column has been added, not after
            // each addition.
            UpdateColumns++;
        }
        /// <summary>
        /// Turns a member expression on AggregateResult into a text binding path under the selected
        /// segment's entry. The path is the prefix below joined with the member path that
        /// NameOf&lt;AggregateResult&gt;.Full produces for the expression. The lambda returns
        /// object, so value-type members such as doubles can be passed as well.
        /// </summary>
        private string BuildProspectSegmentBindingString(System.Linq.Expressions.Expression<Func<AggregateResult, object>> expression)
        {
            // Guid.ToString() with no argument uses the "D" format: 32 hex digits in hyphenated
            // groups, with no braces or quotes. The key goes unquoted inside the indexer brackets,
            // and the prefix ends with a dot so the member path can be appended directly.
            string runString = "Data.ProspectSegmentResults[" + SelectedResult.Guid.ToString() + "].";
            string memberString = NameOf<AggregateResult>.Full(expression);
            // Because the Guid is read on each call, the path reflects whatever SelectedResult is
            // at the time the columns are built.
            return runString + memberString;
        }
    }
}
