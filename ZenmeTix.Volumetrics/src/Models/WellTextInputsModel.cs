/*
 * Holds the text and numeric inputs that describe one well's operation and economics: depths,
 * location, budget, dates, costs, interests, NPV, EMV and IRR values, and free-text terms. Every
 * setter goes through MutateAndNotify with RaisePropertyChanged, and DryHoleCost drops NaN before
 * doing so. Copy builds a field-by-field duplicate through the public setters. GetExportList turns
 * the inputs into (Key, Name, Unit, Stringified) rows, pulling the depth unit label from the
 * active prospect of the running App. No setter checks ranges, so any double or date is stored as
 * given.
 */
#nullable enable
using System;

namespace ZenmeTix.Volumetrics.Models
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Input;

    using ZenmeTix.Extensions;
    using ZenmeTix.Utility;
    using ZenmeTix.Volumetrics.Models.Options;
    using ZenmeTix.Wpf;

    public class WellTextInputsModel : INotifyPropertyChanged, ICopiesByValue<WellTextInputsModel>
    {
        /// <summary>
        /// Private members
        /// </summary>
        private string? _Operator;

        private string? _ReadyToDrill;

        private string? _APIWellClassification;

        private double _WaterDepth;

        private double _TotalDepthMD;

        private double _TotalDepthTVD;

        private double _Latitude;

        private double _Longitude;

        private string? _DiscretionaryCapital;

        private string? _BudgetYear;

        /// <summary>
        /// A new instance starts with today's date at midnight local time, since DateTime.Today has
        /// no time part.
        /// </summary>
        private DateTime _SpudDate = DateTime.Today;

        private double _ExpectedDaysToDrill;

        /// <summary>
        /// Starts at default(DateTime), which is DateTime.MinValue. Nothing in this class computes
        /// it from SpudDate and ExpectedDaysToDrill, so it holds only what a caller assigns.
        /// </summary>
        private DateTime _CalculatedRigReleaseDate;

        private double _DryHoleCost;     // dryHoleCost = TCO, gross costs, unrisked in: $ MM

        private double _CostInterest;

        private double _RevenueInterest;

        private string? _API_UWINumber;

        private string? _AFENumber;

        private double _AFEAmount;

        private double _NPV;

        /// <summary>
        /// Backing field for the EMV property; Copy reads this field directly, which yields the
        /// same value as the EMV getter.
        /// </summary>
        private double _EPV;

        private double _IRR;     // IRR of the success case cash flow

        private double _IRR_Risked;     // IRR of the chance-weighted cash flow

        private string? _Commitments;

        private string? _Promotes;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Same pattern as the well and segment models: each read gives a lambda that raises
        /// PropertyChanged from this instance, and it does nothing without handlers.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => args => this.PropertyChanged?.Invoke(this, args);

        /// <summary>
        /// Public members
        /// </summary>

        #region Accessors and Mutators

        public string? Operator
        {
            get
            {
                return this._Operator;
            }

            set
            {
                this.MutateAndNotify(ref this._Operator, value, this.RaisePropertyChanged);
            }
        }

        /// <summary>
        /// Held as free text rather than a flag or date, so any string, empty or null, is accepted.
        /// </summary>
        public string? ReadyToDrill
        {
            get
            {
                return this._ReadyToDrill;
            }

            set
            {
                this.MutateAndNotify(ref this._ReadyToDrill, value, this.RaisePropertyChanged);
            }
        }

        public string? APIWellClassification
        {
            get
            {
                return this._APIWellClassification;
            }

            set
            {
                this.MutateAndNotify(ref this._APIWellClassification, value, this.RaisePropertyChanged);
            }
        }

        /// <summary>
        /// Exported with the prospect's depth and thickness unit label, as are both total depths;
        /// the number itself is not converted between units.
        /// </summary>
        public double WaterDepth
        {
            get
            {
                return this._WaterDepth;
            }

            set
            {
                this.MutateAndNotify(ref this._WaterDepth, value, this.RaisePropertyChanged);
            }
        }

        public double TotalDepthMD
        {
            get
            {
                return this._TotalDepthMD;
            }

            set
            {
                this.MutateAndNotify(ref this._TotalDepthMD, value, this.RaisePropertyChanged);
            }
        }

        public double TotalDepthTVD
        {
            get
            {
                return this._TotalDepthTVD;
            }

            set
            {
                this.MutateAndNotify(ref this._TotalDepthTVD, value, this.RaisePropertyChanged);
            }
        }

        /// <summary>
        /// No range check, so values outside -90 to 90 are kept; export labels this and Longitude
        /// with the unit "decimal".
        /// </summary>
        public double Latitude
        {
            get
            {
                return this._Latitude;
            }

            set
            {
                this.MutateAndNotify(ref this._Latitude, value, this.RaisePropertyChanged);
            }
        }

        public double Longitude
        {
            get
            {
                return this._Longitude;
            }

            set
            {
                this.MutateAndNotify(ref this._Longitude, value, this.RaisePropertyChanged);
            }
        }

        public string? DiscretionaryCapital
        {
            get
            {
                return this._DiscretionaryCapital;
            }

            set
            {
                this.MutateAndNotify(ref this._DiscretionaryCapital, value, this.RaisePropertyChanged);
            }
        }

        /// <summary>
        /// Kept as text, not a number; export gives it the unit "Year" without parsing it.
        /// </summary>
        public string? BudgetYear
        {
            get
            {
                return this._BudgetYear;
            }

            set
            {
                this.MutateAndNotify(ref this._BudgetYear, value, this.RaisePropertyChanged);
            }
        }

        /// <summary>
        /// Exported through DateTime.ToString with no format, so the text follows the current
        /// culture.
        /// </summary>
        public DateTime SpudDate
        {
            get
            {
                return this._SpudDate;
            }

            set
            {
                this.MutateAndNotify(ref this._SpudDate, value, this.RaisePropertyChanged);
            }
        }

        public double ExpectedDaysToDrill
        {
            get
            {
                return this._ExpectedDaysToDrill;
            }

            set
            {
                this.MutateAndNotify(ref this._ExpectedDaysToDrill, value, this.RaisePropertyChanged);
            }
        }

        public DateTime CalculatedRigReleaseDate
        {
            get
            {
                return this._CalculatedRigReleaseDate;
            }

            set
            {
                this.MutateAndNotify(ref this._CalculatedRigReleaseDate, value, this.RaisePropertyChanged);
            }
        }

        public double DryHoleCost
        {
            get
            {
                return this._DryHoleCost;
            }

            set
            {
                // A NaN assignment is dropped before MutateAndNotify, leaving the old cost in
                // place and raising nothing; infinities and negatives still pass. The field starts
                // at 0 and only this setter writes it, so it never holds NaN.
                if (!double.IsNaN(value))
                {
                    this.MutateAndNotify(ref this._DryHoleCost, value, this.RaisePropertyChanged);
                }
            }
        }

        /// <summary>
        /// Stored unscaled. Export passes it straight through with the unit "fraction", unlike NPV
        /// and EMV, which are divided by 1000.
        /// </summary>
        public double CostInterest
        {
            get
            {
                return this._CostInterest;
            }

            set
            {
                this.MutateAndNotify(ref this._CostInterest, value, this.RaisePropertyChanged);
            }
        }

        public double RevenueInterest
        {
            get
            {
                return this._RevenueInterest;
            }

            set
            {
                this.MutateAndNotify(ref this._RevenueInterest, value, this.RaisePropertyChanged);
            }
        }

        public string? API_UWINumber
        {
            get
            {
                return this._API_UWINumber;
            }

            set
            {
                this.MutateAndNotify(ref this._API_UWINumber, value, this.RaisePropertyChanged);
            }
        }

        public string? AFENumber
        {
            get
            {
                return this._AFENumber;
            }

            set
            {
                this.MutateAndNotify(ref this._AFENumber, value, this.RaisePropertyChanged);
            }
        }

        public double AFEAmount
        {
            get
            {
                return this._AFEAmount;
            }

            set
            {
                this.MutateAndNotify(ref this._AFEAmount, value, this.RaisePropertyChanged);
            }
        }

        /// <summary>
        /// Kept in whatever units the caller supplies; the only scaling applied to it is in
        /// GetExportList.
        /// </summary>
        public double NPV
        {
            get
            {
                return this._NPV;
            }

            set
            {
                this.MutateAndNotify(ref this._NPV, value, this.RaisePropertyChanged);
            }
        }

        /// <summary>
        /// Public name EMV over the field _EPV. The export row uses the key "EMV" and the same
        /// divide-by-1000 step as NPV.
        /// </summary>
        public double EMV
        {
            get
            {
                return this._EPV;
            }

            set
            {
                this.MutateAndNotify(ref this._EPV, value, this.RaisePropertyChanged);
            }
        }

        public double IRR
        {
            get
            {
                return this._IRR;
            }

            set
            {
                this.MutateAndNotify(ref this._IRR, value, this.RaisePropertyChanged);
            }
        }

        public double IRR_Risked
        {
            get
            {
                return this._IRR_Risked;
            }

            set
            {
                this.MutateAndNotify(ref this._IRR_Risked, value, this.RaisePropertyChanged);
            }
        }

        public string? Commitments
        {
            get
            {
                return this._Commitments;
            }

            set
            {
                this.MutateAndNotify(ref this._Commitments, value, this.RaisePropertyChanged);
            }
        }

        public string? Promotes
        {
            get
            {
                return this._Promotes;
            }

            set
            {
                this.MutateAndNotify(ref this._Promotes, value, this.RaisePropertyChanged);
            }
        }

        #endregion Accessors and Mutators

        #region ICopiesByValue

        /// <summary>
        /// Copies through the public setters, so each value passes MutateAndNotify on the new
        /// object. DryHoleCost's NaN filter has no effect here because the source field can never
        /// be NaN. Strings and DateTimes are immutable, so the copy shares no mutable state with
        /// this one.
        /// </summary>
        public WellTextInputsModel Copy()
        {
            WellTextInputsModel copy = new WellTextInputsModel()
            {
                Operator = this.Operator,
                ReadyToDrill = this.ReadyToDrill,
                WaterDepth = this.WaterDepth,
                TotalDepthMD = this.TotalDepthMD,
                TotalDepthTVD = this.TotalDepthTVD,
                APIWellClassification = this.APIWellClassification,
                Latitude = this.Latitude,
                Longitude = this.Longitude,
                DiscretionaryCapital = this.DiscretionaryCapital,
                BudgetYear = this.BudgetYear,
                SpudDate = this.SpudDate,
                ExpectedDaysToDrill = this.ExpectedDaysToDrill,
                CalculatedRigReleaseDate = this.CalculatedRigReleaseDate,
                DryHoleCost = this.DryHoleCost,
                CostInterest = this.CostInterest,
                RevenueInterest = this.RevenueInterest,
                API_UWINumber = this.API_UWINumber,
                AFEAmount = this.AFEAmount,
                AFENumber = this.AFENumber,
                NPV = this.NPV,
                EMV = this._EPV,
                IRR = this.IRR,
                IRR_Risked = this.IRR_Risked,
                Commitments = this.Commitments,
                Promotes = this.Promotes
            };
            return copy;
        }

        #endregion ICopiesByValue

        /// <summary>
        /// Builds one row per input, in display order, for export. Key matches the property name,
        /// Name is a display label, Unit is a label only and Stringified is the text value. Text
        /// inputs that were never set are passed on as null.
        /// </summary>
        public List<(string Key, string Name, string Unit, string Stringified)> GetExportList()
        {
            // The list is built with unnamed tuples. Tuple element names are not part of the
            // type's identity, so it is returned as the named return type without copying.
            List<(string, string, string, string)> ret = new List<(string, string, string, string)>();

            // Requires a running App with an active prospect. Both null-forgiving operators only
            // silence warnings, so a missing App or active prospect fails here with a
            // NullReferenceException.
            ProspectUnitsModel prospectUnits = ZenmeTixApp.GetCurrent<App>()!.Prospects.Active!.Config.ProspectUnits;
            // Only the three depth rows use this label; every other unit is a fixed string below.
            string unit = prospectUnits.DepthAndThicknessUnitsString;

            ret.Add(("Operator", "Operator", "", this.Operator));
            ret.Add(("ReadyToDrill", "Ready To Drill", "", this.ReadyToDrill));
            // Numbers use double.ToString with the current culture, so 1234.5 may become "1234,5"
            // where the comma is the decimal separator.
            ret.Add(("WaterDepth", "Water Depth", unit, this.WaterDepth.ToString()));
            ret.Add(("TotalDepthMD", "Total Depth - MD", unit, this.TotalDepthMD.ToString()));
            ret.Add(("TotalDepthTVD", "Total Depth - TVD", unit, this.TotalDepthTVD.ToString()));
            ret.Add(("APIWellClassification", "API Well Classification (Lahee)", "", this.APIWellClassification));
            ret.Add(("Latitude", "Approx. Decimal Latitude", "decimal", this.Latitude.ToString()));
            ret.Add(("Longitude", "Approx. Decimal Longitude", "decimal", this.Longitude.ToString()));
            ret.Add(("DiscretionaryCapital", "Discretionary Capital", "", this.DiscretionaryCapital));
            ret.Add(("BudgetYear", "Budget Year", "Year", this.BudgetYear));
            ret.Add(("SpudDate", "Budgeted/Expected Spud Date", "", this.SpudDate.ToString()));
            ret.Add(("ExpectedDaysToDrill", "Expected Days To Drill", "Days", this.ExpectedDaysToDrill.ToString()));
            ret.Add(("CalculatedRigReleaseDate", "Calculated Rig Release Date", "", this.CalculatedRigReleaseDate.ToString()));
            ret.Add(("DryHoleCost", "Dry Hole Cost ($MM, gross)", "$MM", this.DryHoleCost.ToString()));
            ret.Add(("CostInterest", "Cost Interest (%)", "fraction", this.CostInterest.ToString()));
            ret.Add(("RevenueInterest", "Revenue Interest (%)", "fraction", this.RevenueInterest.ToString()));
            ret.Add(("API_UWINumber", "API/UWI Number", "Number", this.API_UWINumber));
            ret.Add(("AFEAmount", "AFE Amount ($M)", "$M", this.AFEAmount.ToString()));
            ret.Add(("AFENumber", "AFE Number", "", this.AFENumber));
            // Worked example: a stored NPV of 2500 exports as "2.5" under a culture with a period
            // decimal separator; EMV on the next line is scaled the same way.
            ret.Add(("NPV", "Success Case NPV (MUSD, net AFIT)", "$M", (this.NPV / 1000d).ToString()));
            ret.Add(("EMV", "Chance-weighted NPV (MUSD, net AFIT)", "$M", (this.EMV / 1000d).ToString()));
            ret.Add(("IRR", "Success Case IRR (%)", "fraction", this.IRR.ToString()));
            ret.Add(("IRR_Risked", "Chance-weighted IRR (%)", "fraction", this.IRR_Risked.ToString()));
            ret.Add(("Commitments", "Commitments", "", this.Commitments));
            ret.Add(("Promotes", "Promotes", "", this.Promotes));

            return ret;
        }
    }
}
