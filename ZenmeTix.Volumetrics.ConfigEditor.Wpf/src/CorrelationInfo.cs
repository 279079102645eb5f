/*
 * Holds the editable state of one correlation row and the CorrelationDefinition it was built from.
 * Each setter passes its backing field, the new value and the shared RaisePropertyChanged callback
 * to MutateAndNotify.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using System;
using System.ComponentModel;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf
{
    public class CorrelationInfo : INotifyPropertyChanged
    {
        private string _Name;
        private string _Family;
        private bool _IsReadOnly;
        private bool _IsEnabled;
        private double _DefaultRho;

        public string Name { get { return _Name; } set { this.MutateAndNotify(ref _Name, value, RaisePropertyChanged); } }

        public string Family { get { return _Family; } set { this.MutateAndNotify(ref _Family, value, RaisePropertyChanged); } }

        public bool IsReadOnly { get { return _IsReadOnly; } set { this.MutateAndNotify(ref _IsReadOnly, value, RaisePropertyChanged); } }

        public bool IsEnabled { get { return _IsEnabled; } set { this.MutateAndNotify(ref _IsEnabled, value, RaisePropertyChanged); } }

        public double DefaultRho { get { return _DefaultRho; } set { this.MutateAndNotify(ref _DefaultRho, value, RaisePropertyChanged); } }

        /// <summary>
        /// MainViewModel takes Primary, Secondary and the rho bounds from this when it rebuilds the
        /// config, so those parts are not edited through this row.
        /// </summary>
        public CorrelationDefinition Original { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each access builds a delegate that raises PropertyChanged with this object as sender,
        /// and does nothing when no handler is attached.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => args => PropertyChanged?.Invoke(this, args);
    }
}
