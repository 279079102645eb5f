/*
 * Builds the prospect-level columns of the unfiltered trial grid and appends them to TableColumns.
 * The columns come in groups under grey merged headers: prospect outcomes, total resources,
 * per-product resources, rock volumes, and a CO₂ storage group that is added only when needed.
 * These are followed by geologic outcome columns for each zone and the zone EUR columns built
 * elsewhere in the class. Each column comes from GetBindedColumn, which takes a header, a property
 * path string, an accessor lambda for the same property, a number format, a merged parent and a
 * color. Columns are appended in call order, so moving a call moves its column.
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
    #region Table creation
    /// <summary>
    /// Only appends to TableColumns; nothing here clears it first. hasCO2 is true when at least one
    /// active zone's products pass Products.HasCO2. Inactive zones are ignored, and with no active
    /// zones it is false, so the CO₂ storage group is skipped.
    /// </summary>
    private void CreateProspectTableColumns()
    {
      // Create Merged Columns
      var hasCO2 = Lookup.ActiveProspect().Data.Zones.Where(a => a.IsActive).Any(x => Products.HasCO2(x.ProductIdentification.Products));

      // Each MergedColumn groups the columns that receive it as their parent. The "ParentColorHex"
      // resource sets the group's color, and every group in this file uses the same grey.
      var prospectOutcomeMCol = new MergedColumn { FieldName = "ProspectOutcome", Description = "Prospect Outcome", Title = "Prospect Outcome" };
      prospectOutcomeMCol.Resources["ParentColorHex"] = "#a6a6a6";
      // This per-column color is passed to every prospect-level column, including those under the
      // resource and volume groups, not only the outcome group.
      string prospectOutcomeColor = "#a6a6a6";

      // NameOf<ProspectResult>.Full turns the same member the lambda reads into the path string,
      // so a rename keeps the path and the accessor in step. "N0" shows whole numbers with group
      // separators; for example, 1234.5 shows as "1,235" in an en-US culture.
      TableColumns.Add(GetBindedColumn("Trial #", NameOf<ProspectResult>.Full(c => c.PseudoTrialNumber),
        c => c.PseudoTrialNumber, "N0", prospectOutcomeMCol, prospectOutcomeColor));

      // Geologic and commercial outcomes come from separate results, ProspectOutcome and
      // CommercialOutcome, so a trial can show 1 in one column and 0 in the other.
      TableColumns.Add(GetBindedColumn("Prospect Geologic Outcome", NameOf<ProspectResult>.Full(c => c.ProspectOutcome.OutcomeBinary),
        c => c.ProspectOutcome.OutcomeBinary, "N0", prospectOutcomeMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Prospect Commercial Outcome", NameOf<ProspectResult>.Full(c => c.CommercialOutcome.OutcomeBinary),
        c => c.CommercialOutcome.OutcomeBinary, "N0", prospectOutcomeMCol, prospectOutcomeColor));

      var prospectEURResourcesMCol = new MergedColumn { FieldName = "ProspectEURResources", Description = "Prospect Total Resources", Title = "Prospect Total Resources" };
      prospectEURResourcesMCol.Resources["ParentColorHex"] = "#a6a6a6";

      // Suffix fields such as OilEURTotalString come from elsewhere in the partial class and are
      // concatenated directly onto the header text.
      TableColumns.Add(GetBindedColumn("In-Place Oil Equivalent" + OilEURTotalString, NameOf<ProspectResult>.Full(c => c.Resources.InPlaceOilEquivalent),
        c => c.Resources.InPlaceOilEquivalent, "N0", prospectEURResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("In-Place Gas Equivalent" + GasEURTotalString, NameOf<ProspectResult>.Full(c => c.Resources.InPlaceGasEquivalent),
        c => c.Resources.InPlaceGasEquivalent, "N0", prospectEURResourcesMCol, prospectOutcomeColor));

      // The totals group alternates between Resources and CommercialResources, giving geologic and
      // commercial values for the same quantity side by side.
      TableColumns.Add(GetBindedColumn("Prospect Geologic HC Equivalent EUR" + EURAbbreviation, NameOf<ProspectResult>.Full(c => c.Resources.HCEquivalentEUR),
        c => c.Resources.HCEquivalentEUR, "N0", prospectEURResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Prospect Commercial HC Equivalent EUR" + EURAbbreviation, NameOf<ProspectResult>.Full(c => c.CommercialResources.HCEquivalentEUR),
        c => c.CommercialResources.HCEquivalentEUR, "N0", prospectEURResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Total Liquid Resources" + OilProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.TotalLiquids),
        c => c.Resources.TotalLiquids, "N0", prospectEURResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Commercial Total Liquid Resources" + OilProductTotalString, NameOf<ProspectResult>.Full(c => c.CommercialResources.TotalLiquids),
        c => c.CommercialResources.TotalLiquids, "N0", prospectEURResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Total Gas Resources" + GasProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.TotalGas),
        c => c.Resources.TotalGas, "N0", prospectEURResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Commercial Total Gas Resources" + GasProductTotalString, NameOf<ProspectResult>.Full(c => c.CommercialResources.TotalGas),
        c => c.CommercialResources.TotalGas, "N0", prospectEURResourcesMCol, prospectOutcomeColor));

      // Every column in the product group reads from Resources; there are no commercial
      // counterparts here.
      var prospectResourcesMCol = new MergedColumn { FieldName = "ProspectResources", Description = "Prospect Product Resources", Title = "Prospect Product Resources" };
      prospectResourcesMCol.Resources["ParentColorHex"] = "#a6a6a6";

      TableColumns.Add(GetBindedColumn("Oil In-Place" + OilProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.InPlaceOilEUR),
        c => c.Resources.InPlaceOilEUR, "N0", prospectResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Gas In-Place" + GasProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.InPlaceGasRawEUR),
        c => c.Resources.InPlaceGasRawEUR, "N0", prospectResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Solution Gas In-Place" + GasProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.InPlaceSolutionGasEUR),
        c => c.Resources.InPlaceSolutionGasEUR, "N0", prospectResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Condensate from Solution Gas In-Place" + OilProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.InPlaceCondensateFromSolutionGasEUR),
        c => c.Resources.InPlaceCondensateFromSolutionGasEUR, "N0", prospectResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Condensate from Raw Gas In-Place" + OilProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.InPlaceCondensateFromRawGasEUR),
        c => c.Resources.InPlaceCondensateFromRawGasEUR, "N0", prospectResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Oil" + OilProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.OilEUR),
        c => c.Resources.OilEUR, "N0", prospectResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Raw Solution Gas from Oil" + GasProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.RecoverableRawSolutionGas),
        c => c.Resources.RecoverableRawSolutionGas, "N0", prospectResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Sales Solution Gas from Oil" + GasProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.SolutionGasSalesCalculated),
        c => c.Resources.SolutionGasSalesCalculated, "N0", prospectResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Condensate from Solution Gas" + OilProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.CondensateFromSolutionGasCalculated),
        c => c.Resources.CondensateFromSolutionGasCalculated, "N0", prospectResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Raw Non-Associated Gas" + GasProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.RecoverableRawGasEUR),
        c => c.Resources.RecoverableRawGasEUR, "N0", prospectResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Sales Non-Associated Gas" + GasProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.RecoverableSalesGas),
        c => c.Resources.RecoverableSalesGas, "N0", prospectResourcesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Condensate from Raw Gas" + OilProductTotalString, NameOf<ProspectResult>.Full(c => c.Resources.CondensateFromRawGasCalculated),
        c => c.Resources.CondensateFromRawGasCalculated, "N0", prospectResourcesMCol, prospectOutcomeColor));

      // The storage group exists only when hasCO2 is true, so the grid has four extra columns for
      // CO₂ prospects and none otherwise.
      if (hasCO2)
      {
        // Storage Resources
        var storageResMCol = new MergedColumn { FieldName = "CO2Storage", Description = "CO₂ Storage Capacity", Title = "Total CO₂ Storage Capacity" };
        storageResMCol.Resources["ParentColorHex"] = "#a6a6a6";

        // All four storage columns share the header "CO₂ Storage Capacity" and differ only by
        // their suffix string. "N2" keeps two decimals, so 3.14159 shows as "3.14".
        TableColumns.Add(GetBindedColumn("CO₂ Storage Capacity" + CO2TotalString, NameOf<ProspectResult>.Full(c => c.Resources.CO2StorageCapacity),
          c => c.Resources.CO2StorageCapacity, "N2", storageResMCol, prospectOutcomeColor));

        TableColumns.Add(GetBindedColumn("CO₂ Storage Capacity" + CO2TotalGasString, NameOf<ProspectResult>.Full(c => c.Resources.CO2StorageCapacityGas),
          c => c.Resources.CO2StorageCapacityGas, "N2", storageResMCol, prospectOutcomeColor));

        TableColumns.Add(GetBindedColumn("CO₂ Storage Capacity" + CO2TotalByAreaString, NameOf<ProspectResult>.Full(c => c.Resources.CO2StorageCapacityByArea),
          c => c.Resources.CO2StorageCapacityByArea, "N2", storageResMCol, prospectOutcomeColor));

        TableColumns.Add(GetBindedColumn("CO₂ Storage Capacity" + CO2TotalGasByAreaString, NameOf<ProspectResult>.Full(c => c.Resources.CO2StorageCapacityGasByArea),
          c => c.Resources.CO2StorageCapacityGasByArea, "N2", storageResMCol, prospectOutcomeColor));

      }

      // Rock volumes use VolumeStr as their header suffix and come after the optional storage
      // group.
      var volumesMCol = new MergedColumn { FieldName = "RockVolumes", Description = "Rock Volumes", Title = "Rock Volumes" };
      volumesMCol.Resources["ParentColorHex"] = "#a6a6a6";

      TableColumns.Add(GetBindedColumn("Gross Rock Volume" + VolumeStr, NameOf<ProspectResult>.Full(c => c.Resources.GrossRockVolume),
        c => c.Resources.GrossRockVolume, "N0", volumesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Gross Oil Rock Volume" + VolumeStr, NameOf<ProspectResult>.Full(c => c.Resources.GrossOilRockVolume),
        c => c.Resources.GrossOilRockVolume, "N0", volumesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Gross Gas Rock Volume" + VolumeStr, NameOf<ProspectResult>.Full(c => c.Resources.GrossGasRockVolume),
        c => c.Resources.GrossGasRockVolume, "N0", volumesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Net Rock Volume" + VolumeStr, NameOf<ProspectResult>.Full(c => c.Resources.NetRockVolume),
        c => c.Resources.NetRockVolume, "N0", volumesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Net Oil Rock Volume" + VolumeStr, NameOf<ProspectResult>.Full(c => c.Resources.NetOilRockVolume),
        c => c.Resources.NetOilRockVolume, "N0", volumesMCol, prospectOutcomeColor));

      TableColumns.Add(GetBindedColumn("Net Gas Rock Volume" + VolumeStr, NameOf<ProspectResult>.Full(c => c.Resources.NetGasRockVolume),
        c => c.Resources.NetGasRockVolume, "N0", volumesMCol, prospectOutcomeColor));

      // The helper lists are appended last, in this order: prospect and zone outcomes, then zone
      // geologic EUR, then zone commercial EUR.
      TableColumns.AddRange(GetProspectOutcomeColumns());
      TableColumns.AddRange(GetZoneGeologicEURColumns());
      TableColumns.AddRange(GetZoneCommercialEURColumns());
    }

    /// <summary>
    /// Returns a new list and does not touch TableColumns; the caller appends it. The zone loop
    /// reads ResultsVM.Prospect, while the CO₂ check above reads Lookup.ActiveProspect().
    /// </summary>
    private List<Column> GetProspectOutcomeColumns()
    {
      // Prospect Outcomes
      var outcomeMCol = new MergedColumn { FieldName = "GeologicOutcomes", Description = "Geologic Outcomes", Title = "Geologic Outcomes" };
      outcomeMCol.Resources["ParentColorHex"] = "#a6a6a6";
      // colorStr is used for the two notes columns and zoneOutcomeColor for the shared outcome
      // column. Both are the same grey, so changing one does not change the other.
      string colorStr = "#a6a6a6";
      string zoneOutcomeColor = "#a6a6a6";

      List<Column> cols = new List<Column>();

      // The shared prospect column reads GeologicOutcome, while the outcome group above reads
      // ProspectOutcome.OutcomeBinary.
      cols.Add(GetBindedColumn("Shared Prospect 1/0", NameOf<ProspectResult>.Full(c => c.GeologicOutcome.OutcomeBinary),
        c => c.GeologicOutcome.OutcomeBinary, "N0", outcomeMCol, zoneOutcomeColor));

      // One column is added per active zone, in the order the zone collection yields them. With no
      // active zones, only the shared column and the notes columns are produced.
      foreach (IZone zone in ResultsVM.Prospect.Data.Zones.Where(x => x.IsActive))
      {
        // Values are copied into locals so the lambda below captures this zone's Uid. The header
        // uses the zone abbreviation; for abbreviation "A" it reads "ZONE A Geol 1/0".
        string zoneOutcomeProperty = $"ZONE {zone.Abbreviation} Geol";
        Guid zoneUid = zone.Uid;
        string zoneColor = zone.ColorHex;

        // The path string is built by hand because it goes through the ZoneResults indexer keyed
        // by the zone Uid, which NameOf cannot express. The accessor reaches the same result
        // through the indexer overload that takes the Uid and typeof(ZoneResult). These columns
        // use the zone's own ColorHex instead of the grey.
        cols.Add(GetBindedColumn($"{zoneOutcomeProperty} 1/0", $"ZoneResults[{zoneUid}].{nameof(ZoneResult.GeologicOutcome)}.{nameof(ChanceResult.OutcomeBinary)}",
          ca => ca.ZoneResults[zoneUid, typeof(ZoneResult)].GeologicOutcome.OutcomeBinary, "N0", outcomeMCol, zoneColor));
      }

      // Notes is text, so the format string is empty. The path is a literal string, so renaming
      // GeologicOutcome or Notes would not update it.
      cols.Add(GetBindedColumn("Geologic Success Zones", "GeologicOutcome.Notes", c => c.GeologicOutcome.Notes, "", outcomeMCol, colorStr));

      // The commercial notes column is added only when the prospect threshold is active; otherwise
      // the outcome group ends with the geologic notes column.
      if (ResultsVM.Prospect.Config.ProspectThreshold.IsActive)
      {
        cols.Add(GetBindedColumn("Commercial Success Zones", "CommercialOutcome.Notes", c => c.CommercialOutcome.Notes, "", outcomeMCol, colorStr));

      }

      return cols;
    }

    #endregion

  }
}
