/*
 * Builds the zone tables used for display and export, plus two routines that work over the
 * unfiltered trial data. Each table method looks the zone up by guid in Prospect.Data.Zones and
 * returns a DataTable with the same four columns and grey title and header colours, set through
 * ExtendedProperties. Each row pairs a text label with either a Text value or a numeric Value.
 * Metadata input values pass through Sanitize before they are written. GenerateAppraData rebuilds
 * the prospect's appraisal results and saves the prospect to disk, while FillDipResources splits
 * each trial's zone results into updip and downdip groups per well.
 */
using System;
using System.Data;
using System.Linq;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;
using Volume = ZenmeTix.Volumetrics.Models.Volume;
using Options = ZenmeTix.Volumetrics.Models.Options;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class ResultsViewModel : ReactiveObject
    {
        /// <summary>
        /// Builds one row per descriptive item for the zone. Every text value is derived from the
        /// zone's products, volume method, yield and surface-loss settings, and from the prospect's
        /// levels, segments and wells.
        /// </summary>
        public DataTable GetZoneDescriptiveInformationDataTable(Guid zoneGuid)
        {
            IZone zone = Prospect.Data.Zones[zoneGuid];
            System.Data.DataTable data = new DataTable();
            data.ExtendedProperties["TitleColorHex"] = "#a6a6a6"; //export title color: so that highlight removes all color external to the table. 
            data.ExtendedProperties["ShowTitle"] = true;
            data.TableName = "Zone Descriptive Information";

            // The four columns are shared by all three tables: Long Descriptor, Description, Text
            // and Value.
            System.Data.DataColumn col = new System.Data.DataColumn("Long Descriptor", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6"; //export header color: so that highlight removes all color external to the table. 
            data.Columns.Add(col);
            col = new System.Data.DataColumn("Description", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
            data.Columns.Add(col);
            col = new System.Data.DataColumn("Text", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
            data.Columns.Add(col);
            // Value is typed double, so numeric rows put "" in Text and the number in Value. Rows
            // that pass only three values leave Value at its default (DBNull), because
            // DataRowCollection.Add fills missing trailing columns with defaults.
            col = new System.Data.DataColumn("Value", typeof(double));
            col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
            data.Columns.Add(col);

            // The trial count is an int stored in the double Value column.
            int numTrialsTotal = TrialData.TrialCount;
            string zoneName = zone.Name;
            string products = "";

            // Flags are set first and text is appended afterwards, so the products string always
            // follows the order Oil, Gas, Condensate, Solution Gas.
            bool primaryOil = false;
            bool primaryGas = false;
            bool condensate = false;
            bool solutionGas = false;


            if (Products.IsPrimaryOilOnly(zone.ProductIdentification.Products))
            {
                primaryOil = true;
            }
            if (Products.IsPrimaryGasOnly(zone.ProductIdentification.Products))
            {
                primaryGas = true;
            }
            // When the oil-and-gas check holds, both flags are set, giving "Oil,Gas".
            if (Products.IsPrimaryOilAndGas(zone.ProductIdentification.Products))
            {
                primaryGas = true;
                primaryOil = true;
            }
            // Either condensate product is enough to list Condensate.
            if (zone.ProductIdentification.Products.Contains(Products.CondensateFromFreeGas) || zone.ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas))
            {
                condensate = true;
            }
            if (zone.ProductIdentification.Products.Contains(Products.SolutionGas))
            {
                solutionGas = true;
            }
            if (primaryOil)
            {
                products += "Oil";
            }
            // Every item after Oil is prefixed with a comma. TrimStart then removes a leading
            // comma when earlier items are absent: gas plus condensate gives ",Gas,Condensate",
            // which becomes "Gas,Condensate". No products gives "".
            if (primaryGas)
            {
                products += ",Gas";
            }
            if (condensate)
            {
                products += ",Condensate";
            }
            if (solutionGas)
            {
                products += ",Solution Gas";
            }
            products = products.TrimStart(',');

            // Takes the first level whose members include the zone. A null collection or no match
            // gives "". The segment lookup below follows the same rule.
            string stratigraphicLevel = Prospect.Data.StratigraphicLevels?.FirstOrDefault(x => x.ZoneMembers.Contains(zone.Guid))?.Name ?? "";

            string prospectSegment = Prospect.Data.ProspectSegments?.FirstOrDefault(x => x.ZoneMembers.Contains(zone.Guid))?.Name ?? "";

            string wells = "";

            // Every well containing the zone is listed, with names joined by commas and no spaces.
            // TrimEnd drops the trailing comma, and no wells gives "".
            foreach (WellModel well in Prospect.Data.Wells.Where(x => x.ZoneMembers.Contains(zone.Guid)).ToList())
            {
                wells += well.Name + ",";
            }
            wells = wells.TrimEnd(',');

            // Each if compares against a different method, so at most one matches. Methods not
            // listed here leave "NA".
            string volumeType = "NA";

            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopDepth)
            {
                volumeType = "AvD (Top Only)"; //Assuming AfWC
            }

            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopAndBaseDepth)
            {
                volumeType = "AvD (Top and Bottom)";  //Assuming AfWC
            }

            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDGRV)
            {
                volumeType = "GRVvD";
            }
            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.NetRockVolume)
            {
                volumeType = "NRV";
            }
            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AreaXNet)
            {
                volumeType = "Area by Net Pay";
            }

            // The water contact method is read only for the three AvD methods, from the
            // AvDRockVolume options. Other methods, and sample options not listed, leave "NA".
            string waterContactMethod = "NA";
            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopDepth || zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopAndBaseDepth
                || zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDGRV)
            {
                if (zone.Volume.AvDRockVolume.Options.WaterContactSample == Options.AvDOptionsTypes.WaterContactSample.ProdArea)
                {
                    waterContactMethod = "Productive Area";
                }
                if (zone.Volume.AvDRockVolume.Options.WaterContactSample == Options.AvDOptionsTypes.WaterContactSample.ColumnHeight)
                {
                    waterContactMethod = "Column Height";
                }
                if (zone.Volume.AvDRockVolume.Options.WaterContactSample == Options.AvDOptionsTypes.WaterContactSample.PercentFill)
                {
                    waterContactMethod = "Percent Fill";
                }
                if (zone.Volume.AvDRockVolume.Options.WaterContactSample == Options.AvDOptionsTypes.WaterContactSample.GRV)
                {
                    waterContactMethod = "GRV";
                }
                if (zone.Volume.AvDRockVolume.Options.WaterContactSample == Options.AvDOptionsTypes.WaterContactSample.Contacts)
                {
                    waterContactMethod = "Water Contacts";
                }
            }

            // The complex trap option is read from the sub-volume that matches the active method:
            // AvDRockVolume for the three AvD methods, AreaXNetPayRockVolume for area by net pay,
            // NetRockVolume for net rock volume. Options other than ComplexTrap1 and ComplexTrap2
            // leave "NA".
            string complexTrapOption = "NA";

            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopDepth || zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopAndBaseDepth
                || zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDGRV)
            {
                if (zone.Volume.AvDRockVolume.ComplexTrap.Option == Volume.RockVolumeOption.ComplexTrap1)
                {
                    complexTrapOption = "One Complex Trap";
                }
                if (zone.Volume.AvDRockVolume.ComplexTrap.Option == Volume.RockVolumeOption.ComplexTrap2)
                {
                    complexTrapOption = "Two Complex Traps";
                }
            }
            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AreaXNet)
            {
                if (zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option == Volume.RockVolumeOption.ComplexTrap1)
                {
                    complexTrapOption = "One Complex Trap";
                }
                if (zone.Volume.AreaXNetPayRockVolume.ComplexTrap.Option == Volume.RockVolumeOption.ComplexTrap2)
                {
                    complexTrapOption = "Two Complex Traps";
                }
            }
            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.NetRockVolume)
            {
                if (zone.Volume.NetRockVolume.ComplexTrap.Option == Volume.RockVolumeOption.ComplexTrap1)
                {
                    complexTrapOption = "One Complex Trap";
                }
                if (zone.Volume.NetRockVolume.ComplexTrap.Option == Volume.RockVolumeOption.ComplexTrap2)
                {
                    complexTrapOption = "Two Complex Traps";
                }
            }

            // The net pay method applies only to the area-by-net-pay method; unlisted values leave
            // "NA".
            string netPayMethod = "NA";
            if (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AreaXNet)
            {
                if (zone.Volume.AreaXNetPayRockVolume.NetPayMethod == Volume.NetPayMethods.Direct)
                {
                    netPayMethod = "Direct";
                }
                if (zone.Volume.AreaXNetPayRockVolume.NetPayMethod == Volume.NetPayMethods.AvDBasedGCF)
                {
                    netPayMethod = "AvD based GCF";
                }
                if (zone.Volume.AreaXNetPayRockVolume.NetPayMethod == Volume.NetPayMethods.GCF)
                {
                    netPayMethod = "GCF";
                }
                if (zone.Volume.AreaXNetPayRockVolume.NetPayMethod == Volume.NetPayMethods.LegacyGCF)
                {
                    netPayMethod = "Legacy GCF";
                }
            }

            // The recovery type is reported only when condensate comes from free gas. A zone with
            // only condensate from solution gas lists Condensate in Products but shows "NA" here.
            string condensateRecovery = "NA";
            if (zone.ProductIdentification.Products.Contains(Products.CondensateFromFreeGas))
            {
                if (zone.Yield.GasYield.CondensateRecoveryType == CondensateRecoveryType.NonRetrograde)
                {
                    condensateRecovery = "Non-Retrograde";
                }
                if (zone.Yield.GasYield.CondensateRecoveryType == CondensateRecoveryType.Retrograde)
                {
                    condensateRecovery = "Retrograde";
                }
            }

            // The recovery type is read from the oil yield only when solution gas is a product.
            string solutionGasRecovery = "NA";
            if (zone.ProductIdentification.Products.Contains(Products.SolutionGas))
            {
                if (zone.Yield.OilYield.SolutionGasRecoveryType == SolutionGasRecoveryType.PressureSupport)
                {
                    solutionGasRecovery = "Pressure Support";
                }
                if (zone.Yield.OilYield.SolutionGasRecoveryType == SolutionGasRecoveryType.PressureDepletion)
                {
                    solutionGasRecovery = "Pressure Depletion";
                }
            }
            string surfaceLoss = "NA";
            if (zone.ProductIdentification.SurfaceLossFuelFlared || zone.ProductIdentification.SurfaceLossInerts)
            {
                if (zone.ProductIdentification.SurfaceLossFuelFlared)
                {
                    surfaceLoss = "Fuel/Flared";
                }
                if (zone.ProductIdentification.SurfaceLossInerts)
                {
                    // Both flags give "Fuel/Flared,Inerts". Only the inerts flag replaces "NA"
                    // with "Inerts".
                    surfaceLoss = surfaceLoss == "NA" ? "Inerts" : surfaceLoss + ",Inerts";
                }
            }
            // A null note entry or null text gives "".
            string zoneNotes = zone.Notes["ZoneTextInput"]?.Text ?? "";

            // Concatenating with "" gives CreationTime's default text form, and a null gives "".
            string newDate = ""+CreationTime;

            // The Long Descriptor is the table title plus the label, so it names both the table
            // and the item.
            const string c = "Zone Descriptive Information | ";
            // Only this row and the gas conversion factor row carry a number. They pass "" for
            // Text and put the value in Value.
            data.Rows.Add(new object[] { c + "Number of Success Case Simulated Trials", "Number of Success Case Simulated Trials", "", numTrialsTotal });
            data.Rows.Add(new object[] { c + "Objective Zone Name", "Objective Zone Name", zoneName });
            data.Rows.Add(new object[] { c + "Products", "Products", products });
            data.Rows.Add(new object[] { c + "Gas Conversion Factor", "Gas Conversion Factor", "", zone.GasConversionFactor });
            data.Rows.Add(new object[] { c + "Stratigraphic Level", "Stratigraphic Level", stratigraphicLevel });
            data.Rows.Add(new object[] { c + "Prospect Segment", "Prospect Segment", prospectSegment });
            data.Rows.Add(new object[] { c + "Wells", "Wells", wells });
            data.Rows.Add(new object[] { c + "Rock Volume Estimating Method", "Rock Volume Estimating Method", volumeType });
            data.Rows.Add(new object[] { c + "Water Contact Method", "Water Contact Methods", waterContactMethod });
            data.Rows.Add(new object[] { c + "Complex Trap Option", "Complex Trap Option", complexTrapOption });
            data.Rows.Add(new object[] { c + "Net Pay Method", "Net Pay Method", netPayMethod });
            data.Rows.Add(new object[] { c + "Solution Gas Recovery Method", "Solution Gas Recovery Method", solutionGasRecovery });
            data.Rows.Add(new object[] { c + "Condensate Recovery Method", "Condensate Recovery Method", condensateRecovery });
            data.Rows.Add(new object[] { c + "Surface Loss", "Surface Loss", surfaceLoss });
            data.Rows.Add(new object[] { c + "Zone Notes", "Zone Notes", zoneNotes });
            data.Rows.Add(new object[] { c + "Simulation Run Date", "Simulation Run Date", newDate });

            return data;
        }

        /// <summary>
        /// Builds one row per entry of the zone's text-input export list. Sanitize decides how each
        /// value is written.
        /// </summary>
        public DataTable GetZoneMetadataDataTable(Guid zoneGuid)
        {
            IZone zone = Prospect.Data.Zones[zoneGuid];
            System.Data.DataTable data = new DataTable();
            data.ExtendedProperties["TitleColorHex"] = "#a6a6a6"; //export title color: so that highlight removes all color external to the table. 
            data.ExtendedProperties["ShowTitle"] = true;
            data.TableName = "Zone Metadata";

            System.Data.DataColumn col = new System.Data.DataColumn("Long Descriptor", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6"; //export header color: so that highlight removes all color external to the table. 
            data.Columns.Add(col);
            col = new System.Data.DataColumn("Description", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
            data.Columns.Add(col);
            col = new System.Data.DataColumn("Text", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
            data.Columns.Add(col);
            col = new System.Data.DataColumn("Value", typeof(double));
            col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
            data.Columns.Add(col);

            string c = "Zone Metadata | ";
            // Rows are added in the order the export list yields them.
            foreach ((string LongDescriptor, string Descriptor, string Unit, string InputValue) in zone.TextInputs.GetExportList())
            {
                string inputValueText = InputValue;

                //if text has a unit, then is numerical: enclose input values to prevent Excel's auto-formatting 
                inputValueText = Sanitize(Unit, inputValueText);


                // With a unit, the Unit string goes in the Text column and the sanitized value is
                // converted to double, with NaN passed as the fallback. For example, unit "m" with
                // input "" becomes "N/A", then "0", which is stored as 0 in Value.
                if (Unit != "")
                {
                    data.Rows.Add(new object[] { c + Descriptor, Descriptor, Unit, ZenmeTixConvert.ToDouble(inputValueText, double.NaN) });
                }
                else
                {
                    // Without a unit, the text goes in the Text column and Value stays empty. For
                    // example, input "42" is written as "[42]".
                    data.Rows.Add(new object[] { c + Descriptor, Descriptor, inputValueText });
                }
            }
            return data;
        }

        /// <summary>
        /// Builds four rows from fixed note keys on the zone. An entry or text that is null gives
        /// "".
        /// </summary>
        public DataTable GetZoneComments(Guid zoneGuid)
        {
            IZone zone = Prospect.Data.Zones[zoneGuid];
            System.Data.DataTable data = new DataTable();
            data.ExtendedProperties["TitleColorHex"] = "#a6a6a6"; //export title color: so that highlight removes all color external to the table. 
            data.ExtendedProperties["ShowTitle"] = true;
            data.TableName = "Zone Comments";

            System.Data.DataColumn col = new System.Data.DataColumn("Long Descriptor", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6"; //export header color: so that highlight removes all color external to the table. 
            data.Columns.Add(col);
            col = new System.Data.DataColumn("Description", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
            data.Columns.Add(col);
            col = new System.Data.DataColumn("Text", typeof(string));
            col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
            data.Columns.Add(col);
            col = new System.Data.DataColumn("Value", typeof(double));
            col.ExtendedProperties["HeaderColorHex"] = "#a6a6a6";
            data.Columns.Add(col);

            string c = "Zone Comments | ";
            data.Rows.Add(new object[] { c + "Zone Text Input", "Zone Text Input", zone.Notes["ZoneTextInput"]?.Text ?? "" });
            data.Rows.Add(new object[] { c + "Rock Volume", "Rock Volume", zone.Notes["RockVolume"]?.Text ?? "" });
            data.Rows.Add(new object[] { c + "Oil & Gas Yields", "Oil & Gas Yields", zone.Notes["Yield"]?.Text ?? "" });
            data.Rows.Add(new object[] { c + "Zone Total Chance", "Zone Total Chance", zone.Notes["ZoneChance"]?.Text ?? "" });

            return data;
        }

        /// <summary>
        /// Normalises an input value according to whether it has a unit. A null or empty value
        /// first becomes "N/A". Without a unit, text that parses as a double is wrapped in brackets
        /// so it stays a string, and any other text is returned unchanged. With a unit, the result
        /// is always either a string that double.TryParse accepts or "0".
        /// </summary>
        private string Sanitize(string unit, string value)  //sanitizing here supports 'Exceedance Export' as well as the view-model.
        {
            if (value == null || value == "")
            {
                value = "N/A";
            }

            if (unit == "")
            {
                //numeric comments are enclosed so that they are identified as strings
                if (double.TryParse(value, out _))
                {
                    return "[" + value + "]";
                }
                else
                {
                    return value;
                }
            }
            // double.TryParse accepts "NaN", so this check must come before the parse for NaN to
            // map to "0".
            if (value == "NaN")
            {
                return "0";
            }
            if (double.TryParse(value, out _))
            {
                return value;
            }
            
            // Unparseable values that have a unit, including the "N/A" substituted above, map to
            // "0".
            return "0";
        }


        /// <summary>
        /// Rebuilds the prospect's appraisal data from the unfiltered trials and returns whether
        /// saving the prospect to disk succeeded. The first trial returned is skipped in each of
        /// the three reads.
        /// </summary>
        private bool GenerateAppraData()
        {
            // The aggregate results are cleared before new results are set.
            Prospect.Data.AppraData.ProspectAggregateResults.Results.Clear();
            // Geological success cases keep trials that succeeded geologically and whose notes do
            // not contain "LocFail". A null Notes makes the comparison null, not false, so trials
            // without notes are excluded as well.
            Prospect.Data.AppraData.SetResults(ProspectAppraData.ResultCategory.GrossGeolSuccCase,
                UnfilteredTrialDataStorage.GetTrialData<IProspect, IProspectResult>(Prospect, x => x.Results).Skip(1).Where(x => x.GeologicOutcome.IsSuccessful && x.GeologicOutcome.Notes?.Contains("LocFail") == false).Select(x => x.Resources).ToList());

            // Commercial success cases apply the same filter, also require commercial success, and
            // take CommercialResources instead of Resources.
            Prospect.Data.AppraData.SetResults(ProspectAppraData.ResultCategory.GrossCommSuccCase,
                UnfilteredTrialDataStorage.GetTrialData<IProspect, IProspectResult>(Prospect, x => x.Results).Skip(1).Where(x => x.GeologicOutcome.IsSuccessful && x.GeologicOutcome.Notes?.Contains("LocFail") == false && x.CommercialOutcome.IsSuccessful).Select(x => x.CommercialResources).ToList());

            // Probabilities of success use every trial after the first, with no outcome filter.
            Prospect.Data.AppraData.SetProbabilitiesOfSuccess(Prospect, UnfilteredTrialDataStorage.GetTrialData<IProspect, IProspectResult>(Prospect, x => x.Results).Skip(1).ToList());
            return Prospect.TrySaveToDisk(Prospect.Path, ZenmeTixApp.Current.Serializer);
        }
        /// <summary>
        /// For each trial after the first, adds one collection of updip groups and one of downdip
        /// groups to UpdipResources and DowndipResources. Each group is keyed by well guid and the
        /// trial's pseudo trial number. Any exception ends the loop without rethrowing, and
        /// collections already added remain.
        /// </summary>
        public void FillDipResources()
        {
            try
            {
                var trialResults = UnfilteredTrialDataStorage.GetTrialData<IProspect, IProspectResult>(Prospect, x => x.Results).Skip(1).ToList();

                foreach (var r in trialResults)
                {
                    AggregateResultsCollection<AggregateResult> arcUpdip = new AggregateResultsCollection<AggregateResult>();
                    AggregateResultsCollection<AggregateResult> arcDowndip = new AggregateResultsCollection<AggregateResult>();
                    // Only active wells are considered. Wells with no active pwells are skipped
                    // before any result objects are created.
                    foreach (var well in Prospect.Data.Wells.Where(x => x.IsActive))
                    {
                        //if active PWELLS count > 0
                        if (well.Pwells.Count(x => x.IsActive) == 0) continue;
                        AggregateResult updipResult = new AggregateResult();
                        updipResult.GroupGuid = well.Guid;
                        updipResult.PseudoTrialNumber = r.PseudoTrialNumber;
                        AggregateResult downdipResult = new AggregateResult();
                        downdipResult.GroupGuid = well.Guid;
                        downdipResult.PseudoTrialNumber = r.PseudoTrialNumber;

                        foreach (var pwell in well.Pwells.Where(a => a.IsActive))
                        {
                            // The zone result is looked up by the pwell's zone guid in this
                            // trial's results.
                            var zoneR = (ZoneResult)r.ZoneResults[pwell.ZoneGuid];
                            // Strict less-than sends equal areas downdip. For example, a
                            // productive area of 120 against a pwell area of 150 goes updip, while
                            // 150 against 150 goes downdip.
                            if (zoneR.ProductiveArea < pwell.Area) updipResult.ZoneResults.Add(zoneR);
                            else downdipResult.ZoneResults.Add(zoneR);
                        }

                        // A well's group is kept only if it received at least one zone result.
                        if (updipResult.ZoneResults.Count > 0) arcUpdip.Add(updipResult);
                        if (downdipResult.ZoneResults.Count > 0) arcDowndip.Add(downdipResult);
                    }
                    // A trial adds a collection only if at least one well contributed to it, so
                    // these lists can hold fewer entries than there are trials.
                    if (arcUpdip.Count > 0) UpdipResources.Add(arcUpdip);
                    if (arcDowndip.Count > 0) DowndipResources.Add(arcDowndip);
                }
            } catch (Exception)
            {
            }
        }
    }
}
