/*
 * Gathers four ways to parameterize a normal distribution: two percentile–value pairs, one
 * percentile point with a mean, mean with standard deviation, and mean with variance. Each nested
 * class exposes a VirtualType string taken from its static Key. Each also builds a field-by-field
 * Copy, which its protected copy override returns as well. The percentile pair inherits its
 * validation; the other three check their own numbers into a ValidationResult. Equality compares
 * only the defining numbers, with a tolerance. The == and != operators go through object.Equals,
 * so null operands never reach the typed Equals. Every constructor sets AbsoluteMinimum from the
 * shared DefaultMinimum.
 */
using System;
using System.Collections.Generic;
using ZenmeTix.Extensions;
using ZenmeTix.Json;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo.Distributions
{
    public static class NormalParameters
    {
        /// <summary>
        /// Never assigned, so it keeps double's default of 0, and every parameter set in this class
        /// starts with AbsoluteMinimum = 0.
        /// </summary>
        private static readonly double DefaultMinimum;

        /// <summary>
        /// Normal parameters given by two percentile–value pairs; the pair properties and their
        /// validation come from PercentilesDistributionParameters, and this class adds its key,
        /// copying and equality.
        /// </summary>
        public class WithPercentiles : PercentilesDistributionParameters, ICopiesByValue<WithPercentiles>
        {
            /// <summary>
            /// VirtualType only mirrors the static Key, so it is left out of the JSON.
            /// </summary>
            [JsonIgnore]
            public override string VirtualType => Key;
            public static string Key = "normal (P90 & P10)";

            /// <summary>
            /// The default is the P90 and P10 pair with both values 0; the body runs after the base
            /// constructor, so AbsoluteMinimum is set only once the base has taken the four
            /// numbers.
            /// </summary>
            public WithPercentiles() : base(0.9d, 0d, 0.1d, 0d) => AbsoluteMinimum = DefaultMinimum;
            public WithPercentiles(double percentile1, double value1, double percentile2, double value2) : base(percentile1, value1, percentile2, value2) => AbsoluteMinimum = DefaultMinimum;

            /// <summary>
            /// The initializer runs after the constructor, so the source's AbsoluteMinimum replaces
            /// the default one; Validator is a delegate reference and ends up shared by source and
            /// copy.
            /// </summary>
            public new WithPercentiles Copy()
            {
                return new WithPercentiles
                {
                    AbsoluteMaximum = AbsoluteMaximum,
                    AbsoluteMinimum = AbsoluteMinimum,
                    Validator = Validator,
                    Percentile1 = Percentile1,
                    Percentile2 = Percentile2,
                    Value1 = Value1,
                    Value2 = Value2,
                };
            }
            /// <summary>
            /// Any call to copy() on a base-typed reference dispatches here and returns the typed
            /// Copy, so the runtime type survives.
            /// </summary>
            protected override IDistributionParameters copy() => Copy();

            /// <summary>
            /// Uses MoreMath.AlmostEquals at MoreMath.Epsilon on each of the four numbers, so tiny
            /// floating differences still count as equal; limits and Validator take no part.
            /// </summary>
            public bool Equals(WithPercentiles other)
            {
                // other == null goes through the overloaded operator and object.Equals, which
                // answers false for a null side without calling back into this method.
                if (other == null) return false;
                return
                    MoreMath.AlmostEquals(other.Percentile1, Percentile1, MoreMath.Epsilon) &&
                    MoreMath.AlmostEquals(other.Value1, Value1, MoreMath.Epsilon) &&
                    MoreMath.AlmostEquals(other.Percentile2, Percentile2, MoreMath.Epsilon) &&
                    MoreMath.AlmostEquals(other.Value2,Value2, MoreMath.Epsilon);
            }
            public override bool Equals(object obj) => obj is WithPercentiles && Equals((WithPercentiles)obj);
            /// <summary>
            /// Hashes the same four numbers that Equals compares, in the same order.
            /// </summary>
            public override int GetHashCode()
            {
                var hash = HashCodeHelper.Initialize();
                hash = hash.Hash(Percentile1);
                hash = hash.Hash(Value1);
                hash = hash.Hash(Percentile2);
                hash = hash.Hash(Value2);
                return hash.Value;
            }

            /// <summary>
            /// object.Equals returns true for two nulls or one shared reference, false when only
            /// one side is null, and otherwise calls lhs.Equals(object).
            /// </summary>
            public static bool operator ==(WithPercentiles lhs, WithPercentiles rhs) => object.Equals(lhs, rhs);
            public static bool operator !=(WithPercentiles lhs, WithPercentiles rhs) => !(lhs == rhs);
        }

        /// <summary>
        /// Normal parameters fixed by one percentile point and the mean; the three numbers are
        /// plain auto-properties, so setting them makes no MutateAndNotify call.
        /// </summary>
        public class WithPercentileMean : DistributionParameterBase, ICopiesByValue<WithPercentileMean>
        {
            [JsonIgnore]
            public override string VirtualType => Key;
            public static string Key = "normal with percentile, mean";

            public WithPercentileMean()
            {
                AbsoluteMinimum = DefaultMinimum;
            }

            public WithPercentileMean(double percentile, double value, double mean)
            {
                AbsoluteMinimum = DefaultMinimum;
                Percentile = percentile;
                Value = value;
                Mean = mean;
            }

            /// <summary>
            /// Percentile is a fraction from 0 to 1, not a percent: 0.5 is the median, and ToString
            /// shows it as P50.
            /// </summary>
            public double Percentile { get; set; }
            public double Value { get; set; }
            public double Mean { get; set; }

            /// <summary>
            /// Collects every failing rule instead of stopping at the first, then folds the
            /// messages into one ValidationResult; the optional Validator is shown only Value, not
            /// Mean.
            /// </summary>
            public override ValidationResult Validate()
            {
                var messages = new List<string>();

                if (Validator != null)
                {
                    var validation = Validator.Invoke(Value);
                    if (!validation.Success) messages.Add(validation.Message);
                }

                // Both ends pass, so 0 and 1 are accepted, while Value and Mean below must be
                // strictly positive.
                if (Percentile < 0 || 1 < Percentile) messages.Add("Percentile must be ≥ 0% and ≤ 100%");
                if (Value <= 0) messages.Add("Value must be > 0");
                if (Mean <= 0) messages.Add("Mean must be > 0");

                return messages.ToValidationResult();
            }

            /// <summary>
            /// Copies the three numbers along with the limits and Validator, the same way
            /// WithPercentiles.Copy does.
            /// </summary>
            public WithPercentileMean Copy()
            {
                return new WithPercentileMean
                {
                    AbsoluteMaximum = AbsoluteMaximum,
                    AbsoluteMinimum = AbsoluteMinimum,
                    Validator = Validator,

                    Mean = Mean,
                    Percentile = Percentile,
                    Value = Value,
                };
            }
            protected override IDistributionParameters copy() => Copy();

            public bool Equals(WithPercentileMean other)
            {
                if (other == null) return false;
                return
                    MoreMath.AlmostEquals(other.Percentile, Percentile, MoreMath.Epsilon) &&
                    MoreMath.AlmostEquals(other.Value, Value, MoreMath.Epsilon) &&
                    MoreMath.AlmostEquals(other.Mean, Mean, MoreMath.Epsilon);
            }
            public override bool Equals(object obj)
            {
                var other = obj as WithPercentileMean;
                return other != null && Equals(other);
            }
            public override int GetHashCode()
            {
                var hash = HashCodeHelper.Initialize();
                hash = hash.Hash(Percentile);
                hash = hash.Hash(Value);
                hash = hash.Hash(Mean);
                return hash.Value;
            }

            public static bool operator ==(WithPercentileMean lhs, WithPercentileMean rhs) => object.Equals(lhs, rhs);
            public static bool operator !=(WithPercentileMean lhs, WithPercentileMean rhs) => !(lhs == rhs);

            /// <summary>
            /// Percentile is scaled by 100 for display: Percentile 0.5, Value 12 and Mean 15 print
            /// "P50 = 12, Mean = 15".
            /// </summary>
            public override string ToString() => $"P{Percentile * 100} = {Value}, Mean = {Mean}";
        }

        /// <summary>
        /// Normal parameters given directly as mean and standard deviation; both properties are
        /// backed by fields and assigned through MutateAndNotify with RaisePropertyChanged.
        /// </summary>
        public class WithMeanStdDev : DistributionParameterBase, ICopiesByValue<WithMeanStdDev>
        {
            [JsonIgnore]
            public override string VirtualType => Key;
            public static string Key = "normal with mean, std dev";

            double _Mean;
            double _StdDev;

            public WithMeanStdDev()
            {
                AbsoluteMinimum = DefaultMinimum;
            }

            public WithMeanStdDev(double mean, double stdDev)
            {
                AbsoluteMinimum = DefaultMinimum;
                // Goes through the property setters, so the initial values take the same
                // MutateAndNotify path as later edits.
                Mean = mean;
                StdDev = stdDev;
            }

            public double Mean
            {
                get => _Mean;
                set => this.MutateAndNotify(ref _Mean, value, RaisePropertyChanged);
            }
            public double StdDev
            {
                get => _StdDev;
                set => this.MutateAndNotify(ref _StdDev, value, RaisePropertyChanged);
            }

            /// <summary>
            /// The optional Validator is shown only Mean; the standard deviation is judged by the
            /// Math.NET check below.
            /// </summary>
            public override ValidationResult Validate()
            {
                var messages = new List<string>();

                if (Validator != null)
                {
                    var validation = Validator.Invoke(Mean);
                    if (!validation.Success) messages.Add(validation.Message);
                }

                // Normal.IsValidParameterSet is the check Math.NET's Normal constructor applies,
                // so a set that passes here can become a Normal without that constructor rejecting
                // it.
                if (!MathNet.Numerics.Distributions.Normal.IsValidParameterSet(Mean, StdDev)) messages.Add("Invalid parameterization.");
                return messages.ToValidationResult();
            }

            public WithMeanStdDev Copy()
            {
                return new WithMeanStdDev
                {
                    AbsoluteMaximum = AbsoluteMaximum,
                    AbsoluteMinimum = AbsoluteMinimum,
                    Validator = Validator,

                    Mean = Mean,
                    StdDev = StdDev,
                };
            }
            protected override IDistributionParameters copy() => Copy();

            public bool Equals(WithMeanStdDev other)
            {
                if (other == null) return false;
                return
                    MoreMath.AlmostEquals(other.Mean, Mean, MoreMath.Epsilon) &&
                    MoreMath.AlmostEquals(other.StdDev, StdDev, MoreMath.Epsilon)
                    ;
            }
            public override bool Equals(object obj)
            {
                var other = obj as WithMeanStdDev;
                return other != null && Equals(other);
            }
            public override int GetHashCode()
            {
                var hash = HashCodeHelper.Initialize();
                hash = hash.Hash(Mean);
                hash = hash.Hash(StdDev);
                return hash.Value;
            }

            public static bool operator ==(WithMeanStdDev lhs, WithMeanStdDev rhs) => object.Equals(lhs, rhs);
            public static bool operator !=(WithMeanStdDev lhs, WithMeanStdDev rhs) => !(lhs == rhs);

            public override string ToString() => $"mean = {Mean}, std deviation = {StdDev}";
        }

        /// <summary>
        /// Normal parameters given as mean and variance; the standard deviation is the square root
        /// of Var, so Var 4 means a standard deviation of 2.
        /// </summary>
        public class WithMeanVar : DistributionParameterBase, ICopiesByValue<WithMeanVar>
        {
            [JsonIgnore]
            public override string VirtualType => Key;
            public static string Key = "normal with mean, variance";

            double _Mean;
            double _Var;

            public WithMeanVar()
            {
                AbsoluteMinimum = DefaultMinimum;
            }
            public WithMeanVar(double mean, double var)
            {
                AbsoluteMinimum = DefaultMinimum;
                Mean = mean;
                Var = var;
            }

            public double Mean
            {
                get => _Mean;
                set => this.MutateAndNotify(ref _Mean, value, RaisePropertyChanged);
            }
            public double Var
            {
                get => _Var;
                set => this.MutateAndNotify(ref _Var, value, RaisePropertyChanged);
            }

            /// <summary>
            /// The optional Validator is shown only Mean; Var must be strictly positive, so a zero
            /// variance is rejected along with negative ones.
            /// </summary>
            public override ValidationResult Validate()
            {
                var messages = new List<string>();

                if (Validator != null)
                {
                    var validation = Validator.Invoke(Mean);
                    if (!validation.Success) messages.Add(validation.Message);
                }

                if (Var <= 0) messages.Add("Variance must be ≥ 0.");
                return messages.ToValidationResult();
            }

            public WithMeanVar Copy()
            {
                return new WithMeanVar
                {
                    AbsoluteMaximum = AbsoluteMaximum,
                    AbsoluteMinimum = AbsoluteMinimum,
                    Validator = Validator,

                    Mean = Mean,
                    Var = Var,
                };
            }
            protected override IDistributionParameters copy() => Copy();

            public bool Equals(WithMeanVar other)
            {
                if (other == null) return false;
                return
                    MoreMath.AlmostEquals(other.Mean, Mean, MoreMath.Epsilon) &&
                    MoreMath.AlmostEquals(other.Var, Var, MoreMath.Epsilon)
                    ;
            }
            public override bool Equals(object obj)
            {
                var other = obj as WithMeanVar;
                return other != null && Equals(other);
            }
            public override int GetHashCode()
            {
                var hash = HashCodeHelper.Initialize();
                hash = hash.Hash(Mean);
                hash = hash.Hash(Var);
                return hash.Value;
            }

            public static bool operator ==(WithMeanVar lhs, WithMeanVar rhs) => object.Equals(lhs, rhs);
            public static bool operator !=(WithMeanVar lhs, WithMeanVar rhs) => !(lhs == rhs);

            public override string ToString() => $"mean = {Mean}, variance = {Var}";
        }
    }
}
