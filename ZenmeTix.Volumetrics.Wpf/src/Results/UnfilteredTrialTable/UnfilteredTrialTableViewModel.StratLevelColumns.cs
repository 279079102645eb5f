/*
 * Builds the grouped column set of the unfiltered trial table for the selected stratigraphic level
 * result. Each group is a MergedColumn header with a grey ParentColorHex resource. Each column
 * built here comes from GetBindedColumn, which takes a header, a binding path string, a matching
 * accessor lambda, a format, the parent group and a colour. Level paths come from
 * BuildStratLevelBindingString, which puts the StratigraphicLevelResults entry keyed by
 * SelectedResult.Guid in front of the member path. SelectedResult must therefore be set before
 * these methods run, and columns are appended to TableColumns in the order of the calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using static ZenmeTix.Volumetrics.Helpers;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using Xceed.Wpf.DataGrid;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable
{
    public partial class UnfilteredTrialTableViewModel : ReactiveObject
    {
        #region Private Methods

        /// <summary>
        /// Appends four groups built here to TableColumns: level outcomes, total resources, product
        /// resources and rock volumes. It then appends the columns returned by the outcome, zone
        /// geologic and zone commercial helpers.
        /// </summary>
        private void CreateStratLevelColumns()
        {
            // Parent group for the trial number and the two prospect outcome flags that follow;
            // those three columns are the only ones passed this object.
            var level = new MergedColumn
            {
                FieldName = "StratigraphicLevelOutcome",
                Description = "Stratigraphic Level Outcome",
                Title = "Stratigraphic Level Outcome"
            };

            // The group keeps its colour as a resource under "ParentColorHex". Each child column
            // also receives the same hex through parentColorHex, so changing the grey means
            // editing both places.
            level.Resources["ParentColorHex"] = "#a6a6a6";

            var parentColorHex = "#a6a6a6";

            // The path string and the accessor lambda reach the same value by two routes. The
            // string fixes the selected Guid when it is built, while the lambda reads
            // SelectedResult.Guid each time it runs, so the two agree only while SelectedResult
            // stays the same. "N0" shows a whole number with group separators, so 12345.6 appears
            // as 12,346 in an English culture.
            TableColumns.Add(GetBindedColumn("Trial #",
            BuildStratLevelBindingString(c => c.PseudoTrialNumber),
            x => x.StratigraphicLevelResults[SelectedResult.Guid].PseudoTrialNumber,
            "N0",
            level,
            parentColorHex));

            // The geologic and commercial flags come from separate outcome objects. This group
            // shows only their OutcomeBinary; the Notes of the same objects appear in the Geologic
            // Outcomes group built later.
            TableColumns.Add(GetBindedColumn("Prospect Geologic Outcome",
                    BuildStratLevelBindingString(c => c.GeologicOutcome.OutcomeBinary),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].GeologicOutcome.OutcomeBinary,
                    "N0",
                    level,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn("Prospect Commercial Outcome",
                    BuildStratLevelBindingString(c => c.CommercialOutcome.OutcomeBinary),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.OutcomeBinary,
                    "N0",
                    level,
                    parentColorHex));

            // Second group: level totals that mix geologic values from Resources with commercial
            // values from CommercialResources, placing each geologic and commercial pair side by
            // side.
            var stratLevelEUR = new MergedColumn
            {
                FieldName = "StratigraphicLevelEURResources",
                Description = "Stratigraphic Level Total Resources",
                Title = "Stratigraphic Level Total Resources"
            };

            stratLevelEUR.Resources["ParentColorHex"] = "#a6a6a6";

            // The header is the label followed by a suffix property. The suffix is read once here,
            // so a later change to it shows only after the columns are built again.
            TableColumns.Add(GetBindedColumn("In-Place Oil Equivalent" + OilEURTotalString,
                    BuildStratLevelBindingString(c => c.Resources.InPlaceOilEquivalent),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceOilEquivalent,
                    "N0",
                    stratLevelEUR,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn("In-Place Gas Equivalent" + GasEURTotalString,
                    BuildStratLevelBindingString(c => c.Resources.InPlaceGasEquivalent),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceGasEquivalent,
                    "N0",
                    stratLevelEUR,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn("Geologic HC Equivalent EUR",
                    BuildStratLevelBindingString(c => c.Resources.HCEquivalentEUR),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.HCEquivalentEUR,
                    "N0",
                    stratLevelEUR,
                    parentColorHex));

            // This column takes the EURAbbreviation suffix rather than a product total suffix, and
            // it reads CommercialResources rather than Resources.
            TableColumns.Add(GetBindedColumn("Commercial HC Equivalent EUR" + EURAbbreviation,
                    BuildStratLevelBindingString(c => c.CommercialResources.HCEquivalentEUR),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR,
                    "N0",
                    stratLevelEUR,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn("Total Liquid Resources" + OilProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.TotalLiquids),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.TotalLiquids,
                    "N0",
                    stratLevelEUR,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn("Commercial Total Liquid Resources" + OilProductTotalString,
                    BuildStratLevelBindingString(c => c.CommercialResources.TotalLiquids),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].CommercialResources.TotalLiquids,
                    "N0",
                    stratLevelEUR,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn("Total Gas Resources" + GasProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.TotalGas),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.TotalGas,
                    "N0",
                    stratLevelEUR,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn("Commercial Total Gas Resources" + GasProductTotalString,
                    BuildStratLevelBindingString(c => c.CommercialResources.TotalGas),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].CommercialResources.TotalGas,
                    "N0",
                    stratLevelEUR,
                    parentColorHex));

            // Third group: per-product values, all read from the geologic Resources object, with
            // the in-place figures listed first.
            var levelProducts = new MergedColumn
            {
                FieldName = "StratigraphicLevelResources",
                Description = "Stratigraphic Level Product Resources",
                Title = "Stratigraphic Level Product Resources"
            };

            levelProducts.Resources["ParentColorHex"] = "#a6a6a6";

            TableColumns.Add(GetBindedColumn($"Oil In-Place" + OilProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.InPlaceOilEUR),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceOilEUR,
                    "N0",
                    levelProducts,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Gas In-Place" + GasProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.InPlaceGasRawEUR),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceGasRawEUR,
                    "N0",
                    levelProducts,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Solution Gas In-Place" + GasProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.InPlaceSolutionGasEUR),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceSolutionGasEUR,
                    "N0",
                    levelProducts,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Condensate from Solution Gas In-Place" + OilProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.InPlaceCondensateFromSolutionGasEUR),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceCondensateFromSolutionGasEUR,
                    "N0",
                    levelProducts,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Condensate from Raw Gas In-Place" + OilProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.InPlaceCondensateFromRawGasEUR),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceCondensateFromRawGasEUR,
                    "N0",
                    levelProducts,
                    parentColorHex));

            // After the in-place columns come the non-in-place product values. Raw and sales
            // solution gas are placed next to each other, as are raw and sales non-associated gas.
            TableColumns.Add(GetBindedColumn($"Oil" + OilProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.OilEUR),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.OilEUR,
                    "N0",
                    levelProducts,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Raw Solution Gas from Oil" + GasProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.RecoverableRawSolutionGas),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.RecoverableRawSolutionGas,
                    "N0",
                    levelProducts,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Sales Solution Gas from Oil" + GasProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.SolutionGasSalesCalculated),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.SolutionGasSalesCalculated,
                    "N0",
                    levelProducts,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Condensate from Solution Gas" + OilProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.CondensateFromSolutionGasCalculated),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.CondensateFromSolutionGasCalculated,
                    "N0",
                    levelProducts,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Raw Non-Associated Gas" + GasProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.RecoverableRawGasEUR),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.RecoverableRawGasEUR,
                    "N0",
                    levelProducts,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn("Sales Non-Associated Gas" + GasProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.RecoverableSalesGas),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.RecoverableSalesGas,
                    "N0",
                    levelProducts,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn("Condensate from Raw Gas" + OilProductTotalString,
                    BuildStratLevelBindingString(c => c.Resources.CondensateFromRawGasCalculated),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.CondensateFromRawGasCalculated,
                    "N0",
                    levelProducts,
                    parentColorHex));

            // Fourth group: gross and net rock volumes, each given as a total, an oil share and a
            // gas share, all with the VolumeStr suffix.
            var rockVol = new MergedColumn
            {
                FieldName = "RockVolumes",
                Description = "Rock Volumes",
                Title = "Rock Volumes"
            };

            rockVol.Resources["ParentColorHex"] = "#a6a6a6";

            TableColumns.Add(GetBindedColumn($"Gross Rock Volume" + VolumeStr,
                    BuildStratLevelBindingString(c => c.Resources.GrossRockVolume),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.GrossRockVolume,
                    "N0",
                    rockVol,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Gross Oil Rock Volume" + VolumeStr,
                    BuildStratLevelBindingString(c => c.Resources.GrossOilRockVolume),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.GrossOilRockVolume,
                    "N0",
                    rockVol,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Gross Gas Rock Volume" + VolumeStr,
                    BuildStratLevelBindingString(c => c.Resources.GrossGasRockVolume),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.GrossGasRockVolume,
                    "N0",
                    rockVol,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Net Rock Volume" + VolumeStr,
                    BuildStratLevelBindingString(c => c.Resources.NetRockVolume),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.NetRockVolume,
                    "N0",
                    rockVol,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Net Oil Rock Volume" + VolumeStr,
                    BuildStratLevelBindingString(c => c.Resources.NetOilRockVolume),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.NetOilRockVolume,
                    "N0",
                    rockVol,
                    parentColorHex));

            TableColumns.Add(GetBindedColumn($"Net Gas Rock Volume" + VolumeStr,
                    BuildStratLevelBindingString(c => c.Resources.NetGasRockVolume),
                    x => x.StratigraphicLevelResults[SelectedResult.Guid].Resources.NetGasRockVolume,
                    "N0",
                    rockVol,
                    parentColorHex));

            // The helper columns come after the rock volume group, in this order: outcome columns,
            // then zone geologic EUR columns, then zone commercial EUR columns.
            TableColumns.AddRange(GetStratLevelOutcomeColumns());
            TableColumns.AddRange(GetZoneGeologicEURColumns());
            TableColumns.AddRange(GetZoneCommercialEURColumns());
        }

        /// <summary>
        /// Builds the Geologic Outcomes group in this order: the level's own flag, one flag per
        /// active zone of the selected level, then the notes columns. It returns a new list, and
        /// the caller appends that list to TableColumns.
        /// </summary>
        private List<Column> GetStratLevelOutcomeColumns()
        {
            var results = new List<Column>();

            var levelOutcomes = new MergedColumn
            {
                FieldName = "GeologicOutcomes",
                Description = "Geologic Outcomes",
                Title = "Geologic Outcomes"
            };

            levelOutcomes.Resources["ParentColorHex"] = "#a6a6a6";

            // This colour goes to the notes columns. The level flag column uses parentColorHex,
            // while each zone column uses its own zone colour.
            var parentGroupPortioColorHex = "#a6a6a6";
            var parentColorHex = "#a6a6a6";

            // This accessor and its binding path both read GeologicOutcome through
            // StratigraphicLevelResults[SelectedResult.Guid], so the two give the same value.
            results.Add(GetBindedColumn("Strat Level 1/0",
                BuildStratLevelBindingString(x => x.GeologicOutcome.OutcomeBinary),
                c => c.StratigraphicLevelResults[SelectedResult.Guid].GeologicOutcome.OutcomeBinary,
                "N0",
                levelOutcomes,
                parentColorHex));

            // Looks up the level whose Guid equals SelectedResult.Guid. If none matches,
            // FirstOrDefault returns null and reading ZoneMembers throws, so the selected result
            // must match a level in the prospect data. Each ZoneMembers entry is then used as the
            // key into Zones.
            foreach (var z in ResultsVM.Prospect.Data.StratigraphicLevels.Where(x => x.Guid == SelectedResult.Guid).FirstOrDefault().ZoneMembers)
            {
                // The same Zones entry supplies the abbreviation, Uid, colour and IsActive flag.
                // For example, abbreviation "A" gives the header "ZONE A Geol 1/0".
                var abbrev = ResultsVM.Prospect.Data.Zones[z].Abbreviation;
                var header = "ZONE " + abbrev + " Geol";

                var guid = ResultsVM.Prospect.Data.Zones[z].Uid;
                var thisColor = ResultsVM.Prospect.Data.Zones[z].ColorHex;

                // Inactive zones get no column, so the count of zone columns equals the number of
                // active member zones, not all members.
                if (ResultsVM.Prospect.Data.Zones[z].IsActive)
                {
                    // Unlike the level columns, this path starts at the row's ZoneResults keyed by
                    // the zone Uid, not at StratigraphicLevelResults. The guid local is declared
                    // inside the loop, so each lambda captures its own zone. The accessor passes
                    // typeof(ZoneResult) as a second indexer argument that the path string does
                    // not carry.
                    results.Add(GetBindedColumn(header + " 1/0",
                            $"{nameof(AggregateResult.ZoneResults)}[{guid}].{nameof(AggregateResult.GeologicOutcome)}.{nameof(AggregateResult.GeologicOutcome.OutcomeBinary)}",
                            c => c.ZoneResults[guid, typeof(ZoneResult)].GeologicOutcome.OutcomeBinary,
                            "N0",
                                     levelOutcomes,
                            thisColor));
                }
            }

            // The notes columns use an empty format string because they show text rather than
            // numbers.
            results.Add(GetBindedColumn("Geologic Success Zones",
                BuildStratLevelBindingString(x => x.GeologicOutcome.Notes),
                c => c.StratigraphicLevelResults[SelectedResult.Guid].GeologicOutcome.Notes,
                "",
                levelOutcomes,
                parentGroupPortioColorHex));

            // The commercial notes column is added only when the prospect threshold is active, so
            // this group has one column fewer when the threshold is off.
            if (ResultsVM.Prospect.Config.ProspectThreshold.IsActive)
            {
                results.Add(GetBindedColumn("Commercial Success Zones",
                    BuildStratLevelBindingString(x => x.CommercialOutcome.Notes),
                    c => c.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.Notes,
                    "",
                    levelOutcomes,
                    parentGroupPortioColorHex));
            }

            return results;
        }

        /// <summary>
        /// Turns a member chain on AggregateResult into a binding path under the selected level's
        /// StratigraphicLevelResults entry. Because the lambda returns object, numeric members
        /// reach the helper wrapped in a conversion to object.
        /// </summary>
        private string BuildStratLevelBindingString(Expression<Func<AggregateResult, object>> expression)
        {
            // The Guid is written in its default string form inside the brackets, and the trailing
            // dot is ready for the member path.
            var dictionaryStringBase = $"{nameof(ProspectResult.StratigraphicLevelResults)}[{SelectedResult.Guid}].";
            // If the helper returns the dotted member chain, then c => c.Resources.TotalGas gives
            // StratigraphicLevelResults[<guid>].Resources.TotalGas once the two parts are joined.
            var levelResString = NameOf<AggregateResult>.Full(expression);

            return dictionaryStringBase + levelResString;
        }

        #endregion Private Methods
    }
}
