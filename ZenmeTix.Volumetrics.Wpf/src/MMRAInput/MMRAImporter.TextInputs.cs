/*
 * Copies named-range cells from the loaded MMRA workbook into the text inputs of zone,
 * stratigraphic level, prospect segment and well models. Each loader reads a cell through
 * MMRAWorkbook.Cell and hands it to SetTextItem. SetTextItem converts the value to the requested
 * type and writes it to a property it finds by name through reflection. For pick-list fields, the
 * stored value then goes to CheckList, which logs a warning when the value is not in the
 * configured text input library. Date cells go through ParseDateCell, and most failures are logged
 * or swallowed so that one bad field does not stop the import.
 */
using System;
using System.ComponentModel;
using MathNet.Numerics.Distributions;
using XL = ClosedXML.Excel;
using Volumetrics = ZenmeTix.Volumetrics;
using Volume = ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using static ZenmeTix.Wpf.ZenmeTixApp;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public partial class MMRAImporter : INotifyPropertyChanged
    {
        public enum ProspectOrZone
        {
            Prospect,
            Zone
        }

        /// <summary>
        /// Sets the zone's Description to the workbook file name, which the zone list view shows in
        /// its file name box. SetTextItem already catches its own errors, so the surrounding catch
        /// only sees failures elsewhere, such as the configuration lookup or a cell read. Such a
        /// failure skips every field after it and is reported through StatusMessage as well as the
        /// log.
        /// </summary>
        private void LoadZoneTextInputs(Zone tmpZone)
        {
            try
            {
                // The library supplies the allowed pick-list values, and it is used here only for
                // CheckList warnings; it never changes what gets stored.
                TextInputLibraryModel zoneTextInputLibrary = GetCurrent<Volumetrics.App>().Config.TextInputLibrary;
                tmpZone.Description = FileName;
                DateTime tmpRunDate = new DateTime();
                // A missing cell falls back to 0, which FromOADate maps to 30 Dec 1899. Date text
                // is parsed directly, and text that does not parse yields DateTime.MaxValue.
                tmpRunDate = ParseDateCell("Date_Run");
                SetTextItem(tmpZone.TextInputs, "AnalysisRunDate", tmpRunDate, typeof(DateTime));
                SetTextItem(tmpZone.TextInputs, "ZoneName", MMRAWorkbook.Cell("Objective_Name")?.Value, typeof(String));
                SetTextItem(tmpZone.TextInputs, "ZoneNumber", MMRAWorkbook.Cell("Number_objectives")?.Value, typeof(Double));
                SetTextItem(tmpZone.TextInputs, "PreDrillPostDrill", MMRAWorkbook.Cell("Pre_Post_Selected")?.Value, typeof(String));
                // CheckList reads the property that was just written. When the cell was blank or
                // missing, SetTextItem leaves the property untouched, so the check sees its
                // earlier value.
                CheckList(zoneTextInputLibrary.Zone_PrePostDrill.Items, tmpZone.TextInputs.PreDrillPostDrill);
                SetTextItem(tmpZone.TextInputs, "SeismicAmplitude", MMRAWorkbook.Cell("DHI_Seismic_Amplitude_Selected")?.Value, typeof(String));
                CheckList(zoneTextInputLibrary.Zone_SeismicAmplitude.Items, tmpZone.TextInputs.SeismicAmplitude);
                SetTextItem(tmpZone.TextInputs, "PredictedUncertaintyType", MMRAWorkbook.Cell("Uncertainty_category")?.Value, typeof(String));
                CheckList(zoneTextInputLibrary.Zone_PredictedUncertaintyType.Items, tmpZone.TextInputs.PredictedUncertaintyType);
                SetTextItem(tmpZone.TextInputs, "ZoneDepthMD", MMRAWorkbook.Cell("Depth_Objective_Measured")?.Value, typeof(Double));
                SetTextItem(tmpZone.TextInputs, "ZoneDepthTVD", MMRAWorkbook.Cell("Depth_Objective_Vertical")?.Value, typeof(Double));
                SetTextItem(tmpZone.TextInputs, "EngineeringEstimator", MMRAWorkbook.Cell("Estimator_Original")?.Value, typeof(String));
            }
            catch (Exception ex)
            {
                Logger.Write(StatusMessage = "Zone Text Inputs: ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Only some fields here are guarded. FormationName, PlayType and the reservoir fields run
        /// outside any try, so their exceptions reach the caller. Play name, fractured reservoir,
        /// seal and source rock each have their own try, so a failure there skips only that field.
        /// </summary>
        private void LoadStratLevelTextInputs(StratigraphicLevelModel tmpStratLevel)
        {
            TextInputLibraryModel zoneTextInputLibrary = GetCurrent<Volumetrics.App>().Config.TextInputLibrary;
            SetTextItem(tmpStratLevel.TextInputs, "FormationName", MMRAWorkbook.Cell("Formation_name")?.Value, typeof(String));

            try
            {
                SetTextItem(tmpStratLevel.TextInputs, "PlayName", MMRAWorkbook.Cell("Play_Name")?.Value, typeof(String));
            }
            catch
            {
                // When reading Play_Name throws, the play name gets the literal placeholder "Play
                // Name" instead of staying unset.
                SetTextItem(tmpStratLevel.TextInputs, "PlayName", "Play Name", typeof(String));
            }
                
        try
            { 
            SetTextItem(tmpStratLevel.TextInputs, "FracturedReservoir", MMRAWorkbook.Cell("Fractured_Reservoir_Selected")?.Value, typeof(String));
            CheckList(zoneTextInputLibrary.SL_FracturedReservoir.Items, tmpStratLevel.TextInputs.FracturedReservoir);
            }
            catch
            {
                // it's fine
            }
            SetTextItem(tmpStratLevel.TextInputs, "PlayType", MMRAWorkbook.Cell("Play_Type_selected")?.Value, typeof(String));
            CheckList(zoneTextInputLibrary.PlayType.Items, tmpStratLevel.TextInputs.PlayType);
            SetTextItem(tmpStratLevel.TextInputs, "ReservoirAge", MMRAWorkbook.Cell("Reservoir_Age_selected")?.Value, typeof(String));
            CheckList(zoneTextInputLibrary.SL_ReservoirAge.Items, tmpStratLevel.TextInputs.ReservoirAge);
            SetTextItem(tmpStratLevel.TextInputs, "ReservoirDepositional", MMRAWorkbook.Cell("Reservoir_depo_env_selected")?.Value, typeof(String));
            CheckList(zoneTextInputLibrary.SL_ReservoirDepositional.Items, tmpStratLevel.TextInputs.ReservoirDepositional);
            SetTextItem(tmpStratLevel.TextInputs, "ReservoirLithology", MMRAWorkbook.Cell("Reservoir_Lithology_selected")?.Value, typeof(String));
            CheckList(zoneTextInputLibrary.SL_ReservoirLithology.Items, tmpStratLevel.TextInputs.ReservoirLithology);
            try
            { 
                SetTextItem(tmpStratLevel.TextInputs, "SealType", MMRAWorkbook.Cell("Seal_Type_Selected")?.Value, typeof(String));
                CheckList(zoneTextInputLibrary.SL_SealType.Items, tmpStratLevel.TextInputs.SealType);
            }
            catch { }
            try
            {
                SetTextItem(tmpStratLevel.TextInputs, "SourceRockType", MMRAWorkbook.Cell("Source_Rock_Selected")?.Value, typeof(String));
                CheckList(zoneTextInputLibrary.SL_SourceRockType.Items, tmpStratLevel.TextInputs.SourceRockType);
            }
            catch { }
        }

        /// <summary>
        /// The trap type is the only segment field, and any failure while reading or checking it is
        /// ignored.
        /// </summary>
        private void LoadProspectSegmentTextInputs(ProspectSegmentModel tmpPS)
        {
            try
            {
                TextInputLibraryModel zoneTextInputLibrary = GetCurrent<Volumetrics.App>().Config.TextInputLibrary;
                SetTextItem(tmpPS.TextInputs, "TrapType", MMRAWorkbook.Cell("Trap_Type_Selected")?.Value, typeof(String));
                CheckList(zoneTextInputLibrary.PS_TrapType.Items, tmpPS.TextInputs.TrapType);
            }
            catch { }
        }

        /// <summary>
        /// Name is written on the well object itself rather than on its TextInputs. The spud and
        /// rig release dates also go to the prospect-level text inputs, and ParseDateCell runs once
        /// for each target. Total depth reads the same objective depth cells as the zone depths, so
        /// both models receive identical numbers.
        /// </summary>
        private void LoadWellTextInputs(WellModel tmpWell)
        {
            TextInputLibraryModel zoneTextInputLibrary = GetCurrent<Volumetrics.App>().Config.TextInputLibrary;
            SetTextItem(tmpWell, "Name", MMRAWorkbook.Cell("Name_Well")?.Value, typeof(String));
            SetTextItem(tmpWell.TextInputs, "Operator", MMRAWorkbook.Cell("Operator")?.Value, typeof(String));
            SetTextItem(tmpWell.TextInputs, "ReadyToDrill", MMRAWorkbook.Cell("RTD_selected")?.Value, typeof(String));
            CheckList(zoneTextInputLibrary.Prospect_ReadyToDrill.Items, tmpWell.TextInputs.ReadyToDrill);
            SetTextItem(tmpWell.TextInputs, "DiscretionaryCapital", MMRAWorkbook.Cell("Capital_discretionary_selected")?.Value, typeof(String));
            CheckList(zoneTextInputLibrary.WL_DiscretionaryCapital.Items, tmpWell.TextInputs.DiscretionaryCapital);

            SetTextItem(tmpWell.TextInputs, "APIWellClassification", MMRAWorkbook.Cell("Lahee_class_selected")?.Value, typeof(String));
            CheckList(zoneTextInputLibrary.WL_WellClass.Items, tmpWell.TextInputs.APIWellClassification);

            SetTextItem(tmpWell.TextInputs, "WaterDepth", MMRAWorkbook.Cell("Depth_water")?.Value, typeof(Double));
            SetTextItem(tmpWell.TextInputs, "TotalDepthMD", MMRAWorkbook.Cell("Depth_Objective_Measured")?.Value, typeof(Double));
            SetTextItem(tmpWell.TextInputs, "TotalDepthTVD", MMRAWorkbook.Cell("Depth_Objective_Vertical")?.Value, typeof(Double));
            SetTextItem(tmpWell.TextInputs, "Latitude", MMRAWorkbook.Cell("Latitude")?.Value, typeof(Double));
            SetTextItem(tmpWell.TextInputs, "Longitude", MMRAWorkbook.Cell("Longitude")?.Value, typeof(Double));

            SetTextItem(tmpWell.TextInputs, "BudgetYear", MMRAWorkbook.Cell("budget_year")?.Value, typeof(String));
            SetTextItem(Prospect.Data.ProspectTextInputs, "SpudDate", ParseDateCell("Expected_Spud_Year"), typeof(DateTime));
            SetTextItem(tmpWell.TextInputs, "SpudDate", ParseDateCell("Expected_Spud_Year"), typeof(DateTime));
            SetTextItem(tmpWell.TextInputs, "ExpectedDaysToDrill", MMRAWorkbook.Cell("Expected_DaysToDrill")?.Value, typeof(Double));

            SetTextItem(Prospect.Data.ProspectTextInputs, "CalculatedRigReleaseDate", ParseDateCell("Expected_RigReleaseDate"), typeof(DateTime));
            SetTextItem(tmpWell.TextInputs, "CalculatedRigReleaseDate", ParseDateCell("Expected_RigReleaseDate"), typeof(DateTime));

            SetTextItem(tmpWell.TextInputs, "AFENumber", MMRAWorkbook.Cell("AFE_Number")?.Value, typeof(String));


            // The financial and identifier fields share one try. Because SetTextItem logs its own
            // errors, this catch only sees failures from the cell reads, and the first such
            // failure skips the remaining fields.
            try
            {
                SetTextItem(tmpWell.TextInputs, "DryHoleCost", MMRAWorkbook.Cell("DHC_Gross")?.Value, typeof(Double));
                SetTextItem(tmpWell.TextInputs, "CostInterest", MMRAWorkbook.Cell("Company_CostInterest")?.Value, typeof(Double));
                SetTextItem(tmpWell.TextInputs, "RevenueInterest", MMRAWorkbook.Cell("Company_RevenueInterest")?.Value, typeof(Double));
                SetTextItem(tmpWell.TextInputs, "API_UWINumber", MMRAWorkbook.Cell("Number_API")?.Value, typeof(String));
                SetTextItem(tmpWell.TextInputs, "NPV", MMRAWorkbook.Cell("NPV_Net")?.Value, typeof(String));
                SetTextItem(tmpWell.TextInputs, "EMV", MMRAWorkbook.Cell("EMV_Net")?.Value, typeof(String));
                SetTextItem(tmpWell.TextInputs, "IRR", MMRAWorkbook.Cell("IRR")?.Value, typeof(Double));
                SetTextItem(tmpWell.TextInputs, "IRR_Risked", MMRAWorkbook.Cell("IRR_Risked")?.Value, typeof(Double));
                SetTextItem(tmpWell.TextInputs, "Commitments", MMRAWorkbook.Cell("Commitments")?.Value, typeof(String));
                SetTextItem(tmpWell.TextInputs, "Promotes", MMRAWorkbook.Cell("Promotes")?.Value, typeof(String));
            }
            catch { }
        }

        /// <summary>
        /// Only Double, String and DateTime are handled; any other type writes nothing but still
        /// logs SET. A null item, as from a missing cell, returns at once without logging and
        /// leaves the property as it was. A property name that does not exist makes the dynamic
        /// SetValue call throw, and that error is logged as ERROR rather than rethrown.
        /// </summary>
        public void SetTextItem(object container, string property, object item, Type type, bool isPercent = false)
        {
            if(item == null) return;
            try
            {
                if(type == typeof(Double))
                {
                    Double x = item.ToDouble(double.NaN);
                    if(isPercent) x = x / 100;
                    dynamic b = container.GetType().GetProperty(property);
                    b.SetValue(container, x);
                }

                if(type == typeof(String))
                {
                    // A blank string is skipped so that an empty cell cannot overwrite an existing
                    // value, and this return also skips the SET log line.
                    if(item.ToString() == "")
                    {
                        Logger.Write("SKIPPING: " + property + " is blank.");
                        return;
                    }
                    dynamic b = container.GetType().GetProperty(property);
                    b.SetValue(container, item.ToString());
                }
                if (type == typeof(DateTime))
                {
                    // Unlike the other branches, a property that is missing or has no setter is
                    // passed over here without raising an error.
                    dynamic b = container.GetType().GetProperty(property);
                    if(b != null)
                    {
                        if(b.CanWrite)
                        {
                            // Callers pass DateTime values from ParseDateCell, so the value is
                            // formatted and parsed back with the same current culture.
                            b.SetValue(container, DateTime.Parse(item.ToString()));
                        }
                    }
                    
                }
                Logger.Write("SET: " + property + ":" + item.ToString());
            }
            catch(Exception e) { Logger.Write("ERROR: Could not set " + property + ":" + e.Message); }
        }

        /// <summary>
        /// Reports whether itemToCheck is among the library entries, relying on StringItem's
        /// equality. It never changes the stored value, and every caller here ignores the result.
        /// An empty string returns false without writing a warning.
        /// </summary>
        public bool CheckList(IList<StringItem> list, string itemToCheck)
        {
            if(itemToCheck == "") return false;
            if(!list.Contains(new StringItem(itemToCheck)))
            {
                Logger.Write("WARNING: " + itemToCheck + " does not exist in Northwind libraries");
                return false;
            }
            return true;
        }

        public DateTime ParseDateCell(string namedRangeName)
        {
            // A missing named range yields null here, which TryParse rejects, so the numeric path
            // below handles it.
            string cellValue = MMRAWorkbook.Cell(namedRangeName)?.Value.ToString();
            DateTime result;
            if(DateTime.TryParse(cellValue, out result))
            {
                return result;
            }
            try
            {
                // Text that did not parse as a date is read as an Excel serial date number, and a
                // missing cell becomes 0 through the ?? operator.
                result = DateTime.FromOADate(MMRAWorkbook.Cell(namedRangeName)?.Value.ToDouble(double.NaN) ?? 0);
                return result;
            }
            catch (ArgumentException)
            {
                // FromOADate throws ArgumentException for serial numbers outside the range it
                // accepts, such as 10000000. Those values map to DateTime.MaxValue instead of
                // failing the import.
                return DateTime.MaxValue; // fixes the date from outside Excel's range bug
            }
        }

    }
    /// <summary>
    /// Value type grouping a distribution's P90, P10 and mode with high and low clip bounds, a
    /// shape name and a deterministic flag. Being a struct, each copy is independent.
    /// </summary>
    public struct MMRA_Distribution
    {
        public Double P90 { get; set; }
        public Double P10 { get; set; }
        public Double Mode { get; set; }
        public Double HClip { get; set; }
        public Double LClip { get; set; }
        public String Shape { get; set; }
        public bool IsDeterministic { get; set; }
    }
}
