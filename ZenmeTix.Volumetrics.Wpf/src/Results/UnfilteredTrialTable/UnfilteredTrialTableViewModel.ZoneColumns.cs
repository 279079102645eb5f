/*
 * Builds the zone-level result columns of a trial table and appends them to TableColumns, grouped
 * under Xceed MergedColumn headers. CreateZoneColumns first reads the selected zone's products,
 * the prospect unit settings and the zone's gas conversion factor. From these it fixes the header
 * text and decides whether the CO₂ groups appear, then adds each group in the order written. Every
 * column pairs a ZoneResult member, given as a lambda, with a delegate that reads the same member
 * from a row's ZoneResults entry for SelectedResult.Guid. The final group header is handed to
 * AddSampleArrays.
 */
using ClosedXML.Excel;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Serialization;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Views;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.UnfilteredTrialTable
{
    using ReactiveUI;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    public partial class UnfilteredTrialTableViewModel : ReactiveObject
    {
        /// <summary>
        /// SelectedResult must be set before this runs, because its Guid is dereferenced at once in
        /// the header setup; a null SelectedResult throws before any column is added. The CO₂ flag,
        /// unit strings and conversion factor are read once, here, and baked into the headers. The
        /// value delegates below read SelectedResult.Guid each time they run, because they close
        /// over this instance rather than a copied Guid. So if SelectedResult changes afterwards,
        /// the values follow the new result while the headers keep the text computed here.
        /// </summary>
        private void CreateZoneColumns()
        {
            // addCO2 steers three places below: whether the CO₂ storage group exists, whether the
            // CO₂ inputs group exists, and which of two recovery-efficiency columns fills one slot
            // in the yield group. It is judged from the product list of the zone keyed by the
            // selected result's Guid in the active prospect, not from any result values.
            var addCO2 = Products.HasCO2(Lookup.ActiveProspect().Data.Zones[SelectedResult.Guid].ProductIdentification.Products);
            // Both CO₂ unit strings are wrapped as " (unit)" with a leading space so they can be
            // concatenated straight onto a header; a configured string "abc" yields "CO₂ Storage
            // Yield (abc)". They are built unconditionally, but each is used by only one column,
            // and both columns are inside the addCO2 blocks. addCO2Units feeds CO₂ Storage Yield
            // and addCO2UnitsD feeds CO₂ Density.
            var addCO2Units = $" ({Lookup.ActiveProspect().Config.ProspectUnits.CO2UnitString_CO2StorageYieldStr})";
            var addCO2UnitsD = $" ({Lookup.ActiveProspect().Config.ProspectUnits.CO2UnitString_CO2DensityStr})";

            // Only BCubicF and MMCubicF map to the imperial gas label; any other gas unit, including ones
            // added to ResourceUnits later, falls through to the metric label, so a new imperial
            // unit has to be listed here to be named correctly.
            var addGasUnitString = ((ResultsVM.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.BCubicF || ResultsVM.Prospect.Config.ProspectUnits.GasUnit == ProspectUnitsTypes.ResourceUnits.MMCubicF) ? "MCF Gas" : "Metres³ Gas");
            // Same rule for liquids: only MMBO and MBO give the barrels label, every other
            // liquid unit is shown as metric. The gas and liquid units are judged independently,
            // so a header can mix a metric gas label with a barrels oil label.
            var addOilUnitString = ((ResultsVM.Prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MMBO || ResultsVM.Prospect.Config.ProspectUnits.LiquidUnit == ProspectUnitsTypes.ResourceUnits.MBO) ? "Barrels Oil" : "Metres³ Oil");
            // Example: a factor of 6, an imperial gas unit and a metric liquid unit give "
            // (Gas-Oil Conversion Factor = 6 (MCF Gas / Metres³ Oil))". The factor is read through
            // Lookup.ActiveProspect(), while the two unit labels above come from
            // ResultsVM.Prospect, so these are separate routes to prospect data. The suffix is
            // appended to just four headers: in-place oil equivalent, in-place gas equivalent, and
            // geologic and commercial HC equivalent EUR.
            var addConversionFactorString = $" (Gas-Oil Conversion Factor = {Lookup.ActiveProspect().Data.Zones[SelectedResult.Guid].GasConversionFactor.ToString()} ({addGasUnitString} / {addOilUnitString}))";

            // Every group follows the same pattern: a new MergedColumn with FieldName, Description
            // and Title, its "ParentColorHex" resource set, then the columns that receive it as
            // their parent argument. The FieldName values used in this method are all distinct. In
            // this first group the Description and Title match.
            var mergedColumn = new Xceed.Wpf.DataGrid.MergedColumn
            {
                FieldName = "ZoneOutcome",
                Description = "Zone Outcome",
                Title = "Zone Outcome"
            };
            // This literal is repeated on every group's resource and again in parentHex, and
            // nothing ties them together. Changing the shade therefore means editing each
            // "ParentColorHex" assignment and parentHex alike, or the groups and their columns
            // will disagree.
            mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";
            // parentHex is declared once and passed to every column in all groups. By contrast,
            // the resource is set afresh on each new MergedColumn.
            var parentHex = "#a6a6a6";

            //ZoneOutcome
            TableColumns.Add(GetBindedColumn("Trial #", BuildZoneBindingString<ZoneResult>(c => c.PseudoTrialNumber), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].PseudoTrialNumber, format: "N0", mergedColumn, parentHex));
            // The outcome binaries also use N0, so a fractional value would display rounded to a
            // whole number; 0.6 shows as "1". The geologic column precedes the commercial one, and
            // the EUR group below uses the same geologic-then-commercial pairing.
            TableColumns.Add(GetBindedColumn("Zone Geologic Outcome", BuildZoneBindingString<ZoneResult>(c => c.GeologicOutcome.OutcomeBinary), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GeologicOutcome.OutcomeBinary, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Zone Commercial Outcome", BuildZoneBindingString<ZoneResult>(c => c.CommercialOutcome.OutcomeBinary), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CommercialOutcome.OutcomeBinary, format: "N0", mergedColumn, parentHex));

            //ZoneEURTotals
            mergedColumn = new Xceed.Wpf.DataGrid.MergedColumn
            {
                FieldName = "ZoneEURResources",
                Description = "Zone Total Resources",
                Title = "Zone Total Resources"
            };
            mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";

            // Each header here joins a fixed label, a unit-suffix member of this class, and, for
            // the four equivalent columns, the conversion-factor suffix built above. Geologic
            // columns read Resources and commercial ones read CommercialResources. For example,
            // HCEquivalentEUR appears twice, once from each source, under otherwise similar
            // labels.
            TableColumns.Add(GetBindedColumn("In-Place Oil Equivalent" + OilEURTotalString + addConversionFactorString, BuildZoneBindingString<ZoneResult>(c => c.Resources.InPlaceOilEquivalent), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceOilEquivalent, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("In-Place Gas Equivalent" + GasEURTotalString + addConversionFactorString, BuildZoneBindingString<ZoneResult>(c => c.Resources.InPlaceGasEquivalent), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceGasEquivalent, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Geologic HC Equivalent EUR" + EURAbbreviation + addConversionFactorString, BuildZoneBindingString<ZoneResult>(c => c.Resources.HCEquivalentEUR), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.HCEquivalentEUR, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Commercial HC Equivalent EUR" + EURAbbreviation + addConversionFactorString, BuildZoneBindingString<ZoneResult>(c => c.CommercialResources.HCEquivalentEUR), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CommercialResources.HCEquivalentEUR, format: "N0", mergedColumn, parentHex));
            // The liquid and gas totals take the product-unit suffixes, not the EUR-total suffixes
            // used by the in-place equivalents above. They come in geologic/commercial pairs:
            // Resources first, then CommercialResources.
            TableColumns.Add(GetBindedColumn("Total Liquid Resources" + OilProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.TotalLiquids), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.TotalLiquids, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Commercial Total Liquid Resources" + OilProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.CommercialResources.TotalLiquids), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CommercialResources.TotalLiquids, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Total Gas Resources" + GasProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.TotalGas), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.TotalGas, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Commercial Total Gas Resources" + GasProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.CommercialResources.TotalGas), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CommercialResources.TotalGas, format: "N0", mergedColumn, parentHex));

            //ZoneResourcesByProduct
            mergedColumn = new Xceed.Wpf.DataGrid.MergedColumn
            {
                FieldName = "ZoneResources",
                Description = "Zone Product Resources",
                Title = "Zone Product Resources"
            };
            mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";

            // In-place values come first, then recoverable ones. Each header suffix mostly follows
            // the product's phase: oil and condensate take OilProductTotalString, and gas takes
            // GasProductTotalString. All values here are read from Resources, none from
            // CommercialResources.
            TableColumns.Add(GetBindedColumn("Oil In-Place" + OilProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.InPlaceOilEUR), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceOilEUR, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Solution Gas In-Place" + GasProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.InPlaceSolutionGasEUR), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceSolutionGasEUR, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Condensate from Solution Gas In-Place", BuildZoneBindingString<ZoneResult>(c => c.Resources.InPlaceCondensateFromSolutionGasEUR), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceCondensateFromSolutionGasEUR, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Gas In-Place" + GasProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.InPlaceGasRawEUR), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceGasRawEUR, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Condensate from Raw Gas In-Place" + OilProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.InPlaceCondensateFromRawGasEUR), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceCondensateFromRawGasEUR, format: "N0", mergedColumn, parentHex));
            // The recoverable products are listed by source: oil and what comes with it (raw and
            // sales solution gas, then condensate from solution gas), then non-associated gas
            // (raw, sales, then condensate from raw gas).
            TableColumns.Add(GetBindedColumn("Oil" + OilProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.OilEUR), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.OilEUR, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Raw Solution Gas from Oil" + GasProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.RecoverableRawSolutionGas), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.RecoverableRawSolutionGas, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Sales Solution Gas from Oil" + GasProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.SolutionGasSalesCalculated), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.SolutionGasSalesCalculated, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Condensate from Solution Gas" + OilProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.CondensateFromSolutionGasCalculated), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.CondensateFromSolutionGasCalculated, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Raw Non-Associated Gas" + GasProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.RecoverableRawGasEUR), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.RecoverableRawGasEUR, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Sales Non-Associated Gas" + GasProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.RecoverableSalesGas), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.RecoverableSalesGas, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Condensate from Raw Gas" + OilProductTotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.CondensateFromRawGasCalculated), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.CondensateFromRawGasCalculated, format: "N0", mergedColumn, parentHex));

            // This group is added between the product resources and the per-area groups only when
            // the zone has CO₂ products. When it is absent, every later group sits four columns
            // earlier, so column positions from here on depend on addCO2.
            if (addCO2)
            {
                //ZoneCO2ResultsByCarrierByProduct
                mergedColumn = new Xceed.Wpf.DataGrid.MergedColumn
                {
                    FieldName = "CO2Storage",
                    Description = "CO₂ Storage Capacity",
                    Title = "Total CO₂ Storage Capacity"
                };
                mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";

                // These four columns use N2 instead of N0, so 1234.567 shows as "1,234.57"
                // (separators follow culture). The format is passed positionally in the same
                // parameter slot that the other calls fill with the named format: argument.
                TableColumns.Add(GetBindedColumn("CO₂ Storage Capacity" + CO2TotalString, BuildZoneBindingString<ZoneResult>(c => c.Resources.CO2StorageCapacity), c => c.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.CO2StorageCapacity, "N2", mergedColumn, parentHex));
                TableColumns.Add(GetBindedColumn("CO₂ Storage Capacity" + CO2TotalGasString, BuildZoneBindingString<ZoneResult>(c => c.Resources.CO2StorageCapacityGas), c => c.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.CO2StorageCapacityGas, "N2", mergedColumn, parentHex));
                TableColumns.Add(GetBindedColumn("CO₂ Storage Capacity" + CO2TotalByAreaString, BuildZoneBindingString<ZoneResult>(c => c.Resources.CO2StorageCapacityByArea), c => c.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.CO2StorageCapacityByArea, "N2", mergedColumn, parentHex));
                TableColumns.Add(GetBindedColumn("CO₂ Storage Capacity" + CO2TotalGasByAreaString, BuildZoneBindingString<ZoneResult>(c => c.Resources.CO2StorageCapacityGasByArea), c => c.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.CO2StorageCapacityGasByArea, "N2", mergedColumn, parentHex));
            }

            //ZoneResourcesPerUnit
            mergedColumn = new Xceed.Wpf.DataGrid.MergedColumn
            {
                FieldName = "ResourcesPerArea",
                Description = "Resources Per Area",
                Title = "Resources Per Area"
            };
            mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";

            // Per-area values keep the N0 format of the totals, so a per-area figure below one
            // shows as "0". Unlike most resource headers, these carry no unit suffix member.
            TableColumns.Add(GetBindedColumn("Oil Equivalent Resources / Area", BuildZoneBindingString<ZoneResult>(c => c.Resources.OilEquivalentByArea), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.OilEquivalentByArea, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Gas Equivalent Resources / Area", BuildZoneBindingString<ZoneResult>(c => c.Resources.GasEquivalentByArea), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.GasEquivalentByArea, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Total Liquid Resources / Area", BuildZoneBindingString<ZoneResult>(c => c.Resources.TotalLiquidsByArea), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.TotalLiquidsByArea, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Total Gas Resources / Area", BuildZoneBindingString<ZoneResult>(c => c.Resources.TotalGasByArea), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.TotalGasByArea, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("In-Place Oil / Area", BuildZoneBindingString<ZoneResult>(c => c.Resources.InPlaceOilEURByArea), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceOilEURByArea, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("In-Place Gas / Area", BuildZoneBindingString<ZoneResult>(c => c.Resources.InPlaceGasEURByArea), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.InPlaceGasEURByArea, format: "N0", mergedColumn, parentHex));

            //ZoneRockVolumes
            mergedColumn = new Xceed.Wpf.DataGrid.MergedColumn
            {
                FieldName = "RockVolumes",
                Description = "Rock Volumes",
                Title = "Rock Volumes"
            };
            mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";

            // Every rock volume header ends with VolumeStr and uses N0. The gross and net triples
            // are each ordered total, oil, then gas, matching the pore volume group below.
            TableColumns.Add(GetBindedColumn("Gross Rock Volume" + VolumeStr, BuildZoneBindingString<ZoneResult>(c => c.Resources.GrossRockVolume), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.GrossRockVolume, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Gross Oil Rock Volume" + VolumeStr, BuildZoneBindingString<ZoneResult>(c => c.Resources.GrossOilRockVolume), x => x.ZoneResults[SelectedResult.Guid].Resources.GrossOilRockVolume, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Gross Gas Rock Volume" + VolumeStr, BuildZoneBindingString<ZoneResult>(c => c.Resources.GrossGasRockVolume), x => x.ZoneResults[SelectedResult.Guid].Resources.GrossGasRockVolume, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Net Rock Volume" + VolumeStr, BuildZoneBindingString<ZoneResult>(c => c.Resources.NetRockVolume), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.NetRockVolume, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Net Oil Rock Volume" + VolumeStr, BuildZoneBindingString<ZoneResult>(c => c.Resources.NetOilRockVolume), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.NetOilRockVolume, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Net Gas Rock Volume" + VolumeStr, BuildZoneBindingString<ZoneResult>(c => c.Resources.NetGasRockVolume), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Resources.NetGasRockVolume, format: "N0", mergedColumn, parentHex));

            //ZonePoreVolumes
            mergedColumn = new Xceed.Wpf.DataGrid.MergedColumn
            {
                FieldName = "PoreVolume",
                Description = "Pore Volumes",
                Title = "Pore Volumes"
            };
            mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";

            // Pore volumes are read from ZoneResult directly, not from its Resources member as the
            // rock volumes are; the binding lambda and value delegate here both omit Resources.
            TableColumns.Add(GetBindedColumn("Total Pore Volume" + VolumeStr, BuildZoneBindingString<ZoneResult>(c => c.TotalPoreVolume), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].TotalPoreVolume, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Oil Pore Volume" + VolumeStr, BuildZoneBindingString<ZoneResult>(c => c.OilPoreVolume), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilPoreVolume, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Gas Pore Volume" + VolumeStr, BuildZoneBindingString<ZoneResult>(c => c.GasPoreVolume), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasPoreVolume, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Total Saturated Pore Volume" + VolumeStr, BuildZoneBindingString<ZoneResult>(c => c.TotalSaturatedPoreVolume), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].TotalSaturatedPoreVolume, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Oil Saturated Pore Volume" + VolumeStr, BuildZoneBindingString<ZoneResult>(c => c.OilSaturatedPoreVolume), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilSaturatedPoreVolume, format: "N0", mergedColumn, parentHex));
            TableColumns.Add(GetBindedColumn("Gas Saturated Pore Volume" + VolumeStr, BuildZoneBindingString<ZoneResult>(c => c.GasSaturatedPoreVolume), x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasSaturatedPoreVolume, format: "N0", mergedColumn, parentHex));

            //ZoneRockVolumesRaw
            mergedColumn = new Xceed.Wpf.DataGrid.MergedColumn
            {
                FieldName = "RockVolumeResults",
                Description = "Rock Volume Inputs & Results",
                Title = "Rock Volume Inputs & Results"
            };
            // From this group on, columns go through AddZoneTableColumn rather than
            // TableColumns.Add(GetBindedColumn(...)). It takes the member lambda itself instead of
            // a prebuilt binding string, and no column is returned to be added here. Its arguments
            // otherwise follow the same order: header, member lambda, value delegate, format,
            // group and colour.
            mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";

            // N2 keeps two decimals for areas; 12.345 shows as "12.35" under a culture with a dot
            // decimal separator.
            AddZoneTableColumn("Productive Area" + AreaStr, c => c.ProductiveArea, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ProductiveArea, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Productive Area Average" + AreaStr, c => c.ProductiveAreaAverage, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ProductiveAreaAverage, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Closed Area" + AreaStr, c => c.ClosedArea, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ClosedArea, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("HC Column Height" + DepthStr, c => c.ColumnHeight, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ColumnHeight, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("HC Column Height Aggregate" + DepthStr, c => c.ColumnHeightAggregate, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ColumnHeightAggregate, format: "N2", mergedColumn, parentHex);
            // P formats multiply by 100 before adding the percent symbol, so these members hold
            // fractions: 0.4567 with P2 shows as "45.67 %", with spacing and symbol placement set
            // by culture. This header carries no PercentStr suffix, unlike Percent Trap Fill on
            // the next line.
            AddZoneTableColumn("HC Column Height %", c => c.HCColumnHeightPercent, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].HCColumnHeightPercent, format: "P2", mergedColumn, parentHex);
            AddZoneTableColumn("Percent Trap Fill" + PercentStr, c => c.PercentFill, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].PercentFill, format: "P2", mergedColumn, parentHex);
            AddZoneTableColumn("Gross Interval Thickness" + DepthStr, c => c.GrossInterval, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossInterval, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Gross Interval Aggregate", c => c.GrossIntervalAggregate, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossIntervalAggregate, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Gross Reservoir Thickness", c => c.GrossReservoir, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossReservoir, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Gross Reservoir Thickness Aggregate", c => c.GrossReservoirAggregate, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossReservoirAggregate, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Avg Net Thickness" + DepthStr, c => c.AverageNetThickness, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].AverageNetThickness, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Avg Net Thickness Aggregate", c => c.AverageNetThicknessAggregate, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].AverageNetThicknessAggregate, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Gross Pay" + DepthStr, c => c.GrossPay, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossPay, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Gross Pay Aggregate" + DepthStr, c => c.GrossPayAggregate, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GrossPayAggregate, format: "N2", mergedColumn, parentHex);
            // N4 shows four decimals, so a factor of 0.85 appears as "0.8500".
            AddZoneTableColumn("Geom Corr Factor", c => c.GeometricCorrectionFactor, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GeometricCorrectionFactor, format: "N4", mergedColumn, parentHex);
            AddZoneTableColumn("Avg Gross Pay" + DepthStr, c => c.AvgGrossPay, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].AvgGrossPay, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Avg Gross Pay Aggregate" + DepthStr, c => c.AvgGrossPayAggregate, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].AvgGrossPayAggregate, format: "N2", mergedColumn, parentHex);
            // P1 rounds to one decimal of a percent: 0.375 shows as "37.5 %".
            AddZoneTableColumn("Average Net to Gross" + PercentStr, c => c.NetToGross, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NetToGross, format: "P1", mergedColumn, parentHex);
            AddZoneTableColumn("Average Net to Gross Average" + PercentStr, c => c.NetToGrossAverage, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NetToGrossAverage, format: "P1", mergedColumn, parentHex);
            AddZoneTableColumn("Avg Net Pay" + DepthStr, c => c.AvgNetPay, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].AvgNetPay, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Avg Net Pay Aggregate", c => c.NetPayAggregate, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NetPayAggregate, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Net Reservoir" + DepthStr, c => c.NetReservoir, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NetReservoir, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Net Reservoir Thickness" + DepthStr, c => c.NetReservoirThickness, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NetReservoirThickness, format: "N2", mergedColumn, parentHex);
            // A count shown with N2, so 3 pay zones display as "3.00".
            AddZoneTableColumn("Number of Pay Zones", c => c.NumberOfPayZones, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].NumberOfPayZones, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Oil Proportion" + PercentStr, c => c.OilProportion, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilProportion, format: "P1", mergedColumn, parentHex);
            // The custom format has positive, negative and zero sections. Its negative section
            // contains no minus sign, and the value is passed through Math.Abs anyway, so -2500
            // and 2500 both show as "2,500". The third section matters because "#" placeholders
            // alone render zero as an empty string; it makes 0 show as "0". The binding lambda
            // names the raw signed member, and only the value delegate applies Math.Abs.
            AddZoneTableColumn("Gas/Oil Contact" + DepthStr, c => c.GasOilContact, x => Math.Abs(x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasOilContact), format: "#,###;#,###;0", mergedColumn, parentHex);
            AddZoneTableColumn("Oil/Water Contact" + DepthStr, c => c.OilWaterContact, x => Math.Abs(x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilWaterContact), format: "#,###;#,###;0", mergedColumn, parentHex);
            AddZoneTableColumn("Gas/Water Contact" + DepthStr, c => c.GasWaterContact, x => Math.Abs(x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasWaterContact), format: "#,###;#,###;0", mergedColumn, parentHex);

            //ZoneHCYieldInputsAndResults
            mergedColumn = new Xceed.Wpf.DataGrid.MergedColumn
            {
                FieldName = "HCYieldResults",
                Description = "O&G Yield Inputs & Results",
                Title = "O&G Yield Inputs & Results"
            };
            mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";

            // Each phase has a resource density with N0 followed by a recoverable yield with N2.
            // Oil takes OilYieldStr and gas takes GasYieldStr.
            AddZoneTableColumn("In-Place Oil Resource Density" + OilYieldStr, c => c.OilInPlace, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilInPlace, format: "N0", mergedColumn, parentHex);
            AddZoneTableColumn("Recoverable Oil Yield" + OilYieldStr, c => c.OilRecoverable, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilRecoverable, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("In-Place Gas Resource Density" + GasYieldStr, c => c.GasInPlace, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasInPlace, format: "N0", mergedColumn, parentHex);
            AddZoneTableColumn("Recoverable Gas Yield" + GasYieldStr, c => c.GasRecoverable, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasRecoverable, format: "N2", mergedColumn, parentHex);
            // Porosity and saturation are fractions shown with P1, as with the other reservoir
            // percentages in this group.
            AddZoneTableColumn("Porosity" + PercentStr, c => c.ReservoirPorosity, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ReservoirPorosity, format: "P1", mergedColumn, parentHex);
            AddZoneTableColumn("Hydrocarbon Saturation" + PercentStr, c => c.ReservoirHCSaturation, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].ReservoirHCSaturation, format: "P1", mergedColumn, parentHex);
            // N4 keeps four decimals, so a formation volume factor of 1.2 shows as "1.2000".
            AddZoneTableColumn("Oil Formation Volume Factor" + FVFStr, c => c.FormationVolumeFactor, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FormationVolumeFactor, format: "N4", mergedColumn, parentHex);

            // Exactly one of the two recovery-efficiency columns is added in this slot. The yield
            // group therefore has the same column count and order either way; with CO₂ products
            // the header and member switch to the incremental value.
            if (addCO2)
            {
                AddZoneTableColumn("Incremental Oil Recovery Efficiency, ΔRE" + PercentStr, c => c.IncrementalOilRecoveryEfficiency, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].IncrementalOilRecoveryEfficiency, format: "P1", mergedColumn, parentHex);
            }
            else
            {
                AddZoneTableColumn("Oil Recovery Efficiency" + PercentStr, c => c.OilRecoveryEfficiency, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilRecoveryEfficiency, format: "P1", mergedColumn, parentHex);
            }

            // N1 gives one decimal: 150.26 shows as "150.3".
            AddZoneTableColumn("Gas Expansion Factor" + GEFStr, c => c.GasExpansionFactor, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasExpansionFactor, format: "N1", mergedColumn, parentHex);
            AddZoneTableColumn("Gas Recovery Efficiency" + PercentStr, c => c.GasRecoveryEfficiency, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].GasRecoveryEfficiency, format: "P1", mergedColumn, parentHex);
            // Both surface-loss columns use P2 and carry no PercentStr suffix, unlike the recovery
            // efficiencies around them.
            AddZoneTableColumn("Surface Loss (Fuel/Flared)", c => c.SurfaceLossFuelFlared, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].SurfaceLossFuelFlared, format: "P2", mergedColumn, parentHex);
            AddZoneTableColumn("Surface Loss (Non-HC Gas)", c => c.SurfaceLossInerts, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].SurfaceLossInerts, format: "P2", mergedColumn, parentHex);
            // The solution gas columns run GOR, recovery efficiency, condensate yield, then
            // shrinkage; the non-associated gas columns below follow a similar yield, efficiency,
            // shrinkage order.
            AddZoneTableColumn("Solution Gas GOR" + SolGasStr, c => c.SolutionGasGOR, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].SolutionGasGOR, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Solution Gas Recovery Efficiency" + PercentStr, c => c.SolutionGasRecoveryEfficiency, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].SolutionGasRecoveryEfficiency, format: "P1", mergedColumn, parentHex);
            AddZoneTableColumn("Condensate From Solution Gas Yield" + CondStr, c => c.CondensateFromSolutionGas, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CondensateFromSolutionGas, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Solution Gas Shrinkage" + PercentStr, c => c.SolutionGasShrinkage, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].SolutionGasShrinkage, format: "P2", mergedColumn, parentHex);
            AddZoneTableColumn("Condensate From Non-Associated Gas Yield" + CondStr, c => c.CondensateYield, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CondensateYield, format: "N2", mergedColumn, parentHex);
            AddZoneTableColumn("Condensate Yield Recovery Efficiency" + PercentStr, c => c.CondensateRecoveryEfficiency, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CondensateRecoveryEfficiency, format: "P1", mergedColumn, parentHex);
            AddZoneTableColumn("Non-Associated Gas Shrinkage" + PercentStr, c => c.FreeGasShrinkage, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FreeGasShrinkage, format: "P2", mergedColumn, parentHex);

            // This group is appended after the yield group only when the zone has CO₂ products,
            // and it is the last group that depends on addCO2. Here Title and Description differ,
            // unlike most groups in this method.
            if (addCO2)
            {
                //ZoneCO2ParametersAndResults
                mergedColumn = new Xceed.Wpf.DataGrid.MergedColumn
                {
                    FieldName = "CO2Parameters",
                    Description = "CO2 Inputs & Results",
                    Title = "CO2 Yield Inputs & Results"
                };
                mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";

                // The header repeats "Porosity" plus PercentStr from the yield group but reads
                // CO2Porosity. The two columns are told apart only by their group header.
                AddZoneTableColumn("Porosity" + PercentStr, c => c.CO2Porosity, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2Porosity, format: "P1", mergedColumn, parentHex);
                // The density header takes its units from the prospect configuration through
                // addCO2UnitsD. Several headers below instead carry fixed unit text such as
                // "(kg/m³)" or "(m³/m³)", which does not follow the prospect unit settings.
                AddZoneTableColumn("CO₂ Density" + addCO2UnitsD, c => c.CO2Density, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2Density, format: "N2", mergedColumn, parentHex);
                AddZoneTableColumn("Storage Efficiency, Es" + PercentStr, c => c.StorageEfficiency, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].StorageEfficiency, format: "P1", mergedColumn, parentHex);
                AddZoneTableColumn("Volumetric & Displacement Efficiency, EV" + PercentStr, c => c.VolumetricAndDisplacementEfficiency, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].VolumetricAndDisplacementEfficiency, format: "P1", mergedColumn, parentHex);
                AddZoneTableColumn("Microscopic Displacement Efficiency, Ed" + PercentStr, c => c.MicroscopicDisplacementEfficiency, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].MicroscopicDisplacementEfficiency, format: "P1", mergedColumn, parentHex);
                AddZoneTableColumn("Vertical Displacement Efficiency, Ev" + PercentStr, c => c.VerticalDisplacementEfficiency, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].VerticalDisplacementEfficiency, format: "P1", mergedColumn, parentHex);
                AddZoneTableColumn("Horizontal Displacement Efficiency, Eh" + PercentStr, c => c.HorizontalDisplacementEfficiency, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].HorizontalDisplacementEfficiency, format: "P1", mergedColumn, parentHex);
                AddZoneTableColumn("Accessibility, Ea" + PercentStr, c => c.Accessibility, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].Accessibility, format: "P1", mergedColumn, parentHex);
                // The two compressibility factors use N2 and have no unit suffix.
                AddZoneTableColumn("CO₂ Compressibility Factor, Zco₂if", c => c.CO2CompressibilityFactor, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2CompressibilityFactor, format: "N2", mergedColumn, parentHex);
                AddZoneTableColumn("Original Gas Compressibility Factor, Zgas_or", c => c.OriginalGasCompressibilityFactor, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OriginalGasCompressibilityFactor, format: "N2", mergedColumn, parentHex);
                // The saturations in this group are fractions shown with P1, so 0.2 shows as "20.0
                // %".
                AddZoneTableColumn("Initial Oil Saturation, Soi" + PercentStr, c => c.InitialOilSaturation, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].InitialOilSaturation, format: "P1", mergedColumn, parentHex);
                // The swelling factor uses N4, so 1.05 shows as "1.0500".
                AddZoneTableColumn("Oil Swelling Factor, SF (m³/m³)", c => c.OilSwellingFactor, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].OilSwellingFactor, format: "N4", mergedColumn, parentHex);
                AddZoneTableColumn("Final Brine CO₂ Concentration, RCWf (kg/m³)", c => c.FinalBrineCO2Concentration, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalBrineCO2Concentration, format: "N2", mergedColumn, parentHex);
                AddZoneTableColumn("Final Oil CO₂ Concentration, RCOf (kg/m³)", c => c.FinalOilCO2Concentration, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalOilCO2Concentration, format: "N2", mergedColumn, parentHex);
                AddZoneTableColumn("Final CO₂ Saturation, SCO2f" + PercentStr, c => c.FinalCO2Saturation, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalCO2Saturation, format: "P1", mergedColumn, parentHex);
                AddZoneTableColumn("Final Oil Saturation, Sof" + PercentStr, c => c.FinalOilSaturation, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalOilSaturation, format: "P1", mergedColumn, parentHex);
                AddZoneTableColumn("Final Water Saturation, Swf" + PercentStr, c => c.FinalWaterSaturation, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalWaterSaturation, format: "P1", mergedColumn, parentHex);
                AddZoneTableColumn("Final Gas Saturation, Sgf" + PercentStr, c => c.FinalGasSaturation, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalGasSaturation, format: "P1", mergedColumn, parentHex);
                // The compressibility columns share the CompressibilityStr suffix and use N2.
                AddZoneTableColumn("Water Compressibility, Cw" + CompressibilityStr, c => c.WaterCompressibility, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].WaterCompressibility, format: "N2", mergedColumn, parentHex);
                AddZoneTableColumn("Bulk Rock Compressibility, CB" + CompressibilityStr, c => c.BulkRockCompressibility, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].BulkRockCompressibility, format: "N2", mergedColumn, parentHex);
                AddZoneTableColumn("Pore Compressibility, C𝟇" + CompressibilityStr, c => c.PoreCompressibility, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].PoreCompressibility, format: "N2", mergedColumn, parentHex);
                // The initial and final pressures share PressureStr and N2, so each pair reads as
                // before and after values in the same unit.
                AddZoneTableColumn("Initial Reservoir Pressure, PCO₂i" + PressureStr, c => c.InitialReservoirPressure, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].InitialReservoirPressure, format: "N2", mergedColumn, parentHex);
                AddZoneTableColumn("Final Reservoir Pressure, PCO₂f" + PressureStr, c => c.FinalReservoirPressure, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].FinalReservoirPressure, format: "N2", mergedColumn, parentHex);
                AddZoneTableColumn("CO₂ Trapped in Pores(kg/m³)", c => c.CO2TrappedInPores, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2TrappedInPores, format: "N2", mergedColumn, parentHex);
                AddZoneTableColumn("CO₂ Trapped in Oil(kg/m³)", c => c.CO2DissolvedInOil, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2DissolvedInOil, format: "N2", mergedColumn, parentHex);
                AddZoneTableColumn("CO₂ Trapped in Brine(kg/m³)", c => c.CO2DissolvedInBrine, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2DissolvedInBrine, format: "N2", mergedColumn, parentHex);
                AddZoneTableColumn("Total Trapped and Dissolved CO₂(kg/m³)", c => c.TotalTrappedAndDissolvedCO2, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].TotalTrappedAndDissolvedCO2, format: "N2", mergedColumn, parentHex);

                // This is the last column of the CO₂ group and the only one that uses the
                // configured storage-yield unit string.
                AddZoneTableColumn("CO₂ Storage Yield" + addCO2Units, c => c.CO2StorageYield, x => x.ZoneResults[SelectedResult.Guid, typeof(ZoneResult)].CO2StorageYield, format: "N2", mergedColumn, parentHex);
            }

            //ZoneArraysBySample
            mergedColumn = new Xceed.Wpf.DataGrid.MergedColumn
            {
                FieldName = "SampleResults",
                Description = "Number of Pay Zones Arrays",
                Title = "Number of Pay Zones Arrays"
            };
            // Only the group header is built here. No sample-array columns are created in this
            // method itself.
            mergedColumn.Resources["ParentColorHex"] = "#a6a6a6";
            // AddSampleArrays is called last and receives this header, so anything it adds follows
            // every zone column added above.
            AddSampleArrays(mergedColumn);
        }
    }
}
