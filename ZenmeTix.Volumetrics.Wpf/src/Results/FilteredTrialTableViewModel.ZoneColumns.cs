/*
 * Builds the per-zone result columns of the filtered trial table and appends them to TableColumns
 * in the order the calls appear, so call order is column order. Columns are gathered under
 * MergedColumn header groups, and a CO₂ yield group is added only when the selected zone's
 * products include CO₂. Each zone column pairs a binding path, built from a ZoneResult member
 * selector, with a getter delegate that reaches the same member by casting the row's Data to
 * IHasZoneResultsCollection and indexing ZoneResults by SelectedResult.Guid and
 * typeof(ZoneResult). SelectedResult is read once up front for the CO₂ check, and again inside
 * every getter each time that getter runs. UpdateColumns is incremented only after the last column
 * has been appended.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Xceed.Wpf.DataGrid;
using static ZenmeTix.Volumetrics.Helpers;
using System;
using System.Linq.Expressions;
using ZenmeTix.Volumetrics;
using System.Windows;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public partial class FilteredTrialTableViewModel : ReactiveObject
    {
        /// <summary>
        /// The method only appends and never clears TableColumns, so whatever the collection
        /// already held stays ahead of these columns. It reads SelectedResult.Guid immediately and
        /// in every getter, so a result has to be selected before it is called.
        /// </summary>
        private void CreateZoneColumns()
        {
            // Computed once, from the product list of the zone in the active prospect whose key is
            // SelectedResult.Guid. It decides which recovery-efficiency column is added and
            // whether the CO₂ yield group exists at all. The CO₂ storage group further down is
            // added whatever its value.
            var HasCO2 = Products.HasCO2(Lookup.ActiveProspect().Data.Zones[SelectedResult.Guid].ProductIdentification.Products);
            // Header group for the two trial-identification columns. The ParentColorHex resource
            // set on the next line stores the same grey string that trialDataHex passes to each
            // child column.
            var trialDataColumn = new MergedColumn { FieldName = "TrialData", Description = "Trial Data", Title = "Trial Data" };
            trialDataColumn.Resources["ParentColorHex"] = "#A6A6A6";
            // Passed as the colour argument of each child column in this group; it holds the same
            // text as the group's ParentColorHex resource.
            var trialDataHex = "#A6A6A6";
            // Arguments, in order: header text, a binding path built from a ZoneResult member
            // selector, and a getter that reaches the same member directly. The selector and the
            // getter must name the same property, or the bound value and the getter value diverge.
            // The explicit cast throws InvalidCastException for a row whose Data does not
            // implement IHasZoneResultsCollection. "N0" shows a whole number with group
            // separators, e.g. 1234.6 becomes 1,235 (separator per current culture).
            TableColumns.Add(this.GetBindedColumn("Trial", BuildZoneBindingString(c => c.PseudoTrialNumber),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].PseudoTrialNumber, "N0", trialDataColumn, trialDataHex));
            // Unlike the zone columns, this path comes from NameOf over
            // TrialDataWithInfo<ProspectResult>, and the getter reads TrialInfo on the row itself
            // rather than through a zone lookup. The ?? "" turns a null path into an empty string,
            // so GetBindedColumn always receives a string. An empty format string is passed
            // instead of a numeric one.
            TableColumns.Add(this.GetBindedColumn("Trial Info", Volumetrics.Helpers.NameOf<TrialDataWithInfo<ProspectResult>>.Full(c => c.TrialInfo.ValueAndPercentile) ?? "", x => x.TrialInfo.ValueAndPercentile, "", trialDataColumn, trialDataHex));
            // Groups the OutcomeBinary values of the selected zone, read once from GeologicOutcome
            // and once from CommercialOutcome.
            var zoneOutcomeColumn = new MergedColumn { FieldName = "ZoneOutcome", Description = "Zone Outcome", Title = "Zone Outcome" };
            zoneOutcomeColumn.Resources["ParentColorHex"] = "#A6A6A6";
            // This one variable supplies the colour argument for every column up to the
            // rock-volume inputs group. That includes groups that set their own ParentColorHex,
            // since all of them use the same grey text.
            var zoneOutcomeHex = "#A6A6A6";
            // Everything up to the ZoneResults lookup is the same in every zone getter in this
            // method; only the member path after the lookup changes from column to column.
            TableColumns.Add(this.GetBindedColumn("Zone Geologic Outcome", BuildZoneBindingString(c => c.GeologicOutcome.OutcomeBinary),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GeologicOutcome.OutcomeBinary, "N0", zoneOutcomeColumn, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Zone Commercial Outcome", BuildZoneBindingString(c => c.CommercialOutcome.OutcomeBinary),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CommercialOutcome.OutcomeBinary, "N0", zoneOutcomeColumn, zoneOutcomeHex));
            // First use of productResourcesColumn. The eight columns added before the reassignment
            // below go under this total-resources header, because each call receives the group
            // object that the variable holds at that moment.
            var productResourcesColumn = new MergedColumn { FieldName = "ZoneEURResources", Description = "Zone Total Resources", Title = "Zone Total Resources" };
            productResourcesColumn.Resources["ParentColorHex"] = "#A6A6A6";
            // Header text is the label plus a unit suffix string held by the class. The in-place
            // oil- and gas-equivalent totals use the EUR total suffixes, while total liquids and
            // total gas below use the product total suffixes.
            TableColumns.Add(this.GetBindedColumn("In-Place Oil Equivalent" + OilEURTotalString, BuildZoneBindingString(c => c.Resources.InPlaceOilEquivalent),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceOilEquivalent, "N0", productResourcesColumn, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("In-Place Gas Equivalent" + GasEURTotalString, BuildZoneBindingString(c => c.Resources.InPlaceGasEquivalent),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceGasEquivalent, "N0", productResourcesColumn, zoneOutcomeHex));
            // The geologic figure comes from Resources and the commercial figure from
            // CommercialResources. The same pairing repeats for total liquids and total gas below,
            // with each commercial column placed right after its geologic twin.
            TableColumns.Add(this.GetBindedColumn("Geologic HC Equivalent EUR" + EURAbbreviation, BuildZoneBindingString(c => c.Resources.HCEquivalentEUR),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.HCEquivalentEUR, "N0", productResourcesColumn, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Commercial HC Equivalent EUR" + EURAbbreviation, BuildZoneBindingString(c => c.CommercialResources.HCEquivalentEUR),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CommercialResources.HCEquivalentEUR, "N0", productResourcesColumn, zoneOutcomeHex));

            TableColumns.Add(this.GetBindedColumn("Total Liquid Resources" + OilProductTotalString, BuildZoneBindingString(c => c.Resources.TotalLiquids),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.TotalLiquids, "N0", productResourcesColumn, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Commercial Total Liquid Resources" + OilProductTotalString, BuildZoneBindingString(c => c.CommercialResources.TotalLiquids),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CommercialResources.TotalLiquids, "N0", productResourcesColumn, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Total Gas Resources" + GasProductTotalString, BuildZoneBindingString(c => c.Resources.TotalGas),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.TotalGas, "N0", productResourcesColumn, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Commercial Total Gas Resources" + GasProductTotalString, BuildZoneBindingString(c => c.CommercialResources.TotalGas),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CommercialResources.TotalGas, "N0", productResourcesColumn, zoneOutcomeHex));


            // Reassigns the variable to a new group. Columns already added keep the earlier group,
            // and every column from here up to the CO₂ storage group goes under the
            // product-resources header instead.
            productResourcesColumn = new MergedColumn { FieldName = "ZoneResources", Description = "Zone Product Resources", Title = "Zone Product Resources" };
            productResourcesColumn.Resources["ParentColorHex"] = "#A6A6A6";
            // Order within this group: in-place oil, gas, solution gas and condensate first; then
            // recoverable oil with its solution-gas products; then non-associated gas with its
            // condensate. Appending in this order fixes the order of the group's children.
            TableColumns.Add(this.GetBindedColumn("Oil In-Place" + OilProductTotalString, BuildZoneBindingString(c => c.Resources.InPlaceOilEUR),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceOilEUR, "N0", productResourcesColumn, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Gas In-Place" + GasProductTotalString, BuildZoneBindingString(c => c.Resources.InPlaceGasRawEUR),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceGasRawEUR, "N0", productResourcesColumn, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Solution Gas In-Place" + GasProductTotalString, BuildZoneBindingString(c => c.Resources.InPlaceSolutionGasEUR),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceSolutionGasEUR, "N0", productResourcesColumn, zoneOutcomeHex));

            TableColumns.Add(this.GetBindedColumn("Condensate from Solution Gas In-Place", BuildZoneBindingString(c => c.Resources.InPlaceCondensateFromSolutionGasEUR),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceCondensateFromSolutionGasEUR, "N0", productResourcesColumn, zoneOutcomeHex));

            TableColumns.Add(this.GetBindedColumn("Condensate from Raw Gas In-Place" + OilProductTotalString, BuildZoneBindingString(c => c.Resources.InPlaceCondensateFromRawGasEUR),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceCondensateFromRawGasEUR, "N0", productResourcesColumn, zoneOutcomeHex));

            TableColumns.Add(this.GetBindedColumn("Oil" + OilProductTotalString, BuildZoneBindingString(c => c.Resources.OilEUR),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.OilEUR, "N0", productResourcesColumn, zoneOutcomeHex));
            // Raw and sales solution gas are separate members, RecoverableRawSolutionGas and
            // SolutionGasSalesCalculated. The same raw-then-sales pattern repeats for
            // non-associated gas with RecoverableRawGasEUR and RecoverableSalesGas.
            TableColumns.Add(this.GetBindedColumn("Raw Solution Gas from Oil" + GasProductTotalString, BuildZoneBindingString(c => c.Resources.RecoverableRawSolutionGas),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.RecoverableRawSolutionGas, "N0", productResourcesColumn, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Sales Solution Gas from Oil" + GasProductTotalString, BuildZoneBindingString(c => c.Resources.SolutionGasSalesCalculated),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.SolutionGasSalesCalculated, "N0", productResourcesColumn, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Condensate from Solution Gas" + OilProductTotalString, BuildZoneBindingString(c => c.Resources.CondensateFromSolutionGasCalculated),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.CondensateFromSolutionGasCalculated, "N0", productResourcesColumn, zoneOutcomeHex));

            // Non-associated gas reads EUR-named members for raw and sales gas, but the condensate
            // that follows reads a Calculated member, as the solution-gas condensate above does.
            TableColumns.Add(this.GetBindedColumn("Raw Non-Associated Gas" + GasProductTotalString, BuildZoneBindingString(c => c.Resources.RecoverableRawGasEUR),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.RecoverableRawGasEUR, "N0", productResourcesColumn, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Sales Non-Associated Gas" + GasProductTotalString, BuildZoneBindingString(c => c.Resources.RecoverableSalesGas),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.RecoverableSalesGas, "N0", productResourcesColumn, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Condensate from Raw Gas" + OilProductTotalString, BuildZoneBindingString(c => c.Resources.CondensateFromRawGasCalculated),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.CondensateFromRawGasCalculated, "N0", productResourcesColumn, zoneOutcomeHex));
            // CO₂ storage columns are added for every zone, not only when HasCO2 is true. They use
            // "N2", so 12.345 displays as 12.35. The four columns share the "CO₂ Storage Capacity"
            // label, and only the appended suffix strings tell their headers apart.
            var co2Column = new MergedColumn { FieldName = "CO2Storage", Description = "CO₂ Storage Capacity", Title = "Total CO₂ Storage Capacity" };
            co2Column.Resources["ParentColorHex"] = "#a6a6a6";
            // Total and gas capacity come first, then their ByArea counterparts, each read from
            // its own member of Resources.
            TableColumns.Add(this.GetBindedColumn("CO₂ Storage Capacity" + CO2TotalString, BuildZoneBindingString(c => c.Resources.CO2StorageCapacity),
                c => ((IHasZoneResultsCollection)c.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.CO2StorageCapacity, "N2", co2Column, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("CO₂ Storage Capacity" + CO2TotalGasString, BuildZoneBindingString(c => c.Resources.CO2StorageCapacityGas),
                c => ((IHasZoneResultsCollection)c.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.CO2StorageCapacityGas, "N2", co2Column, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("CO₂ Storage Capacity" + CO2TotalByAreaString, BuildZoneBindingString(c => c.Resources.CO2StorageCapacityByArea),
                c => ((IHasZoneResultsCollection)c.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.CO2StorageCapacityByArea, "N2", co2Column, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("CO₂ Storage Capacity" + CO2TotalGasByAreaString, BuildZoneBindingString(c => c.Resources.CO2StorageCapacityGasByArea),
                c => ((IHasZoneResultsCollection)c.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.CO2StorageCapacityGasByArea, "N2", co2Column, zoneOutcomeHex));

            // Per-area group: oil and gas equivalents, total liquids and gas, then in-place oil
            // and gas. Each is read from a ByArea member of Resources and shown with "N0".
            var resourcesPerArea = new MergedColumn { FieldName = "ResourcesPerArea", Description = "Resources Per Area", Title = "Resources Per Area" };
            resourcesPerArea.Resources["ParentColorHex"] = "#A6A6A6";
            TableColumns.Add(this.GetBindedColumn("Oil Equivalent Resources / Area", BuildZoneBindingString(c => c.Resources.OilEquivalentByArea),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.OilEquivalentByArea, "N0", resourcesPerArea, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Gas Equivalent Resources / Area", BuildZoneBindingString(c => c.Resources.GasEquivalentByArea),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.GasEquivalentByArea, "N0", resourcesPerArea, zoneOutcomeHex));

            TableColumns.Add(this.GetBindedColumn("Total Liquid Resources / Area", BuildZoneBindingString(c => c.Resources.TotalLiquidsByArea),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.TotalLiquidsByArea, "N0", resourcesPerArea, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Total Gas Resources / Area", BuildZoneBindingString(c => c.Resources.TotalGasByArea),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.TotalGasByArea, "N0", resourcesPerArea, zoneOutcomeHex));

            TableColumns.Add(this.GetBindedColumn("In-Place Oil / Area", BuildZoneBindingString(c => c.Resources.InPlaceOilEURByArea),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceOilEURByArea, "N0", resourcesPerArea, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("In-Place Gas / Area", BuildZoneBindingString(c => c.Resources.InPlaceGasEURByArea),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceGasEURByArea, "N0", resourcesPerArea, zoneOutcomeHex));
            // Gross volumes come first, then net volumes, each as total, oil and gas, all read
            // from Resources. Every header takes the VolumeStr suffix.
            var rockVolumesinplace = new MergedColumn { FieldName = "RockVolumes", Description = "Rock Volumes", Title = "Rock Volumes" };
            rockVolumesinplace.Resources["ParentColorHex"] = "#A6A6A6";
            TableColumns.Add(this.GetBindedColumn("Gross Rock Volume" + VolumeStr, BuildZoneBindingString(c => c.Resources.GrossRockVolume),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.GrossRockVolume, "N0", rockVolumesinplace, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Gross Oil Rock Volume" + VolumeStr, BuildZoneBindingString(c => c.Resources.GrossOilRockVolume),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.GrossOilRockVolume, "N0", rockVolumesinplace, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Gross Gas Rock Volume" + VolumeStr, BuildZoneBindingString(c => c.Resources.GrossGasRockVolume),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.GrossGasRockVolume, "N0", rockVolumesinplace, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Net Rock Volume" + VolumeStr, BuildZoneBindingString(c => c.Resources.NetRockVolume),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.NetRockVolume, "N0", rockVolumesinplace, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Net Oil Rock Volume" + VolumeStr, BuildZoneBindingString(c => c.Resources.NetOilRockVolume),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.NetOilRockVolume, "N0", rockVolumesinplace, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Net Gas Rock Volume" + VolumeStr, BuildZoneBindingString(c => c.Resources.NetGasRockVolume),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.NetGasRockVolume, "N0", rockVolumesinplace, zoneOutcomeHex));
            // Pore volumes are read directly from the ZoneResult rather than from its Resources
            // object, so neither the selector nor the getter has a Resources step.
            var poreVolumes = new MergedColumn { FieldName = "PoreVolume", Description = "Pore Volumes", Title = "Pore Volumes" };
            poreVolumes.Resources["ParentColorHex"] = "#A6A6A6";
            // Total, oil and gas pore volume keep the same total-oil-gas order as the rock volumes
            // above.
            TableColumns.Add(this.GetBindedColumn("Total Pore Volume" + VolumeStr, BuildZoneBindingString(c => c.TotalPoreVolume),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].TotalPoreVolume, "N0", poreVolumes, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Oil Pore Volume" + VolumeStr, BuildZoneBindingString(c => c.OilPoreVolume),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilPoreVolume, "N0", poreVolumes, zoneOutcomeHex));
            TableColumns.Add(this.GetBindedColumn("Gas Pore Volume" + VolumeStr, BuildZoneBindingString(c => c.GasPoreVolume),
                x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasPoreVolume, "N0", poreVolumes, zoneOutcomeHex));
            // From here on, columns are added through AddZoneTableColumn instead of
            // TableColumns.Add(GetBindedColumn(...)). It takes the member selector itself rather
            // than a prebuilt binding string, followed by the getter, format, group and colour
            // arguments.
            var rockVolumesColumn = new MergedColumn { FieldName = "RockVolumeResults", Description = "Rock Volume Inputs & Results", Title = "Rock Volume Inputs & Results" };

            rockVolumesColumn.Resources["ParentColorHex"] = "#A6A6A6";
            // Colour argument for every rock-volume input column; its text matches the group's
            // ParentColorHex resource.
            var rockVolumeHex = "#A6A6A6";
            // Areas use "N2", e.g. 1520.456 shows as 1,520.46.
            AddZoneTableColumn("Productive Area" + AreaStr, x => x.ProductiveArea, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ProductiveArea, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Closed Area" + AreaStr, c => c.ClosedArea, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ClosedArea, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("HC Column Height" + DepthStr, c => c.ColumnHeight, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ColumnHeight, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("HC Column Height Aggregate" + DepthStr, c => c.ColumnHeightAggregate, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ColumnHeightAggregate, "N2", rockVolumesColumn, rockVolumeHex);
            // "P2" multiplies by 100 and keeps two decimals with a percent sign, so 0.4567
            // displays as 45.67 %. The label carries a literal % instead of the PercentStr suffix
            // that Percent Fill uses next.
            AddZoneTableColumn("HC Column Height %", c => c.HCColumnHeightPercent, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].HCColumnHeightPercent, "P2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Percent Fill" + PercentStr, c => c.PercentFill, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].PercentFill, "P2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Gross Interval Thickness" + DepthStr, c => c.GrossInterval, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossInterval, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Gross Interval Aggregate", c => c.GrossIntervalAggregate, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossIntervalAggregate, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Avg Net Thickness" + DepthStr, c => c.AverageNetThickness, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].AverageNetThickness, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Avg Net Thickness Aggregate", c => c.AverageNetThicknessAggregate, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].AverageNetThicknessAggregate, "N2", rockVolumesColumn, rockVolumeHex);
            // Net to gross uses "P1", so 0.6534 displays as 65.3 %. The oil proportion column
            // below uses the same one-decimal percent format.
            AddZoneTableColumn("Net to Gross" + PercentStr, c => c.NetToGross, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NetToGross, "P1", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Net Reservoir" + DepthStr, c => c.NetReservoir, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NetReservoir, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Net Reservoir Thickness" + DepthStr, c => c.NetReservoirThickness, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NetReservoirThickness, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Gross Reservoir Thickness" + DepthStr, c => c.GrossReservoir, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossReservoir, "N2", rockVolumesColumn, rockVolumeHex);
            // "N4" keeps four decimals for the correction factor, e.g. 0.87654 becomes 0.8765.
            AddZoneTableColumn("Geom Corr Factor", c => c.GeometricCorrectionFactor, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GeometricCorrectionFactor, "N4", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Gross Pay" + DepthStr, c => c.GrossPay, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossPay, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Avg Gross Pay" + DepthStr, c => c.AvgGrossPay, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].AvgGrossPay, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Number of Pay Zones", c => c.NumberOfPayZones, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NumberOfPayZones, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Avg Net Pay" + DepthStr, c => c.AvgNetPay, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].AvgNetPay, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Aggregate Net Pay", c => c.NetPayAggregate, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NetPayAggregate, "N2", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Oil Proportion" + PercentStr, c => c.OilProportion, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilProportion, "P1", rockVolumesColumn, rockVolumeHex);
            // The getter passes the contact depth through Math.Abs before formatting, so the
            // stored sign is dropped. The custom format "#,###;#,###;0" has positive, negative and
            // zero sections. The zero section is needed because "#,###" alone renders zero as an
            // empty string. Example: a stored -2500.4 becomes 2500.4 and displays as 2,500, while
            // a stored 0 displays as 0.
            AddZoneTableColumn("Gas/Oil Contact" + DepthStr, c => c.GasOilContact, x => Math.Abs(((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasOilContact), "#,###;#,###;0", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Oil/Water Contact" + DepthStr, c => c.OilWaterContact, x => Math.Abs(((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilWaterContact), "#,###;#,###;0", rockVolumesColumn, rockVolumeHex);
            AddZoneTableColumn("Gas/Water Contact" + DepthStr, c => c.GasWaterContact, x => Math.Abs(((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasWaterContact), "#,###;#,###;0", rockVolumesColumn, rockVolumeHex);

            // Oil and gas yield group: in-place resource densities use "N0" and recoverable yields
            // use "N2". After them come the porosity, saturation and formation volume factor
            // inputs.
            var hcYieldResults = new MergedColumn { FieldName = "HCYieldResults", Description = "O&G Yield Inputs & Results", Title = "O&G Yield Inputs & Results" };

            hcYieldResults.Resources["ParentColorHex"] = "#A6A6A6";
            // Colour argument for every yield column, including whichever recovery-efficiency
            // column the branch below selects.
            var HCYieldHex = "#A6A6A6";
            AddZoneTableColumn("In-Place Oil Resource Density" + OilYieldStr, c => c.OilInPlace, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilInPlace, "N0", hcYieldResults, HCYieldHex);
            AddZoneTableColumn("Recoverable Oil Yield" + OilYieldStr, c => c.OilRecoverable, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilRecoverable, "N2", hcYieldResults, HCYieldHex);
            AddZoneTableColumn("In-Place Gas Resource Density" + GasYieldStr, c => c.GasInPlace, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasInPlace, "N0", hcYieldResults, HCYieldHex);
            AddZoneTableColumn("Recoverable Gas Yield" + GasYieldStr, c => c.GasRecoverable, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasRecoverable, "N2", hcYieldResults, HCYieldHex);

            // Porosity and saturation use "P1", so 0.215 displays as 21.5 %.
            AddZoneTableColumn("Porosity" + PercentStr, c => c.ReservoirPorosity, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ReservoirPorosity, "P1", hcYieldResults, HCYieldHex);
            AddZoneTableColumn("Hydrocarbon Saturation" + PercentStr, c => c.ReservoirHCSaturation, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ReservoirHCSaturation, "P1", hcYieldResults, HCYieldHex);
            // Formation volume factor keeps four decimals, e.g. 1.23456 shows as 1.2346.
            AddZoneTableColumn("Oil Formation Volume Factor" + FVFStr, c => c.FormationVolumeFactor, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FormationVolumeFactor, "N4", hcYieldResults, HCYieldHex);

            // Exactly one of these two columns is added, in the same position within the group.
            // The incremental recovery efficiency is used when the zone's products include CO₂,
            // and the plain oil recovery efficiency otherwise. Both use "P1" and the PercentStr
            // suffix.
            if (HasCO2) { AddZoneTableColumn("Incremental Oil Recovery Efficiency, ΔRE" + PercentStr, c => c.IncrementalOilRecoveryEfficiency, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].IncrementalOilRecoveryEfficiency, "P1", hcYieldResults, HCYieldHex); }
            else { AddZoneTableColumn("Oil Recovery Efficiency" + PercentStr, c => c.OilRecoveryEfficiency, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilRecoveryEfficiency, "P1", hcYieldResults, HCYieldHex); }

            // "N1" keeps one decimal for the expansion factor, e.g. 150.27 shows as 150.3.
            AddZoneTableColumn("Gas Expansion Factor" + GEFStr, c => c.GasExpansionFactor, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasExpansionFactor, "N1", hcYieldResults, HCYieldHex);
            AddZoneTableColumn("Gas Recovery Efficiency" + PercentStr, c => c.GasRecoveryEfficiency, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasRecoveryEfficiency, "P1", hcYieldResults, HCYieldHex);

            // Both surface-loss columns use "P2" and have no PercentStr suffix, so 0.0325 displays
            // as 3.25 %.
            AddZoneTableColumn("Surface Loss (Fuel/Flared)", c => c.SurfaceLossFuelFlared, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].SurfaceLossFuelFlared, "P2", hcYieldResults, HCYieldHex);
            AddZoneTableColumn("Surface Loss (Non-HC Gas)", c => c.SurfaceLossInerts, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].SurfaceLossInerts, "P2", hcYieldResults, HCYieldHex);

            // Solution-gas inputs run GOR, recovery efficiency, condensate yield, then shrinkage.
            // Non-associated gas follows with condensate yield, its recovery efficiency and
            // shrinkage.
            AddZoneTableColumn("Solution Gas GOR" + SolGasStr, c => c.SolutionGasGOR, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].SolutionGasGOR, "N2", hcYieldResults, HCYieldHex);
            AddZoneTableColumn("Solution Gas Recovery Efficiency" + PercentStr, c => c.SolutionGasRecoveryEfficiency, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].SolutionGasRecoveryEfficiency, "P1", hcYieldResults, HCYieldHex);
            AddZoneTableColumn("Condensate From Solution Gas Yield" + CondStr, c => c.CondensateFromSolutionGas, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CondensateFromSolutionGas, "N2", hcYieldResults, HCYieldHex);

            AddZoneTableColumn("Solution Gas Shrinkage" + PercentStr, c => c.SolutionGasShrinkage, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].SolutionGasShrinkage, "P2", hcYieldResults, HCYieldHex);

            AddZoneTableColumn("Condensate From Non-Associated Gas Yield" + CondStr, c => c.CondensateYield, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CondensateYield, "N2", hcYieldResults, HCYieldHex);
            AddZoneTableColumn("Condensate Yield Recovery Efficiency" + PercentStr, c => c.CondensateRecoveryEfficiency, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CondensateRecoveryEfficiency, "P1", hcYieldResults, HCYieldHex);
            AddZoneTableColumn("Non-Associated Gas Shrinkage" + PercentStr, c => c.FreeGasShrinkage, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FreeGasShrinkage, "P2", hcYieldResults, HCYieldHex);

            // The whole CO₂ yield group and its columns exist only when HasCO2 is true. Without
            // CO₂, control goes straight from the yield group to the UpdateColumns increment.
            if (HasCO2)
            {
                // The group object is created inside the branch, so no CO₂ yield header is made
                // for a zone without CO₂. Its Description and Title differ in wording.
                var CO2YieldColumn = new MergedColumn { FieldName = "CO2Parameters", Description = "CO₂ Inputs & Results", Title = "CO₂ Yield Inputs & Results" };

                CO2YieldColumn.Resources["ParentColorHex"] = "#a6a6a6";

                CO2YieldColumn.Resources["ParentColorHex"] = "#a6a6a6";
                // Colour argument for every CO₂ yield column.
                var CO2ResultsHex = "#A6A6A6";
                // Porosity, efficiencies, saturations and accessibility in this group use "P1".
                // Densities, compressibility factors, concentrations, pressures and trapped
                // amounts use "N2".
                AddZoneTableColumn("CO₂ Porosity" + PercentStr, c => c.CO2Porosity, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2Porosity, "P1", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("CO₂ Density" + CO2DensityStr, c => c.CO2Density, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2Density, "N2", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Storage Efficiency, Es" + PercentStr, c => c.StorageEfficiency, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].StorageEfficiency, "P1", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Volumetric & Displacement Efficiency, EV" + PercentStr, c => c.VolumetricAndDisplacementEfficiency, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].VolumetricAndDisplacementEfficiency, "P1", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Microscopic Displacement Efficiency, Ed" + PercentStr, c => c.MicroscopicDisplacementEfficiency, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].MicroscopicDisplacementEfficiency, "P1", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Vertical Displacement Efficiency, Ev" + PercentStr, c => c.VerticalDisplacementEfficiency, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].VerticalDisplacementEfficiency, "P1", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Horizontal Displacement Efficiency, Eh" + PercentStr, c => c.HorizontalDisplacementEfficiency, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].HorizontalDisplacementEfficiency, "P1", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Accessibility, Ea" + PercentStr, c => c.Accessibility, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Accessibility, "P1", CO2YieldColumn, CO2ResultsHex);
                // The compressibility factors keep two decimals, e.g. 0.8567 shows as 0.86.
                AddZoneTableColumn("CO₂ Compressibility Factor, Zco₂if", c => c.CO2CompressibilityFactor, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2CompressibilityFactor, "N2", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Original Gas Compressibility Factor, Zgas_or", c => c.OriginalGasCompressibilityFactor, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OriginalGasCompressibilityFactor, "N2", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Initial Oil Saturation, Soi" + PercentStr, c => c.InitialOilSaturation, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].InitialOilSaturation, "P1", CO2YieldColumn, CO2ResultsHex);
                // The swelling factor is the one "N4" column here, so 1.12345 shows as 1.1235. Its
                // unit is written into the label instead of coming from a suffix string.
                AddZoneTableColumn("Oil Swelling Factor, SF (m³/m³)", c => c.OilSwellingFactor, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilSwellingFactor, "N4", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Final Brine CO₂ Concentration, RCWf (kg/m³)", c => c.FinalBrineCO2Concentration, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalBrineCO2Concentration, "N2", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Final Oil CO₂ Concentration, RCOf (kg/m³)", c => c.FinalOilCO2Concentration, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalOilCO2Concentration, "N2", CO2YieldColumn, CO2ResultsHex);
                // The four final saturations run CO₂, oil, water, gas, each from its own
                // ZoneResult member.
                AddZoneTableColumn("Final CO₂ Saturation, SCO2f" + PercentStr, c => c.FinalCO2Saturation, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalCO2Saturation, "P1", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Final Oil Saturation, Sof" + PercentStr, c => c.FinalOilSaturation, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalOilSaturation, "P1", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Final Water Saturation, Swf" + PercentStr, c => c.FinalWaterSaturation, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalWaterSaturation, "P1", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Final Gas Saturation, Sgf" + PercentStr, c => c.FinalGasSaturation, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalGasSaturation, "P1", CO2YieldColumn, CO2ResultsHex);

                // Water, bulk rock and pore compressibility are shown with "N2", which rounds to
                // two decimals.
                AddZoneTableColumn("Water Compressibility, Cw", c => c.WaterCompressibility, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].WaterCompressibility, "N2", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Bulk Rock Compressibility, CB", c => c.BulkRockCompressibility, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].BulkRockCompressibility, "N2", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Pore Compressibility, C𝟇", c => c.PoreCompressibility, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].PoreCompressibility, "N2", CO2YieldColumn, CO2ResultsHex);

                // Initial and final reservoir pressures are adjacent, initial first, both "N2"
                // with no unit suffix.
                AddZoneTableColumn("Initial Reservoir Pressure, PCO₂i", c => c.InitialReservoirPressure, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].InitialReservoirPressure, "N2", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Final Reservoir Pressure, PCO₂f", c => c.FinalReservoirPressure, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalReservoirPressure, "N2", CO2YieldColumn, CO2ResultsHex);

                // The trapped and dissolved CO₂ columns write their unit into the label text. The
                // total follows the three parts it is labelled as summing.
                AddZoneTableColumn("CO₂ Trapped in Pores(kg/m³)", c => c.CO2TrappedInPores, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2TrappedInPores, "N2", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("CO₂ Trapped in Oil(kg/m³)", c => c.CO2DissolvedInOil, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2DissolvedInOil, "N2", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("CO₂ Trapped in Brine(kg/m³)", c => c.CO2DissolvedInBrine, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2DissolvedInBrine, "N2", CO2YieldColumn, CO2ResultsHex);
                AddZoneTableColumn("Total Trapped and Dissolved CO₂(kg/m³)", c => c.TotalTrappedAndDissolvedCO2, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].TotalTrappedAndDissolvedCO2, "N2", CO2YieldColumn, CO2ResultsHex);

                // The storage yield is the last column in the CO₂ group and takes its unit from
                // CO2StorageYieldStr.
                AddZoneTableColumn("CO₂ Storage Yield" + CO2StorageYieldStr, c => c.CO2StorageYield, x => ((IHasZoneResultsCollection)x.Data).ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2StorageYield, "N2", CO2YieldColumn, CO2ResultsHex);
            }
            // Incremented once, after the last column is appended, so a change in this counter
            // marks a finished set of columns rather than each single addition.
            UpdateColumns++;
        }
    }
}
