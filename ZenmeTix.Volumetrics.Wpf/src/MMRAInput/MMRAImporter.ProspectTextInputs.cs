/*
 * Copies a prospect's descriptive and economic fields from named cells of the loaded MMRA workbook
 * into Prospect.Data, one field at a time in a fixed order. Each field goes through SetTextItem
 * with a property name, the cell value and a target type, and many are then compared by CheckList
 * against allowed-value lists from the application's text input library. The order matters:
 * Country must be stored before State is decided, and Elevation and WaterDepth must be stored
 * before the onshore or offshore choice, which in turn picks the terrain list to check against.
 * Any exception stops the run at the field where it happens and is reported through the logger and
 * StatusMessage.
 */
using ClosedXML.Excel;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using Serilog;
using System;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Wpf.Views.MMRAInput
{
    public partial class MMRAImporter : INotifyPropertyChanged
    {
        // Load Data To Prospect (Text Inputs) -----------------------------

        public void LoadProspectTextInputs()
        {
            // A single try covers every field, so one exception skips all fields after it. Fields
            // stored before that point are not undone here.
            try
            {
                // The library is read once from the running app's config and supplies every
                // allowed-value list passed to CheckList below.
                TextInputLibraryModel textInputLibrary = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Config.TextInputLibrary;
                // Only the lease expiration date uses this, as the out target of
                // DateTime.TryParse.
                DateTime result;

                // AnalystName
                SetTextItem(Prospect.Data.Metadata, "AnalystName", MMRAWorkbook.Cell("Estimator_Original")?.Value, typeof(string), false);
                // CreationDate
                SetTextItem(Prospect.Data.Metadata, "CreationDate", DateTime.Now.ToString(), typeof(DateTime), false);

                // Business Unit                                                        
                SetTextItem(Prospect.Data.ProspectTextInputs, "BusinessUnit", MMRAWorkbook.Cell("Business_Unit_selected")?.Value, typeof(string), false);
                // The value has already been stored before this check and the result is discarded,
                // so an unmatched value stays on the prospect. The same pattern repeats for the
                // other list checks that follow a SetTextItem call.
                _ = CheckList(textInputLibrary.Prospect_BusinessUnit.Items, Prospect.Data.ProspectTextInputs.BusinessUnit);

                // Country
                SetTextItem(Prospect.Data.ProspectTextInputs, "Country", MMRAWorkbook.Cell("country_selected")?.Value, typeof(string), false);
                // Country must be stored before the State block below, because that block reads it
                // back from the prospect.
                _ = CheckList(textInputLibrary.Prospect_Country.Items, Prospect.Data.ProspectTextInputs.Country);

                // State
                if (Prospect.Data.ProspectTextInputs.Country == "USA" || Prospect.Data.ProspectTextInputs.Country == "Canada")
                {
                    // State is read only when the stored country is exactly "USA" or "Canada". The
                    // comparison is case-sensitive, so a value such as "usa" takes the warning
                    // branch.
                    SetTextItem(Prospect.Data.ProspectTextInputs, "State", MMRAWorkbook.Cell("State_Province_selected")?.Value, typeof(string), false);
                    _ = CheckList(textInputLibrary.Prospect_State.Items, Prospect.Data.ProspectTextInputs.State);
                }
                else
                {
                    // In this branch State is not touched, so any value the prospect already had
                    // is kept.
                    Logger.Write("WARNING: Since COUNTRY is neither USA or CANADA, STATE field will not be imported");
                }

                // BasinName                                                        
                SetTextItem(Prospect.Data.ProspectTextInputs, "BasinName", MMRAWorkbook.Cell("Basin_Name_selected")?.Value, typeof(string), false);
                // The check result is discarded, as for BusinessUnit, so the stored value does not
                // depend on it.
                _ = CheckList(textInputLibrary.Prospect_BasinName.Items, Prospect.Data.ProspectTextInputs.BasinName);

                // BasinType                                                        
                SetTextItem(Prospect.Data.ProspectTextInputs, "BasinType", MMRAWorkbook.Cell("Basin_Type_Selected")?.Value, typeof(string), false);
                _ = CheckList(textInputLibrary.Prospect_BasinName.Items, Prospect.Data.ProspectTextInputs.BasinType);

                // SeismicCoverType                                                 
                SetTextItem(Prospect.Data.ProspectTextInputs, "SeismicCoverType", MMRAWorkbook.Cell("Seismic_coverage")?.Value, typeof(string), false);
                _ = CheckList(textInputLibrary.Prospect_SeismicType.Items, Prospect.Data.ProspectTextInputs.SeismicCoverType);

                // LeadOrProspect                                                   
                SetTextItem(Prospect.Data.ProspectTextInputs, "LeadOrProspect", MMRAWorkbook.Cell("Stage_selected")?.Value, typeof(string), false);
                _ = CheckList(textInputLibrary.Prospect_Stage.Items, Prospect.Data.ProspectTextInputs.LeadOrProspect);

                // ReadyToDrill  
                SetTextItem(Prospect.Data.ProspectTextInputs, "ReadyToDrill", MMRAWorkbook.Cell("RTD_selected")?.Value, typeof(string), false);
                _ = CheckList(textInputLibrary.Prospect_ReadyToDrill.Items, Prospect.Data.ProspectTextInputs.ReadyToDrill);

                // FieldName                                                                             
                SetTextItem(Prospect.Data.ProspectTextInputs, "FieldName", MMRAWorkbook.Cell("Name_field")?.Value, typeof(string), false);

                // Elevation                                                        
                _ = MMRAWorkbook.Cell("depth_elevation");
                // Unlike its neighbours, this passes the cell's rich text object rather than its
                // Value, still with a target type of double.
                SetTextItem(Prospect.Data.ProspectTextInputs, "Elevation", MMRAWorkbook.Cell("depth_elevation").GetRichText(), typeof(double), false);

                // WaterDepth                                                       
                SetTextItem(Prospect.Data.ProspectTextInputs, "WaterDepth", MMRAWorkbook.Cell("Depth_water")?.Value, typeof(double), false);

                // ShoreSelectionMade                                               
                if (Prospect.Data.ProspectTextInputs.Elevation != 0.0)
                {
                    // A nonzero elevation marks the prospect as Onshore. For example, Elevation
                    // 120 and WaterDepth 0 give "Onshore".
                    SetTextItem(Prospect.Data.ProspectTextInputs, "OnShoreOffShore", "Onshore", typeof(string), false);
                }
                // This runs after the elevation test, so when both values are nonzero the second
                // call overwrites the first and the result is "Offshore". When both are zero
                // neither call runs and OnShoreOffShore keeps whatever value it already had.
                if (Prospect.Data.ProspectTextInputs.WaterDepth != 0.0)
                {
                    SetTextItem(Prospect.Data.ProspectTextInputs, "OnShoreOffShore", "Offshore", typeof(string), false);
                }

                // Terrain
                if (Prospect.Data.ProspectTextInputs.OnShoreOffShore == "Onshore")
                {
                    // Terrain is checked against the onshore list before it is stored, so an
                    // unmatched value is never written. If the cell is null, the null-conditional
                    // carries null through ToString into CheckList.
                    if (CheckList(textInputLibrary.Prospect_Terrain_Onshore.Items, MMRAWorkbook.Cell("Terrain_Selected")?.Value.ToString()))
                    {
                        // The cell is read a second time here to get the raw Value for storage,
                        // rather than the string that was checked.
                        SetTextItem(Prospect.Data.ProspectTextInputs, "Terrain", MMRAWorkbook.Cell("Terrain_Selected")?.Value, typeof(string), false);
                    }
                    else
                    {
                        // The message shows the prospect's current Terrain, which this branch has
                        // left unchanged, not the rejected cell text.
                        Logger.Write("WARNING: Since Terrain is dependent on Onshore/Offshore, unmatched value " + Prospect.Data.ProspectTextInputs.Terrain + " will not be available.");
                    }
                }
                else if (Prospect.Data.ProspectTextInputs.OnShoreOffShore == "Offshore")
                {
                    // Offshore terrain uses its own allowed list, so the same cell text can pass
                    // for one shore type and fail for the other.
                    if (CheckList(textInputLibrary.Prospect_Terrain_Offshore.Items, MMRAWorkbook.Cell("Terrain_Selected")?.Value.ToString()))
                    {
                        SetTextItem(Prospect.Data.ProspectTextInputs, "Terrain", MMRAWorkbook.Cell("Terrain_Selected")?.Value, typeof(string), false);
                    }
                    else
                    {
                        Logger.Write("WARNING: Since Terrain is dependent on Onshore/Offshore, unmatched value " + Prospect.Data.ProspectTextInputs.Terrain + " will not be available.");
                    }
                }
                else
                {
                    // This runs when OnShoreOffShore is neither exact string, including when both
                    // depth values were zero and no earlier value was set.
                    Logger.Write("WARNING: Terrain field will not be imported");
                }

                // Township                                                         
                SetTextItem(Prospect.Data.ProspectTextInputs, "Township", MMRAWorkbook.Cell("township")?.Value, typeof(string), false);
                // Latitude                                                         
                SetTextItem(Prospect.Data.ProspectTextInputs, "Latitude", MMRAWorkbook.Cell("Latitude")?.Value, typeof(double), false);
                // Longitude                                                        
                SetTextItem(Prospect.Data.ProspectTextInputs, "Longitude", MMRAWorkbook.Cell("Longitude")?.Value, typeof(double), false);
                // Operator                                                         
                SetTextItem(Prospect.Data.ProspectTextInputs, "Operator", MMRAWorkbook.Cell("Operator")?.Value, typeof(string), false);
                // Concession                                                       
                SetTextItem(Prospect.Data.ProspectTextInputs, "Concession", MMRAWorkbook.Cell("Concession")?.Value, typeof(string), false);
                // LeaseType                                                        
                SetTextItem(Prospect.Data.ProspectTextInputs, "LeaseType", MMRAWorkbook.Cell("Lease_type_selected")?.Value, typeof(string), false);
                // The result is discarded as with the other list checks, so LeaseType keeps
                // whatever the cell held.
                _ = CheckList(textInputLibrary.Prospect_LeaseType.Items, Prospect.Data.ProspectTextInputs.LeaseType);
                // LeaseExpirationDate                                              
                if (DateTime.TryParse(MMRAWorkbook.Cell("Lease_expiration")?.Value.ToString(), out result))
                {
                    // The parsed DateTime is passed rather than the raw cell value. If the cell is
                    // missing or does not parse, TryParse returns false and LeaseExpirationDate is
                    // left as it was.
                    SetTextItem(Prospect.Data.ProspectTextInputs, "LeaseExpirationDate", result, typeof(DateTime), false);
                }
                // CompanyWorkingInterest                                           
                SetTextItem(Prospect.Data.ProspectTextInputs, "CompanyWorkingInterest", MMRAWorkbook.Cell("WI")?.Value, typeof(double), false);
                // NetRevenueBPO                                                    
                SetTextItem(Prospect.Data.ProspectTextInputs, "NetRevenueBPO", MMRAWorkbook.Cell("NRI_BPO")?.Value, typeof(double), false);
                // NetRevenueAPO                                                    
                SetTextItem(Prospect.Data.ProspectTextInputs, "NetRevenueAPO", MMRAWorkbook.Cell("NRI_APO")?.Value, typeof(double), false);
                // Partners                                                         
                if (MMRAWorkbook.Cell("Partners")?.Value.ToString() != "")
                {
                    // All three partner slots receive the same Partners cell value. A null cell
                    // makes the comparison with "" true, so this block also runs when the cell is
                    // absent.
                    SetTextItem(Prospect.Data.ProspectTextInputs, "Partner1", MMRAWorkbook.Cell("Partners")?.Value, typeof(string), false);
                    SetTextItem(Prospect.Data.ProspectTextInputs, "Partner2", MMRAWorkbook.Cell("Partners")?.Value, typeof(string), false);
                    SetTextItem(Prospect.Data.ProspectTextInputs, "Partner3", MMRAWorkbook.Cell("Partners")?.Value, typeof(string), false);
                }
                // The partner working interests are gated on the company WI cell rather than on
                // any partner cell. A null cell gives a null comparison result, which is not equal
                // to 0.0, so the block still runs.
                if (!(MMRAWorkbook.Cell("WI")?.Value.ToDouble() == 0.0))
                {
                    // Each of the three partner interests is set to the same company WI value used
                    // for CompanyWorkingInterest above.
                    SetTextItem(Prospect.Data.ProspectTextInputs, "Partner1WorkingInterest", MMRAWorkbook.Cell("WI")?.Value, typeof(double), false);
                    SetTextItem(Prospect.Data.ProspectTextInputs, "Partner2WorkingInterest", MMRAWorkbook.Cell("WI")?.Value, typeof(double), false);
                    SetTextItem(Prospect.Data.ProspectTextInputs, "Partner3WorkingInterest", MMRAWorkbook.Cell("WI")?.Value, typeof(double), false);
                }
                // ProbabilityOfOccurrence                                          
                SetTextItem(Prospect.Data.ProspectTextInputs, "ProbabilityOfOccurrence", MMRAWorkbook.Cell("Prob_Occurrence")?.Value, typeof(double), false);
                // NPV                                                              
                SetTextItem(Prospect.Data.ProspectTextInputs, "NPV", MMRAWorkbook.Cell("NPV_Net")?.Value, typeof(double), false);
                // EMV                                                              
                SetTextItem(Prospect.Data.ProspectTextInputs, "EMV", MMRAWorkbook.Cell("EMV_Net")?.Value, typeof(double), false);
                // IRR                                                              
                SetTextItem(Prospect.Data.ProspectTextInputs, "IRR", MMRAWorkbook.Cell("IRR")?.Value, typeof(double), false);
                // IRR_Risked                                                       
                SetTextItem(Prospect.Data.ProspectTextInputs, "IRR_Risked", MMRAWorkbook.Cell("IRR_Risked")?.Value, typeof(double), false);
                // Commitments                                                      
                SetTextItem(Prospect.Data.ProspectTextInputs, "Commitments", MMRAWorkbook.Cell("Commitments")?.Value, typeof(string), false);
                // Promotes                                                         
                SetTextItem(Prospect.Data.ProspectTextInputs, "Promotes", MMRAWorkbook.Cell("Promotes")?.Value, typeof(string), false);
                // CompanyProjectID                                                 
                SetTextItem(Prospect.Data.ProspectTextInputs, "CompanyProjectID", MMRAWorkbook.Cell("Project_ID")?.Value, typeof(string), false);
                // CompanyUniqueID                                                  
                SetTextItem(Prospect.Data.ProspectTextInputs, "CompanyUniqueID", MMRAWorkbook.Cell("Unique_ID_Company")?.Value, typeof(string), false);
                // RoseID                                                           
                SetTextItem(Prospect.Data.ProspectTextInputs, "RoseID", MMRAWorkbook.Cell("Unique_ID_MMRA")?.Value, typeof(string), false);
                // PlanningID                                                       
                SetTextItem(Prospect.Data.ProspectTextInputs, "PlanningID", MMRAWorkbook.Cell("Planning_ID")?.Value, typeof(string), false);
                // BlockID                                                          
                SetTextItem(Prospect.Data.ProspectTextInputs, "BlockID", MMRAWorkbook.Cell("Acreage_ID")?.Value, typeof(string), false);



            }
            catch (Exception ex)
            {
                // The assignment expression both sets StatusMessage and passes the same text to
                // the logger, so the user sees the error text that is written to the log.
                Logger.Write(StatusMessage = "Prospect Text Inputs: ERROR: " + ex.Message);
            }
        }

    }
}
