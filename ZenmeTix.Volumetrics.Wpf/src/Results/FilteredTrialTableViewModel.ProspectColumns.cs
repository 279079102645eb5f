/*
 * Builds the column layout of a results grid whose rows are TrialDataWithInfo<ProspectResult>
 * trials. Columns are grouped under MergedColumn header groups: trial info, outcomes, total
 * resources, product resources, an optional CO₂ storage group, and rock volumes. Each column is
 * made by GetBindedColumn from a header text, a member path string, a selector lambda, a numeric
 * format, its parent group and a color. The CO₂ group appears only when the active prospect has an
 * active zone with CO₂ products. Outcome and per-zone EUR columns from other methods are appended
 * last, and UpdateColumns is then incremented.
 */
using System.Collections.Generic;
using System.Linq;

using ZenmeTix.MonteCarlo;
using static ZenmeTix.Volumetrics.Helpers;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI.Legacy;
using ReactiveUI;
using Xceed.Wpf.DataGrid;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public partial class FilteredTrialTableViewModel : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// Appends every prospect column to TableColumns in a fixed order, reading zone data from
        /// Lookup.ActiveProspect() once at the start. It only adds and never clears TableColumns,
        /// so calling it twice without clearing first adds every column a second time. Columns land
        /// in TableColumns in the order of the Add calls, with each group's children added right
        /// after the group is created.
        /// </summary>
        private void CreateProspectTableColumns()
        {
            // True as soon as one active zone reports CO₂ among its products. Inactive zones are
            // skipped by the first Where, so a prospect whose only CO₂ zones are inactive gets no
            // CO₂ columns. An empty zone list also yields false. The check runs only when the
            // columns are built, so toggling a zone later does not add or remove the CO₂ group
            // until this method runs again.
            var anyCO2 = Lookup.ActiveProspect().Data.Zones.Where(a => a.IsActive).Where(x => x.ProductIdentification.Products.HasCO2()
            ).Any();
            // The group headers are not added to TableColumns themselves; each one is passed as
            // the parent of the columns that belong under it.
            var traitColumnParent = new MergedColumn
            {
                FieldName = "TrialInfo",
                Description = "Trial Info",
                Title = "Trial Info"
            };
            // The group's own color is kept in its Resources under "ParentColorHex", while each
            // child column gets the color separately through the colorHex argument. The two are
            // set to the same gray here, and later groups repeat the same pattern.
            traitColumnParent.Resources["ParentColorHex"] = "#A6A6A6";
            // This one local is passed to every column in the method. It is reassigned to the same
            // value further down and never changed after that, so a different value set there
            // would color every later group's columns too.
            var colorHex = "#A6A6A6";
            // N0 is the .NET numeric format for digit grouping with no decimals, so 1234567.8
            // shows as 1,234,568 in an English culture. It suits trial numbers and the whole-unit
            // volumes below.
            TableColumns.Add(
                        GetBindedColumn(
                              "Trial",
                              NameOf<TrialDataWithInfo<ProspectResult>>
                                  .Full(
                                      c => c.Data.PseudoTrialNumber
                                  ),
                              c => c.Data.PseudoTrialNumber,
                              "N0",
                              traitColumnParent,
                              colorHex
                        )
            );
            // This is the only column whose path falls back to string.Empty when NameOf.Full
            // returns null, so GetBindedColumn gets an empty path rather than null here. The empty
            // format string passes the value through as ValueAndPercentile produces it, without
            // numeric formatting.
            TableColumns.Add(
                        GetBindedColumn(
                              "Trial Info",
                              NameOf<TrialDataWithInfo<ProspectResult>>
                                  .Full(
                                      c => c.TrialInfo.ValueAndPercentile
                                  ) ?? string.Empty,
                              x => x.TrialInfo.ValueAndPercentile,
                              "",
                              traitColumnParent,
                              colorHex
                        )
            );
            // Holds the geologic and commercial outcome columns, both read from OutcomeBinary with
            // the N0 format, so each cell shows a whole number.
            var outcomeColumnParent = new MergedColumn
            {
                FieldName = "ProspectOutcome",
                Description = "Prospect Outcome",
                Title = "Prospect Outcome"
            };
            outcomeColumnParent.Resources["ParentColorHex"] = "#A6A6A6";
            colorHex = "#A6A6A6";
            // In each column the path string and the selector lambda name the same member. Change
            // both together, or the column's path and the value it reads will refer to different
            // members.
            TableColumns.Add(
                        GetBindedColumn(
                              "Prospect Geologic Outcome",
                              NameOf<TrialDataWithInfo<ProspectResult>>
                                  .Full(
                                      c => c.Data.ProspectOutcome.OutcomeBinary
                                  ),
                              c => c.Data.ProspectOutcome.OutcomeBinary,
                              "N0",
                              outcomeColumnParent,
                              colorHex
                        )
            );
            TableColumns.Add(
                        GetBindedColumn(
                              "Prospect Commercial Outcome",
                              NameOf<TrialDataWithInfo<ProspectResult>>
                                  .Full(
                                      c => c.Data.CommercialOutcome.OutcomeBinary
                                  ),
                              c => c.Data.CommercialOutcome.OutcomeBinary,
                              "N0",
                              outcomeColumnParent,
                              colorHex
                        )
            );

            // Pairs of columns follow, reading either Resources or CommercialResources, so each
            // total and its commercial counterpart sit next to each other under one header.
            var prospectTotalResourcesSummaryTile = new MergedColumn
            {
                FieldName = "ProspectEURResources",
                Description = "Prospect Total Resources",
                Title = "Prospect Total Resources"
            };
            prospectTotalResourcesSummaryTile.Resources["ParentColorHex"] = "#A6A6A6";
            // The header text ends with a unit or label suffix taken from a property such as
            // OilEURTotalString. The same kind of suffix is appended to every resource and volume
            // header below.
            TableColumns.Add(
                GetBindedColumn(
                    "In-Place Oil Equivalent" + OilEURTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.InPlaceOilEquivalent
                        ),
                    c => c.Data.Resources.InPlaceOilEquivalent,
                    "N0",
                    prospectTotalResourcesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "In-Place Gas Equivalent" + GasEURTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.InPlaceGasEquivalent
                        ),
                    c => c.Data.Resources.InPlaceGasEquivalent,
                    "N0",
                    prospectTotalResourcesSummaryTile,
                    colorHex
                )
            );
            // The geologic and commercial HC equivalent columns differ only in reading Resources
            // or CommercialResources, and both take the EURAbbreviation suffix.
            TableColumns.Add(
                GetBindedColumn(
                    "Prospect Geologic HC Equivalent EUR" + EURAbbreviation,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.HCEquivalentEUR
                        ),
                    c => c.Data.Resources.HCEquivalentEUR,
                    "N0",
                    prospectTotalResourcesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Prospect Commercial HC Equivalent EUR" + EURAbbreviation,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.CommercialResources.HCEquivalentEUR
                        ),
                    c => c.Data.CommercialResources.HCEquivalentEUR,
                    "N0",
                    prospectTotalResourcesSummaryTile,
                    colorHex
                )
            );
            // Liquid totals take the oil product suffix and gas totals take the gas product
            // suffix. This matches the split used in the product group further down.
            TableColumns.Add(
                GetBindedColumn(
                    "Total Liquid Resources" + OilProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.TotalLiquids
                        ),
                    c => c.Data.Resources.TotalLiquids,
                    "N0",
                    prospectTotalResourcesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Commercial Total Liquid Resources" + OilProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.CommercialResources.TotalLiquids
                        ),
                    c => c.Data.CommercialResources.TotalLiquids,
                    "N0",
                    prospectTotalResourcesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Total Gas Resources" + GasProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.TotalGas
                        ),
                    c => c.Data.Resources.TotalGas,
                    "N0",
                    prospectTotalResourcesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Commercial Total Gas Resources" + GasProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.CommercialResources.TotalGas
                        ),
                    c => c.Data.CommercialResources.TotalGas,
                    "N0",
                    prospectTotalResourcesSummaryTile,
                    colorHex
                )
            );
            // Groups the per-product in-place and recoverable columns. These all read Resources
            // only, with no commercial counterparts, and each takes the oil or gas product suffix
            // that fits its product.
            var prospectResourcesSummaryTile = new MergedColumn
            {
                FieldName = "ProspectResources",
                Description = "Prospect Product Resources",
                Title = "Prospect Product Resources"
            };
            prospectResourcesSummaryTile.Resources["ParentColorHex"] = "#A6A6A6";
            // The selector names its parameter x rather than c. This has no effect, since the
            // lambda parameter name is local to the lambda.
            TableColumns.Add(
                GetBindedColumn(
                    "Oil In-Place" + OilProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.InPlaceOilEUR
                        ),
                    x => x.Data.Resources.InPlaceOilEUR,
                    "N0",
                    prospectResourcesSummaryTile,
                    colorHex
                )
            );
                // In-place raw gas goes next to in-place oil. The solution gas and condensate
                // in-place columns then follow before the recoverable columns.
                TableColumns.Add(
                    GetBindedColumn(
                        "Gas In-Place" + GasProductTotalString,
                        NameOf<TrialDataWithInfo<ProspectResult>>
                            .Full(
                                c => c.Data.Resources.InPlaceGasRawEUR
                            ),
                        c => c.Data.Resources.InPlaceGasRawEUR,
                        "N0",
                        prospectResourcesSummaryTile,
                        colorHex
                    )
                );
            TableColumns.Add(
                GetBindedColumn(
                    "Solution Gas In-Place" + GasProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.InPlaceSolutionGasEUR
                        ),
                    c => c.Data.Resources.InPlaceSolutionGasEUR,
                    "N0",
                    prospectResourcesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Condensate from Solution Gas In-Place" + OilProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.InPlaceCondensateFromSolutionGasEUR
                        ),
                    c => c.Data.Resources.InPlaceCondensateFromSolutionGasEUR,
                    "N0",
                    prospectResourcesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Condensate from Raw Gas In-PLace" + OilProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.InPlaceCondensateFromRawGasEUR
                        ),
                    c => c.Data.Resources.InPlaceCondensateFromRawGasEUR,
                    "N0",
                    prospectResourcesSummaryTile,
                    colorHex
                )
            );
            // From here on the columns show recoverable volumes: oil, the gas and condensate tied
            // to it, then the non-associated gas and its condensate.
            TableColumns.Add(
                GetBindedColumn(
                    "Oil" + OilProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.OilEUR
                        ),
                    c => c.Data.Resources.OilEUR,
                    "N0",
                    prospectResourcesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Raw Solution Gas from Oil" + GasProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.RecoverableRawSolutionGas
                        ),
                    c => c.Data.Resources.RecoverableRawSolutionGas,
                    "N0",
                    prospectResourcesSummaryTile,
                    colorHex
                )
            );
            // The sales solution gas and condensate columns read the properties with the
            // Calculated suffix on Resources. The raw solution gas column above reads
            // RecoverableRawSolutionGas.
            TableColumns.Add(
                GetBindedColumn(
                    "Sales Solution Gas from Oil" + GasProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.SolutionGasSalesCalculated
                        ),
                    c => c.Data.Resources.SolutionGasSalesCalculated,
                    "N0",
                    prospectResourcesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Condensate from Solution Gas" + OilProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.CondensateFromSolutionGasCalculated
                        ),
                    c => c.Data.Resources.CondensateFromSolutionGasCalculated,
                    "N0",
                    prospectResourcesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Raw Non-Associated Gas" + GasProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.RecoverableRawGasEUR
                        ),
                    c => c.Data.Resources.RecoverableRawGasEUR,
                    "N0",
                    prospectResourcesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Sales Non-Associated Gas" + GasProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.RecoverableSalesGas
                        ),
                    c => c.Data.Resources.RecoverableSalesGas,
                    "N0",
                    prospectResourcesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Condensate from Raw Gas" + OilProductTotalString,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.CondensateFromRawGasCalculated
                        ),
                    c => c.Data.Resources.CondensateFromRawGasCalculated,
                    "N0",
                    prospectResourcesSummaryTile,
                    colorHex
                )
            );
            // The CO₂ group and its four columns are created only when anyCO₂ is true. Otherwise
            // the rock volume group comes straight after the product resources.
            if (anyCO2)
            {
                // The Title differs from the Description here ("Total CO₂ Storage Capacity"
                // against "CO₂ Storage Capacity"), whereas every other group uses the same text
                // for both.
                var co2ProspectColumnParent = new MergedColumn
                {
                    FieldName = "CO2Storage",
                    Description = "CO₂ Storage Capacity",
                    Title = "Total CO₂ Storage Capacity"
                };
                co2ProspectColumnParent.Resources["ParentColorHex"] = "#a6a6a6";
                // N2 gives two decimals with digit grouping, so 1234.567 shows as 1,234.57. The
                // other numeric columns in this method all use N0.
                TableColumns.Add(
                    GetBindedColumn(
                        "CO₂ Storage Capacity" + CO2TotalString,
                        NameOf<ProspectResult>
                            .Full(
                                c => c.Resources.CO2StorageCapacity
                            ),
                        c => c.Data.Resources.CO2StorageCapacity,
                        "N2",
                        co2ProspectColumnParent,
                        colorHex
                    )
                );
                // The four CO₂ columns share the same header text, so only the appended suffix
                // strings tell them apart.
                TableColumns.Add(
                    GetBindedColumn(
                        "CO₂ Storage Capacity" + CO2TotalGasString,
                        NameOf<ProspectResult>
                            .Full(
                                c => c.Resources.CO2StorageCapacityGas
                            ),
                        c => c.Data.Resources.CO2StorageCapacityGas,
                        "N2",
                        co2ProspectColumnParent,
                        colorHex
                    )
                );
                // The by-area variants follow the totals, in the same order: overall capacity
                // first, then gas.
                TableColumns.Add(
                    GetBindedColumn(
                        "CO₂ Storage Capacity" + CO2TotalByAreaString,
                        NameOf<ProspectResult>
                            .Full(
                                c => c.Resources.CO2StorageCapacityByArea
                            ),
                        c => c.Data.Resources.CO2StorageCapacityByArea,
                        "N2",
                        co2ProspectColumnParent,
                        colorHex
                    )
                );
                TableColumns.Add(
                    GetBindedColumn(
                        "CO₂ Storage Capacity" + CO2TotalGasByAreaString,
                        NameOf<ProspectResult>
                            .Full(
                                c => c.Resources.CO2StorageCapacityGasByArea
                            ),
                        c => c.Data.Resources.CO2StorageCapacityGasByArea,
                        "N2",
                        co2ProspectColumnParent,
                        colorHex
                    )
                );
            }

            // Groups gross and net rock volumes, each split into overall, oil and gas. Every
            // header ends in the VolumeStr suffix.
            var rockVolumesSummaryTile = new MergedColumn
            {
                FieldName = "RockVolumes",
                Description = "Rock Volumes",
                Title = "Rock Volumes"
            };
            rockVolumesSummaryTile.Resources["ParentColorHex"] = "#A6A6A6";
            TableColumns.Add(
                GetBindedColumn(
                    "Gross Rock Volume" + VolumeStr,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.GrossRockVolume
                        ),
                    c => c.Data.Resources.GrossRockVolume,
                    "N0",
                    rockVolumesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Gross Oil Rock Volume" + VolumeStr,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.GrossOilRockVolume
                        ),
                    c => c.Data.Resources.GrossOilRockVolume,
                    "N0",
                    rockVolumesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Gross Gas Rock Volume" + VolumeStr,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.GrossGasRockVolume
                        ),
                    c => c.Data.Resources.GrossGasRockVolume,
                    "N0",
                    rockVolumesSummaryTile,
                    colorHex
                )
            );
            // The net columns repeat the gross layout (overall, oil, gas), so related gross and
            // net values sit three columns apart.
            TableColumns.Add(
                GetBindedColumn(
                    "Net Rock Volume" + VolumeStr,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.NetRockVolume
                        ),
                    c => c.Data.Resources.NetRockVolume,
                    "N0",
                    rockVolumesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Net Oil Rock Volume" + VolumeStr,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.NetOilRockVolume
                        ),
                    c => c.Data.Resources.NetOilRockVolume,
                    "N0",
                    rockVolumesSummaryTile,
                    colorHex
                )
            );
            TableColumns.Add(
                GetBindedColumn(
                    "Net Gas Rock Volume" + VolumeStr,
                    NameOf<TrialDataWithInfo<ProspectResult>>
                        .Full(
                            c => c.Data.Resources.NetGasRockVolume
                        ),
                    c => c.Data.Resources.NetGasRockVolume,
                    "N0",
                    rockVolumesSummaryTile,
                    colorHex
                )
            );
            // Whatever these three methods return is appended after the fixed columns, in this
            // order: outcome columns, then zone geologic EUR columns, then zone commercial EUR
            // columns.
            TableColumns.AddRange(
                GetOutcomeColumns()
            );
            TableColumns.AddRange(
                GetZoneGeologicEURColumns()
            );
            TableColumns.AddRange(
                GetZoneCommercialEURColumns()
            );
            // The counter is bumped only after the last column has been added. Any change to
            // UpdateColumns therefore comes after every column exists, and moving it earlier would
            // signal a change before the list was complete.
            UpdateColumns++;
        }
    }
}
