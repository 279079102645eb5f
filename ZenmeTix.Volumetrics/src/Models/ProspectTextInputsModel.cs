/*
 * Holds the descriptive and economic inputs of one prospect as bindable properties, each backed by
 * a private field and routed through MutateAndNotify with RaisePropertyChanged so that changes
 * reach the PropertyChanged event. Copy builds a fresh instance by assigning every public property
 * through its setter. GetExportList flattens the same values, in a fixed order, into rows of name,
 * description, units and value strings. The export reads its depth units from the application's
 * active prospect configuration, so that state must exist when it is called, but no member needs
 * another to be called first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Models
{
    /// <summary>
    /// Implements INotifyPropertyChanged for binding and ICopiesByValue so callers can take an
    /// independent snapshot through Copy. Every member is a string, double or DateTime, and strings
    /// are immutable, so a member-by-member copy shares nothing that can be changed in place.
    /// </summary>
    public class ProspectTextInputsModel : INotifyPropertyChanged, ICopiesByValue<ProspectTextInputsModel>
    {
        /// <summary>
        /// Backing fields for the basic-input group. String fields start null, so an unset text
        /// property exports a null Value from GetExportList.
        /// </summary>
        private string _BusinessUnit;
        private string _Country;
        private string _BasinName;
        private string _BasinType;
        private string _MainHydrocarbon;
        private string _SeismicCoverType;
        private string _LeadOrProspect;
        private string _ReadyToDrill;
        private string _ProspectType;
        private string _DiscoveryOrDryHole;
        private string _SuccessFailureStatus;
        private string _OnShoreOffShore;
        private string _Terrain;
        /// <summary>
        /// Elevation and WaterDepth are exported with the active prospect's depth-and-thickness
        /// unit string, not with a unit stored in this model.
        /// </summary>
        private double _Elevation;
        private double _WaterDepth;

        // "Surface and Geologic Coverage"
        private string _State;
        private string _County;
        private string _Township;
        private string _FieldName;
        /// <summary>
        /// Latitude and Longitude are exported with a fixed units label of decimal, not a
        /// configured unit.
        /// </summary>
        private double _Latitude;
        private double _Longitude;
        private string _BlockName;

        // "Ownership and Eocnomics"
        private string _TaxRegime;
        private string _Operator;
        private string _Concession;
        private string _LeaseType;
        /// <summary>
        /// Backs CompanyWorkingInterest. The field name differs from the property name, so search
        /// by property name when tracing bindings or export rows.
        /// </summary>
        private double _ComWorkingIntrest;
        private double _NetRevBPO;
        /// <summary>
        /// NetRevBPO and NetRevAPO back NetRevenueBPO and NetRevenueAPO, and both are exported with
        /// units labelled fraction.
        /// </summary>
        private double _NetRevAPO;
        /// <summary>
        /// Partners are a fixed set of five name and working-interest pairs. Adding a sixth needs a
        /// new field, a property, a line in Copy and two export rows.
        /// </summary>
        private string _Partner1;
        private double _Partner1WorkingIntrest;
        private string _Partner2;
        private double _Partner2WorkingIntrest;
        private string _Partner3;
        private double _Partner3WorkingIntrest;
        private string _Partner4;
        private double _Partner4WorkingIntrest;
        private string _Partner5;
        private double _Partner5WorkingIntrest;
        private double _ProbabilityOfOccurrence;
        /// <summary>
        /// NPV and EMV are stored unscaled here. Only GetExportList divides them by 1000 for its $M
        /// column.
        /// </summary>
        private double _NPV;
        private double _EMV;
        private double _IRR;
        private double _IRR_Risked;
        private string _Commitments;
        private string _Promotes;
        private string _CompanyUniqueID;
        private string _CompanyProjectID;
        private string _PlanningID;
        private string _BlockID;

        /// <summary>
        /// Every property follows this pattern: the getter returns the backing field, and the
        /// setter passes that field by reference to MutateAndNotify along with
        /// RaisePropertyChanged. Any notification it raises therefore goes to this instance's
        /// PropertyChanged subscribers.
        /// </summary>
        public string BusinessUnit { get => _BusinessUnit; set => this.MutateAndNotify(ref _BusinessUnit, value, RaisePropertyChanged); }

        public string Country { get => _Country; set => this.MutateAndNotify(ref _Country, value, RaisePropertyChanged); }

        public string BasinName { get => _BasinName; set => this.MutateAndNotify(ref _BasinName, value, RaisePropertyChanged); }

        public string BasinType { get => _BasinType; set => this.MutateAndNotify(ref _BasinType, value, RaisePropertyChanged); }

        public string MainHydrocarbon { get => _MainHydrocarbon; set => this.MutateAndNotify(ref _MainHydrocarbon, value, RaisePropertyChanged); }

        public string SeismicCoverType { get => _SeismicCoverType; set => this.MutateAndNotify(ref _SeismicCoverType, value, RaisePropertyChanged); }

        public string LeadOrProspect { get => _LeadOrProspect; set => this.MutateAndNotify(ref _LeadOrProspect, value, RaisePropertyChanged); }

        public string ReadyToDrill { get => _ReadyToDrill; set => this.MutateAndNotify(ref _ReadyToDrill, value, RaisePropertyChanged); }

        public string ProspectType { get => _ProspectType; set => this.MutateAndNotify(ref _ProspectType, value, RaisePropertyChanged); }

        public string DiscoveryOrDryHole { get => _DiscoveryOrDryHole; set => this.MutateAndNotify(ref _DiscoveryOrDryHole, value, RaisePropertyChanged); }

        public string SuccessFailureStatus { get => _SuccessFailureStatus; set => this.MutateAndNotify(ref _SuccessFailureStatus, value, RaisePropertyChanged); }

        public string OnShoreOffShore { get => _OnShoreOffShore; set => this.MutateAndNotify(ref _OnShoreOffShore, value, RaisePropertyChanged); }

        public string Terrain { get => _Terrain; set => this.MutateAndNotify(ref _Terrain, value, RaisePropertyChanged); }

        public double Elevation { get => _Elevation; set => this.MutateAndNotify(ref _Elevation, value, RaisePropertyChanged); }

        public double WaterDepth { get => _WaterDepth; set => this.MutateAndNotify(ref _WaterDepth, value, RaisePropertyChanged); }

        public string State { get => _State; set => this.MutateAndNotify(ref _State, value, RaisePropertyChanged); }

        public string County { get => _County; set => this.MutateAndNotify(ref _County, value, RaisePropertyChanged); }

        public string Township { get => _Township; set => this.MutateAndNotify(ref _Township, value, RaisePropertyChanged); }

        public string FieldName { get => _FieldName; set => this.MutateAndNotify(ref _FieldName, value, RaisePropertyChanged); }

        public double Latitude { get => _Latitude; set => this.MutateAndNotify(ref _Latitude, value, RaisePropertyChanged); }

        public double Longitude { get => _Longitude; set => this.MutateAndNotify(ref _Longitude, value, RaisePropertyChanged); }

        public string BlockName { get => _BlockName; set => this.MutateAndNotify(ref _BlockName, value, RaisePropertyChanged); }

        public string TaxRegime { get => _TaxRegime; set => this.MutateAndNotify(ref _TaxRegime, value, RaisePropertyChanged); }

        public string Operator { get => _Operator; set => this.MutateAndNotify(ref _Operator, value, RaisePropertyChanged); }

        public string Concession { get => _Concession; set => this.MutateAndNotify(ref _Concession, value, RaisePropertyChanged); }

        public string LeaseType { get => _LeaseType; set => this.MutateAndNotify(ref _LeaseType, value, RaisePropertyChanged); }

        /// <summary>
        /// LeaseStartDate and LeaseExpirationDate read fields declared at the end of the class,
        /// which start at a fixed non-default DateTime rather than DateTime.MinValue.
        /// </summary>
        public DateTime LeaseStartDate { get => _LeaseStartDate; set => this.MutateAndNotify(ref _LeaseStartDate, value, RaisePropertyChanged); }

        public DateTime LeaseExpirationDate { get => _LeaseExpirationDate; set => this.MutateAndNotify(ref _LeaseExpirationDate, value, RaisePropertyChanged); }

        public double CompanyWorkingInterest { get => _ComWorkingIntrest; set => this.MutateAndNotify(ref _ComWorkingIntrest, value, RaisePropertyChanged); }

        public double NetRevenueBPO { get => _NetRevBPO; set => this.MutateAndNotify(ref _NetRevBPO, value, RaisePropertyChanged); }

        public double NetRevenueAPO { get => _NetRevAPO; set => this.MutateAndNotify(ref _NetRevAPO, value, RaisePropertyChanged); }

        public string Partner1 { get => _Partner1; set => this.MutateAndNotify(ref _Partner1, value, RaisePropertyChanged); }

        public double Partner1WorkingInterest { get => _Partner1WorkingIntrest; set => this.MutateAndNotify(ref _Partner1WorkingIntrest, value, RaisePropertyChanged); }

        public string Partner2 { get => _Partner2; set => this.MutateAndNotify(ref _Partner2, value, RaisePropertyChanged); }

        public double Partner2WorkingInterest { get => _Partner2WorkingIntrest; set => this.MutateAndNotify(ref _Partner2WorkingIntrest, value, RaisePropertyChanged); }

        public string Partner3 { get => _Partner3; set => this.MutateAndNotify(ref _Partner3, value, RaisePropertyChanged); }

        public double Partner3WorkingInterest { get => _Partner3WorkingIntrest; set => this.MutateAndNotify(ref _Partner3WorkingIntrest, value, RaisePropertyChanged); }

        public string Partner4 { get => _Partner4; set => this.MutateAndNotify(ref _Partner4, value, RaisePropertyChanged); }

        public double Partner4WorkingInterest { get => _Partner4WorkingIntrest; set => this.MutateAndNotify(ref _Partner4WorkingIntrest, value, RaisePropertyChanged); }

        public string Partner5 { get => _Partner5; set => this.MutateAndNotify(ref _Partner5, value, RaisePropertyChanged); }

        public double Partner5WorkingInterest { get => _Partner5WorkingIntrest; set => this.MutateAndNotify(ref _Partner5WorkingIntrest, value, RaisePropertyChanged); }

        public double ProbabilityOfOccurrence { get => _ProbabilityOfOccurrence; set => this.MutateAndNotify(ref _ProbabilityOfOccurrence, value, RaisePropertyChanged); }

        public double NPV { get => _NPV; set => this.MutateAndNotify(ref _NPV, value, RaisePropertyChanged); }

        public double EMV { get => _EMV; set => this.MutateAndNotify(ref _EMV, value, RaisePropertyChanged); }

        public double IRR { get => _IRR; set => this.MutateAndNotify(ref _IRR, value, RaisePropertyChanged); }

        public double IRR_Risked { get => _IRR_Risked; set => this.MutateAndNotify(ref _IRR_Risked, value, RaisePropertyChanged); }

        public string Commitments { get => _Commitments; set => this.MutateAndNotify(ref _Commitments, value, RaisePropertyChanged); }

        public string Promotes { get => _Promotes; set => this.MutateAndNotify(ref _Promotes, value, RaisePropertyChanged); }

        public string CompanyUniqueID { get => _CompanyUniqueID; set => this.MutateAndNotify(ref _CompanyUniqueID, value, RaisePropertyChanged); }

        /// <summary>
        /// RoseID reads _RoseID, which is initialized to an empty string, so unlike the other text
        /// properties it is non-null on a fresh instance.
        /// </summary>
        public string RoseID { get => _RoseID; set => this.MutateAndNotify(ref _RoseID, value, RaisePropertyChanged); }

        public string CompanyProjectID { get => _CompanyProjectID; set => this.MutateAndNotify(ref _CompanyProjectID, value, RaisePropertyChanged); }

        public string PlanningID { get => _PlanningID; set => this.MutateAndNotify(ref _PlanningID, value, RaisePropertyChanged); }

        public string BlockID { get => _BlockID; set => this.MutateAndNotify(ref _BlockID, value, RaisePropertyChanged); }

        #region Copy

        /// <summary>
        /// Builds the copy through the public setters. The new object has no PropertyChanged
        /// subscribers yet, so RaisePropertyChanged's null-conditional invoke means nothing outside
        /// it is notified. Every public property is assigned here, so a property added later must
        /// also be added to this initializer, or copies will keep that property's field default.
        /// </summary>
        public ProspectTextInputsModel Copy()
        {
            var copy = new ProspectTextInputsModel()
            {
                BusinessUnit = this.BusinessUnit,
                Country = this.Country,
                BasinName = this.BasinName,
                BasinType = this.BasinType,
                MainHydrocarbon = this.MainHydrocarbon,
                SeismicCoverType = this.SeismicCoverType,
                LeadOrProspect = this.LeadOrProspect,
                ReadyToDrill = this.ReadyToDrill,
                ProspectType = this.ProspectType,
                DiscoveryOrDryHole = this.DiscoveryOrDryHole,
                SuccessFailureStatus = this.SuccessFailureStatus,
                OnShoreOffShore = this.OnShoreOffShore,
                Terrain = this.Terrain,
                WaterDepth = this.WaterDepth,
                Elevation = this.Elevation,
                State = this.State,
                County = this.County,
                Township = this.Township,
                FieldName = this.FieldName,
                Latitude = this.Latitude,
                Longitude = this.Longitude,
                BlockName = this.BlockName,
                TaxRegime = this.TaxRegime,
                Operator = this.Operator,
                Concession = this.Concession,
                LeaseType = this.LeaseType,

                LeaseStartDate = this.LeaseStartDate,
                LeaseExpirationDate = this.LeaseExpirationDate,
                CompanyWorkingInterest = this.CompanyWorkingInterest,
                NetRevenueBPO = this.NetRevenueBPO,
                NetRevenueAPO = this.NetRevenueAPO,
                Partner1 = this.Partner1,
                Partner1WorkingInterest = this.Partner1WorkingInterest,
                Partner2 = this.Partner2,
                Partner2WorkingInterest = this.Partner2WorkingInterest,
                Partner3 = this.Partner3,
                Partner3WorkingInterest = this.Partner3WorkingInterest,
                Partner4 = this.Partner4,
                Partner4WorkingInterest = this.Partner4WorkingInterest,
                Partner5 = this.Partner5,
                Partner5WorkingInterest = this.Partner5WorkingInterest,
                ProbabilityOfOccurrence = this.ProbabilityOfOccurrence,
                NPV = this.NPV,
                EMV = this.EMV,
                IRR = this.IRR,
                IRR_Risked = this.IRR_Risked,
                Commitments = this.Commitments,
                Promotes = this.Promotes,
                CompanyUniqueID = this.CompanyUniqueID,
                RoseID = this.RoseID,
                CompanyProjectID = this.CompanyProjectID,
                PlanningID = this.PlanningID,
                BlockID = this.BlockID
            };

            return copy;
        }

        #endregion

        #region Inotify etc.

        /// <summary>
        /// Bindings and other consumers subscribe here. In this class the event is raised only
        /// through RaisePropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            // Returns a new delegate on each access. The delegate reads PropertyChanged when it
            // runs, not when it was created, so handlers added in between are still called. With
            // no subscribers, the ?. makes the call a no-op.
            get => (PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
        }

        #endregion

        /// <summary>
        /// Produces one row per property in a fixed display order as (name, description, units,
        /// value). The list type has unnamed elements, so callers read them as Item1 to Item4, and
        /// the names in each literal only document that order. Numbers and dates become text
        /// through interpolation, which uses the current culture, so an Elevation of 1234.5 becomes
        /// 1234,5 under a culture whose decimal separator is a comma.
        /// </summary>
        public List<ValueTuple<string, string, string, string>> GetExportList()
        {
            var list = new List<ValueTuple<string, string, string, string>>();

            // Resolves units from the application's active prospect rather than from this
            // instance, so a current App with an active prospect must exist when this runs.
            var opts = ZenmeTixApp.GetCurrent<App>().Prospects.Active.Config.ProspectUnits;
            // Read once and reused for both the Elevation and WaterDepth rows.
            var dthunits = opts.DepthAndThicknessUnitsString;

            // Summary of Basic Inputs:
            list.Add((Name: "BusinessUnit", Desc: "Business Unit", Units: "", Value: BusinessUnit));
            list.Add((Name: "Country", Desc: "Country", Units: "", Value: Country));
            list.Add((Name: "BasinName", Desc: "Basin Name", Units: "", Value: BasinName));
            list.Add((Name: "BasinType", Desc: "Basin Type", Units: "", Value: BasinType));
            list.Add((Name: "MainHydrocarbon", Desc: "Main Hydrocarbon", Units: "", Value: MainHydrocarbon));
            list.Add((Name: "SeismicCoverType", Desc: "Seismic Coverage Type", Units: "", Value: SeismicCoverType));
            list.Add((Name: "LeadOrProspect", Desc: "Lead or Prospect (Stage)", Units: "", Value: LeadOrProspect));
            list.Add((Name: "ReadyToDrill", Desc: "Ready To Drill", Units: "", Value: ReadyToDrill));
            list.Add((Name: "ProspectType", Desc: "Prospect Type", Units: "", Value: ProspectType));
            list.Add((Name: "DiscoveryOrDryHole", Desc: "Discovery Or Dry Hole", Units: "", Value: DiscoveryOrDryHole));
            list.Add((Name: "SuccessFailureStatus", Desc: "Success/Failure Status", Units: "", Value: SuccessFailureStatus));
            list.Add((Name: "OnShoreOffShore", Desc: "OnShore/OffShore", Units: "", Value: OnShoreOffShore));
            list.Add((Name: "Terrain", Desc: "Terrain", Units: "", Value: Terrain));
            // Only the unit label comes from configuration. The numeric value is exported exactly
            // as stored, with no unit conversion in this method.
            list.Add((Name: "Elevation", Desc: "Elevation", Units: dthunits, Value: $"{Elevation}"));
            list.Add((Name: "WaterDepth", Desc: "Water Depth", Units: dthunits, Value: $"{WaterDepth}"));

            // "Surface and Geologic Coverage"
            list.Add((Name: "State", Desc: "State/Province", Units: "", Value: State));
            list.Add((Name: "County", Desc: "County/Parish", Units: "", Value: County));
            list.Add((Name: "Township", Desc: "Township/Range/Section", Units: "", Value: Township));
            list.Add((Name: "FieldName", Desc: "Field Name", Units: "", Value: FieldName));
            list.Add((Name: "Latitude", Desc: "Approx. Decimal Latitude", Units: "decimal", Value: $"{Latitude}"));
            list.Add((Name: "Longitude", Desc: "Approx. Decimal Longitude", Units: "decimal", Value: $"{Longitude}"));
            list.Add((Name: "BlockName", Desc: "Block Name", Units: "", Value: BlockName));

            // "Ownership and Eocnomics"
            list.Add((Name: "TaxRegime", Desc: "Tax Regime", Units: "", Value: TaxRegime));
            list.Add((Name: "Operator", Desc: "Operator", Units: "", Value: Operator));
            list.Add((Name: "Concession", Desc: "Concession/Permit/Block", Units: "", Value: Concession));
            list.Add((Name: "LeaseType", Desc: "Lease Type", Units: "", Value: LeaseType));
            // Dates use the current culture's default DateTime format, which includes a time part.
            // A lease date that was never assigned exports the field's initial value.
            list.Add((Name: "LeaseStartDate", Desc: "Lease Start Date", Units: "", Value: $"{LeaseStartDate}"));
            list.Add((Name: "LeaseExpirationDate", Desc: "Lease Expiration Date", Units: "", Value: $"{LeaseExpirationDate}"));
            // Interest rows export the stored double directly under a fraction label, so a stored
            // 0.25 exports as 0.25.
            list.Add((Name: "CompanyWorkingInterest", Desc: "Company Working Interest", Units: "fraction", Value: $"{CompanyWorkingInterest}"));
            list.Add((Name: "NetRevenueBPO", Desc: "Net Revenue Interest BPO", Units: "fraction", Value: $"{NetRevenueBPO}"));
            list.Add((Name: "NetRevenueAPO", Desc: "Net Revenue Interest APO", Units: "fraction", Value: $"{NetRevenueAPO}"));
            list.Add((Name: "Partner1", Desc: "Partner 1", Units: "", Value: Partner1));
            list.Add((Name: "Partner1WorkingInterest", Desc: "Partner 1 Working Interest", Units: "fraction", Value: $"{Partner1WorkingInterest}"));
            list.Add((Name: "Partner2", Desc: "Partner 2", Units: "", Value: Partner2));
            list.Add((Name: "Partner2WorkingInterest", Desc: "Partner 2 Working Interest", Units: "fraction", Value: $"{Partner2WorkingInterest}"));
            list.Add((Name: "Partner3", Desc: "Partner 3", Units: "", Value: Partner3));
            list.Add((Name: "Partner3WorkingInterest", Desc: "Partner 3 Working Interest", Units: "fraction", Value: $"{Partner3WorkingInterest}"));
            list.Add((Name: "Partner4", Desc: "Partner 4", Units: "", Value: Partner4));
            list.Add((Name: "Partner4WorkingInterest", Desc: "Partner 4 Working Interest", Units: "fraction", Value: $"{Partner4WorkingInterest}"));
            list.Add((Name: "Partner5", Desc: "Partner 5", Units: "", Value: Partner5));
            list.Add((Name: "Partner5WorkingInterest", Desc: "Partner 5 Working Interest", Units: "fraction", Value: $"{Partner5WorkingInterest}"));
            // Exported unscaled, with the same fraction label as the interest rows.
            list.Add((Name: "ProbabilityOfOccurrence", Desc: "Probability of Occurrence/Capture (%)", Units: "fraction", Value: $"{ProbabilityOfOccurrence}"));
            // NPV is divided by 1000 before formatting, so a stored NPV of 25000 exports as 25 in
            // the $M column. The EMV row below is scaled the same way.
            list.Add((Name: "NPV", Desc: "Success Case NPV (MUSD, net AFIT):", Units: $"$M", Value: $"{NPV / 1000d}"));
            list.Add((Name: "EMV", Desc: "Chance-weighted NPV (MUSD, net AFIT)", Units: "$M", Value: $"{EMV / 1000d}"));
            // IRR and IRR_Risked are exported unscaled, unlike NPV and EMV.
            list.Add((Name: "IRR", Desc: "Success Case IRR (%)", Units: "fraction", Value: $"{IRR}"));
            list.Add((Name: "IRR_Risked", Desc: "Chance-weighted IRR (%)", Units: "fraction", Value: $"{IRR_Risked}"));
            list.Add((Name: "Commitments", Desc: "Commitments", Units: "", Value: Commitments));
            list.Add((Name: "Promotes", Desc: "Promotes", Units: "", Value: Promotes));
            list.Add((Name: "CompanyUniqueID", Desc: "Company Unique ID (optional)", Units: "", Value: CompanyUniqueID));
            // On an instance where RoseID was never set, this row exports an empty string rather
            // than null.
            list.Add((Name: "RoseID", Desc: "Unique RoseRA/Appra ID", Units: "", Value: RoseID));
            list.Add((Name: "CompanyProjectID", Desc: "Company Project ID", Units: "", Value: CompanyProjectID));
            list.Add((Name: "PlanningID", Desc: "Planning ID", Units: "", Value: PlanningID));
            list.Add((Name: "BlockID", Desc: "Mineral Acreage or Block ID", Units: "", Value: BlockID));

            // Returns a new list on each call, so callers can modify it without affecting the
            // model.
            return list;
        }
        /// <summary>
        /// Initial lease dates. Copy carries them over explicitly, and a new instance exports this
        /// value until a lease date is assigned.
        /// </summary>
        private DateTime _LeaseStartDate = new DateTime(2100, 1, 1);
        private DateTime _LeaseExpirationDate = new DateTime(2100, 1, 1);
        private string _RoseID = "";
    }
}
