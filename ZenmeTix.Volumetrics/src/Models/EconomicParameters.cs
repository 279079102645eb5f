/*
 * Holds one setting, a discount rate that is 0.1 until set and raises PropertyChanged through
 * MutateAndNotify when assigned; any double is accepted, negative included.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using System;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Models
{
    public class EconomicParameters : INotifyPropertyChanged
    {
        private double _DiscountRate = 0.1;

        public double DiscountRate
        {
            get { return _DiscountRate; }
            set { this.MutateAndNotify(ref _DiscountRate, value, this.RaisePropertyChanged, () => DiscountRate); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected      Action<PropertyChangedEventArgs> RaisePropertyChanged { get { return args => this.PropertyChanged?.Invoke(this, args); } }
    }
}
