/*
 * Tuning values for correlation handling, serialized through Json.NET. They cover limits for an
 * extremes adjustment and the iteration count, tolerance and eigenvalue floor for the
 * nearest-correlation repair. They also hold the within-array coefficient used when arrays are
 * expanded, plus a master switch. Only CorrelationsAreEnabled raises PropertyChanged; the other
 * properties change without notice.
 */
using System;
using System.ComponentModel;
using ZenmeTix.Extensions;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo
{
    [JsonObject]
    public class CorrelationOptions : ICorrelationOptions, INotifyPropertyChanged
    {
        /// <summary>
        /// A single shared, writable instance, so any change to it is seen by every user of
        /// CorrelationOptions.Default.
        /// </summary>
        public static CorrelationOptions Default = new CorrelationOptions();

        [JsonProperty] public double ExtremesAdjustment_MaximumDeviation { get; set; } = 0.1d;
        [JsonProperty] public uint ExtremesAdjustment_MaximumSteps { get; set; } = 10u;

        [JsonProperty] public uint HighamNCM_MaximumIterations { get; set; } = 500u;

        [JsonProperty] public double HighamNCM_MinimumEigenvalue { get; set; } = 1e-3;

        [JsonProperty] public double HighamNCM_Tolerance { get; set; } = 0.1e-4;

        /// <summary>
        /// CorrelatedVariables writes this value between every pair of elements of one expanded
        /// array.
        /// </summary>
        [JsonProperty] public double ArrayExpansion_InterArrayCorrelationCoefficient { get; set; } = 0.1d;

        [JsonProperty]
        public bool CorrelationsAreEnabled
        {
            get => _CorrelationsAreEnabled;
            // Routed through MutateAndNotify with RaisePropertyChanged, so listeners learn of
            // changes to this property.
            set => this.MutateAndNotify(ref _CorrelationsAreEnabled, value, RaisePropertyChanged);
        }
        private bool _CorrelationsAreEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => args =>
        {
            PropertyChanged?.Invoke(this, args);
        };

        public void CopyTo(ICorrelationOptions target)
        {
            // A null target throws ArgumentNullException before anything is copied.
            target = target ?? throw new ArgumentNullException(nameof(target));

            target.ExtremesAdjustment_MaximumDeviation = this.ExtremesAdjustment_MaximumDeviation;
            target.ExtremesAdjustment_MaximumSteps = this.ExtremesAdjustment_MaximumSteps;
            target.HighamNCM_MaximumIterations = this.HighamNCM_MaximumIterations;
            target.HighamNCM_Tolerance = this.HighamNCM_Tolerance;
            target.HighamNCM_MinimumEigenvalue = this.HighamNCM_MinimumEigenvalue;
            target.ArrayExpansion_InterArrayCorrelationCoefficient = this.ArrayExpansion_InterArrayCorrelationCoefficient;
            target.CorrelationsAreEnabled = this.CorrelationsAreEnabled;
        }
    }
}
