/*
 * Binds a property path string to a distribution's parameters along with enabled and active flags,
 * for data binding, JSON storage, copying and sorting. The Parameters, IsEnabled and IsActive
 * setters route through MutateAndNotify, passing RaisePropertyChanged, a callback that raises
 * PropertyChanged with this mapping as sender. Equality and hashing cover all four members, while
 * ordering looks only at IsEnabled. Create builds an enabled, active mapping from a lambda
 * expression.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// DataMap Entity
    /// </summary>
    [JsonObject]
    public class DistributionMapping : IDistributionMapping, INotifyPropertyChanged, ICopiesByValue<DistributionMapping>, IComparable<DistributionMapping>
    {
        #region Properties

        [JsonProperty]
        public string Property { get; set; }

        #endregion

        #region Properties

        private IDistributionParameters _Parameters;
        /// <summary>
        /// TypeNameHandling.All writes the concrete parameters type into the JSON so the
        /// interface-typed property can be read back as that type.
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.All)]
        public IDistributionParameters Parameters
        {
            get { return _Parameters; }
            set { this.MutateAndNotify(ref _Parameters, value, RaisePropertyChanged); }
        }

        #endregion

        #region Properties

        private bool _IsEnabled;
        [JsonProperty]
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { this.MutateAndNotify(ref _IsEnabled, value, RaisePropertyChanged); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Starts true, unlike IsEnabled, which starts false until set.
        /// </summary>
        private bool _IsActive = true;
        public bool IsActive
        {
            get { return _IsActive; }
            set { this.MutateAndNotify(ref _IsActive, value, RaisePropertyChanged); }
        }

        #endregion

        #region ICopiesByValue<DistributionMap> Methods

        public DistributionMapping Copy()
        {
            // The copy gets Parameters.Copy() rather than this mapping's Parameters reference, and
            // being a new object it carries no PropertyChanged subscribers.
            return new DistributionMapping
            {
                Property = Property,
                Parameters = Parameters.Copy(),
                IsEnabled = IsEnabled,
                IsActive = IsActive
            };
        }

        IDistributionMapping ICopiesByValue<IDistributionMapping>.Copy()
        {
            return Copy();
        }

        #endregion

        #region INotifyPropertyChanged Properties

        public event PropertyChangedEventHandler PropertyChanged;

        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            // Each read builds a new delegate; with no subscribers the null-conditional call does
            // nothing.
            get { return (args) => PropertyChanged?.Invoke(this, args); }
        }

        #endregion

        #region IEquatable<DistributionMap> Methods

        public bool Equals(DistributionMapping other)
        {
            if (other is null) return false;

            // Property compares case-sensitively; Parameters go through object.Equals, so two null
            // parameter sets count as equal.
            return
                string.Equals(Property, other.Property) &&
                Equals(Parameters, other.Parameters) &&
                IsEnabled == other.IsEnabled &&
                IsActive == other.IsActive;
        }

        public override bool Equals(object obj)
        {
            return obj is DistributionMapping other && Equals(other);
        }

        public override int GetHashCode()
        {
            HashCodeHelper hash = HashCodeHelper.Initialize()
                .Hash(Property)
                .Hash(Parameters)
                .Hash(IsEnabled)
                .Hash(IsActive);

            return hash.Value;
        }

        public static bool operator ==(DistributionMapping lhs, DistributionMapping rhs)
        {
            if (lhs is null || rhs is null) return Equals(lhs, rhs);
            return lhs.Equals(rhs);
        }

        public static bool operator !=(DistributionMapping lhs, DistributionMapping rhs)
        {
            return !(lhs == rhs);
        }

        #endregion

        #region IComparable<DistributionMap> Methods

        /// <summary>
        /// Distribution map compares based on if it is enabled or not.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(DistributionMapping other)
        {
            // Equal mappings compare as 0 and a null other as 1, since Equals(null) is false.
            if (Equals(other)) return 0;

            if (this is null) return -1;
            if (other is null) return 1;

            // Enabled sorts above disabled; mappings that differ in other members but share
            // IsEnabled still compare as 0, so an ascending sort puts disabled ones first and
            // otherwise treats them as ties.
            int enabledComparison = compareBools(IsEnabled, other.IsEnabled);
            if (enabledComparison != 0) return enabledComparison;

            return 0;
        }

        int IComparable<IDistributionMapping>.CompareTo(IDistributionMapping other)
        {
            // An IDistributionMapping that is not a DistributionMapping becomes null here and so
            // compares as 1.
            return CompareTo(other as DistributionMapping);
        }

        private int compareBools(bool a, bool b)
        {
            if (a && !b) return 1;
            if(!a && b) return -1;
            return 0;
        }

        public static bool operator >(DistributionMapping rhs, DistributionMapping lhs)
        {
            // True only when CompareTo returns 1, i.e. the left operand is enabled and the right
            // one is not.
            return rhs.CompareTo(lhs) == 1;
        }

        public static bool operator <(DistributionMapping rhs, DistributionMapping lhs)
        {
            return rhs.CompareTo(lhs) == -1;
        }

        public static bool operator >=(DistributionMapping rhs, DistributionMapping lhs)
        {
            // Two mappings with the same IsEnabled satisfy both >= and <=.
            return rhs.CompareTo(lhs) >= 0;
        }

        public static bool operator <=(DistributionMapping rhs, DistributionMapping lhs)
        {
            return rhs.CompareTo(lhs) <= 0;
        }

        #endregion

        public static DistributionMapping Create<TBase, TProperty>(
                TBase baseObject,
                Expression<Func<TBase, TProperty>> propertyExpression,
                IDistributionParameters distributionParameters,
                string root = "root")
        {
            Ensure.ArgumentNotNull(propertyExpression, nameof(propertyExpression));
            Ensure.ArgumentNotNull(distributionParameters, nameof(distributionParameters));

            // The path text comes from ToSerializableString with the given root, "root" unless
            // supplied.
            return new DistributionMapping
            {
                Property = propertyExpression.ToSerializableString(root),
                Parameters = distributionParameters,
                IsEnabled = true,
                IsActive = true
            };
        }
    }
}
