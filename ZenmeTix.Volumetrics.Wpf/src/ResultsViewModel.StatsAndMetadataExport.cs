/*
 * Builds a JSON file of result statistics, chance figures and metadata for each result entity,
 * together with a snapshot of the prospect, at a path the user picks. ExportStatsAndMetadata
 * drives the work: it asks for the path, then builds one StatsAndDataExport per input/output view
 * model and one per P-well view model. Each entry is filled from GetStats and the
 * GetChanceMetadata and GetMetadata overloads, and the list is wrapped in an EntitiesExport with
 * user, time and version. The helpers choose their rows from the selected result type and read
 * units and text inputs from the shared Prospect.
 */
#pragma warning disable 1591  // ignore "Missing XML Comment" warning

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using ReactiveUI;
using Serilog;
using Newtonsoft.Json;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Wpf.Views.Results;
using ZenmeTix.Volumetrics.Wpf.Views.Results.InputOutputTable;
using ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics;
using ZenmeTix.Wpf;
using ZenmeTix.Json;
using System.Security.Principal;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class ResultsViewModel : ReactiveObject
    {
        /// <summary>
        /// Returns true only when the JSON file is written. A cancelled dialog or an exception
        /// during serialization or writing returns false; the write failure is also shown in a
        /// message box.
        /// </summary>
        private bool ExportStatsAndMetadata()
        {
            // Runs before the save dialog opens, so it runs even when the user then cancels.
            GenerateAppraData();
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            string fileName;
            fileName = Prospect.Data.Metadata.Name + "_Stats_And_Metadata";
            // The default name is the prospect name plus a fixed suffix, passed through the
            // sanitizer before it is offered in the dialog.
            fileName = VolumetricsUiHelpers.SanitizeStringForFilename(fileName);

            saveFileDialog.FileName = fileName;
            saveFileDialog.DefaultExt = ".json";
            saveFileDialog.Filter = "JSON (.json)|*.json";

            // ShowDialog returns a nullable bool, so only an explicit false (cancel) stops the
            // export here.
            if (saveFileDialog.ShowDialog() == false)
            {
                return false;
            }
            var file = saveFileDialog.FileName;
            // The dialog returns a full path, and Path.Combine returns its second argument
            // unchanged when that argument is rooted, so the chosen path is what gets written.
            var savePath = Path.Combine("Export", file);

            var fullExport = new List<StatsAndDataExport>();

            // Each view model yields one exported entity, in the order GetAllVMs returns them.
            var vms = new InputOutputChooserViewModel(this).GetAllVMs();
            foreach (var vm in vms)
            {
                var entityExport = new StatsAndDataExport();
                // Name, Guid and type come from the result the view model currently has selected.
                entityExport.Name = vm.SelectedResult.Name;
                entityExport.Guid = vm.SelectedResult.Guid;
                entityExport.EntityType = vm.SelectedResult.Type;

                // Statistics, chance rows and metadata rows are appended in that order onto lists
                // the new export object already holds.
                foreach (var stats in GetStats(vm))
                {
                    entityExport.Statistics.Add(stats);
                }

                foreach (var chance in GetChanceMetadata(vm))
                {
                    entityExport.Chance.Add(chance);
                }

                foreach (var meta in GetMetadata(vm))
                {
                    entityExport.Metadata.Add(meta);
                }

                fullExport.Add(entityExport);
            }

            // Now do P-wells
            var vmsPwell = new PwellResultsShellViewModel(this).GetAllVMs();
            // P-well entries are appended after all the other entities, so they come last in the
            // exported list.
            foreach (var vm in vmsPwell)
            {
                var entityExport = new StatsAndDataExport();
                // SelectedPwell is a triple: Item1 is matched against a well Guid, Item2 indexes
                // the zones, and Item3 is the dip direction.
                var zone = Lookup.ActiveProspect().Data.Zones[vm.SelectedPwell.Item2];
                var well = Lookup.ActiveProspect().Data.Wells.First(x => x.Guid == vm.SelectedPwell.Item1);
                var updown = vm.SelectedPwell.Item3;
                // For example, well number 3, a zone abbreviated X and an Up direction give "Pwell
                // (Well 3 | ZoneX) Updip"; there is no space between "Zone" and the abbreviation.
                entityExport.Name = $"Pwell (Well {well.Number} | Zone{zone.Abbreviation}) {(updown == DipDirection.Up ? "Updip" : "Downdip")}";
                // A P-well has no Guid of its own, so Guid.Empty is stored and the owning well's
                // Guid goes into the PWellOwnerGuid metadata row instead.
                entityExport.Guid = Guid.Empty;
                entityExport.EntityType = ResultsSelectionType.Pwell;

                foreach (var stats in GetStats(vm))
                {
                    entityExport.Statistics.Add(stats);
                }
                foreach (var chance in GetChanceMetadata(vm))
                {
                    entityExport.Chance.Add(chance);
                }
                // P-wells get only this one metadata row, rather than the unit and text-input rows
                // GetMetadata builds for other entities.
                entityExport.Metadata.Add(new MetaExport { CodeName="PWellOwnerGuid", Value=vm.SelectedPwell.Item1.ToString()});

                fullExport.Add(entityExport);
            }

            // Finally export an entire prospect snapshot and include any additional information

            var prospectEntities = new EntitiesExport();
            try
            {
                // Any exception while reading the Windows account name is caught, and the fixed
                // text "Not Allowed" is stored in its place.
                prospectEntities.User = WindowsIdentity.GetCurrent().Name;
            }
            catch
            {
                prospectEntities.User = "Not Allowed";
            }

            // DateTime.Now.ToString() uses local time and the current culture's format, so the
            // text depends on the machine that runs the export.
            prospectEntities.ExportDateTime = DateTime.Now.ToString();
            prospectEntities.CyleDex_Version = Prospect.Data.Metadata.AppVersion;
            prospectEntities.CyleDex_Entities = fullExport;
            // The as-cast leaves the snapshot null when Prospect is not a concrete Prospect;
            // NullValueHandling.Include below then writes it as null.
            prospectEntities.Prospect_Snapshot = Prospect as Prospect;

            var result = false;

            try
            {
                // Uses the application's serializer settings, keeping its converters, when a
                // serializer is available, and falls back to default Newtonsoft settings
                // otherwise.
                var serializerSettings = ZenmeTixApp.Current.Serializer?.Settings(JsonSerializerExtensions.ShouldKeepConverters.Yes) ?? new JsonSerializerSettings();
                // NaN and infinity are written as the property's default value, for example 0.0
                // for a double, so the output stays valid JSON.
                serializerSettings.FloatFormatHandling = FloatFormatHandling.DefaultValue;
                serializerSettings.NullValueHandling = NullValueHandling.Include;
                File.WriteAllText(savePath, JsonConvert.SerializeObject(prospectEntities, serializerSettings));
                result = true;
            }
            catch (Exception ex)
            {
                // The exception text is shown to the user, and the method reports failure instead
                // of throwing.
                MessageBox.Show(ex.Message, "Save Error", MessageBoxButton.OK);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Chance rows for an input/output entity: a zone reads from the zone chance view model,
        /// and every other type reads from the aggregate one.
        /// </summary>
        private List<MetaExport> GetChanceMetadata(InputOutputViewModel vm)
        {
            var meta = new List<MetaExport>();

            if (vm.SelectedResult.Type != ResultsSelectionType.Zone)
            {
                meta.Add(new MetaExport(){CodeName = "AggregatePg",Value = (vm.ChanceStatisticsViewModel as ChanceStatistics_AggregateViewModel).AggregatePg.ToString(),Description = ""});
                meta.Add(new MetaExport(){CodeName = "SharedChance",Value = (vm.ChanceStatisticsViewModel as ChanceStatistics_AggregateViewModel).SharedChance.ToString(),Description = ""});
                // At aggregate level, the threshold flag comes from the prospect-wide threshold
                // configuration, not from the view model.
                if (Prospect.Config.ProspectThreshold.IsActive)
                {
                    meta.Add(new MetaExport() { CodeName = "AggregateThresholdEnabled", Value = "True",Description = ""});
                }
                else
                {
                    meta.Add(new MetaExport() { CodeName = "AggregateThresholdEnabled", Value = "False",Description = ""});
                }
                meta.Add(new MetaExport(){CodeName = "AggregatePthreshold",Value = (vm.ChanceStatisticsViewModel as ChanceStatistics_AggregateViewModel).AggregatePthreshold.ToString(),Description = ""});
                meta.Add(new MetaExport(){CodeName = "AggregatePc",Value = (vm.ChanceStatisticsViewModel as ChanceStatistics_AggregateViewModel).AggregatePc.ToString(),Description = ""});
                // The MMBOE limit is read from the prospect configuration, so every aggregate
                // entity reports the same value.
                meta.Add(new MetaExport(){CodeName = "MMBOE_Limit",Value = Prospect.Config.ProspectThreshold.MMBOE_Limit.ToString(), Description = ""});
                meta.Add(new MetaExport(){CodeName = "OilGasCorrelation",Value = (vm.ChanceStatisticsViewModel as ChanceStatistics_AggregateViewModel).OilGasCorrelation.ToString(),Description = ""});
            }
            else
            {
                meta.Add(new MetaExport(){CodeName = "ZonePg",Value = (vm.ChanceStatisticsViewModel as ChanceStatistics_ZoneViewModel).ZonePg.ToString(),Description = ""});
                meta.Add(new MetaExport(){CodeName = "SharedChance",Value = (vm.ChanceStatisticsViewModel as ChanceStatistics_ZoneViewModel).SharedChance.ToString(),Description = ""});
                meta.Add(new MetaExport(){CodeName = "ZoneConditionalPg",Value = (vm.ChanceStatisticsViewModel as ChanceStatistics_ZoneViewModel).ZoneConditionalPg.ToString(),Description = ""});
                // For a zone, the threshold flag comes from that zone's own threshold, found
                // through the zone collection indexed by the selected Guid.
                if (Prospect.Data.Zones[vm.SelectedResult.Guid].ZoneThreshold.IsActive)
                {
                    meta.Add(new MetaExport() { CodeName = "ZoneThresholdEnabled", Value = "True",Description = ""});
                }
                else
                {
                    meta.Add(new MetaExport() { CodeName = "ZoneThresholdEnabled", Value = "False",Description = ""});
                }
                meta.Add(new MetaExport(){CodeName = "ZonePthreshold",Value = (vm.ChanceStatisticsViewModel as ChanceStatistics_ZoneViewModel).ZonePthreshold.ToString(),Description = ""});
                meta.Add(new MetaExport(){CodeName = "ZonePCommercialSuccess",Value = (vm.ChanceStatisticsViewModel as ChanceStatistics_ZoneViewModel).ZonePCommercialSuccess.ToString(),Description = ""});
                meta.Add(new MetaExport(){CodeName = "OilGasCorrelation",Value = (vm.ChanceStatisticsViewModel as ChanceStatistics_ZoneViewModel).OilGasCorrelation.ToString(),Description = ""});
            }

            return meta;
        }

        /// <summary>
        /// Chance rows for a P-well come from its chance statistics view model, except the EUR
        /// threshold row, which holds the active prospect's equivalent-unit abbreviation.
        /// </summary>
        private List<MetaExport> GetChanceMetadata(PwellResultsViewModel vm)
        {
            var meta = new List<MetaExport>();

            meta.Add(new MetaExport() { CodeName = "PwellArea",                     Value = vm.ChanceStatisticsViewModel.PwellArea.ToString(), Description =""});
            meta.Add(new MetaExport() { CodeName = "Trials",                        Value = vm.ChanceStatisticsViewModel.PwellTrialsCount.ToString(), Description = ""});
            meta.Add(new MetaExport() { CodeName = "PwellGeologicChance",           Value = vm.ChanceStatisticsViewModel.PwellPg.ToString(), Description = "" });
            meta.Add(new MetaExport() { CodeName = "PwellCommercialThresholdEUR",   Value = Lookup.ActiveProspect().Config.ProspectUnits.EquivalentUnitStringAbrv, Description = "" });
            meta.Add(new MetaExport() { CodeName = "PwellCommercialChance",         Value = vm.ChanceStatisticsViewModel.PwellPc.ToString(), Description = "" });
            meta.Add(new MetaExport() { CodeName = "Pthreshold",                    Value = vm.ChanceStatisticsViewModel.Pmcfs.ToString(), Description = "" });
            meta.Add(new MetaExport() { CodeName = "NoRegretsResource",             Value = vm.ChanceStatisticsViewModel.NoRegretsResource.ToString(), Description = "" });

            return meta;
        }

        /// <summary>
        /// Every entity gets the eight unit rows first. At most one of the type checks below then
        /// adds rows specific to that entity's type; any other type ends up with only the unit
        /// rows.
        /// </summary>
        private List<MetaExport> GetMetadata(InputOutputViewModel vm)
        {
            var meta = new List<MetaExport>();

            meta.Add(new MetaExport() { CodeName = "LiquidsUnit", Value = Prospect.Config.ProspectUnits.LiquidUnitString });
            meta.Add(new MetaExport() { CodeName = "GasUnit", Value = Prospect.Config.ProspectUnits.GasUnitString });
            // Anything other than the Oil equivalent resource is written as "GAS".
            meta.Add(new MetaExport() { CodeName = "EquivalentResource", Value = Prospect.Config.ProspectUnits.EquivalentResource == ProspectUnitsTypes.EquivalentResource.Oil ? "OIL" : "GAS" });
            meta.Add(new MetaExport() { CodeName = "AreaUnit", Value = Prospect.Config.ProspectUnits.AreaUnitsString });
            meta.Add(new MetaExport() { CodeName = "DepthUnit", Value = Prospect.Config.ProspectUnits.DepthAndThicknessUnitsString });
            meta.Add(new MetaExport() { CodeName = "RockVolumeUnit", Value = Prospect.Config.ProspectUnits.RockVolumeUnitsString });
            meta.Add(new MetaExport() { CodeName = "GasYieldUnit", Value = Prospect.Config.ProspectUnits.YieldUnitString_Gas });
            meta.Add(new MetaExport() { CodeName = "OilYieldUnit", Value = Prospect.Config.ProspectUnits.YieldUnitString_Oil });


            if (vm.SelectedResult.Type == ResultsSelectionType.ProspectAggregate)
            {
                // Only the prospect aggregate entity carries the prospect's descriptive metadata,
                // so these values appear once in the export.
                meta.Add(new MetaExport() { CodeName = "CreationDate", Value = Prospect.Data.Metadata.CreationDate.ToString() } );
                meta.Add(new MetaExport() { CodeName = "AnalystName", Value = Prospect.Data.Metadata.AnalystName.ToString() } );
                meta.Add(new MetaExport() { CodeName = "AppVersion", Value = Prospect.Data.Metadata.AppVersion.ToString() } );
                meta.Add(new MetaExport() { CodeName = "Description", Value = Prospect.Data.Metadata.Description.ToString() } );
                meta.Add(new MetaExport() { CodeName = "Name", Value = Prospect.Data.Metadata.Name.ToString() } );
                // The run date comes from this view model's CreationTime, not from the prospect
                // metadata.
                meta.Add(new MetaExport() { CodeName = "AnalysisRunDate", Value = CreationTime.ToString()} );

                // And get custom input fields for the entity
                foreach (var item in Prospect.Data.ProspectTextInputs.GetExportList())
                {
                    // Each tuple from GetExportList gives its first, second and fourth items as
                    // code name, description and value.
                    var newItem = new MetaExport();
                    newItem.CodeName = item.Item1;
                    newItem.Description = item.Item2;
                    newItem.Value = item.Item4;
                    meta.Add(newItem);
                }
            }

            if (vm.SelectedResult.Type == ResultsSelectionType.StratigraphicLevel)
            {
                // Builds a comma-separated member list: members A and B give "A,B," and the trim
                // makes it "A,B". With no members the value is an empty string.
                string members = "";
                // First throws if no stratigraphic level has the selected Guid.
                foreach (var member in Prospect.Data.StratigraphicLevels.First(x => x.Guid == vm.SelectedResult.Guid).ZoneMembers)
                {
                    members = members + member.ToString() + ",";
                }
                members = members.Trim(new char[] { ',' });
                meta.Add(new MetaExport() { CodeName = "ZoneMembers", Value = members });

                // And get custom input fields for the entity
                foreach (var item in Prospect.Data.StratigraphicLevels.First(x => x.Guid == vm.SelectedResult.Guid).TextInputs.GetExportList())
                {
                    var newItem = new MetaExport();
                    newItem.CodeName = item.Item1;
                    newItem.Description = item.Item2;
                    newItem.Value = item.Item4;
                    meta.Add(newItem);
                }
            }

            if (vm.SelectedResult.Type == ResultsSelectionType.ProspectSegment)
            {
                // Builds the same comma-joined ZoneMembers row as the stratigraphic level branch,
                // but looks the entity up in the prospect segments.
                string members = "";
                foreach (var member in Prospect.Data.ProspectSegments.First(x => x.Guid == vm.SelectedResult.Guid).ZoneMembers)
                {
                    members = members + member.ToString() + ",";
                }
                members = members.Trim(new char[] { ',' });
                meta.Add(new MetaExport() { CodeName = "ZoneMembers", Value = members });

                // And get custom input fields for the entity
                foreach (var item in Prospect.Data.ProspectSegments.First(x => x.Guid == vm.SelectedResult.Guid).TextInputs.GetExportList())
                {
                    var newItem = new MetaExport();
                    newItem.CodeName = item.Item1;
                    newItem.Description = item.Item2;
                    newItem.Value = item.Item4;
                    meta.Add(newItem);
                }
            }

            // Wells also export their zone members and text inputs, found by the selected Guid.
            if (vm.SelectedResult.Type == ResultsSelectionType.Well)
            {
                string members = "";
                foreach (var member in Prospect.Data.Wells.First(x => x.Guid == vm.SelectedResult.Guid).ZoneMembers)
                {
                    members = members + member.ToString() + ",";
                }
                members = members.Trim(new char[] { ',' });
                meta.Add(new MetaExport() { CodeName = "ZoneMembers", Value = members });

                // And get custom input fields for the entity
                foreach (var item in Prospect.Data.Wells.First(x => x.Guid == vm.SelectedResult.Guid).TextInputs.GetExportList())
                {
                    var newItem = new MetaExport();
                    newItem.CodeName = item.Item1;
                    newItem.Description = item.Item2;
                    newItem.Value = item.Item4;
                    meta.Add(newItem);
                }
            }


            if (vm.SelectedResult.Type == ResultsSelectionType.Zone)
            {
                // The gas conversion factor is the one zone row that has a description filled in
                // here; it is read from the zone whose Guid matches the selection.
                meta.Add(new MetaExport() { CodeName = "GasToLiquidConversionFactor", Description = "Gas Conversion Factor", Value = Prospect.Data.Zones.First(x => x.Guid == vm.SelectedResult.Guid).GasConversionFactor.ToString() });

                // Zone descriptive information comes as a data table. Column 1 holds the label,
                // column 2 the built-in value and column 3 the custom value.
                var DescriptiveInformationDataTable = GetZoneDescriptiveInformationDataTable(vm.SelectedResult.Guid);

                foreach (DataRow row in DescriptiveInformationDataTable.Rows)
                {
                    var newMeta = new MetaExport();
                    // Code names are the labels with spaces removed, so a label "Trap Type"
                    // becomes "TrapType".
                    newMeta.CodeName = row[1].ToString().Replace(" ", "");
                    newMeta.Description = row[1].ToString();

                    var builtIn = row[2].ToString();
                    var custom = row[3].ToString();
                    // The built-in value wins when it is non-empty. For example, built-in "" with
                    // custom "Anticline" exports "Anticline", while built-in "Fault" exports
                    // "Fault".
                    newMeta.Value = builtIn == "" ? custom : builtIn;

                    meta.Add(newMeta);
                }

                // And get custom input fields for the entity
                foreach (var item in Prospect.Data.Zones.First(x => x.Guid == vm.SelectedResult.Guid).TextInputs.GetExportList())
                {
                    var newMeta = new MetaExport();
                    newMeta.CodeName = item.Item1;
                    newMeta.Description = item.Item2;
                    newMeta.Value = item.Item4;
                    meta.Add(newMeta);
                }
            }

            // Row order in the result is units first, then type-specific rows, then custom text
            // inputs.
            return meta;
        }
    }
}
