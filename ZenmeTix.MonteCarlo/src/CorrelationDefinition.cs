/*
 * Stores two parameter names with rho bounds and flags as an immutable value, and groups such
 * pairs into correlations. Equality and hashing look only at the two names, in order and without
 * case, which governs both Distinct and Contains. FromDefinitions attaches each enabled distinct
 * definition to the correlation already holding one of its names, merges two correlations that a
 * definition links, and opens at most one new correlation per pass. Definitions needing another
 * new correlation are deferred to a recursive pass over the same list. Each correlation then gets
 * an identity matrix with the non-zero DefaultRho values set, and ForceConsistency runs if the
 * check fails.
 */
namespace ZenmeTix.MonteCarlo
{
    using System;
    using Newtonsoft.Json;
    using ZenmeTix.Utility;
    using ZenmeTix.Extensions;
    using ZenmeTix.Helpers;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using MathNet.Numerics.LinearAlgebra;

    [JsonObject]
    public struct CorrelationDefinition : IEquatable<CorrelationDefinition>, ICopiesByValue<CorrelationDefinition>
    {
        public static CorrelationDefinition Undefined = new CorrelationDefinition("UNDEFINED", "UNDEFINED");

        /// <summary>
        /// Null names throw ArgumentNullException. The defaults are rho 0 within [-1, 1], read-only
        /// and enabled, and the bounds are not checked against each other or against DefaultRho.
        /// </summary>
        [JsonConstructor]
        public CorrelationDefinition(
            string primary,
            string secondary,
            bool isReadOnly = true,
            double defaultRho = 0.0d,
            double minimumRho = -1.0d,
            double maximumRho = 1.0d,
            bool isEnabled = true)
        {
            Primary = primary ?? throw new ArgumentNullException(nameof(primary));
            Secondary = secondary ?? throw new ArgumentNullException(nameof(secondary));
            DefaultRho = defaultRho;
            MinimumRho = minimumRho;
            MaximumRho = maximumRho;
            IsReadOnly = isReadOnly;
            IsEnabled = isEnabled;
        }

        [JsonProperty]
        public string Primary { get; }

        [JsonProperty]
        public string Secondary { get; }

        [JsonProperty]
        public bool IsReadOnly { get; }

        [JsonProperty]
        public bool IsEnabled { get; }

        [JsonProperty]
        public double DefaultRho { get; }

        [JsonProperty]
        public double MinimumRho { get; }

        [JsonProperty]
        public double MaximumRho { get; }

        public CorrelationDefinition Copy()
        {
            // IsEnabled is passed so the copy keeps the same enabled state.
            return new CorrelationDefinition(
                Primary,
                Secondary,
                IsReadOnly,
                DefaultRho,
                MinimumRho,
                MaximumRho,
                IsEnabled);
        }

