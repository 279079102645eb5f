/*
 * Builds the per-well columns of the unfiltered trial table for the well chosen in SelectedResult.
 * CreateWellColumns appends them to TableColumns in a fixed order of groups. Each group hangs
 * under a MergedColumn header that is passed to GetBindedColumn as the parent, and the column
 * lists from the outcome and zone EUR helpers follow. Every column carries two routes to the same
 * value: a string path from BuildWellBindingString with the well Guid embedded, and a lambda that
 * indexes WellResults by SelectedResult.Guid. SelectedResult and ResultsVM.Prospect must be set
 * before any of this runs.
 */
using ZenmeTix.MonteCarlo;
using static ZenmeTix.Volumetrics.Helpers;
using ZenmeTix.Volumetrics.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using Xceed.Wpf.DataGrid;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable
{
    public partial class UnfilteredTrialTableViewModel : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// Appends groups in display order: well outcome, total resources, product resources, rock
        /// volumes, then the geologic outcome and zone EUR lists. Because col is reassigned before
        /// each group, a column's parent header is whatever MergedColumn col holds when its
        /// GetBindedColumn call runs. Moving a line from one group to another therefore moves its
        /// column under a different header.
        /// </summary>
        private void CreateWellColumns()
        {
            // Each header stores its grey under the ParentColorHex resource key; the columns get
            // the same value separately through colorHex.
            MergedColumn col = new MergedColumn
            {
                FieldName = "WellOutcome",
                Description = "Well Outcome",
                Title = "Well Outcome",
                Resources =
                    {
                        { "ParentColorHex", "#a6a6a6" }
                    }
            };
            // One grey shared by every column this method adds, matching the ParentColorHex of all
            // four headers.
            string colorHex = "#a6a6a6";
            // For a well Guid G, the string path is "WellResults[G]." followed by the path NameOf
            // builds for PseudoTrialNumber, and the lambda reads that same property. "N0" shows
            // the number with group separators and no decimals.
            TableColumns.Add(GetBindedColumn("Trial #", BuildWellBindingString(c => c.PseudoTrialNumber), x => x.WellResults[SelectedResult.Guid].PseudoTrialNumber, "N0", col, colorHex));

            // The binary outcome values also use N0, so they display without decimals.
            TableColumns.Add(GetBindedColumn("Prospect Geologic Outcome", BuildWellBindingString(c => c.GeologicOutcome.OutcomeBinary), x => x.WellResults[SelectedResult.Guid].GeologicOutcome.OutcomeBinary, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Prospect Commercial Outcome", BuildWellBindingString(c => c.CommercialOutcome.OutcomeBinary), x => x.WellResults[SelectedResult.Guid].CommercialOutcome.OutcomeBinary, "N0", col, colorHex));
            
            col = new MergedColumn
            {
                FieldName = "WellEURResources",
                Description = "Well Total Resources",
                Title = "Well Total Resources",
                Resources =
                    {
                        { "ParentColorHex", "#a6a6a6" }
                    }
            };
            // Unit suffixes such as OilEURTotalString go only into the header text. The binding
            // path stays the same whatever unit is shown.
            TableColumns.Add(GetBindedColumn("In-Place Oil Equivalent" + OilEURTotalString, BuildWellBindingString(c => c.Resources.InPlaceOilEquivalent), x => x.WellResults[SelectedResult.Guid].Resources.InPlaceOilEquivalent, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("In-Place Gas Equivalent" + GasEURTotalString, BuildWellBindingString(c => c.Resources.InPlaceGasEquivalent), x => x.WellResults[SelectedResult.Guid].Resources.InPlaceGasEquivalent, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Geologic HC Equivalent EUR" + EURAbbreviation, BuildWellBindingString(c => c.Resources.HCEquivalentEUR), x => x.WellResults[SelectedResult.Guid].Resources.HCEquivalentEUR, "N0", col, colorHex));
            // The geologic and commercial EUR columns read the same HCEquivalentEUR member, from
            // Resources and from CommercialResources respectively.
            TableColumns.Add(GetBindedColumn("Commercial HC Equivalent EUR" + EURAbbreviation, BuildWellBindingString(c => c.CommercialResources.HCEquivalentEUR), x => x.WellResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Total Liquid Resources" + OilProductTotalString, BuildWellBindingString(c => c.Resources.TotalLiquids), x => x.WellResults[SelectedResult.Guid].Resources.TotalLiquids, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Total Gas Resources" + GasProductTotalString, BuildWellBindingString(c => c.Resources.TotalGas), x => x.WellResults[SelectedResult.Guid].Resources.TotalGas, "N0", col, colorHex));
            
            // The commercial pair lists gas before liquids, the reverse of the Resources pair
            // above it. On-screen order follows the order of these Add calls.
            TableColumns.Add(GetBindedColumn("Commercial Total Gas Resources" + GasProductTotalString, BuildWellBindingString(c => c.CommercialResources.TotalGas), x => x.WellResults[SelectedResult.Guid].CommercialResources.TotalGas, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Commercial Total Liquid Resources" + OilProductTotalString, BuildWellBindingString(c => c.CommercialResources.TotalLiquids), x => x.WellResults[SelectedResult.Guid].CommercialResources.TotalLiquids, "N0", col, colorHex));


            
            col = new MergedColumn
            {
                FieldName = "WellResources",
                Description = "Well Product Resources",
                Title = "Well Product Resources",
                Resources =
                {
                    { "ParentColorHex", "#a6a6a6" }
                }
            };
            // The in-place product columns come first and the recoverable products follow from
            // the "Oil" column on, all under one "Well Product Resources" header.
            TableColumns.Add(GetBindedColumn("Oil In-Place" + OilProductTotalString, BuildWellBindingString(c => c.Resources.InPlaceOilEUR), x => x.WellResults[SelectedResult.Guid].Resources.InPlaceOilEUR, "N0", col, colorHex));

            TableColumns.Add(GetBindedColumn("Solution Gas In-Place" + GasProductTotalString, BuildWellBindingString(c => c.Resources.InPlaceSolutionGasEUR), x => x.WellResults[SelectedResult.Guid].Resources.InPlaceSolutionGasEUR, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Condensate from Solution Gas In-Place", BuildWellBindingString(c => c.Resources.InPlaceCondensateFromSolutionGasEUR), x => x.WellResults[SelectedResult.Guid].Resources.InPlaceCondensateFromSolutionGasEUR, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Gas In-Place" + GasProductTotalString, BuildWellBindingString(c => c.Resources.InPlaceGasRawEUR), x => x.WellResults[SelectedResult.Guid].Resources.InPlaceGasRawEUR, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Condensate from Raw Gas In-Place" + OilProductTotalString, BuildWellBindingString(c => c.Resources.InPlaceCondensateFromRawGasEUR), x => x.WellResults[SelectedResult.Guid].Resources.InPlaceCondensateFromRawGasEUR, "N0", col, colorHex));

            TableColumns.Add(GetBindedColumn("Oil" + OilProductTotalString, BuildWellBindingString(c => c.Resources.OilEUR), x => x.WellResults[SelectedResult.Guid].Resources.OilEUR, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Raw Solution Gas from Oil" + GasProductTotalString, BuildWellBindingString(c => c.Resources.RecoverableRawSolutionGas), x => x.WellResults[SelectedResult.Guid].Resources.RecoverableRawSolutionGas, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Sales Solution Gas from Oil" + GasProductTotalString, BuildWellBindingString(c => c.Resources.SolutionGasSalesCalculated), x => x.WellResults[SelectedResult.Guid].Resources.SolutionGasSalesCalculated, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Condensate from Solution Gas" + OilProductTotalString, BuildWellBindingString(c => c.Resources.CondensateFromSolutionGasCalculated), x => x.WellResults[SelectedResult.Guid].Resources.CondensateFromSolutionGasCalculated, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Raw Non-Associated Gas" + GasProductTotalString, BuildWellBindingString(c => c.Resources.RecoverableRawGasEUR), x => x.WellResults[SelectedResult.Guid].Resources.RecoverableRawGasEUR, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Sales Non-Associated Gas" + GasProductTotalString, BuildWellBindingString(c => c.Resources.RecoverableSalesGas), x => x.WellResults[SelectedResult.Guid].Resources.RecoverableSalesGas, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Condensate from Raw Gas" + OilProductTotalString, BuildWellBindingString(c => c.Resources.CondensateFromRawGasCalculated), x => x.WellResults[SelectedResult.Guid].Resources.CondensateFromRawGasCalculated, "N0", col, colorHex));


            col = new MergedColumn
            {
                FieldName = "RockVolumes",
                Description = "Rock Volumes",
                Title = "Rock Volumes",
                Resources =
                    {
                        { "ParentColorHex", "#a6a6a6" }
                    }
            };
            // All six rock volume columns take the VolumeStr suffix and the Resources object of
            // the selected well.
            TableColumns.Add(GetBindedColumn("Gross Rock Volume" + VolumeStr, BuildWellBindingString(c => c.Resources.GrossRockVolume), x => x.WellResults[SelectedResult.Guid].Resources.GrossRockVolume, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Gross Oil Rock Volume" + VolumeStr, BuildWellBindingString(c => c.Resources.GrossOilRockVolume), x => x.WellResults[SelectedResult.Guid].Resources.GrossOilRockVolume, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Gross Gas Rock Volume" + VolumeStr, BuildWellBindingString(c => c.Resources.GrossGasRockVolume), x => x.WellResults[SelectedResult.Guid].Resources.GrossGasRockVolume, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Net Rock Volume" + VolumeStr, BuildWellBindingString(c => c.Resources.NetRockVolume), x => x.WellResults[SelectedResult.Guid].Resources.NetRockVolume, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Net Oil Rock Volume" + VolumeStr, BuildWellBindingString(c => c.Resources.NetOilRockVolume), x => x.WellResults[SelectedResult.Guid].Resources.NetOilRockVolume, "N0", col, colorHex));
            TableColumns.Add(GetBindedColumn("Net Gas Rock Volume" + VolumeStr, BuildWellBindingString(c => c.Resources.NetGasRockVolume), x => x.WellResults[SelectedResult.Guid].Resources.NetGasRockVolume, "N0", col, colorHex));


            // The helper lists are appended after the fixed groups and in this order, so their
            // columns come last.
            TableColumns.AddRange(GetWellOutcomeColumns());
            TableColumns.AddRange(GetZoneGeologicEURColumns());
            TableColumns.AddRange(GetZoneCommercialEURColumns());
        }

        /// <summary>
        /// Builds the Geologic Outcomes group. It holds a well-level 1/0 column, then one 1/0
        /// column per active zone of the selected well, then the success-zone note columns. The
        /// result is a new list that the caller appends.
        /// </summary>
        private List<Column> GetWellOutcomeColumns()
        {
            List<Column> cols = new List<Column>();
            MergedColumn col = new MergedColumn
            {
                FieldName = "GeologicOutcomes",
                Description = "Geologic Outcomes",
                Title = "Geologic Outcomes",
                Resources =
                    {
                        { "ParentColorHex", "#a6a6a6" }
                    }
            };
            // defaultColor keeps the grey for the columns added after the loop, because colorHex
            // is overwritten with each zone's colour inside it.
            string defaultColor = "#a6a6a6";
            string colorHex = "#a6a6a6";
            cols.Add(GetBindedColumn("Well 1/0", BuildWellBindingString(x => x.GeologicOutcome.OutcomeBinary), c => c.WellResults[SelectedResult.Guid].GeologicOutcome.OutcomeBinary, "N0", col, colorHex));

            // Looks up the selected well to get its zones; the loop below relies on this lookup
            // finding a well with SelectedResult.Guid.
            var well = ResultsVM.Prospect.Data.Wells.Where(x => x.Guid == SelectedResult.Guid).FirstOrDefault();
            // ZoneMembers holds keys into Prospect.Data.Zones, and the zone columns appear in its
            // order.
            foreach (var zoneUid in well.ZoneMembers)
            {
                var abbrv = ResultsVM.Prospect.Data.Zones[zoneUid].Abbreviation;
                string desc = "ZONE " + abbrv + " Geol";
                var id = ResultsVM.Prospect.Data.Zones[zoneUid].Uid;
                // Set for every member, inactive ones included, but only used by the column added
                // for an active zone in the same pass.
                colorHex = ResultsVM.Prospect.Data.Zones[zoneUid].ColorHex;

                // Inactive zones get no column. With no active zones, the group holds only the
                // well and success-zone columns.
                if (ResultsVM.Prospect.Data.Zones[zoneUid].IsActive)
                {
                    // Zone columns bind at the row level rather than under WellResults. The path
                    // is "ZoneResults[id]..." with the zone's Uid, and the lambda uses the
                    // two-argument ZoneResults indexer with typeof(ZoneResult). Because id is
                    // declared inside the loop, each lambda captures its own zone's Uid.
                    cols.Add(GetBindedColumn(desc + " 1/0", $@"{nameof(IHasZoneResultsCollection.ZoneResults)}[{id}].GeologicOutcome.OutcomeBinary",
                        c => c.ZoneResults[id, typeof(ZoneResult)].GeologicOutcome.OutcomeBinary, "N0", col, colorHex));

                }
            }
            // Notes are text, so the format argument is an empty string instead of N0.
            cols.Add(GetBindedColumn("Geologic Success Zones", BuildWellBindingString(x => x.GeologicOutcome.Notes), c => c.WellResults[SelectedResult.Guid].GeologicOutcome.Notes, "", col, defaultColor));
            // The commercial success column exists only when the prospect threshold is active.
            if (ResultsVM.Prospect.Config.ProspectThreshold.IsActive)
            {
                cols.Add(GetBindedColumn("Commercial Success Zones", BuildWellBindingString(x => x.CommercialOutcome.Notes), c => c.WellResults[SelectedResult.Guid].CommercialOutcome.Notes, "", col, defaultColor));
            }
            return cols;
        }

        /// <summary>
        /// Example: with SelectedResult.Guid G and x =&gt; x.GeologicOutcome.Notes, the result is
        /// "WellResults[G]." joined to what NameOf&lt;AggregateResult&gt;.Full returns for that
        /// expression. The Guid is fixed into the string when it is built, while the column lambdas
        /// read SelectedResult.Guid each time they run.
        /// </summary>
        private string BuildWellBindingString(Expression<Func<AggregateResult, object>> expression)
        {
            // The trailing dot joins the well prefix to the property path. Guid.ToString() puts
            // the default hyphenated form inside the brackets.
            var well = $"{nameof(IProspectResult.WellResults)}[{SelectedResult.Guid.ToString()}].";
            var prop = NameOf<AggregateResult>.Full(expression);
            return well + prop;
        }
    }
}
