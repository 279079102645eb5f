/*
 * Computes chance and resource statistics for one zone at a given Pwell area from a list of
 * simulated zone results, and exposes them as notifying properties and as a table. The constructor
 * stores the zone key, direction and area, then runs PopulateChances once. That method reads the
 * active prospect's zone and unit settings and fills every statistic; nothing recomputes them
 * later. Direction picks the branch: Down scales the geologic chance by the share of successful
 * trials reaching the area. Any other direction keeps the geologic chance and averages the
 * smaller-area successful trials into no regrets resources. GetDataTable only reads the stored
 * values into rows.
 */
using ZenmeTix.Volumetrics.Models;
using static ZenmeTix.Volumetrics.Models.Options.ProspectUnitsTypes;
using ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell;
using ZenmeTix.Wpf;
using ReactiveUI;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    public class PwellChanceStatistics_ZoneViewModel : ReactiveObject, ICanReturnDataTable
    {
        #region -- O b j e c t --
        #region -- Properties --
        private DipDirection _Direction;
        private double _PwellArea;
        private int _TotalSuccessTrialsCount;
        private int _PwellTrialsCount;
        private string _Title;
        private double _PwellPg;
        private double _PwellPc;
        private double _Pmcfs;
        private double _NoRegretsResource;
        private double _NoRegretsResourceInPlace;


        #endregion -- Properties --
        #region -- Constructors --
        public PwellChanceStatistics_ZoneViewModel(string title, List<IZoneResult> results , double pwellArea, System.Guid zoneGuid, DipDirection direction)
        {
            ZoneGuid = zoneGuid;
            Direction = direction;
            PwellArea = pwellArea;
            Title = title;
            // The assignments above must come first because PopulateChances reads ZoneGuid,
            // Direction and PwellArea.
            PopulateChances(results);
        }

        #endregion -- Constructor --
        #endregion -- O b j e c t --


        #region -- Methods --
        /// <summary>
        /// Key into the active prospect's zone collection; it is set only by the constructor.
        /// </summary>
        private System.Guid ZoneGuid { get; set; }

        #region -- Getters and Setters --
        /// <summary>
        /// Each setter below stores through RaiseAndSetIfChanged, which raises a change
        /// notification only when the value differs.
        /// </summary>
        public DipDirection Direction {
            get { return _Direction; }
            set { this.RaiseAndSetIfChanged(ref _Direction, value); }
        }

        public double PwellArea {
            get { return _PwellArea; }
            set { this.RaiseAndSetIfChanged(ref _PwellArea, value); }
        }

        public int TotalSuccessTrialsCount {
            get { return _TotalSuccessTrialsCount; }
            set { this.RaiseAndSetIfChanged(ref _TotalSuccessTrialsCount, value); }
        }

        public int PwellTrialsCount {
            get { return _PwellTrialsCount; }
            set { this.RaiseAndSetIfChanged(ref _PwellTrialsCount, value); }
        }

        public string Title {
            get { return _Title; }
            set { this.RaiseAndSetIfChanged(ref _Title, value); }
        }

        public double PwellPg {
            get { return _PwellPg; }
            set { this.RaiseAndSetIfChanged(ref _PwellPg, value); }
        }

        public double PwellPc {
            get { return _PwellPc; }
            set { this.RaiseAndSetIfChanged(ref _PwellPc, value); }
        }

        public double Pmcfs {
            get { return _Pmcfs; }
            set { this.RaiseAndSetIfChanged(ref _Pmcfs, value); }
        }

        public double NoRegretsResource {
            get { return _NoRegretsResource; }
            set { this.RaiseAndSetIfChanged(ref _NoRegretsResource, value); }
        }

        public double NoRegretsResourceInPlace {
            get { return _NoRegretsResourceInPlace; }
            set { this.RaiseAndSetIfChanged(ref _NoRegretsResourceInPlace, value); }
        }


        #endregion -- Getters and Setters --
        #region -- Public Subroutines and Functions --

        /// <summary>
        /// Every result must be a ZoneResult, since the cast inside the deferred query throws at
        /// its first enumeration otherwise. The queries below are deferred LINQ and are re-run on
        /// each Count or Average call.
        /// </summary>
        private void PopulateChances(List<IZoneResult> results)
        {
            var zone = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones[ZoneGuid];
            // A missing geologic chance counts as 1, so the Pg scaling then rests on the trial
            // fractions alone.
            var geologicChance = zone.Chances.GeologicChance?.Chance ?? 1;
            var pwellResults = results.Select(x => (ZoneResult)x);


            #region -- Calculate regular Chances --
            // successGeoTrials below repeats this same count.
            TotalSuccessTrialsCount = pwellResults.Where(x => x.GeologicOutcome.IsSuccessful).Count();
            // Successful trials whose productive area is at least PwellArea;
            // overPwellSuccessResults is its complement among successful trials (area strictly
            // below PwellArea), so each successful trial lands in exactly one of the two.
            var successPwellResults = pwellResults
                .Where(x => x.GeologicOutcome.IsSuccessful)
                .Where(x => x.ProductiveArea >= PwellArea);

            var successGeoTrials = pwellResults.Where(x => x.GeologicOutcome.IsSuccessful).Count();
            var overPwellSuccessResults = pwellResults
                .Where(x => x.GeologicOutcome.IsSuccessful)
                .Where(x => x.ProductiveArea < PwellArea);

            if (Direction == DipDirection.Down) {
                //FRACTION BELOW
                double numOfGeoTrialsBelow = successPwellResults.Count();
                PwellTrialsCount = (int)numOfGeoTrialsBelow;

                // Example: geologic chance 0.3 with 450 of 1000 successful trials reaching the
                // area gives 0.3 × (0.45 / 0.9) = 0.15; at 950 trials the uncapped 0.3167 is
                // clamped to 0.3 on the next line. With no successful trials the double division
                // yields NaN, which fails the cap test, so PwellPg becomes NaN instead of
                // throwing.
                var PwellPgNotCapped = geologicChance * (numOfGeoTrialsBelow / successGeoTrials / 0.9);
                PwellPg = PwellPgNotCapped > geologicChance ? geologicChance : PwellPgNotCapped;
                double Pcommgeo = successPwellResults.Where(x => x.CommercialOutcome.IsSuccessful).Count();

                // Commercial share among the trials reaching the area; NaN when none do.
                Pmcfs = Pcommgeo / numOfGeoTrialsBelow;
                PwellPc = PwellPg * Pmcfs;

                // NoRegretsResourceInPlace is not set on this branch and stays at its default of
                // 0.
                NoRegretsResource = 0;
            } else {//is above
                // This branch keeps the full geologic chance and measures the commercial share on
                // the successful trials whose area falls below PwellArea.
                PwellPg = geologicChance;
                double pCommGeo = overPwellSuccessResults.Where(x => x.CommercialOutcome.IsSuccessful).Count();
                double TotalCommGeo = overPwellSuccessResults.Count();
                PwellTrialsCount = (int)TotalCommGeo;
                Pmcfs = pCommGeo / TotalCommGeo;
                PwellPc = PwellPg * Pmcfs;

                #region -- Get things from a results to overwrite and populate GOR and YIELD --
                // Average throws on an empty sequence, so with no such trials both no regrets
                // values stay 0 while Pmcfs is already NaN from 0 / 0.
                if (overPwellSuccessResults.Count() == 0) return;
                var equivalentResource = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.EquivalentResource;
                // At most one cross conversion applies. Gas volumes get the gas-to-liquid factor
                // when the equivalent resource is oil, and liquids get the liquid-to-gas factor
                // when it is gas; the other factor stays 1.
                var currGasConversionFactor = equivalentResource == EquivalentResource.Oil ? ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.GasToLiquidConversionFactor(zone.GasConversionFactor) : 1d;
                var currLiquidConversionFactor = equivalentResource == EquivalentResource.Gas ? ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.LiquidToGasConversionFactor(zone.GasConversionFactor) : 1d;
                var currEURConversionFactor = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.GetEurConversionFactor(EquivalentResource.Oil);
                var currGasEURConversionFactor = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.GetEurConversionFactor(EquivalentResource.Gas);

                double P_O_REC = 0;
                double P_G_REC = 0;
                var currArea = PwellArea;
                var avgNetPay = overPwellSuccessResults.Select(x => x.AvgNetPay).Average();
                var avgOilProp = overPwellSuccessResults.Select(x => x.OilProportion).Average();
                var currHcProp = avgOilProp;
                var avgOilRC = overPwellSuccessResults.Select(x => x.OilRecoverable).Average();
                var avgGasRC = overPwellSuccessResults.Select(x => x.GasRecoverable).Average();
                double currOilRec = avgOilRC;
                double currGasRec = avgGasRC;

                // Each stream is area × average net pay × its hydrocarbon share × the averaged
                // per-unit value; gas takes the remaining share, so an oil proportion of 0.7
                // leaves 0.3 for gas.
                P_O_REC = currArea * avgNetPay * currHcProp * currOilRec;
                P_G_REC = currArea * avgNetPay * (1 - currHcProp) * currGasRec;

                var avgOilInPlace = overPwellSuccessResults.Select(x => x.OilInPlace).Average();
                var avgGasInPlace = overPwellSuccessResults.Select(x => x.GasInPlace).Average();

                double P_O_INPLACE = currArea * avgNetPay * currHcProp * avgOilInPlace;
                double P_G_INPLACE = currArea * avgNetPay * (1 - currHcProp) * avgGasInPlace;

                double P_C_REC = 0;
                var avgCondYield = overPwellSuccessResults.Select(x => x.CondensateYield).Average();
                if (zone.Yield.GasYield.CondensateRecoveryType == CondensateRecoveryType.NonRetrograde) {
                    // The divisions by 1000 scale the yield and GOR products. NonRetrograde uses no
                    // recovery efficiency.
                    P_C_REC = avgCondYield * P_G_REC / 1000;
                } else {
                    var avgCondRecEff = overPwellSuccessResults.Select(x => x.CondensateRecoveryEfficiency).Average();
                    P_C_REC = avgCondYield * P_G_REC * avgCondRecEff / 1000;
                }
                double P_SolGasGOR_Rec = 0d;
                var avgSolGor = overPwellSuccessResults.Select(x => x.SolutionGasGOR).Average();
                var avgSrec = overPwellSuccessResults.Select(x => x.OilRecoveryEfficiency).Average();
                var avgSgrec = overPwellSuccessResults.Select(x => x.SolutionGasRecoveryEfficiency).Average();
                if (zone.Yield.OilYield.SolutionGasRecoveryType == SolutionGasRecoveryType.PressureSupport) {
                    // PressureSupport uses the oil recovery efficiency. PressureDepletion uses the
                    // solution gas recovery efficiency.
                    P_SolGasGOR_Rec = P_O_INPLACE * avgSolGor * avgSrec / 1000.0;
                } else {//PressureDepletion
                    P_SolGasGOR_Rec = P_O_INPLACE * avgSolGor * avgSgrec / 1000.0;
                }

                var avgCondGor = overPwellSuccessResults.Select(x => x.CondensateFromSolutionGas).Average();
                // Condensate carried by the recovered solution gas, again divided by 1000.
                double P_C_FROM_SG_REC = P_SolGasGOR_Rec * avgCondGor / 1000.0;

                var avgSrkRec = overPwellSuccessResults.Select(x => x.SolutionGasShrinkage).Average();
                var avgFuelFlaredInerts = overPwellSuccessResults.Select(x => x.SurfaceLossFuelFlared).Average();
                var avgInerts = overPwellSuccessResults.Select(x => x.SurfaceLossInerts).Average();
                // Fraction surviving surface losses: shrinkage 0.05, fuel and flared 0.02 and
                // inerts 0.03 give 1 − 0.10 = 0.9. Free gas uses its own shrinkage with the same
                // two other losses.
                double solGasSurfRecPercent = 1 - (avgSrkRec + avgFuelFlaredInerts + avgInerts);
                var avgFreeRKRec = overPwellSuccessResults.Select(x => x.FreeGasShrinkage).Average();
                double gasSurfRecPercent = 1 - (avgFreeRKRec + avgFuelFlaredInerts + avgInerts);


                // Same recovery-efficiency choice as P_SolGasGOR_Rec, but before the 1000
                // division, which is applied together with the surface fraction two lines down.
                double P_SolGasGOR_SurfRec = P_O_INPLACE * avgSolGor * avgSrec; // way easier then the alternative
                if (zone.Yield.OilYield.SolutionGasRecoveryType == SolutionGasRecoveryType.PressureDepletion) {
                    P_SolGasGOR_SurfRec = P_O_INPLACE * avgSolGor * avgSgrec;
                }
                double P_SolGasGOR_SurfRec_Mult = P_SolGasGOR_SurfRec * solGasSurfRecPercent / 1000.0;


                double freeGasShrinkage = P_G_REC * gasSurfRecPercent;
                // Liquids and gas are each divided by their EUR conversion factor and multiplied
                // by the cross conversion factor chosen above, then summed into one equivalent
                // figure.
                double oilEurCalc = (P_O_REC + P_C_FROM_SG_REC + P_C_REC) / currEURConversionFactor * currLiquidConversionFactor;
                double gasEurCalc = (freeGasShrinkage + P_SolGasGOR_SurfRec_Mult) / currGasEURConversionFactor * currGasConversionFactor;
                NoRegretsResource = oilEurCalc + gasEurCalc;
                #endregion -- Get things from a results to overwrite and populate GOR and YIELD --

                // P_C_REC is overwritten here with in-place gas, so this step must follow the
                // recoverable total that already consumed the recoverable condensate value.
                if (zone.Yield.GasYield.CondensateRecoveryType == CondensateRecoveryType.NonRetrograde) {
                    //use YieldMethod value
                    P_C_REC = (avgCondYield * P_G_INPLACE / 1000.0);
                } else {
                    //use Rec Value
                    var avgCondRecEff = overPwellSuccessResults.Select(x => x.CondensateRecoveryEfficiency).Average();
                    P_C_REC = avgCondYield * P_G_INPLACE * avgCondRecEff / 1000.0;
                }


                // The in-place liquid total adds P_C_FROM_SG_REC from the recoverable steps to the
                // in-place oil and condensate.
                double TotalEurResourceInPlace = (P_O_INPLACE + P_C_FROM_SG_REC + P_C_REC) / currEURConversionFactor * currLiquidConversionFactor;
                double freeRKInplace = P_G_INPLACE * gasSurfRecPercent;
                // In-place solution gas applies the surface fraction but no recovery efficiency.
                double P_SolGasGOR_InPlace = P_O_INPLACE * avgSolGor * solGasSurfRecPercent / 1000.0;
                double Total_EURResourceInPlaceGas = (freeRKInplace + P_SolGasGOR_InPlace) / currGasEURConversionFactor * currGasConversionFactor;

                NoRegretsResourceInPlace = TotalEurResourceInPlace + Total_EURResourceInPlaceGas;
            }
            #endregion -- Calculate regular Chances --

        }

        /// <summary>
        /// Builds a four-column table named by Title and flagged to show that title, with one row
        /// per statistic. The long descriptor prefixes each short name with "Chance | ".
        /// </summary>
        public DataTable GetDataTable()
        {
            var units = Lookup.ActiveProspect().Config.ProspectUnits.AreaUnitsString;
            var eurUnits = Lookup.ActiveProspect().Config.ProspectUnits.EquivalentUnitStringAbrv;
            // The threshold row shows the MMBOE limit only while the prospect threshold is active,
            // and 0 otherwise.
            var econLimit = Lookup.ActiveProspect().Config.ProspectThreshold.IsActive ? Lookup.ActiveProspect().Config.ProspectThreshold.MMBOE_Limit : 0;
            DataTable dtr = new DataTable();
            dtr.TableName = Title;
            var startString = $"Chance | ";

            dtr.ExtendedProperties["ShowTitle"] = true;
            //build the table headers
            DataColumn dc;
            dc = new DataColumn("Long Descriptor", typeof(string));
            dtr.Columns.Add(dc);
            dc = new DataColumn("Description", typeof(string));
            dtr.Columns.Add(dc);
            dc = new DataColumn("Units", typeof(string));
            dtr.Columns.Add(dc);
            dc = new DataColumn("Total Chance", typeof(double));
            dtr.Columns.Add(dc);

            dtr.Rows.Add(startString + "Pwell Area", "Pwell Area", units, PwellArea);
            dtr.Rows.Add(startString + "Pwell Trials", "Pwell Trials", "trials", PwellTrialsCount);
            dtr.Rows.Add(startString + "Total Successful Trials", "Total Successful Trials", "trials", TotalSuccessTrialsCount);
            dtr.Rows.Add(startString + "Pwell Geologic Chance", "Pwell Geologic Chance", "fraction", PwellPg);
            dtr.Rows.Add(startString + "Commercial Threshold EUR", "Commercial Threshold EUR", "MMBOE", econLimit);
            dtr.Rows.Add(startString + "Pwell Pthreshold", "Pwell Pthreshold", "fraction", Pmcfs);
            dtr.Rows.Add(startString + "Pwell Commercial Chance (Pwell x Pthreshold)", "Pwell Commercial Chance (Pwell x Pthreshold)", "fraction", PwellPc);
            dtr.Rows.Add(startString + "No Regrets Resource (Recoverable)", "No Regrets Resource (Recoverable)", eurUnits, NoRegretsResource);
            dtr.Rows.Add(startString + "No Regrets Resource (In-Place)", "No Regrets Resource (In-Place)", eurUnits, NoRegretsResourceInPlace);

            return dtr;
        }

        #endregion -- Public Subroutines and Functions --
        #endregion -- Methods --
    }
}
