/*
 * Defines the uniform parameter sets: explicit Minimum and Maximum, or two percentile–value pairs.
 * The pair form has P99/P01 and P90/P10 subclasses that differ from it only in defaults and key.
 * Uniform.WithParameters turns either form into a ContinuousUniform; for the pair form it extends
 * the straight line through the two percentile points out to cumulative 0 and 1. The pair's values
 * are clamped up to AbsoluteMinimum as they are set, so the order in which limits and values are
 * assigned decides what is stored.
 */
using System;
using System.Collections.Generic;
using ZenmeTix.Extensions;
using ZenmeTix.Json;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo.Distributions
{
    public static class UniformParameters
    {
        /// <summary>
        /// Bounds of the distribution itself; the default constructor gives the range 0 to 1.
        /// </summary>
        public class WithMinMax : DistributionParameterBase, ICopiesByValue<WithMinMax>
        {
            [JsonIgnore]
            public override string VirtualType => Key;
            public static string Key = "uniform";

            double _Minimum;
            double _Maximum;

            public WithMinMax() : this(0d, 1d) { }
            public WithMinMax(double minimum, double maximum)
            {
                Minimum = minimum;
                Maximum = maximum;
            }

            public double Minimum
            {
                get => _Minimum;
                set => this.MutateAndNotify(ref _Minimum, value, RaisePropertyChanged);
            }
            public double Maximum
            {
                get => _Maximum;
                set => this.MutateAndNotify(ref _Maximum, value, RaisePropertyChanged);
            }

            /// <summary>
            /// Base limits are updated first, then the bounds are pulled inside them: Minimum 2 and
            /// Maximum 8 with SetLimits(3, 6) become 3 and 6, while bounds already inside are left
            /// alone.
            /// </summary>
            public override void SetLimits(double newAbsoluteMinimum, double newAbsoluteMaximum)
            {
                base.SetLimits(newAbsoluteMinimum, newAbsoluteMaximum);

                if (newAbsoluteMaximum < Maximum) Maximum = newAbsoluteMaximum;
                if (newAbsoluteMinimum > Minimum) Minimum = newAbsoluteMinimum;
            }

            /// <summary>
            /// Validator judges each bound on its own, so one instance can add two messages; equal
            /// bounds pass the ordering check here.
            /// </summary>
            public override ValidationResult Validate()
            {
                var messages = new List<string>();

                if (Validator != null)
                {
                    var minValidation = Validator.Invoke(Minimum);
                    if (!minValidation.Success) messages.Add(minValidation.Message);

                    var maxValidation = Validator.Invoke(Maximum);
                    if (!maxValidation.Success) messages.Add(maxValidation.Message);
                }

                if (Minimum > Maximum) messages.Add("It appears that the limits are switched.");
                return messages.ToValidationResult();
            }

            public WithMinMax Copy()
            {
                return new WithMinMax
                {
                    AbsoluteMaximum = AbsoluteMaximum,
                    AbsoluteMinimum = AbsoluteMinimum,
                    Validator = Validator,

                    Minimum = Minimum,
                    Maximum = Maximum,
                };
            }
            protected override IDistributionParameters copy() => Copy();
        }

        /// <summary>
        /// Uniform.WithParameters reads the pair as cumulative or exceedance probabilities. Take
        /// P90 = 10 and P10 = 20: the higher value holds the lower percentile, so both percentiles
        /// flip to 0.1 and 0.9. Then width = 10 / 0.8 = 12.5, lower = 10 − 0.1 × 12.5 = 8.75 and
        /// upper = 21.25.
        /// </summary>
        public class WithPercentiles : PercentilesDistributionParameters, ICopiesByValue<WithPercentiles>, IEquatable<WithPercentiles>
        {
            const double DefaultMinimumValue = 0;

            [JsonIgnore]
            public override string VirtualType => Key;
            public static string Key = "uniform (with percentiles)";

            /// <summary>
            /// The body runs after the base constructor, so any Value1 or Value2 set inside the
            /// base constructor is clamped against the AbsoluteMinimum in place before this body
            /// sets it to 0.
            /// </summary>
            public WithPercentiles() : base(0.9d, 0d, 0.1d, 0d) => AbsoluteMinimum = DefaultMinimumValue;
            public WithPercentiles(double percentile1, double value1, double percentile2, double value2) : base(percentile1, value1, percentile2, value2) => AbsoluteMinimum = DefaultMinimumValue;

            /// <summary>
            /// Own backing fields because each set clamps: with AbsoluteMinimum 0, a Value1 of −3
            /// is stored as 0, and lowering the minimum later does not bring back −3.
            /// </summary>
            double _Value1;
            double _Value2;
            public override double Value1
            {
                get => _Value1;
                set => this.MutateAndNotify(ref _Value1, MoreMath.Clamp(value, AbsoluteMinimum, double.MaxValue), RaisePropertyChanged);
            }
            public override double Value2
            {
                get => _Value2;
                set => this.MutateAndNotify(ref _Value2, MoreMath.Clamp(value, AbsoluteMinimum, double.MaxValue), RaisePropertyChanged);
            }

            /// <summary>
            /// Keeps the base verdict as one message and adds its own, so the result can carry
            /// both; values must be strictly positive, which the default instance's two zeros fail.
            /// </summary>
            public override ValidationResult Validate()
            {
                var baseResult = base.Validate();

                var messages = new List<string>();
                if (!baseResult.Success) messages.Add(baseResult.Message);

                if (Value1 <= 0 || Value2 <= 0) messages.Add("Values must be ≥ 0.");

                return messages.ToValidationResult();
            }

            /// <summary>
            /// AbsoluteMinimum must stay ahead of Value1 and Value2 in this initializer, because
            /// the value setters clamp against whatever minimum is current: with a source minimum
            /// of −5 and Value1 −2, putting the values first would store 0.
            /// </summary>
            public new WithPercentiles Copy()
            {
                return new WithPercentiles()
                {
                    AbsoluteMaximum = AbsoluteMaximum,
                    AbsoluteMinimum = AbsoluteMinimum,
                    Validator = Validator,
                    Percentile1 = Percentile1,
                    Percentile2 = Percentile2,
                    Value1 = Value1,
                    Value2 = Value2
                };
            }
            protected override IDistributionParameters copy() => Copy();

            /// <summary>
            /// Tolerant comparison of the four numbers only; Equals(object) accepts any
            /// WithPercentiles, so a P90P10 and a plain WithPercentiles with the same numbers
            /// compare equal.
            /// </summary>
            public bool Equals(WithPercentiles other)
            {
                if (other == null) return false;

                return
                    MoreMath.AlmostEquals(other.Percentile1, Percentile1, MoreMath.Epsilon) &&
                    MoreMath.AlmostEquals(other.Value1, Value1, MoreMath.Epsilon) &&
                    MoreMath.AlmostEquals(other.Percentile2, Percentile2, MoreMath.Epsilon) &&
                    MoreMath.AlmostEquals(other.Value2, Value2, MoreMath.Epsilon);
            }
            public override bool Equals(object obj)
            {
                var other = obj as WithPercentiles;
                return other != null && Equals(other);
            }
            public override int GetHashCode()
            {
                var hash = HashCodeHelper.Initialize();
                hash = hash.Hash(Percentile1);
                hash = hash.Hash(Value1);
                hash = hash.Hash(Percentile2);
                hash = hash.Hash(Value2);
                return hash.Value;
            }

            public static bool operator ==(WithPercentiles lhs, WithPercentiles rhs) => object.Equals(lhs, rhs);
            public static bool operator !=(WithPercentiles lhs, WithPercentiles rhs) => !(lhs == rhs);

            /// <summary>
            /// Subclass defaulting to P99 and P01 with zero values; its new static Key hides the
            /// parent's, and the VirtualType override returns this Key.
            /// </summary>
            public class P99P01 : WithPercentiles, ICopiesByValue<P99P01>
            {
                [JsonIgnore]
                public override string VirtualType => Key;
                public new static string Key = "uniform (P99 & P01)";

                public P99P01() : base(0.99d, 0d, 0.01d, 0d) => AbsoluteMinimum = DefaultMinimumValue;
                public P99P01(double percentile1, double value1, double percentile2, double value2) : base(percentile1, value1, percentile2, value2) => AbsoluteMinimum = DefaultMinimumValue;

                /// <summary>
                /// Without this override the inherited copy() would build a plain WithPercentiles
                /// and lose the P99P01 key.
                /// </summary>
                protected override IDistributionParameters copy() => Copy();

                /// <summary>
                /// Hides the parent's Copy: calling Copy through a WithPercentiles reference still
                /// runs the parent's version and returns the parent type.
                /// </summary>
                public new P99P01 Copy() => new P99P01()
                {
                    AbsoluteMaximum = AbsoluteMaximum,
                    AbsoluteMinimum = AbsoluteMinimum,
                    Validator = Validator,
                    Percentile1 = Percentile1,
                    Percentile2 = Percentile2,
                    Value1 = Value1,
                    Value2 = Value2
                };
            }

            /// <summary>
            /// Same pattern as P99P01; its P90 and P10 defaults match the parent's default
            /// constructor, but it reports its own Key.
            /// </summary>
            public class P90P10 : WithPercentiles, ICopiesByValue<P90P10>
            {
                [JsonIgnore]
                public override string VirtualType => Key;
                public new static string Key = "uniform (P90 & P10)";

                public P90P10() : base(0.90d, 0d, 0.10d, 0d) => AbsoluteMinimum = DefaultMinimumValue;
                public P90P10(double percentile1, double value1, double percentile2, double value2) : base(percentile1, value1, percentile2, value2) => AbsoluteMinimum = DefaultMinimumValue;

                protected override IDistributionParameters copy() => Copy();

                public new P90P10 Copy() => new P90P10()
                {
                    AbsoluteMaximum = AbsoluteMaximum,
                    AbsoluteMinimum = AbsoluteMinimum,
                    Validator = Validator,
                    Percentile1 = Percentile1,
                    Percentile2 = Percentile2,
                    Value1 = Value1,
                    Value2 = Value2
                };
            }
        }
    }
}
