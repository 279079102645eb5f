/*
 * Builds the per-zone EUR columns for a filtered trial results grid, grouped under one merged
 * parent header per kind. Both builders pick active zones from ResultsVM's prospect according to
 * the kind of SelectedResult (whole prospect, stratigraphic level, segment or well). They then
 * emit one column per zone through GetBindedColumn, pairing a binding path string with a value
 * accessor that reads the same zone result. Commercial columns are returned only when every chosen
 * zone and the prospect itself have an active threshold. ResultsVM and SelectedResult must be set
 * before either builder runs, and the unit-label properties read the prospect config on every
 * access.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;
using Xceed.Wpf.DataGrid;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    public partial class FilteredTrialTableViewModel : ReactiveObject
    {
        /// <summary>
        /// Backing field for SelectedResult, whose Type and Guid decide which zones get columns.
        /// </summary>
        private ResultsSelectionItem _SelectedResult;
        /// <summary>
        /// Backing field for UpdateColumns; the setter raises a change notification only when the
        /// new value differs.
        /// </summary>
        private int _UpdateColumns;

        /// <summary>
        /// Returns one geologic equivalent-EUR column per selected zone, each parented to a shared
        /// merged header; returns an empty list when no zone matches.
        /// </summary>
        private List<Column> GetZoneGeologicEURColumns()
        {
            List<Column> geologicEurColumns = new List<Column>();
            List<IZone> zoneList;
            // An aggregate selection covers every active zone, with no group filter.
            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                zoneList = ResultsVM.Prospect.Data.Zones
                                    .Where(x => x.IsActive)
                                    .ToList();
            }
            else if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                // Keeps only zones whose single stratigraphic-level membership equals the selected
                // item's Guid.
                zoneList = ResultsVM.Prospect.Data.Zones
                                    .Where(x => x.IsActive)
                                    .Where(y => y.GroupMemberships.StratigraphicLevelGuid == SelectedResult.Guid)
                                    .ToList();
            }
            else if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                zoneList = ResultsVM.Prospect.Data.Zones
                                    .Where(x => x.IsActive)
                                    .Where(y => y.GroupMemberships.ProspectSegmentGuid == SelectedResult.Guid)
                                    .ToList();
            }
            else if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                // A zone can belong to several wells, so membership is a Contains test on its
                // WellGuids.
                zoneList = ResultsVM.Prospect.Data.Zones
                                    .Where(x => x.IsActive)
                                    .Where(y => y.GroupMemberships.WellGuids.Contains(SelectedResult.Guid))
                                    .ToList();
            }
            else
            {
                // Any other selection type yields no zones, so the loop adds nothing and an empty
                // list comes back.
                zoneList = new List<IZone>();
            }

            Func<TrialDataWithInfo<IProspectResult>, object> zoneEurValue =
                c => c.Data.GeologicOutcome.OutcomeBinary;

            // One parent instance is shared by every zone column built below, which is what groups
            // them under one header.
            MergedColumn geologicEurParent = new MergedColumn()
            {
                FieldName = "ZoneEURs",
                Description = "Zone Geologic Equivalent EUR",
                Title = "Zone Geologic Equivalent EUR"
            };

            // The parent header colour is stored as a resource under the ParentColorHex key; each
            // child column gets its own zone colour instead.
            geologicEurParent.Resources["ParentColorHex"] = "#A6A6A6";

            foreach (IZone zone in zoneList)
            {
                string zoneName = zone.Name;
                // Copied into a loop-local so each accessor lambda captures its own zone's Guid.
                Guid zoneGuid = zone.Guid;
                string zoneColorHex = zone.ColorHex;
                // For a zone Guid g this yields "Data.ZoneResults[g].Resources.HCEquivalentEUR",
                // with g in the default hyphenated Guid format, so the path and the accessor below
                // address the same value.
                string zoneBindingValue = $"Data.{nameof(IHasZoneResultsCollection.ZoneResults)}[{zoneGuid}].{nameof(ZoneResult.Resources)}.{nameof(ResourceResults.HCEquivalentEUR)}";

                // The accessor casts Data to IHasZoneResultsCollection and looks the zone up by
                // Guid and the ZoneResult type.
                zoneEurValue =
                    c => ((IHasZoneResultsCollection)c.Data).ZoneResults[zoneGuid, typeof(ZoneResult)].Resources.HCEquivalentEUR;

                // N1 shows one decimal place with group separators; in en-US, 12345.67 displays as
                // 12,345.7.
                string format = "N1";
                // For a zone named "Upper" the header reads "Upper Equivalent EUR".
                string headerString = $"{zoneName} Equivalent EUR";

                geologicEurColumns.Add(GetBindedColumn(headerString, zoneBindingValue, zoneEurValue, format, geologicEurParent, zoneColorHex));
            }
            return geologicEurColumns;
        }

        /// <summary>
        /// Same zone selection as the geologic builder, but reads each zone's CommercialResources
        /// and adds the threshold checks.
        /// </summary>
        private List<Column> GetZoneCommercialEURColumns()
        {
            List<Column> commercialEurColumns = new List<Column>();
            List<IZone> zoneList;
            if (SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                zoneList = ResultsVM.Prospect.Data.Zones
                                    .Where(x => x.IsActive)
                                    .ToList();
            }
            else if (SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                zoneList = ResultsVM.Prospect.Data.Zones
                                    .Where(x => x.IsActive)
                                    .Where(y => y.GroupMemberships.StratigraphicLevelGuid == SelectedResult.Guid)
                                    .ToList();
            }
            else if (SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                zoneList = ResultsVM.Prospect.Data.Zones
                                    .Where(x => x.IsActive)
                                    .Where(y => y.GroupMemberships.ProspectSegmentGuid == SelectedResult.Guid)
                                    .ToList();
            }
            else if (SelectedResult.Type == ResultsSelectionType.Well)
            {
                zoneList = ResultsVM.Prospect.Data.Zones
                                    .Where(x => x.IsActive)
                                    .Where(y => y.GroupMemberships.WellGuids.Contains(SelectedResult.Guid))
                                    .ToList();
            }
            else
            {
                zoneList = new List<IZone>();
            }

            // A single zone without an active threshold suppresses the whole commercial group, not
            // just that zone.
            if (zoneList.Any(x => x.ZoneThreshold.IsActive == false))
            {
                return new List<Column>();
            }

            // Without an active prospect threshold no commercial columns are produced, even if
            // every zone threshold is active.
            if (ResultsVM.Prospect.Config.ProspectThreshold.IsActive == false)
            {
                return new List<Column>();
            }

            Func<TrialDataWithInfo<IProspectResult>, object> zoneCommECurValue =
                c => c.Data.GeologicOutcome.OutcomeBinary;

            MergedColumn commercialEurParent = new MergedColumn()
            {
                FieldName = "ZoneCommercialEURs",
                Description = "Zone Commercial Equivalent EUR",
                Title = "Zone Commercial Equivalent EUR"
            };

            // Uses the same grey parent colour as the geologic group.
            commercialEurParent.Resources["ParentColorHex"] = "#A6A6A6";

            foreach (IZone zone in zoneList)
            {
                string zoneName = zone.Name;
                Guid zoneGuid = zone.Guid;
                string zoneColorHex = zone.ColorHex;
                // nameof(Data) evaluates to "Data", so the path has the same prefix as the
                // geologic one and differs only in the CommercialResources segment.
                string zoneBindingValue = $"{nameof(TrialDataWithInfo<IProspectResult>.Data)}.{nameof(IHasZoneResultsCollection.ZoneResults)}[{zoneGuid}].{nameof(ZoneResult.CommercialResources)}.{nameof(ResourceResults.HCEquivalentEUR)}";

                zoneCommECurValue =
                    c => ((IHasZoneResultsCollection)c.Data).ZoneResults[zoneGuid, typeof(ZoneResult)].CommercialResources.HCEquivalentEUR;

                // Header example: a zone named "Upper" gives "Upper Commercial Equivalent EUR",
                // formatted N1 like the geologic columns.
                commercialEurColumns.Add(GetBindedColumn(
                    $"{zoneName} Commercial Equivalent EUR",
                    zoneBindingValue,
                    zoneCommECurValue,
                    "N1",
                    commercialEurParent,
                    zoneColorHex));
            }
            return commercialEurColumns;
        }
        public TrialDataFilterViewModel<IProspect, IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult> TrialFilterVm { get; }
        /// <summary>
        /// Both builders and every unit label dereference ResultsVM.Prospect, so it must be
        /// assigned before any of them is used.
        /// </summary>
        public ResultsViewModel ResultsVM { get; set; }

        public ResultsSelectionItem SelectedResult
        {
            get => _SelectedResult;
            set
            {
                // RaiseAndSetIfChanged notifies only when the reference changes; reassigning the
                // same item raises nothing.
                this.RaiseAndSetIfChanged(ref _SelectedResult, value);
            }
        }

        public int UpdateColumns
        {
            get => _UpdateColumns;
            set
            {
                this.RaiseAndSetIfChanged(ref _UpdateColumns, value);
            }
        }


        /// <summary>
        /// Each unit label wraps a config unit string as " (unit)" with a leading space so it can
        /// be appended to a column title; for example, a gas base unit of "mcf" gives " (mcf)".
        /// </summary>
        private string GasProductStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.GasBaseUnitString + ")";
        private string OilProductStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.OilBaseUnitString + ")";
        private string EURAbbreviation => " (" + ResultsVM.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv + ")";
        /// <summary>
        /// The liquid unit is passed through GetEquivalentStringAbrv, so this label shows the
        /// equivalent abbreviation for that unit, not the unit's own abbreviation.
        /// </summary>
        private string OilEURTotalString => " (" + ResultsVM.Prospect.Config.ProspectUnits.GetEquivalentStringAbrv(ResultsVM.Prospect.Config.ProspectUnits.LiquidUnit) + ")";
        private string GasEURTotalString => " (" + ResultsVM.Prospect.Config.ProspectUnits.GetEquivalentStringAbrv(ResultsVM.Prospect.Config.ProspectUnits.GasUnit) + ")";
        private string OilProductTotalString => " (" + ResultsVM.Prospect.Config.ProspectUnits.LiquidUnitStringAbrv + ")";
        private string GasProductTotalString => " (" + ResultsVM.Prospect.Config.ProspectUnits.GasUnitStringAbrv + ")";
        private string CO2TotalString => " (" + ResultsVM.Prospect.Config.ProspectUnits.CO2UnitsStringAbrv + ")";
        /// <summary>
        /// Per-area label joins the CO2 and area abbreviations with a slash, as in " (t/acre)" for
        /// those two strings.
        /// </summary>
        private string CO2TotalByAreaString => " (" + ResultsVM.Prospect.Config.ProspectUnits.CO2UnitsStringAbrv + "/" + ResultsVM.Prospect.Config.ProspectUnits.AreaUnitsStringAbrv + ")";
        /// <summary>
        /// This label is fixed and does not follow the configured units.
        /// </summary>
        private string CO2TotalGasString => " (BCF)";
        /// <summary>
        /// Only the area part comes from config; the gas part stays BCF.
        /// </summary>
        private string CO2TotalGasByAreaString => " (BCF/" + ResultsVM.Prospect.Config.ProspectUnits.AreaUnitsStringAbrv + ")";
        private string PercentStr => " (%)";
        private string AreaStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.AreaUnitsString + ")";
        private string DepthStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.DepthAndThicknessUnitsString + ")";
        private string VolumeStr => " ( " + ResultsVM.Prospect.Config.ProspectUnits.RockVolumeUnitsString + ")";
        private string GasYieldStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_Gas + ")";
        private string OilYieldStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_Oil + ")";
        private string SolGasStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_SolutionGas + ")";
        private string CondStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_Cond + ")";
        private string FVFStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_FVF + ")";
        private string GEFStr => " (" + ResultsVM.Prospect.Config.ProspectUnits.YieldUnitString_GEF + ")";
    }
}
