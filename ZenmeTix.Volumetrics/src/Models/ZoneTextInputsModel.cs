/*
 * Holds the descriptive text and depth inputs for one zone as bindable properties; each setter
 * passes its field, the new value and RaisePropertyChanged to MutateAndNotify. Copy duplicates
 * every field into a new instance. GetExportList turns the values into labelled rows, taking the
 * depth units from the running app's active prospect.
 */
using ZenmeTix;

using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Models
{
    public class ZoneTextInputsModel : INotifyPropertyChanged, ICopiesByValue<ZoneTextInputsModel>
    {

        private string _ZoneName;       
        /// <summary>
        /// A double, although its export row is labelled integer; a value such as 3.5 is exported
        /// as "3.5".
        /// </summary>
        private double _ZoneNumber;        
        private string _PreDrillPostDrill;        
        private string _SeismicAmplitude;        
        private string _PredictedUncertaintyType;        
        private string _MainHydrocarbon;        
        private double _ZoneDepthMD;
        private double _ZoneDepthTVD;        
        private string _EngineeringEstimator;
        /// <summary>
        /// Set to local time when the instance is created, so a new model starts stamped with its
        /// construction time rather than DateTime.MinValue.
        /// </summary>
        private DateTime _AnalysisRunDate = DateTime.Now;


        public string ZoneName
        {
            get => _ZoneName;
            set => this.MutateAndNotify(ref _ZoneName, value, RaisePropertyChanged);
        }

        public double ZoneNumber
        {
            get => _ZoneNumber;
            set => this.MutateAndNotify(ref _ZoneNumber, value, RaisePropertyChanged);
        }

        public string PreDrillPostDrill
        {
            get => _PreDrillPostDrill;
            set =>  this.MutateAndNotify(ref _PreDrillPostDrill, value, RaisePropertyChanged);
        }

       

        public string SeismicAmplitude
        {
            get => _SeismicAmplitude;
            set =>  this.MutateAndNotify(ref _SeismicAmplitude, value, RaisePropertyChanged);
        }

      
        public string PredictedUncertaintyType
        {
            get => _PredictedUncertaintyType;
            set =>  this.MutateAndNotify(ref _PredictedUncertaintyType, value, RaisePropertyChanged);
        }

        public string MainHydrocarbon
        {
            get => _MainHydrocarbon;
            set =>  this.MutateAndNotify(ref _MainHydrocarbon, value, RaisePropertyChanged);
        }

        public double ZoneDepthMD
        {
            get => _ZoneDepthMD;
            set =>  this.MutateAndNotify(ref _ZoneDepthMD, value, RaisePropertyChanged);
        }
                 
        public double ZoneDepthTVD
        {
            get => _ZoneDepthTVD;
            set =>  this.MutateAndNotify(ref _ZoneDepthTVD, value, RaisePropertyChanged);
        }
        
       
        public string EngineeringEstimator
        {
            get => _EngineeringEstimator;
            set =>  this.MutateAndNotify(ref _EngineeringEstimator, value, RaisePropertyChanged);
        }

        public DateTime AnalysisRunDate
        {
            get => _AnalysisRunDate;
            set =>  this.MutateAndNotify(ref _AnalysisRunDate, value, RaisePropertyChanged);
        }

        /// <summary>
        /// Copies every field; strings are immutable, so sharing them is the same as duplicating
        /// them.
        /// </summary>
        public ZoneTextInputsModel Copy()
        {
            var copy = new ZoneTextInputsModel();

            copy.ZoneName = ZoneName;
            copy.ZoneNumber = ZoneNumber;
            copy.PreDrillPostDrill = PreDrillPostDrill;
            copy.SeismicAmplitude = SeismicAmplitude;
            copy.PredictedUncertaintyType = PredictedUncertaintyType;
            copy.MainHydrocarbon = MainHydrocarbon;
            copy.ZoneDepthMD = ZoneDepthMD;
            copy.ZoneDepthTVD = ZoneDepthTVD;
            copy.EngineeringEstimator = EngineeringEstimator;
            // Replaces the copy's own construction-time date with the source's, so the copy keeps
            // the original run date.
            copy.AnalysisRunDate = AnalysisRunDate;
            return copy;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns a fresh delegate on each read; with no subscribers, raising does nothing.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            get => args => PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Each tuple is (property name, display label, units text, value text), and units are
        /// empty for the text fields. The nine rows come in a fixed order, and AnalysisRunDate is
        /// not among them.
        /// </summary>
        public List<(string, string, string, string)> GetExportList()
        {
            var toReturn = new List<(string, string, string, string)>();

            // Reads through the app singleton to the active prospect's configuration, so the app
            // must have Prospects.Active and its Config set; the units follow that prospect, not
            // this model.
            var prospectUnits = ZenmeTixApp.GetCurrent<App>().Prospects.Active.Config.ProspectUnits;

		    var depthUnitsString = prospectUnits.DepthAndThicknessUnitsString;

            // A null string passes through unchanged as the row's value.
            toReturn.Add(("ZoneName", "Objective Zone Name(s)", "", ZoneName));
            // double.ToString uses the current culture, so a number can be written with a comma
            // decimal separator, for example 1234.5 as "1234,5".
            toReturn.Add(("ZoneNumber", "Objective Zone Number", "integer", ZoneNumber.ToString()));
            toReturn.Add(("PreDrillPostDrill", "Pre-Drill or Post-Drill", "", PreDrillPostDrill));
            toReturn.Add(("SeismicAmplitude", "DHI / Seismic Amplitude", "", SeismicAmplitude));
            toReturn.Add(("PredictedUncertaintyType", "Predicted Uncertainty Type (P10:P90)", "", PredictedUncertaintyType));
            toReturn.Add(("MainHydrocarbon", "Primary Hydrocarbon", "", MainHydrocarbon));
            // Both depth rows share the prospect's depth-and-thickness units string.
            toReturn.Add(("ZoneDepthMD", "Objective Zone Depth - MD", depthUnitsString, ZoneDepthMD.ToString()));
            toReturn.Add(("ZoneDepthTVD", "Objective Zone Depth - TV", depthUnitsString, ZoneDepthTVD.ToString()));
            toReturn.Add(("EngineeringEstimator", "G&G / Engineering Estimator(s)", "", EngineeringEstimator));
           
            return toReturn;
        }

    }
}
