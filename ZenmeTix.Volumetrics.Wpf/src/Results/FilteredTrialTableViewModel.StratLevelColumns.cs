/*
 * Builds the grid columns that show one stratigraphic level's figures for each trial of the
 * selected result. CreateStratLevelColumns makes merged parent headers for trial info, outcomes,
 * total resources, product resources and rock volumes, then adds child columns under each one
 * through GetBindedColumn. Each child gets a header text, a binding path string, a getter lambda
 * that reads the same value from a row, a format and a color. Both the path and the getter key
 * StratigraphicLevelResults by SelectedResult.Guid, so SelectedResult must be set before the
 * method runs. The UpdateColumns counter is raised only after every column is in TableColumns.
 */
using ZenmeTix.MonteCarlo;
using static ZenmeTix.Volumetrics.Helpers;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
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
        /// Appends columns to TableColumns in display order, group by group; calling it again
        /// without clearing TableColumns would add a second copy of every column.
        /// </summary>
        private void CreateStratLevelColumns()
        {
            // Parent header that the two trial columns below are grouped under, passed to each of
            // them as its merged column.
            var mergedColumnParentHeader = new MergedColumn()
            {
                FieldName = "TrialInfo",
                Description = "Trial Info",
                Title = "Trial Info",
            };
            // The parent header keeps its color in its Resources under "ParentColorHex"; the
            // children get the same hex through their own colorHex argument.
            mergedColumnParentHeader.Resources["ParentColorHex"] = "#A6A6A6";

            var colorHex = "#A6A6A6";

            // The string path, for example
            // "Data.StratigraphicLevelResults[<guid>].PseudoTrialNumber", and the lambda reach the
            // same member, one for binding and one for direct reads; "N0" formats it as a whole
            // number with group separators.
            TableColumns.Add(GetBindedColumn("Trial", BuildStratLevelBindingString(c => c.PseudoTrialNumber), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].PseudoTrialNumber, "N0", mergedColumnParentHeader, colorHex));
            // Unlike the other columns, this one binds to the row's own TrialInfo rather than to a
            // level result; the ?? "" turns a null name into an empty path, and the empty format
            // leaves the value unformatted.
            TableColumns.Add(GetBindedColumn("Trial Info", NameOf<TrialDataWithInfo<ProspectResult>>.Full(c => c.TrialInfo.ValueAndPercentile) ?? "", x => x.TrialInfo.ValueAndPercentile, "", mergedColumnParentHeader, colorHex));

            // Second group, holding the level's geologic and commercial outcome columns.
            var mergedColumnOutcomes = new MergedColumn()
            {
                FieldName = "ProspectOutcome",
                Description = "Stratigraphic Level Outcome",
                Title = "Stratigraphic Level Outcome",
            };
            mergedColumnOutcomes.Resources["ParentColorHex"] = "#A6A6A6";

            var colorHex3 = "#A6A6A6";

            // OutcomeBinary is shown with "N0", so any fraction is rounded to a whole number on
            // screen.
            TableColumns.Add(GetBindedColumn("Stratigraphic Level Geologic Outcome", BuildStratLevelBindingString(c => c.GeologicOutcome.OutcomeBinary), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].GeologicOutcome.OutcomeBinary, "N0", mergedColumnOutcomes, colorHex3));

            TableColumns.Add(GetBindedColumn("Stratigraphic Level Commercial Outcome", BuildStratLevelBindingString(c => c.CommercialOutcome.OutcomeBinary), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].CommercialOutcome.OutcomeBinary, "N0", mergedColumnOutcomes, colorHex3));

            // Group for total resource figures; the unit texts such as OilEURTotalString are
            // appended straight onto the header text, so they need their own leading space or
            // brackets.
            var mergedColumnZone = new MergedColumn()
            {
                FieldName = "StratigraphicLevelEURResources",
                Description = "Stratigraphic Level Total Resources",
                Title = "Stratigraphic Level Total Resources",
            };
            mergedColumnZone.Resources["ParentColorHex"] = "#A6A6A6";

            var colorHex4 = "#A6A6A6";

            // Each column in this group follows one pattern: header plus unit suffix, a path built
            // from the same member expression the getter reads, "N0", the group header and
            // colorHex4.
            TableColumns.Add(GetBindedColumn("In-Place Oil Equivalent" + this.OilEURTotalString, BuildStratLevelBindingString(c => c.Resources.InPlaceOilEquivalent), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceOilEquivalent, "N0", mergedColumnZone, colorHex4));

            TableColumns.Add(GetBindedColumn("In-Place Gas Equivalent" + this.GasEURTotalString, BuildStratLevelBindingString(c => c.Resources.InPlaceGasEquivalent), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceGasEquivalent, "N0", mergedColumnZone, colorHex4));

            TableColumns.Add(GetBindedColumn("Geologic HC Equivalent EUR", BuildStratLevelBindingString(c => c.Resources.HCEquivalentEUR), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.HCEquivalentEUR, "N0", mergedColumnZone, colorHex4));

            // The commercial HC column takes EURAbbreviation as its suffix, where the geologic one
            // above has no suffix.
            TableColumns.Add(GetBindedColumn("Commercial HC Equivalent EUR" + this.EURAbbreviation, BuildStratLevelBindingString(c => c.CommercialResources.HCEquivalentEUR), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].CommercialResources.HCEquivalentEUR, "N0", mergedColumnZone, colorHex4));
            
            // Geologic and commercial figures alternate in pairs: Resources for one,
            // CommercialResources for the other, with the same unit suffix.
            TableColumns.Add(GetBindedColumn("Total Liquid Resources" + this.OilProductTotalString, BuildStratLevelBindingString(c => c.Resources.TotalLiquids), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.TotalLiquids, "N0", mergedColumnZone, colorHex4));

            TableColumns.Add(GetBindedColumn("Commercial Total Liquid Resources" + this.OilProductTotalString, BuildStratLevelBindingString(c => c.CommercialResources.TotalLiquids), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].CommercialResources.TotalLiquids, "N0", mergedColumnZone, colorHex4));

            TableColumns.Add(GetBindedColumn("Total Gas Resources" + this.GasProductTotalString, BuildStratLevelBindingString(c => c.Resources.TotalGas), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.TotalGas, "N0", mergedColumnZone, colorHex4));

            TableColumns.Add(GetBindedColumn("Commercial Total Gas Resources" + this.GasProductTotalString, BuildStratLevelBindingString(c => c.CommercialResources.TotalGas), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].CommercialResources.TotalGas, "N0", mergedColumnZone, colorHex4));

            // Group for per-product figures; every member here is read from Resources, none from
            // CommercialResources.
            var mergedColumnZoneProducts = new MergedColumn()
            {
                FieldName = "StratigraphicLevelesources",
                Description = "Stratigraphic Level Product Resources",
                Title = "Stratigraphic Level Product Resources",
            };
            mergedColumnZoneProducts.Resources["ParentColorHex"] = "#A6A6A6";

            var colorHex5 = "#A6A6A6";

            // Oil-type products take OilProductTotalString and gas-type products
            // GasProductTotalString, in both the in-place and the recoverable columns.
            TableColumns.Add(GetBindedColumn("Oil In-Place" + this.OilProductTotalString, BuildStratLevelBindingString(c => c.Resources.InPlaceOilEUR), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceOilEUR, "N0", mergedColumnZoneProducts, colorHex5));

            TableColumns.Add(GetBindedColumn("Solution Gas In-Place" + this.GasProductTotalString, BuildStratLevelBindingString(c => c.Resources.InPlaceSolutionGasEUR), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceSolutionGasEUR, "N0", mergedColumnZoneProducts, colorHex5));

            TableColumns.Add(GetBindedColumn("Condensate from Solution Gas In-Place" + this.OilProductTotalString, BuildStratLevelBindingString(c => c.Resources.InPlaceCondensateFromSolutionGasEUR), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceCondensateFromSolutionGasEUR, "N0", mergedColumnZoneProducts, colorHex5));

            TableColumns.Add(GetBindedColumn("Gas In-Place" + this.GasProductTotalString, BuildStratLevelBindingString(c => c.Resources.InPlaceGasRawEUR), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceGasRawEUR, "N0", mergedColumnZoneProducts, colorHex5));
            TableColumns.Add(GetBindedColumn("Condensate from Raw Gas In-Place" + this.OilProductTotalString, BuildStratLevelBindingString(c => c.Resources.InPlaceCondensateFromRawGasEUR), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.InPlaceCondensateFromRawGasEUR, "N0", mergedColumnZoneProducts, colorHex5));

            // From here the columns move from in-place to recoverable and calculated products, in
            // the same oil, solution gas, condensate, raw gas order.
            TableColumns.Add(GetBindedColumn("Oil" + this.OilProductTotalString, BuildStratLevelBindingString(c => c.Resources.OilEUR), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.OilEUR, "N0", mergedColumnZoneProducts, colorHex5));

            TableColumns.Add(GetBindedColumn("Raw Solution Gas from Oil" + this.GasProductTotalString, BuildStratLevelBindingString(c => c.Resources.RecoverableRawSolutionGas), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.RecoverableRawSolutionGas, "N0", mergedColumnZoneProducts, colorHex5));

            TableColumns.Add(GetBindedColumn("Sales Solution Gas from Oil" + this.GasProductTotalString, BuildStratLevelBindingString(c => c.Resources.SolutionGasSalesCalculated), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.SolutionGasSalesCalculated, "N0", mergedColumnZoneProducts, colorHex5));

            TableColumns.Add(GetBindedColumn("Condensate from Solution Gas" + this.OilProductTotalString, BuildStratLevelBindingString(c => c.Resources.CondensateFromSolutionGasCalculated), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.CondensateFromSolutionGasCalculated, "N0", mergedColumnZoneProducts, colorHex5));

            TableColumns.Add(GetBindedColumn("Raw Non-Associated Gas" + this.GasProductTotalString, BuildStratLevelBindingString(c => c.Resources.RecoverableRawGasEUR), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.RecoverableRawGasEUR, "N0", mergedColumnZoneProducts, colorHex5));

            TableColumns.Add(GetBindedColumn("Sales Non-Associated Gas" + this.GasProductTotalString, BuildStratLevelBindingString(c => c.Resources.RecoverableSalesGas), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.RecoverableSalesGas, "N0", mergedColumnZoneProducts, colorHex5));

            TableColumns.Add(GetBindedColumn("Condensate from Raw Gas" + this.OilProductTotalString, BuildStratLevelBindingString(c => c.Resources.CondensateFromRawGasCalculated), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.CondensateFromRawGasCalculated, "N0", mergedColumnZoneProducts, colorHex5));

            // Last fixed group, rock volumes, where every header ends with VolumeStr instead of a
            // product unit.
            var mergedColumnZoneRock = new MergedColumn()
            {
                FieldName = "RockVolumes",
                Description = "Rock Volumes",
                Title = "Rock Volumes",
            };
            mergedColumnZoneRock.Resources["ParentColorHex"] = "#A6A6A6";

            var colorHex6 = "#A6A6A6";

            // Gross totals come first, then their oil and gas splits, and the same for the net
            // volumes below.
            TableColumns.Add(GetBindedColumn("Gross Rock Volume" + this.VolumeStr, BuildStratLevelBindingString(c => c.Resources.GrossRockVolume), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.GrossRockVolume, "N0", mergedColumnZoneRock, colorHex6));

            TableColumns.Add(GetBindedColumn("Gross Oil Rock Volume" + this.VolumeStr, BuildStratLevelBindingString(c => c.Resources.GrossOilRockVolume), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.GrossOilRockVolume, "N0", mergedColumnZoneRock, colorHex6));

            TableColumns.Add(GetBindedColumn("Gross Gas Rock Volume" + this.VolumeStr, BuildStratLevelBindingString(c => c.Resources.GrossGasRockVolume), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.GrossGasRockVolume, "N0", mergedColumnZoneRock, colorHex6));

            TableColumns.Add(GetBindedColumn("Net Rock Volume" + this.VolumeStr, BuildStratLevelBindingString(c => c.Resources.NetRockVolume), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.NetRockVolume, "N0", mergedColumnZoneRock, colorHex6));

            TableColumns.Add(GetBindedColumn("Net Oil Rock Volume" + this.VolumeStr, BuildStratLevelBindingString(c => c.Resources.NetOilRockVolume), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.NetOilRockVolume, "N0", mergedColumnZoneRock, colorHex6));

            TableColumns.Add(GetBindedColumn("Net Gas Rock Volume" + this.VolumeStr, BuildStratLevelBindingString(c => c.Resources.NetGasRockVolume), x => x.Data.StratigraphicLevelResults[SelectedResult.Guid].Resources.NetGasRockVolume, "N0", mergedColumnZoneRock, colorHex6));

            // These helper results are appended after the fixed groups, so their columns come
            // after the rock volumes in TableColumns.
            TableColumns.AddRange(GetOutcomeColumns());
            TableColumns.AddRange(GetZoneGeologicEURColumns());
            TableColumns.AddRange(GetZoneCommercialEURColumns());

            // Runs only once every column has been added, so anything reacting to the counter sees
            // the full column set.
            this.UpdateColumns++;
        }

        /// <summary>
        /// Turns a member expression on AggregateResult into a binding path into the selected
        /// level's result. For c =&gt; c.Resources.TotalGas, NameOf.Full gives the member path, and
        /// the result reads "Data.StratigraphicLevelResults[" plus the Guid text, then
        /// "].Resources.TotalGas". The Guid is written in its default hyphenated form, which is the
        /// key the binding puts inside the brackets.
        /// </summary>
        private string BuildStratLevelBindingString(Expression<Func<AggregateResult, Object>> expression)
        {
            // SelectedResult is read each time the method is called, so every path uses the Guid
            // that is current while the columns are being built; choosing another result later
            // leaves existing paths unchanged.
            var stratLevelBindingString = "Data.StratigraphicLevelResults[" + SelectedResult.Guid.ToString() + "].";
            var name = NameOf<AggregateResult>.Full(expression);
            // String concatenation treats a null name as empty, so a name that cannot be resolved
            // leaves the path ending in the dot.
            return stratLevelBindingString + name;
        }

    }
}
