using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Models
{
    /// <summary>
    /// An MMBOE cutoff that is applied only while IsActive is true.
    /// </summary>
    public class Threshold : INotifyPropertyChanged
    {
        private bool _IsActive;
        private double _MMBOE_Limit;

        /// <summary>
        /// Provides the threshold in terms of MMBOE - computes the results so that you know how many zones exceeded the threshold
        /// </summary>
        public bool IsActive
        {
            get { return _IsActive; }
            set { this.MutateAndNotify(ref _IsActive, value, this.RaisePropertyChanged, () => IsActive); }
        }


        /// <summary>
        /// MMBOE Limit
        /// </summary>
        public double MMBOE_Limit
        {
            get { return _MMBOE_Limit; }
            set { this.MutateAndNotify(ref _MMBOE_Limit, value, this.RaisePropertyChanged, () => MMBOE_Limit); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected      Action<PropertyChangedEventArgs> RaisePropertyChanged { get { return args => this.PropertyChanged?.Invoke(this, args); } }
        /// <summary>
        /// Copy returns a new instance holding the same value fields, so the copy can change
        /// without affecting the original.
        /// </summary>
        public Threshold Copy()
        {
            Threshold thresholdCopy = new Threshold();
            thresholdCopy.IsActive = this.IsActive;
            thresholdCopy.MMBOE_Limit = this.MMBOE_Limit;

            return thresholdCopy;

        }
    }
}