        /// <summary>
        /// Both sides of the OR compare the same two names without case, so the result matches
        /// Equals.
        /// </summary>
        public bool MostlyEquals(CorrelationDefinition other)
        {
            return Equals(other) || string.Equals(other.Primary, Primary, StringComparison.InvariantCultureIgnoreCase) && string.Equals(other.Secondary, Secondary, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Rho values and flags are ignored, so ("load", "rate") equals ("LOAD", "Rate") with any
        /// settings, while ("rate", "load") does not.
        /// </summary>
        public bool Equals(CorrelationDefinition other)
        {
            return string.Equals(other.Primary, Primary, StringComparison.InvariantCultureIgnoreCase) && string.Equals(other.Secondary, Secondary, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj is CorrelationDefinition cast)
            {
                return Equals(cast);
            }

            return false;
        }

        public override int GetHashCode()
        {
            var hash = HashCodeHelper.Initialize();
            // Hashes the names with the same case-insensitive comparison that Equals uses.
            hash = hash.Hash(StringComparer.InvariantCultureIgnoreCase.GetHashCode(Primary));
            hash = hash.Hash(StringComparer.InvariantCultureIgnoreCase.GetHashCode(Secondary));
            return hash.Value;
        }

        public static bool operator ==(CorrelationDefinition lhs, CorrelationDefinition rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(CorrelationDefinition lhs, CorrelationDefinition rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            return Primary + " | " + Secondary;
        }
    }

    public partial class CorrelationList : List<ICorrelation>, ICorrelationList, IValidatable, ICopiesByValue<ICorrelationList>, INotifyPropertyChanged
    {        
        public CorrelationList()
        {
        }

        public CorrelationList(IEnumerable<ICorrelation> initialContents) : base(initialContents)
        {
        }

        public CorrelationList(ICorrelation correl) : base(new[] { correl })
        {
        }

        private bool _IsEnabled;

        [JsonProperty]
        public bool IsEnabled
        {
            get => _IsEnabled;
            set => this.MutateAndNotify(ref _IsEnabled, value, RaisePropertyChanged);
        }

        public ValidationResult Validate()
        {
            return this.ValidateAll();
        }

        ICorrelationList ICopiesByValue<ICorrelationList>.Copy()
        {
            return Copy();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => (args) => PropertyChanged?.Invoke(this, args);

        /// <summary>
        /// A null sequence fails Ensure.ArgumentNotNull, and an empty one returns a new empty list
        /// without grouping.
        /// </summary>
        public static ICorrelationList FromDefinitions(IEnumerable<CorrelationDefinition> definitions, ICorrelationOptions opts = null)
        {
            Ensure.ArgumentNotNull(definitions, nameof(definitions));

            if (!definitions.Any())
            {
                return new CorrelationList();
            }

            return fromDefinitions(definitions, null, opts);
        }

        /// <summary>
        /// Given (A,B), (C,D), (B,C), the first pass opens a correlation for A and B and defers
        /// (C,D) since one was already opened, then adds C through (B,C). The nested pass finds C
        /// and adds D, giving one correlation over A, B, C and D. Each pass places at least its
        /// first definition, so the deferred list shrinks and the recursion ends.
        /// </summary>
        private static ICorrelationList fromDefinitions(IEnumerable<CorrelationDefinition> definitions, ICorrelationList correlations, ICorrelationOptions opts)
        {
            correlations = correlations ?? new CorrelationList();

            bool shouldCreateNew = true;
            var checkLater = new List<CorrelationDefinition>();
            // Distinct runs before the IsEnabled filter, so of two same-named definitions only the
            // first is kept; if that one is disabled, the pair is skipped.
            foreach (var definition in definitions.Distinct().Where(x => x.IsEnabled))
            {
                buildOrAddToCorrelation(correlations, ref shouldCreateNew, checkLater, definition, opts);
            }

            if (checkLater.Any())
            {
                fromDefinitions(checkLater, correlations, opts);
            }

            // The nested pass has already built matrices, and this loop rebuilds each from
            // identity once all definitions are placed.
            foreach (var correlation in correlations)
            {
                buildMatrix(correlation);
            }

            return correlations;
        }

        /// <summary>
        /// Lookups match CodeName with exact, case-sensitive ==, unlike the case-insensitive
        /// Distinct. The == between found correlations compares ICorrelation references, since
        /// Correlation's operator is not chosen for interface-typed operands.
        /// </summary>
        private static void buildOrAddToCorrelation(ICorrelationList correlations, ref bool shouldCreateNew, List<CorrelationDefinition> checkLater, CorrelationDefinition definition, ICorrelationOptions opts)
        {
            var primeCorrelations = correlations.Find(c => c.Parameters.Find(x => x.CodeName == definition.Primary) != null);
            var secondaryCorrelations = correlations.Find(c => c.Parameters.Find(x => x.CodeName == definition.Secondary) != null);

            if (primeCorrelations != null && primeCorrelations == secondaryCorrelations)
            {
                // Contains uses CorrelationDefinition.Equals, so a same-named pair already present
                // is not added again.
                if (primeCorrelations.Definitions.Contains(definition))
                {
                    return;
                }

                primeCorrelations.Definitions.Add(definition);
            }
            else if (primeCorrelations == null && secondaryCorrelations == null)
            {
                if (shouldCreateNew)
                {
                    var newCorr = new Correlation(opts);
                    newCorr.Definitions.Add(definition);
                    newCorr.Parameters.Add(DataPath.Default, definition.Primary);
                    newCorr.Parameters.Add(DataPath.Default, definition.Secondary);

                    (correlations as ICollection<ICorrelation>).Add(newCorr);
                    shouldCreateNew = false;
                }
                else
                {
                    checkLater.Add(definition);
                }
            }
            else if (primeCorrelations != null && secondaryCorrelations == null)
            {
                primeCorrelations.Definitions.Add(definition);
                primeCorrelations.Parameters.Add(DataPath.Default, definition.Secondary);
            }
            else if (primeCorrelations == null && secondaryCorrelations != null)
            {
                secondaryCorrelations.Definitions.Add(definition);
                secondaryCorrelations.Parameters.Add(DataPath.Default, definition.Primary);
            }
            else if (primeCorrelations != null && secondaryCorrelations != null)
            {
                // When the names sit in two correlations, the second one's definitions and
                // parameter names move into the first, the second is removed, and the linking
                // definition is added last.
                foreach (var merged in secondaryCorrelations.Definitions)
                {
                    primeCorrelations.Definitions.Add(merged);
                }

                foreach (var parameter in secondaryCorrelations.Parameters)
                {
                    primeCorrelations.Parameters.Add(DataPath.Default, parameter.CodeName);
                }

                correlations.RemoveAll(c => c == secondaryCorrelations);
                primeCorrelations.Definitions.Add(definition);
            }
        }

        /// <summary>
        /// Rows follow the parameter list order, so with [A, B, C] a definition (A, C, 0.3) sets
        /// cells (0,2) and (2,0) to 0.3. Rho values within 1e-9 of zero are skipped because the
        /// identity already holds 0 there.
        /// </summary>
        private static void buildMatrix(ICorrelation correlation)
        {
            correlation.CorrelationMatrix = Matrix<double>.Build.DenseIdentity(correlation.Parameters.Count);

            foreach (var definition in correlation.Definitions.Where(x => !MoreMath.AreEqual(x.DefaultRho, 0.0d, 1.0e-9)))
            {
                var prime = correlation.Parameters.Find(p => p.CodeName == definition.Primary);
                var second = correlation.Parameters.Find(p => p.CodeName == definition.Secondary);

                int primeInd = correlation.Parameters.IndexOf(prime);
                int secondInd = correlation.Parameters.IndexOf(second);

                correlation.CorrelationMatrix[primeInd, secondInd] = definition.DefaultRho;
                correlation.CorrelationMatrix[secondInd, primeInd] = definition.DefaultRho;
            }

            if (!correlation.IsInternallyConsistent)
            {
                correlation.ForceConsistency();
            }
        }

        /// <summary>
        /// These explicit members forward to List&lt;ICorrelation&gt;'s own methods for callers
        /// holding an ICorrelationList.
        /// </summary>
        void ICorrelationList.AddRange(IEnumerable<ICorrelation> correlations)
        {
            base.AddRange(correlations);
        }

        int ICorrelationList.RemoveAll(Predicate<ICorrelation> predicate)
        {
            return base.RemoveAll(predicate);
        }

        ICorrelation ICorrelationList.Find(Predicate<ICorrelation> match)
        {
            return base.Find(match);
        }
    }
}
