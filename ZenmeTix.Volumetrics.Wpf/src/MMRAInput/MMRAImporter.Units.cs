/*
 * Reads unit choices from named cells of the MMRA workbook and writes them into the prospect's
 * unit settings, logging each choice. SetRockVolumeEstimatingMethod turns the workbook's
 * estimating mode into RockVolumeEstimatingMethod. For area-depth work it also reads the
 * sub-method. SetUnits then branches on that field to pick the cells that hold the rock volume,
 * area and thickness units, so the method has to be set before the units. Resource and yield units
 * are read the same way whatever the method. Unrecognised text falls back to a fixed default for
 * some settings and leaves the earlier value in place for others.
 */
using System;
using System.Linq;
using ClosedXML.Excel;
using System.ComponentModel;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using System.Runtime.CompilerServices;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public partial class MMRAImporter : INotifyPropertyChanged
    {
        /// <summary>
        /// Fills Prospect.Config.ProspectUnits in a fixed order: equivalent resource, liquid and
        /// gas units, rock volume units, area and thickness units, then yield units. Only the
        /// equivalent resource test ignores case; every other cell value must match its case label
        /// exactly, including capitalisation.
        /// </summary>
        public void SetUnits()
        {
            string units = MMRAWorkbook.Cell("Lsim_Equiv_Units").Value.ToString();
            // Upper-casing makes "oil", "Oil" and "OIL" all select Oil; any other text, including
            // an empty cell, selects Gas.
            if (units.ToUpper() == "OIL")
            {
                Prospect.Config.ProspectUnits.EquivalentResource = ProspectUnitsTypes.EquivalentResource.Oil;
                Logger.Write("SET: Equivalent Resource: OIL");
            }
            else
            {
                Prospect.Config.ProspectUnits.EquivalentResource = ProspectUnitsTypes.EquivalentResource.Gas;
                Logger.Write("SET: Equivalent Resource: GAS");
            }
            units = MMRAWorkbook.Cell("Lsim_Oil_Units").Value.ToString();
            // An unmatched label, such as "mmbo" in lower case or an empty cell, takes the default
            // branch and sets MMBO.
            switch (units)
            {
                case "MBO":
                    Prospect.Config.ProspectUnits.LiquidUnit = ProspectUnitsTypes.ResourceUnits.MBO;
                    break;
                case "MMBO":
                    Prospect.Config.ProspectUnits.LiquidUnit = ProspectUnitsTypes.ResourceUnits.MMBO;
                    break;
                case "MCM":
                    Prospect.Config.ProspectUnits.LiquidUnit = ProspectUnitsTypes.ResourceUnits.MCubicMetres;
                    break;
                case "MMCM":
                    Prospect.Config.ProspectUnits.LiquidUnit = ProspectUnitsTypes.ResourceUnits.MMCubicMetres;
                    break;
                default:
                    Prospect.Config.ProspectUnits.LiquidUnit = ProspectUnitsTypes.ResourceUnits.MMBO;
                    break;
            }
            
            units = MMRAWorkbook.Cell("Lsim_Gas_Units").Value.ToString();
            // Uses the same MCM and MMCM labels as the liquid switch but writes GasUnit instead;
            // anything not listed defaults to BCF.
            switch (units)
            {
                case "MMCF":
                    Prospect.Config.ProspectUnits.GasUnit = ProspectUnitsTypes.ResourceUnits.MMCubicF;
                    break;
                case "BCF":
                    Prospect.Config.ProspectUnits.GasUnit = ProspectUnitsTypes.ResourceUnits.BCubicF;
                    break;
                case "MCM":
                    Prospect.Config.ProspectUnits.GasUnit = ProspectUnitsTypes.ResourceUnits.MCubicMetres;
                    break;
                case "MMCM":
                    Prospect.Config.ProspectUnits.GasUnit = ProspectUnitsTypes.ResourceUnits.MMCubicMetres;
                    break;
                case "BCM":
                    Prospect.Config.ProspectUnits.GasUnit = ProspectUnitsTypes.ResourceUnits.BCubicMetres;
                    break;
                default:
                    Prospect.Config.ProspectUnits.GasUnit = ProspectUnitsTypes.ResourceUnits.BCubicF;
                    break;
            }
            // Logged after both switches have run, using the abbreviated string properties rather
            // than the enum names used by the later log lines.
            Logger.Write("SET: Liquid Resources: " + Prospect.Config.ProspectUnits.LiquidUnitStringAbrv);
            Logger.Write("SET: Gas Resources: " + Prospect.Config.ProspectUnits.GasUnitStringAbrv);

            // AreaXNet is what the "ATR" estimating mode maps to; every other method reads the rock
            // volume unit from a single named column chosen below.
            if (RockVolumeEstimatingMethod != VolumeEvaluationMethod.AreaXNet)
            {
                // Each non-AreaXNet method sets this column. If a method matched neither branch below,
                // Cell would be asked for an empty name.
                string column = "";
                if (RockVolumeEstimatingMethod == VolumeEvaluationMethod.AvDTopDepth ||
                    RockVolumeEstimatingMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth ||
                    RockVolumeEstimatingMethod == VolumeEvaluationMethod.AvDGRV)
                {
                    column = "AreaDepth_units_volume";
                }

                if (RockVolumeEstimatingMethod == VolumeEvaluationMethod.NetRockVolume)
                {
                    column = "Lwizard_NRV_units";
                }

                units = MMRAWorkbook.Cell(column).Value.ToString();
                // There is no default assignment here: a label outside these four leaves
                // RockVolumeUnits at whatever it held before this call, and the log after the
                // if/else reports that held value.
                switch (units)
                {
                    case "AcreFt":
                        Prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.AcreFeet;
                        break;
                    case "Thousand_AcreFt":
                        Prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet;
                        break;
                    case "Million_Cu_M":
                        Prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres;
                        break;
                    case "Billion_Cu_M":
                        Prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres;
                        break;
                    default:
                        break;
                }
                
            }
            else
            {
                //GRV, reverse Lwizard assignment logic from LSimImporter.cs importLSimRockVolumeUnits function. 
                // Multiple arable attributes needed to determine non-standard Area and Thickness units.
                if (MMRAWorkbook.Cell("Lwizard_area_units").Value.ToString() == "Acres" && 
                    MMRAWorkbook.Cell("Lwizard_thickness_units").Value.ToString() == "Feet")
                {
                    // Area and thickness pairs are tested before Default_NRV_Units, so a matching
                    // pair wins even when that cell names a different unit. For example, Hectares
                    // with Metres gives MillionsOfCubicMetres whatever Default_NRV_Units says.
                    Prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.AcreFeet;
                }
                else if (MMRAWorkbook.Cell("Lwizard_area_units").Value.ToString() == "SqKm" &&
                         MMRAWorkbook.Cell("Lwizard_thickness_units").Value.ToString() == "Metres")
                {
                    Prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres;
                }
                else if (MMRAWorkbook.Cell("Lwizard_area_units").Value.ToString() == "Hectares" &&
                         MMRAWorkbook.Cell("Lwizard_thickness_units").Value.ToString() == "Metres")
                {
                    Prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres;
                }
                else if (MMRAWorkbook.Cell("Default_NRV_Units").Value.ToString() == "Thousands of Acre-Feet (10E3 ac-ft)")
                {
                    Prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.ThousandsOfAcreFeet;
                }
                else if (MMRAWorkbook.Cell("Default_NRV_Units").Value.ToString() == "Millions of Cubic Metres (10E6 cu m)")
                {
                    Prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.MillionsOfCubicMetres;
                }
                else if (MMRAWorkbook.Cell("Default_NRV_Units").Value.ToString() == "Billions of Cubic Metres (10E9 cu m)")
                {
                    Prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.BillionsOfCubicMetres;
                }
                else
                {
                    // Unlike the non-AreaXNet path, this path always assigns a value, falling back
                    // to AcreFeet when neither the pairs nor the descriptive text match.
                    Prospect.Config.ProspectUnits.RockVolumeUnits = ProspectUnitsTypes.RockVolumeUnits.AcreFeet;
                }
                
            }
            
            Logger.Write("SET: Rock Volume Units: " + Prospect.Config.ProspectUnits.RockVolumeUnits.ToString());

            // This is the same three-method test used to pick the rock volume column. Area-depth
            // methods read their area and thickness units from AreaDepth_* cells, and every other
            // method, including AreaXNet, reads them from the Lwizard_* cells.
            if (RockVolumeEstimatingMethod == VolumeEvaluationMethod.AvDTopDepth ||
                RockVolumeEstimatingMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth ||
                RockVolumeEstimatingMethod == VolumeEvaluationMethod.AvDGRV)
            {
                units = MMRAWorkbook.Cell("AreaDepth_units_area").Value.ToString();
                // No default branch, so text other than Acres, Hectares or SqKm keeps the earlier
                // AreaUnits, and the log line below shows that earlier value.
                switch (units)
                {
                    case "Acres":
                        Prospect.Config.ProspectUnits.AreaUnits = ProspectUnitsTypes.AreaUnits.Acres;
                        break;
                    case "Hectares":
                        Prospect.Config.ProspectUnits.AreaUnits = ProspectUnitsTypes.AreaUnits.Hectares;
                        break;
                    case "SqKm":
                        Prospect.Config.ProspectUnits.AreaUnits = ProspectUnitsTypes.AreaUnits.SquareKm;
                        break;
                }
                Logger.Write("SET: Area Units: " + Prospect.Config.ProspectUnits.AreaUnits.ToString());

                units = MMRAWorkbook.Cell("AreaDepth_units_thickness").Value.ToString();
                // Only Feet and Metres change DepthAndThicknessUnits; anything else keeps the
                // current value.
                switch (units)
                {
                    case "Feet":
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = ProspectUnitsTypes.DepthAndThicknessUnits.Feet;
                        break;
                    case "Metres":
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = ProspectUnitsTypes.DepthAndThicknessUnits.Metres;
                        break;
                }
                Logger.Write("SET: Thickness Units: " + Prospect.Config.ProspectUnits.DepthAndThicknessUnits.ToString());

            }
            else
            {
                // These are the same two cells the AreaXNet rock volume test compared. So when a
                // pair matched there, the area and thickness units set here agree with the rock
                // volume unit chosen from it.
                units = MMRAWorkbook.Cell("Lwizard_area_units").Value.ToString();
                switch (units)
                {
                    case "Acres":
                        Prospect.Config.ProspectUnits.AreaUnits = ProspectUnitsTypes.AreaUnits.Acres;
                        break;
                    case "Hectares":
                        Prospect.Config.ProspectUnits.AreaUnits = ProspectUnitsTypes.AreaUnits.Hectares;
                        break;
                    case "SqKm":
                        Prospect.Config.ProspectUnits.AreaUnits = ProspectUnitsTypes.AreaUnits.SquareKm;
                        break;
                }
                Logger.Write("SET: Area Units: " + Prospect.Config.ProspectUnits.AreaUnits.ToString());
                units = MMRAWorkbook.Cell("Lwizard_thickness_units").Value.ToString();
                switch (units)
                {
                    case "Feet":
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = ProspectUnitsTypes.DepthAndThicknessUnits.Feet;
                        break;
                    case "Metres":
                        Prospect.Config.ProspectUnits.DepthAndThicknessUnits = ProspectUnitsTypes.DepthAndThicknessUnits.Metres;
                        break;
                }

                Logger.Write("SET: Thickness Units: " + Prospect.Config.ProspectUnits.DepthAndThicknessUnits.ToString());
            }

            units = MMRAWorkbook.Cell("Lwizard_Yield_units").Value.ToString();
            // An exact match on Metric picks MetresCubed_Hectare; any other text, including an
            // empty cell, falls back to BblMCF_AcreFeet.
            if (units == "Metric")
            {
                Prospect.Config.ProspectUnits.YieldUnits = ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare;
            }
            else
            {
                Prospect.Config.ProspectUnits.YieldUnits = ProspectUnitsTypes.YieldUnits.BblMCF_AcreFeet;
            }
            Logger.Write("SET: Yield Units: " + Prospect.Config.ProspectUnits.YieldUnits.ToString());
        }

        /// <summary>
        /// Sets RockVolumeEstimatingMethod, the field SetUnits branches on. Starts from
        /// NetRockVolume and changes it only when the upper-cased mode is ATR, or AREADEPTH with a
        /// recognised AreaDepth_Method. For example, mode "AreaDepth" with method "grv_depth" gives
        /// AvDGRV. Mode "AreaDepth" with an unrecognised method, or any unknown mode, stays
        /// NetRockVolume.
        /// </summary>
        public void SetRockVolumeEstimatingMethod()
        {
            //Start by assuming Lwizard
            RockVolumeEstimatingMethod = VolumeEvaluationMethod.NetRockVolume;
            string approachGross = MMRAWorkbook.Cell("Lsim_Estimating_Mode").Value.ToString();
            if (approachGross.ToUpper() == "NRV") RockVolumeEstimatingMethod = VolumeEvaluationMethod.NetRockVolume;
            if (approachGross.ToUpper() == "ATR") RockVolumeEstimatingMethod = VolumeEvaluationMethod.AreaXNet;
            // The sub-method cell is read only in this case, so its contents have no effect for
            // the NRV and ATR modes.
            if (approachGross.ToUpper() == "AREADEPTH")
            {
                string areaDepthMethod = MMRAWorkbook.Cell("AreaDepth_Method").Value.ToString();
                if (areaDepthMethod.ToUpper() == "TOPRESERVOIR_DEPTH") RockVolumeEstimatingMethod = VolumeEvaluationMethod.AvDTopDepth;
                if (areaDepthMethod.ToUpper() == "TOPBASERESERVOIR_DEPTH") RockVolumeEstimatingMethod = VolumeEvaluationMethod.AvDTopAndBaseDepth;
                if (areaDepthMethod.ToUpper() == "GRV_DEPTH") RockVolumeEstimatingMethod = VolumeEvaluationMethod.AvDGRV;
                
            }
            // The assignment expression yields the message itself, so StatusMessage and the log
            // receive the same text.
            Logger.Write(StatusMessage = "SET: Rock Volume Estimating Method: " + RockVolumeEstimatingMethod.ToString());
        }
    }
}
