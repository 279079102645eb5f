/*
 * Pairs a GRV value with a depth as observable properties whose setters route through
 * MutateAndNotify with RaisePropertyChanged; Copy returns a separate instance carrying both values
 * but none of the original's event handlers.
 */
using ZenmeTix.Extensions;
using System;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Models.Volume
{
    public class AvDGRVDepthPair : INotifyPropertyChanged
    {
        private double _GRV;
        /// <summary>
        /// GRV value of GRV-depth pair.
        /// </summary>
        [DisplayName("GRV")]
        public double GRV
        {
            get => _GRV;
            set => this.MutateAndNotify(ref _GRV, value, RaisePropertyChanged);
        }

        private double _depth;
        /// <summary>
        /// Depth value of GRV-depth pair.
        /// </summary>
        [DisplayName("Depth")]
        public double Depth
        {
            get => _depth;
            set => this.MutateAndNotify(ref _depth, value, RaisePropertyChanged);
        }

        public AvDGRVDepthPair(double grv, double depth)
        {
            GRV = grv;
            Depth = depth;
        }

        /// <summary>
        /// Leaves both values at 0.0; Copy uses this constructor and then assigns the values
        /// through the notifying setters.
        /// </summary>
        public AvDGRVDepthPair()
        {

        }

        public AvDGRVDepthPair Copy()
        {
            AvDGRVDepthPair avdCopy = new AvDGRVDepthPair();

            avdCopy.GRV = this.GRV;
            avdCopy.Depth = this.Depth;

            return avdCopy;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => args => PropertyChanged?.Invoke(this, args);
    }
}
