/*
 * Holds a prospect's two chance trees, SharedChance and GeologicChance (each an AggregateChance
 * whose components are AggregateChance<SimpleChance>), along with two dependence numbers. Only the
 * two numbers raise PropertyChanged, through MutateAndNotify. The trees are plain properties, so
 * replacing one notifies no listener. Copy builds a separate model whose trees are deep copies.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using System;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Models
{
    public class ChanceModel : INotifyPropertyChanged, ICopiesByValue<ChanceModel>
    {
        private double _ZoneVariableChanceDependence;
        /// <summary>
        /// DependenceValue starts at 1, while ZoneVariableChanceDependence starts at 0.
        /// </summary>
        private double _DependenceValue = 1;

        public ChanceModel() { }

        /// <summary>
        /// Shared chance for the Prospect
        /// </summary>
        public AggregateChance<AggregateChance<SimpleChance>> SharedChance { get; set; }

        /// <summary>
        /// Shared uncertainty for the prospect
        /// </summary>
        public AggregateChance<AggregateChance<SimpleChance>> GeologicChance { get; set; }

        public double ZoneVariableChanceDependence
        {
            get { return _ZoneVariableChanceDependence; }
            set { this.MutateAndNotify(ref _ZoneVariableChanceDependence, value, this.RaisePropertyChanged, () => ZoneVariableChanceDependence); }
        }

        /// <summary>
        /// Used by Portfolio and Prospect
        /// </summary>
        public double DependenceValue
        {
            get { return _DependenceValue; }
            set { this.MutateAndNotify(ref _DependenceValue, value, this.RaisePropertyChanged, () => DependenceValue); }
        }

        public ChanceModel Copy()
        {
            // A null tree stays null through ?.; a non-null one is rebuilt by
            // AggregateChance.Copy, which copies each component down to the SimpleChance leaves.
            return new ChanceModel
            {
                SharedChance = this.SharedChance?.Copy(),
                GeologicChance = this.GeologicChance?.Copy(),
                ZoneVariableChanceDependence = this.ZoneVariableChanceDependence,
                DependenceValue = this.DependenceValue,
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected      Action<PropertyChangedEventArgs> RaisePropertyChanged { get { return args => this.PropertyChanged?.Invoke(this, args); } }
    }

}
