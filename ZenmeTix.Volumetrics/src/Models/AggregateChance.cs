using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.ReactiveList;
using ZenmeTix.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Models
{
    /// <summary>
    /// A single named chance of success in the range 0 to 1. The default of 1 leaves a product or
    /// minimum unchanged.
    /// </summary>
    public class SimpleChance : IHasChance, ICopiesByValue<SimpleChance>, INotifyPropertyChanged
    {
        private string _Name;
        private double _Chance = 1;
        private string _Description;
        private string _Notes;

        /// <summary>
        /// Creates a 100% chance of success instance with no name, description, or notes.
        /// This is the identity of chance.
        /// </summary>
        public SimpleChance() { }

        /// <summary>
        /// Creates a SimpleChance instance
        /// </summary>
        /// <param name="chance">The chance of success expressed as a floating point number in the range [0, 1].</param>
        /// <param name="name">The name of this SimpleChance.</param>
        public SimpleChance(double chance, string name = null)
        {
            this.Chance = chance;
            // A null name is stored as an empty string, but the parameterless constructor leaves
            // Name null.
            this.Name = name ?? String.Empty;
        }

        /// <summary>
        /// The name of this SimpleChance.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { this.MutateAndNotify(ref _Name, value, this.RaisePropertyChanged, () => Name); }
        }

        /// <summary>
        /// The chance of success expressed as a floating point number in the range [0, 1].
        /// </summary>
        public double Chance
        {
            get { return _Chance; }
            set { this.MutateAndNotify(ref _Chance, value, this.RaisePropertyChanged, () => Chance); }
        }

        public string Description
        {
            get { return _Description; }
            set { this.MutateAndNotify(ref _Description, value, this.RaisePropertyChanged, () => Description); }
        }

        public string Notes
        {
            get { return _Notes; }
            set { this.MutateAndNotify(ref _Notes, value, this.RaisePropertyChanged, () => Notes); }
        }

        #region Required for ICopiesByValue

        public SimpleChance Copy()
        {
            return new SimpleChance
            {
                Name = this.Name,
                Chance = this.Chance,
                Description = this.Description,
                Notes = this.Notes,
            };
        }

        IHasChance ICopiesByValue<IHasChance>.Copy()
        {
            return this.Copy();
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected      Action<PropertyChangedEventArgs> RaisePropertyChanged { get { return args => this.PropertyChanged?.Invoke(this, args); } }

    }

    /// <summary>
    /// An "amalgamate" chance that is composed of other chances of success.
    /// </summary>
    /// <typeparam name="T">A type implementing IHasChance.</typeparam>
    public class AggregateChance<T> : IHasChance, ICopiesByValue<AggregateChance<T>>, INotifyPropertyChanged
        where T : IHasChance
    {
        /// <summary>
        /// The name of this AggregateChance.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A description of this AggregateChance.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Notes about this AggregateChance.
        /// </summary>
        public string Notes { get; set; }

        private double _EUR_P99;
        /// <summary>
        /// EUR P99
        /// </summary>
        public double EUR_P99
        {
            get { return _EUR_P99; }
            set { this.MutateAndNotify(ref _EUR_P99, value, this.RaisePropertyChanged, () => EUR_P99); }
        }

        private double _NetPay_P90;
        /// <summary>
        /// Net Pay P90
        /// </summary>
        public double NetPay_P90
        {
            get { return _NetPay_P90; }
            set { this.MutateAndNotify(ref _NetPay_P90, value, this.RaisePropertyChanged, () => NetPay_P90); }
        }

        private double _Area_P90;
        /// <summary>
        /// Area P90
        /// </summary>
        public double Area_P90
        {
            get { return _Area_P90; }
            set { this.MutateAndNotify(ref _Area_P90, value, this.RaisePropertyChanged, () => Area_P90); }
        }

        private double _NRV_P90;
        /// <summary>
        /// NRV P90
        /// </summary>
        public double NRV_P90
        {
            get { return _NRV_P90; }
            set { this.MutateAndNotify(ref _NRV_P90, value, this.RaisePropertyChanged, () => NRV_P90); }
        }

        private double _VariableChanceDependence;
        /// <summary>
        /// A estimate of the relationship of this AggregateChance to another AggregateChance (independent = 0, dependent = 1).
        /// </summary>
        public double VariableChanceDependence
        {
            get { return _VariableChanceDependence; }
            set { this.MutateAndNotify(ref _VariableChanceDependence, value, this.RaisePropertyChanged, () => VariableChanceDependence); }
        }

        private double _DependenceValue;
        /// <summary>
        /// A modifier to the Variable Chance or Variable Chance Dependence.
        /// </summary>
        public double DependenceValue
        {
            get { return _DependenceValue; }
            set { this.MutateAndNotify(ref _DependenceValue, value, this.RaisePropertyChanged, () => DependenceValue); }
        }

        /// <summary>
        /// Chance is computed every time it is read and is never serialized. Store it in
        /// CalculatedChance when it is read often.
        /// </summary>
        [JsonIgnore]
        public double Chance
        {
            get
            {
                return this.CalculateChance();
            }
        }

        /// <summary>
        /// Use for caching -- do not invoke CalculateChance twice in most cases.
        /// </summary>
        public double CalculatedChance { get; set; }

        /// <summary>
        /// Compute the Chance of Success of this AggregateChance instance based on its Strategy.
        /// </summary>
        public double CalculateChance()
        {
            // Identity
            if (this.Components.Count < 1)
            {
                return 1.0;
            }
            // Null components count as the identity chance
            var chancable = this.Components.Select(x =>
                x == null
                    ? new SimpleChance() as IHasChance
                    : x
            );

            switch (this.Strategy)
            {
                case ChanceAggregationStrategy.WeakestLink:
                    return chancable.Min(x => x.Chance);
                case ChanceAggregationStrategy.Product:
                    return chancable.Select(x => x.Chance).Aggregate((acc, val) => acc * val);
                default:
                    // Any strategy value not handled above fails here instead of returning a
                    // default.
                    throw new InvalidOperationException("Invalid strategy");
            }
        }

        /// <summary>
        /// How this Aggregate's Components are conceptually combined.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ChanceAggregationStrategy Strategy { get; set; }

        /// <summary>
        /// A new aggregate starts with an empty list, as Copy gives its copy a list.
        /// </summary>
        public IList<T> Components { get; set; } = new ZenmetixReactiveList<T>();

        #region Required for ICopiesByValue

        public AggregateChance<T> Copy()
        {
            var result = new AggregateChance<T>
            {
                Name = this.Name,
                Description = this.Description,
                Notes = this.Notes,
                EUR_P99 = this.EUR_P99,
                NetPay_P90 = this.NetPay_P90,
                Area_P90 = this.Area_P90,
                NRV_P90 = this.NRV_P90,
                VariableChanceDependence = this.VariableChanceDependence,
                DependenceValue = this.DependenceValue,
                Strategy = this.Strategy
            };
            // Components are deep-copied into a new list, so edits made to the copy never reach
            // the original.
            result.Components = new ZenmetixReactiveList<T>(this.Components.Select(x => (T)x.Copy()));
            return result;
        }

        IHasChance ICopiesByValue<IHasChance>.Copy()
        {
            return this.Copy();
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected      Action<PropertyChangedEventArgs> RaisePropertyChanged { get { return args => this.PropertyChanged?.Invoke(this, args); } }
    }
}
