/*
 * Holds the inputs for a Beta-PERT distribution in two forms. BetaPertParameters keeps minimum,
 * likeliest and maximum from its base class, and the nested WithPercentiles keeps two
 * percentile/value pairs plus a likeliest value. Each form validates by taking its base-class
 * result and adding its own checks into one ValidationResult. Each also copies itself by value
 * together with its range limits and validator, and reports a type key through VirtualType.
 * WithPercentiles also defines value equality and hashing over its five numbers, and
 * BetaPert.WithParameters turns either form into a distribution once IsValid passes.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using MathNet.Numerics.Distributions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ZenmeTix.MonteCarlo.Distributions
{
    public class BetaPertParameters
        :
        MinModeMaxDistributionParameters,
        ICopiesByValue<BetaPertParameters>,
        IValidatable
    {
        /// <summary>
        /// Type key returned by VirtualType for the minimum/mode/maximum form.
        /// </summary>
        public static string Key = "beta-pert (min, mode, max)";

        /// <inheritdoc />
        [JsonIgnore]
        public override string VirtualType => Key;

        public BetaPertParameters()
            : base()
        {

        }

        public BetaPertParameters(double minimum, double likeliest, double maximum)
            : base(minimum, likeliest, maximum)
        {
        }

        /// <summary>
        /// Gathers the base message and the shape check into one list so every problem is reported
        /// together. Example: min 0, mode −5, max 10 gives a shared term of −2 and beta ≈ −9.33, so
        /// the Beta-Pert error is added.
        /// </summary>
        public override ValidationResult Validate()
        {
            var result = base.Validate();
            var errors = new List<string>();

            if (!result.Success)
            {
                errors.Add(result.Message);
            }

            var alpha = BetaPert.CalculateAlpha(Minimum, Maximum, Likeliest);
            var beta = BetaPert.CalculateBeta(Minimum, Maximum, Likeliest);

            if (double.IsNaN(alpha) ||
                double.IsNaN(beta) ||
                (alpha < 0d) ||
                (beta < 0d))
            {
                errors.Add("Invalid parameterization for the Beta-Pert");
            }

            return errors.ToValidationResult();
        }

        /// <summary>
        /// Copies the range limits and validator along with the three values, so the copy validates
        /// the same way.
        /// </summary>
        public BetaPertParameters Copy()
        {
            return new BetaPertParameters
            {
                AbsoluteMaximum = AbsoluteMaximum,
                AbsoluteMinimum = AbsoluteMinimum,
                Validator       = Validator,
                Minimum         = Minimum,
                Maximum         = Maximum,
                Likeliest           = Likeliest
            };
        }

        /// <summary>
        /// Routes the base class's copy hook to the typed Copy.
        /// </summary>
        protected override IDistributionParameters copy()
        {
            return Copy();
        }

        /// <summary>
        /// Class for defining a beta-pert distribution using two percentiles and a "likeliest" value.
        /// </summary>
        public class WithPercentiles : PercentilesDistributionParameters, ICopiesByValue<WithPercentiles>, IValidatable, IEquatable<WithPercentiles>
        {
            private double _Likeliest;

            /// <summary>
            /// Key here resolves to the nested class's own static Key rather than the outer one, so
            /// this form reports "beta-pert (percentiles)".
            /// </summary>
            [JsonIgnore]
            public override string VirtualType => Key;

            /// <summary>
            /// Defaults to percentiles 0.99 and 0.01, with both values and the likeliest set to 0.
            /// </summary>
            public WithPercentiles()
                :
                base(0.99, 0d, 0.01, 0d)
            {
                Likeliest = 0d;
            }

            public WithPercentiles(double percentile1, double value1, double likeliest, double percentile2, double value2)
                : base(percentile1, value1, percentile2, value2)
            {
                Likeliest = likeliest;
            }

            public double Likeliest
            {
                get => _Likeliest;
                // Assignment goes through MutateAndNotify with RaisePropertyChanged and the name
                // Likeliest rather than writing the field directly.
                set => this.MutateAndNotify(ref this._Likeliest, value, RaisePropertyChanged, nameof(Likeliest));
            }

            public static string Key = "beta-pert (percentiles)";

            /// <summary>
            /// The copy carries the values as well as the range and validator settings.
            /// </summary>
            public WithPercentiles Copy()
            {
                // Values go through the constructor, then the range limits and validator are set
                // on the new instance.
                return new WithPercentiles(Percentile1,
                                           Value1,
                                           Likeliest,
                                           Percentile2,
                                           Value2)
                {
                    AbsoluteMaximum = AbsoluteMaximum,
                    AbsoluteMinimum = AbsoluteMinimum,
                    Validator       = Validator
                };
            }

            protected override IDistributionParameters copy()
            {
                return this.Copy();
            }

            /// <summary>
            /// Likeliest is checked only against AbsoluteMinimum and AbsoluteMaximum, not against
            /// Value1 or Value2.
            /// </summary>
            public override ValidationResult Validate()
            {
                var result = base.Validate();
                var errors = new List<string>();
                if (!result.Success)
                {
                    errors.Add(result.Message);
                }

                if ((Likeliest < AbsoluteMinimum) ||
                    (Likeliest > AbsoluteMaximum))
                {
                    errors.Add($"The likeliest value must be ≥ {AbsoluteMinimum} and ≤ {AbsoluteMaximum}");
                }

                return errors.ToValidationResult();
            }

            /// <summary>
            /// Compares the five numbers through object.Equals on boxed doubles, where NaN equals
            /// NaN; range limits and validator are not compared.
            /// </summary>
            public bool Equals(WithPercentiles other)
            {
                if (other is null)
                {
                    return false;
                }

                return object.Equals(other.Percentile1, this.Percentile1) &&
                       object.Equals(other.Value1     , this.Value1) &&
                       object.Equals(other.Likeliest  , this.Likeliest) &&
                       object.Equals(other.Percentile2, this.Percentile2) &&
                       object.Equals(other.Value2     , this.Value2);
            }

            public override bool Equals(object obj)
            {
                return (obj is WithPercentiles wpObj) && this.Equals(wpObj);
            }

            /// <summary>
            /// Hashes the same five fields that Equals compares, so equal instances hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                var hashCode = HashCodeHelper.Initialize()
                                .Hash(Percentile1)
                                .Hash(Value1)
                                .Hash(Likeliest)
                                .Hash(Percentile2)
                                .Hash(Value2);

                return hashCode.Value;
            }

            /// <summary>
            /// Two nulls compare equal and one null compares unequal; otherwise the typed Equals
            /// decides.
            /// </summary>
            public static bool operator ==(WithPercentiles lhs, WithPercentiles rhs)
            {
                if ((lhs is null) || (rhs is null))
                {
                    return object.Equals(lhs, rhs);
                }

                return lhs.Equals(rhs);
            }

            public static bool operator !=(WithPercentiles lhs, WithPercentiles rhs)
            {
                return !(lhs == rhs);
            }
        }
    }
}
