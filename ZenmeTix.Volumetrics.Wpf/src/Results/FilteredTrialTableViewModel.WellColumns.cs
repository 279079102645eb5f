/*
 * Builds the column set for the filtered trial table when it shows one well's results.
 * CreateWellColumns adds columns to TableColumns in display order and groups them under
 * MergedColumn headers for trial info, well outcomes, total resources, product resources and rock
 * volumes. It then appends the zone outcome and zone EUR groups and finally increments
 * UpdateColumns. Each well column carries two views of the same value: a binding path string from
 * BuildWellBindingString, and a lambda that reads the value from a row. Both go through the
 * WellResults entry keyed by SelectedResult.Guid, so SelectedResult has to be set before the
 * columns are built.
 */
using static ZenmeTix.Volumetrics.Helpers;
using ZenmeTix.Volumetrics.Models;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.MonteCarlo;
using Newtonsoft.Json;
using ReactiveUI;
using Serilog;
using System;
using Xceed.Wpf.DataGrid;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public partial class FilteredTrialTableViewModel : ReactiveObject
    {
        /// <summary>
        /// Appends to TableColumns without clearing it, so these columns follow any already there.
        /// The order of the Add calls is the column order handed on, and moving a call moves its
        /// column. Every well column reads SelectedResult.Guid while its arguments are evaluated. A
        /// null SelectedResult therefore throws a NullReferenceException while building the first
        /// column's arguments, before anything has been added.
        /// </summary>
        private void CreateWellColumns()
        {
            // This header is passed as parent to each following column until columnHeader is
            // reassigned. Reassigning replaces the variable rather than changing the object, so
            // columns already added keep the header they were given.
            var columnHeader = new MergedColumn
            {
                FieldName = "TrialInfo",
                Description = "Trial Info",
                Title = "Trial Info",
                Resources = { ["ParentColorHex"] = "#A6A6A6" }
            };
            // The colour is passed to each column alongside its parent. It is the same hex value
            // the header stores under ParentColorHex, but the two are set separately, so changing
            // a group's colour means editing both places.
            var parentColor = "#A6A6A6";

            //Trial Number
            this.TableColumns.Add(GetBindedColumn(
                field: "Trial",
                inputFieldMethod: BuildWellBindingString(c => c.PseudoTrialNumber),
                method: x => x.Data.WellResults[SelectedResult.Guid].PseudoTrialNumber,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            //Percentile
            var nameOf = NameOf<TrialDataWithInfo<Models.ProspectResult>>.Full(c => c.TrialInfo.ValueAndPercentile) ?? "";
            // Unlike the well columns, this column binds to TrialInfo.ValueAndPercentile on the
            // row itself rather than going through WellResults, and it passes an empty format
            // string. If NameOf yields null, the ?? above turns it into an empty path, so the call
            // receives a string rather than null.
            this.TableColumns.Add(GetBindedColumn(
                "Trial Info",
                nameOf, x => x.TrialInfo.ValueAndPercentile, ""
                ,columnHeader,
                parentColor));

            //Well Outcomes
            columnHeader = new MergedColumn
            {
                FieldName = "WellOutcome",
                Description = "Well Outcome",
                Title = "Well Outcome",
                Resources = { ["ParentColorHex"] = "#A6A6A6" }
            };
            // This assignment leaves the value unchanged. The groups after this one never set
            // parentColor again and keep using it.
            parentColor = "#A6A6A6";

            // The two outcome columns read OutcomeBinary, this one from GeologicOutcome and the
            // next from CommercialOutcome. With the standard N0 format a value of 1 shows as 1,
            // and 12345.6 would show as 12,346 under an en-US culture: group separators, no
            // decimals.
            this.TableColumns.Add(GetBindedColumn(
                field: "Well Geologic Outcome",
                inputFieldMethod: BuildWellBindingString(c => c.GeologicOutcome.OutcomeBinary),
                method: x => x.Data.WellResults[SelectedResult.Guid].GeologicOutcome.OutcomeBinary,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            // The binding expression and the lambda name the same property chain. Keep them in
            // step when editing, or the bound path and the computed value will point at different
            // members.
            this.TableColumns.Add(GetBindedColumn(
                field: "Well Commercial Outcome",
                inputFieldMethod: BuildWellBindingString(c => c.CommercialOutcome.OutcomeBinary),
                method: x => x.Data.WellResults[SelectedResult.Guid].CommercialOutcome.OutcomeBinary,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));


            // Header for the well-level resource totals. Each title below joins a fixed label with
            // a unit suffix member, so the displayed text follows whatever that suffix member
            // holds when this method runs.
            columnHeader = new MergedColumn
            {
                FieldName = "WellEURResources",
                Description = "Well Total Resources",
                Title = "Well Total Resources",
                Resources = { ["ParentColorHex"] = "#A6A6A6" }
            };

            //Oil
            this.TableColumns.Add(GetBindedColumn(
                field: "In-Place Oil Equivalent" + OilEURTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.InPlaceOilEquivalent),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.InPlaceOilEquivalent,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            //Gas
            this.TableColumns.Add(GetBindedColumn(
                field: "In-Place Gas Equivalent" + GasEURTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.InPlaceGasEquivalent),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.InPlaceGasEquivalent,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            //HC EUR
            this.TableColumns.Add(GetBindedColumn(
                field: "Geologic HC Equivalent EUR" + EURAbbreviation,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.HCEquivalentEUR),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.HCEquivalentEUR,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            // Geologic and commercial columns come in pairs that differ only in reading Resources
            // or CommercialResources from the same well result. The commercial column sits
            // directly after its geologic partner.
            this.TableColumns.Add(GetBindedColumn(
                field: "Commercial HC Equivalent EUR" + EURAbbreviation,
                inputFieldMethod: BuildWellBindingString(c => c.CommercialResources.HCEquivalentEUR),
                method: x => x.Data.WellResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            //Liquids
            this.TableColumns.Add(GetBindedColumn(
                field: "Total Liquid Resources" + OilProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.TotalLiquids),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.TotalLiquids,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            // Same pairing for total liquids, with the oil product suffix on both titles, so the
            // pair shows side by side under one header.
            this.TableColumns.Add(GetBindedColumn(
                field: "Commercial Total Liquid Resources" + OilProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.CommercialResources.TotalLiquids),
                method: x => x.Data.WellResults[SelectedResult.Guid].CommercialResources.TotalLiquids,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            //Gas
            this.TableColumns.Add(GetBindedColumn(
                field: "Total Gas Resources" + GasProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.TotalGas),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.TotalGas,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            // Last commercial column of the totals group. The next header starts a new group, and
            // the columns after it no longer attach to the totals header.
            this.TableColumns.Add(GetBindedColumn(
                field: "Commercial Total Gas Resources" + GasProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.CommercialResources.TotalGas),
                method: x => x.Data.WellResults[SelectedResult.Guid].CommercialResources.TotalGas,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));

            //Product volumes
            columnHeader = new MergedColumn
            {
                FieldName = "WellResources",
                Description = "Well Product Resources",
                Title = "Well Product Resources",
                Resources = { ["ParentColorHex"] = "#A6A6A6" }
            };

            //Oil In-Place
            this.TableColumns.Add(GetBindedColumn(
                field: "Oil In-Place" + OilProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.InPlaceOilEUR),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.InPlaceOilEUR,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            //Solution Gas In-Place
            this.TableColumns.Add(GetBindedColumn(
                field: "Solution Gas In-Place" + GasProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.InPlaceSolutionGasEUR),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.InPlaceSolutionGasEUR,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            //Condensate
            this.TableColumns.Add(GetBindedColumn(
                "Condensate from Solution Gas In-Place",
                inputFieldMethod: BuildWellBindingString(c => c.Resources.InPlaceCondensateFromSolutionGasEUR),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.InPlaceCondensateFromSolutionGasEUR,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            // The in-place columns all read members of Resources whose names end in EUR. The title
            // suffix is the gas string for gas quantities and the oil string for the condensate
            // and oil quantities.
            this.TableColumns.Add(GetBindedColumn(
                field: "Gas In-Place" + GasProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.InPlaceGasRawEUR),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.InPlaceGasRawEUR,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            this.TableColumns.Add(GetBindedColumn(
                field: "Condensate from Raw Gas In-Place" + OilProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.InPlaceCondensateFromRawGasEUR),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.InPlaceCondensateFromRawGasEUR,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));

            // The oil column reads Resources.OilEUR under the same product header as the in-place
            // columns above.
            this.TableColumns.Add(GetBindedColumn(
                field: "Oil" + OilProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.OilEUR),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.OilEUR,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));

            //Solution Gas
            this.TableColumns.Add(GetBindedColumn(
                field: "Raw Solution Gas from Oil" + GasProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.RecoverableRawSolutionGas),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.RecoverableRawSolutionGas,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            // For solution gas, the raw column reads RecoverableRawSolutionGas, while the sales
            // and condensate columns read the members ending in Calculated. All three come from
            // the same Resources object of the selected well.
            this.TableColumns.Add(GetBindedColumn(
                field: "Sales Solution Gas from Oil" + GasProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.SolutionGasSalesCalculated),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.SolutionGasSalesCalculated,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            this.TableColumns.Add(GetBindedColumn(
                field: "Condensate from Solution Gas" + OilProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.CondensateFromSolutionGasCalculated),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.CondensateFromSolutionGasCalculated,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            //Raw Gas
            this.TableColumns.Add(GetBindedColumn(
                field: "Raw Non-Associated Gas" + GasProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.RecoverableRawGasEUR),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.RecoverableRawGasEUR,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            // Non-associated gas follows the same three-column pattern: raw, sales, then
            // condensate, with the gas suffix on the two gas titles and the oil suffix on
            // condensate.
            this.TableColumns.Add(GetBindedColumn(
                field: "Sales Non-Associated Gas" + GasProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.RecoverableSalesGas),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.RecoverableSalesGas,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            this.TableColumns.Add(GetBindedColumn(
                field: "Condensate from Raw Gas" + OilProductTotalString,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.CondensateFromRawGasCalculated),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.CondensateFromRawGasCalculated,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));

            // Rock volume columns use the VolumeStr suffix and, like the other groups, the N0
            // format. Fractional volumes are therefore displayed rounded to whole numbers.
            columnHeader = new MergedColumn
            {
                FieldName = "RockVolumes",
                Description = "Rock Volumes",
                Title = "Rock Volumes",
                Resources = { ["ParentColorHex"] = "#A6A6A6" }
            };
            //Rock Volume
            this.TableColumns.Add(GetBindedColumn(
                field: "Gross Rock Volume" + VolumeStr,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.GrossRockVolume),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.GrossRockVolume,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            // The gross group shows total, oil and gas volumes in that order, and the net group
            // below repeats the same order.
            this.TableColumns.Add(GetBindedColumn(
                field: "Gross Oil Rock Volume" + VolumeStr,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.GrossOilRockVolume),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.GrossOilRockVolume,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            this.TableColumns.Add(GetBindedColumn(
                field: "Gross Gas Rock Volume" + VolumeStr,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.GrossGasRockVolume),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.GrossGasRockVolume,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            //Net Rock Volume
            this.TableColumns.Add(GetBindedColumn(
                field: "Net Rock Volume" + VolumeStr,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.NetRockVolume),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.NetRockVolume,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            this.TableColumns.Add(GetBindedColumn(
                field: "Net Oil Rock Volume" + VolumeStr,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.NetOilRockVolume),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.NetOilRockVolume,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));
            this.TableColumns.Add(GetBindedColumn(
                field: "Net Gas Rock Volume" + VolumeStr,
                inputFieldMethod: BuildWellBindingString(c => c.Resources.NetGasRockVolume),
                method: x => x.Data.WellResults[SelectedResult.Guid].Resources.NetGasRockVolume,
                stringFormat: "N0",
                parent: columnHeader,
                parentColor: parentColor));

            //Zones
            this.TableColumns.AddRange(GetOutcomeColumns());
            // The zone groups come after every well group, in this order: outcomes, geologic EUR,
            // commercial EUR. Each AddRange appends the whole sequence its method returns.
            this.TableColumns.AddRange(GetZoneGeologicEURColumns());
            this.TableColumns.AddRange(GetZoneCommercialEURColumns());

            // Incremented only after every column is in TableColumns. Anything reacting to a
            // change of this counter therefore sees the complete set rather than a partial one.
            this.UpdateColumns++;
        }

        /// <summary>
        /// Returns a binding path string for one AggregateResult member under the selected well's
        /// entry. The expression is used only to produce text through
        /// NameOf&lt;AggregateResult&gt;.Full, so it should name the same member that the matching
        /// accessor lambda reads.
        /// </summary>
        private string BuildWellBindingString(
            System.Linq.Expressions.Expression<Func<AggregateResult, object>> expression)
        {
            // Guid.ToString() with no format gives the hyphenated 36-character form, so for a guid
            // whose text is g the prefix is Data.WellResults[g]. with no quotes around the key.
            // The guid is fixed into the string here, while the accessor lambdas read
            // SelectedResult afresh on each call. The two therefore agree only until
            // SelectedResult changes.
            var input ="Data.WellResults[" + this.SelectedResult.Guid.ToString() + "].";
            // The text Full returns is appended directly after the prefix's trailing dot. A null
            // result concatenates as an empty string, which would leave the path ending in the
            // dot, since there is no ?? fallback here as there is for the percentile column.
            var target = NameOf<AggregateResult>.Full(expression);
            return input + target;
        }
    }
}
