/*
 * Holds the largest simulated area together with that polygon's GRV and column height, plus a
 * DistributionStatistics object for area, as one bindable object. Each setter hands its backing
 * field, the new value and the RaisePropertyChanged delegate to MutateAndNotify, so listeners
 * subscribed to PropertyChanged can be told of the change. Copy builds a new instance through the
 * same setters.
 */
using System;
using ZenmeTix.Utility;
using ZenmeTix.Extensions;
using System.ComponentModel;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Volumetrics.Models
{
    public class MaxSimulatedValues : INotifyPropertyChanged
    {
        #region Properties

        private double _MaxArea;
        /// <summary>
        /// Area of the largest closed level-slope of interest polygon
        /// </summary>
        public double MaxArea { get { return _MaxArea; } set { this.MutateAndNotify(ref _MaxArea, value, this.RaisePropertyChanged); } }

        /// <summary>
        /// Starts as a new instance rather than null, so code reading AreaStatistics on a freshly
        /// built object gets an object.
        /// </summary>
        private DistributionStatistics _AreaStatistics = new DistributionStatistics();
        public DistributionStatistics AreaStatistics { get { return _AreaStatistics; } set { this.MutateAndNotify(ref _AreaStatistics, value, this.RaisePropertyChanged); } }

        private double _MaxGRV;
        /// <summary>
        /// GRV of the largest closed level-slope of interest polygon
        /// </summary>
        public double MaxGRV { get { return _MaxGRV; } set { this.MutateAndNotify(ref _MaxGRV, value, this.RaisePropertyChanged); } }

        private double _MaxColumnHeight;
        /// <summary>
        /// Column height of the largest closed level-slope of interest polygon
        /// </summary>
        public double MaxColumnHeight { get { return _MaxColumnHeight; } set { this.MutateAndNotify(ref _MaxColumnHeight, value, this.RaisePropertyChanged); } }

        #endregion

        #region Functions

        public MaxSimulatedValues Copy()
        {
            // The initializer runs each setter on an object that has no subscribers yet.
            // AreaStatistics is assigned as-is, not through a copy call of its own.
            return new MaxSimulatedValues
            {
                MaxArea = this.MaxArea,
                AreaStatistics = this.AreaStatistics,
                MaxColumnHeight = this.MaxColumnHeight,
                MaxGRV = this.MaxGRV
            };
        }

        #endregion

        #region ComponentModel Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A new lambda is built on each read. The null check lets notifications be raised safely
        /// when nothing has subscribed.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            get
            {
                return
                    args =>
                    {
                        if (this.PropertyChanged != null)
                            this.PropertyChanged(this, args);
                    };
            }
        }

        #endregion
    }
}
