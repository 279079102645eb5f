/*
 * Holds one area value and one depth value as an observable pair. Each setter passes the new value
 * through MutateAndNotify with RaisePropertyChanged as the callback, so PropertyChanged
 * subscribers can learn of edits, and Copy produces a separate instance with the same two values.
 */
using ZenmeTix.Extensions;
using System;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Models.Volume
{
    public class AvDAreaDepthPair : INotifyPropertyChanged
    {
        private double _area;
        /// <summary>
        /// Area value of area-depth pair.
        /// </summary>
        [DisplayName("Area")]
        public double Area
        {
            get => _area;
            set => this.MutateAndNotify(ref _area, value, RaisePropertyChanged);
        }

        private double _depth;
        /// <summary>
        /// Depth value of area-depth pair.
        /// </summary>
        [DisplayName("Depth")]
        public double Depth
        {
            get => _depth;
            set => this.MutateAndNotify(ref _depth, value, RaisePropertyChanged);
        }

        public AvDAreaDepthPair(double area, double depth)
        {
            Area = area;
            Depth = depth;
        }

        public AvDAreaDepthPair()
        {

        }

        /// <summary>
        /// Formats as "area:depth" using each double's default ToString, so the decimal separator
        /// follows the current culture.
        /// </summary>
        public override string ToString()
        {
            return $"{this.Area.ToString()}:{this.Depth.ToString()}";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds a new delegate on each read; it invokes PropertyChanged with this object as
        /// sender only when at least one handler is attached.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => args => PropertyChanged?.Invoke(this, args);

        public AvDAreaDepthPair Copy()
        {
            AvDAreaDepthPair avdCopy = new AvDAreaDepthPair();

            avdCopy.Area = this.Area;
            avdCopy.Depth = this.Depth;

            return avdCopy;
        }
    }
}
