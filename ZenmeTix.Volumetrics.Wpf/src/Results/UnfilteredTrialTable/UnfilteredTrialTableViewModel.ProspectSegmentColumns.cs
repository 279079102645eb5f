/*
 * Builds the column layout of the parent trial table for the selected prospect segment by
 * appending columns to TableColumns in display order. Columns sit under MergedColumn group
 * headers, and each group carries a ParentColorHex resource. Each column comes from
 * GetBindedColumn with two descriptions of one value: a binding path that
 * BuildProspectSegmentBindingString prefixes with ProspectSegmentResults[guid], and a getter
 * lambda that indexes ProspectSegmentResults by SelectedResult.Guid.
 * GetProspectSegmentOutcomeColumns adds a geologic 1/0 column for each active member zone of the
 * segment. TableColumns, SelectedResult and ResultsVM.Prospect must be set before
 * CreateProspectSegmentColumns runs.
 */
using static ZenmeTix.Volumetrics.Helpers;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using Xceed.Wpf.DataGrid;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable
{
    public partial class UnfilteredTrialTableViewModel : ReactiveObject
    {
        #region methods

        /// <summary>
        /// For parent table
        /// </summary>
        private void CreateProspectSegmentColumns()
        {
            // This one local color goes to the first two group headers and to every column added
            // in this method.
            string ParentColorHex = "#a6a6a6";
            // Group header for the trial number and the two outcome flags. The columns are linked
            // to it by passing it to GetBindedColumn, not by adding them to it here.
            MergedColumn mergedProspectSegmentOutcomeColumn = new MergedColumn
            {
                FieldName = "ProspectSegmentOutcome",
                Description = "Prospect Segment Outcome",
                Title = "Prospect Segment Outcome",
                Resources =
                {
                    {"ParentColorHex", ParentColorHex }
                },
            };

            // Each call passes a header, a binding path, a getter for the same value, a format, a
            // group and a color. N0 is the standard .NET numeric format for whole numbers with
            // group separators, for example 1234567.8 shown as 1,234,568 in en-US. The path string
            // fixes SelectedResult.Guid as it is now. The getter lambda reads SelectedResult again
            // on each call, so the two agree only while SelectedResult keeps the same Guid.
            TableColumns.Add(GetBindedColumn("Trial #", BuildProspectSegmentBindingString(c => c.PseudoTrialNumber), x => x.ProspectSegmentResults[SelectedResult.Guid].PseudoTrialNumber, "N0", mergedProspectSegmentOutcomeColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Prospect Geologic Outcome", BuildProspectSegmentBindingString(c => c.GeologicOutcome.OutcomeBinary), x => x.ProspectSegmentResults[SelectedResult.Guid].GeologicOutcome.OutcomeBinary, "N0", mergedProspectSegmentOutcomeColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Prospect Commercial Outcome", BuildProspectSegmentBindingString(c => c.CommercialOutcome.OutcomeBinary), x => x.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.OutcomeBinary, "N0", mergedProspectSegmentOutcomeColumn, ParentColorHex));

            // Group for total resources. Geologic values read Resources and commercial values read
            // CommercialResources of the same segment result.
            MergedColumn mergedProspectSegmentEURColumn = new MergedColumn
            {
                FieldName = "ProspectSegmentEURResources",
                Description = "Prospect Segment Total Resources",
                Title = "Prospect Segment Total Resources",
                Resources =
                {
                    {"ParentColorHex", ParentColorHex }
                },
            };

            // The unit label member is joined to the header by plain concatenation with no space
            // added, so any separator must already be inside that label string.
            TableColumns.Add(GetBindedColumn("In-Place Oil Equivalent" + OilEURTotalString, BuildProspectSegmentBindingString(c => c.Resources.InPlaceOilEquivalent), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceOilEquivalent, "N0", mergedProspectSegmentEURColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("In-Place Gas Equivalent" + GasEURTotalString, BuildProspectSegmentBindingString(c => c.Resources.InPlaceGasEquivalent), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceGasEquivalent, "N0", mergedProspectSegmentEURColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Geologic HC Equivalent EUR" + EURAbbreviation, BuildProspectSegmentBindingString(c => c.Resources.HCEquivalentEUR), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.HCEquivalentEUR, "N0", mergedProspectSegmentEURColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Commercial HC Equivalent EUR" + EURAbbreviation, BuildProspectSegmentBindingString(c => c.CommercialResources.HCEquivalentEUR), x => x.ProspectSegmentResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR, "N0", mergedProspectSegmentEURColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Total Liquid Resources" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.TotalLiquids), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.TotalLiquids, "N0", mergedProspectSegmentEURColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Commercial Total Liquid Resources" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.CommercialResources.TotalLiquids), x => x.ProspectSegmentResults[SelectedResult.Guid].CommercialResources.TotalLiquids, "N0", mergedProspectSegmentEURColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Total Gas Resources" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.TotalGas), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.TotalGas, "N0", mergedProspectSegmentEURColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Commercial Total Gas Resources" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.CommercialResources.TotalGas), x => x.ProspectSegmentResults[SelectedResult.Guid].CommercialResources.TotalGas, "N0", mergedProspectSegmentEURColumn, ParentColorHex));


            // This group and the rock volume group put the color literal in their resource instead
            // of ParentColorHex. Both hold the same text now, so changing only the local would
            // leave these two groups on the old value.
            MergedColumn mergedProspectSegmentProductColumn = new MergedColumn
            {
                FieldName = "ProspectSegmentResources",
                Description = "Prospect Segment Product Resources",
                Title = "Prospect Segment Product Resources",
                Resources =
                {
                    {"ParentColorHex", "#a6a6a6" }
                },
            };

            // The in-place quantities come first within the product group, and their display order
            // follows the order of these calls.
            TableColumns.Add(GetBindedColumn("Oil In-Place" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.InPlaceOilEUR), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceOilEUR, "N0", mergedProspectSegmentProductColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Gas In-Place" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.InPlaceGasRawEUR), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceGasRawEUR, "N0", mergedProspectSegmentProductColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Solution Gas In-Place" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.InPlaceSolutionGasEUR), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceSolutionGasEUR, "N0", mergedProspectSegmentProductColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Condensate from Solution Gas In-Place", BuildProspectSegmentBindingString(c => c.Resources.InPlaceCondensateFromSolutionGasEUR), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceCondensateFromSolutionGasEUR, "N0", mergedProspectSegmentProductColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Condensate from Raw Gas In-Place" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.InPlaceCondensateFromRawGasEUR), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.InPlaceCondensateFromRawGasEUR, "N0", mergedProspectSegmentProductColumn, ParentColorHex));


            // Recoverable quantities start here but stay in the same product group as the in-place
            // columns above.
            TableColumns.Add(GetBindedColumn("Oil" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.OilEUR), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.OilEUR, "N0", mergedProspectSegmentProductColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Raw Solution Gas from Oil" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.RecoverableRawSolutionGas), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.RecoverableRawSolutionGas, "N0", mergedProspectSegmentProductColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Sales Solution Gas from Oil" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.SolutionGasSalesCalculated), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.SolutionGasSalesCalculated, "N0", mergedProspectSegmentProductColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Condensate from Solution Gas" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.CondensateFromSolutionGasCalculated), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.CondensateFromSolutionGasCalculated, "N0", mergedProspectSegmentProductColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Raw Non-Associated Gas" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.RecoverableRawGasEUR), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.RecoverableRawGasEUR, "N0", mergedProspectSegmentProductColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Sales Non-Associated Gas" + GasProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.RecoverableSalesGas), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.RecoverableSalesGas, "N0", mergedProspectSegmentProductColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Condensate from Raw Gas" + OilProductTotalString, BuildProspectSegmentBindingString(c => c.Resources.CondensateFromRawGasCalculated), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.CondensateFromRawGasCalculated, "N0", mergedProspectSegmentProductColumn, ParentColorHex));

            MergedColumn mergedRockVolumesColumn = new MergedColumn
            {
                FieldName = "RockVolumes",
                Description = "Rock Volumes",
                Title = "Rock Volumes",
                Resources =
                {
                    {"ParentColorHex", "#a6a6a6" }
                },
            };

            // VolumeStr is appended to every rock volume header. All six columns read from
            // Resources: the gross volume with its oil and gas split, then the net equivalents.
            TableColumns.Add(GetBindedColumn("Gross Rock Volume" + VolumeStr, BuildProspectSegmentBindingString(c => c.Resources.GrossRockVolume), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.GrossRockVolume, "N0", mergedRockVolumesColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Gross Oil Rock Volume" + VolumeStr, BuildProspectSegmentBindingString(c => c.Resources.GrossOilRockVolume), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.GrossOilRockVolume, "N0", mergedRockVolumesColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Gross Gas Rock Volume" + VolumeStr, BuildProspectSegmentBindingString(c => c.Resources.GrossGasRockVolume), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.GrossGasRockVolume, "N0", mergedRockVolumesColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Net Rock Volume" + VolumeStr, BuildProspectSegmentBindingString(c => c.Resources.NetRockVolume), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.NetRockVolume, "N0", mergedRockVolumesColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Net Oil Rock Volume" + VolumeStr, BuildProspectSegmentBindingString(c => c.Resources.NetOilRockVolume), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.NetOilRockVolume, "N0", mergedRockVolumesColumn, ParentColorHex));
            TableColumns.Add(GetBindedColumn("Net Gas Rock Volume" + VolumeStr, BuildProspectSegmentBindingString(c => c.Resources.NetGasRockVolume), x => x.ProspectSegmentResults[SelectedResult.Guid].Resources.NetGasRockVolume, "N0", mergedRockVolumesColumn, ParentColorHex));

            //this should happen last, so that the columns are in order
            TableColumns.AddRange(GetProspectSegmentOutcomeColumns());
            // The zone EUR lists go after the geologic outcome group, so zone EUR columns display
            // to the right of the per-zone outcome columns.
            TableColumns.AddRange(GetZoneGeologicEURColumns());
            TableColumns.AddRange(GetZoneCommercialEURColumns());
        }

        /// <summary>
        /// Builds the Geologic Outcomes group: a segment-level 1/0 column, one 1/0 column per
        /// active member zone, then the notes columns.
        /// </summary>
        private List<Column> GetProspectSegmentOutcomeColumns()
        {
            // Columns collect in a local list that the caller appends with AddRange, so none reach
            // TableColumns until the whole group is built.
            List<Column> outcomeColumns = new List<Column>();

            MergedColumn mergedGeologicOutcomesColumn = new MergedColumn
            {
                FieldName = "GeologicOutcomes",
                Description = "Geologic Outcomes",
                Title = "Geologic Outcomes",
                Resources =
                {
                    {"ParentColorHex", "#a6a6a6" }
                },
            };

            // Color for the segment-level columns of this group. Per-zone columns use the zone's
            // own ColorHex instead.
            string TempColorHEX = "#a6a6a6";


            // The value getter and the binding string both go through ProspectSegmentResults,
            // so the two read the same path for this column.
            outcomeColumns.Add(GetBindedColumn("Prospect Segment 1/0", BuildProspectSegmentBindingString(x => x.GeologicOutcome.OutcomeBinary), c => c.ProspectSegmentResults[SelectedResult.Guid].GeologicOutcome.OutcomeBinary, "N0", mergedGeologicOutcomesColumn, TempColorHEX));



            // If no segment has the selected Guid, FirstOrDefault yields null and reading
            // ZoneMembers throws NullReferenceException, so SelectedResult must name an existing
            // prospect segment.
            foreach (Guid guid in ResultsVM.Prospect.Data.ProspectSegments.Where(x => x.Guid == SelectedResult.Guid).FirstOrDefault().ZoneMembers)
            {
                // Header example: a zone abbreviation of "A" gives "ZONE A Geol", and the column
                // title becomes "ZONE A Geol 1/0".
                string zoneAbbreviation2 = ResultsVM.Prospect.Data.Zones[guid].Abbreviation;
                string headername2 = "ZONE " + zoneAbbreviation2 + " Geol";
                // Results are keyed by the zone's Uid, not by the member Guid used to find the
                // zone. zoneID2 is declared inside the loop, so each getter lambda captures its
                // own zone id.
                Guid zoneID2 = ResultsVM.Prospect.Data.Zones[guid].Uid;

                string zColor = ResultsVM.Prospect.Data.Zones[guid].ColorHex;

                // Inactive zones get no column, and the header and color computed above are
                // dropped.
                if (ResultsVM.Prospect.Data.Zones[guid].IsActive)
                {
                    // The path has no ProspectSegmentResults prefix. For a zone Uid u it reads
                    // ZoneResults[u].GeologicOutcome.OutcomeBinary, with u in the default
                    // hyphenated Guid format. The getter casts the row to
                    // IHasZoneResultsCollection and indexes with the Uid and typeof(ZoneResult). A
                    // row that does not implement that interface makes the cast throw
                    // InvalidCastException.
                    outcomeColumns.Add(GetBindedColumn(headername2 + " 1/0", string.Format("{0}[{1}].{2}.{3}", nameof(IHasZoneResultsCollection.ZoneResults), zoneID2, nameof(IZoneResult.GeologicOutcome), "OutcomeBinary"), c => ((IHasZoneResultsCollection)c).ZoneResults[zoneID2, typeof(ZoneResult)].GeologicOutcome.OutcomeBinary, "N0", mergedGeologicOutcomesColumn, zColor));

                }
            }



            // The notes columns pass an empty format string instead of N0 and keep the group color
            // rather than a zone color.
            outcomeColumns.Add(GetBindedColumn("Geologic Success Zones", BuildProspectSegmentBindingString(x => x.GeologicOutcome.Notes), c => c.ProspectSegmentResults[SelectedResult.Guid].GeologicOutcome.Notes, "", mergedGeologicOutcomesColumn, TempColorHEX));

            // The commercial notes column is added only when the prospect threshold is active.
            // Otherwise the group ends with the geologic notes column.
            if (ResultsVM.Prospect.Config.ProspectThreshold.IsActive)
            {
                outcomeColumns.Add(GetBindedColumn("Commercial Success Zones", BuildProspectSegmentBindingString(x => x.CommercialOutcome.Notes), c => c.ProspectSegmentResults[SelectedResult.Guid].CommercialOutcome.Notes, "", mergedGeologicOutcomesColumn, TempColorHEX));
            }

            return outcomeColumns;
        }


        /// <summary>
        /// The expression over AggregateResult is used here only to be passed to
        /// NameOf&lt;AggregateResult&gt;.Full, which supplies the member path part of the binding
        /// string.
        /// </summary>
        private string BuildProspectSegmentBindingString(System.Linq.Expressions.Expression<Func<AggregateResult, object>> expression)
        {
            // Guid.ToString() uses the default format of 32 hex digits in groups of 8-4-4-4-12, so
            // the prefix looks like ProspectSegmentResults[xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx].
            // with a trailing dot.
            string SegString = "ProspectSegmentResults[" + SelectedResult.Guid.ToString() + "].";
            // The result is the prefix followed by the path this call returns. The binding and the
            // caller's getter lambda show the same value only if this path names the same members
            // the lambda reads.
            string orginalString = NameOf<AggregateResult>.Full(expression);
            return SegString + orginalString;
        }
        #endregion
    }
}
