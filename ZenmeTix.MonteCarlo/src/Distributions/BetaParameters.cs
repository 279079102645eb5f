/*
 * Defines two parameter sets for a beta distribution: one fixed by two percentile and value pairs,
 * one by the shape parameters α and β. Each reports its Key as VirtualType, validates its values
 * and copies itself into a new instance of its own type. The protected copy override sends copying
 * through the base type to that typed Copy.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;

namespace ZenmeTix.MonteCarlo.Distributions
{
    /// <summary>
    /// Holds the parameter sets that describe a beta distribution.
    /// </summary>
    public static class BetaParameters
    {
        /// <summary>
        /// Beta distribution given by two percentile and value pairs, by default P90 and P10 with
        /// both values at zero; it is stretched over the range the pairs need.
        /// </summary>
        public class WithPercentiles : PercentilesDistributionParameters, ICopiesByValue<WithPercentiles>
        {
            /// <summary>
            /// Computed from Key, so it is left out of JSON.
            /// </summary>
            [JsonIgnore]
            public override string VirtualType => Key;
            public static string Key = "beta (P90 & P10)";

            public WithPercentiles() : base(0.9d, 0d, 0.1d, 0d) { }
            public WithPercentiles(double percentile1, double value1, double percentile2, double value2) : base(percentile1, value1, percentile2, value2) { }

            /// <summary>
            /// The base checks run first and their failing result is returned as is, so the beta
            /// check only sees values that passed them.
            /// </summary>
            public override ValidationResult Validate()
            {
                var result = base.Validate();
                if (!result.Success)
                {
                    return result;
                }

                return Beta.IsValidParameterSet(Percentile1, Value1, Percentile2, Value2)
                    ? ValidationResult.Successful
                    : new ValidationResult(false, "Invalid parameterization for the Beta");
            }

            /// <summary>
            /// Hides the inherited Copy to return the concrete type; each property is copied by
            /// name in the initializer, so a property added to this class must be added here for
            /// copies to keep it.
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
            /// Lets copying through the base type return the same typed copy.
            /// </summary>
            protected override IDistributionParameters copy() => Copy();
        }

        /// <summary>
        /// Beta distribution on [0, 1] given by its shape parameters α and β.
        /// </summary>
        public class WithAlphaBeta : DistributionParameterBase, ICopiesByValue<WithAlphaBeta>
        {
            [JsonIgnore]
            public override string VirtualType => Key;
            public static string Key = "beta with α, β";

            private double _Alpha;
            private double _Beta;

            public WithAlphaBeta() { }

            public WithAlphaBeta(double alpha, double beta)
            {
                Alpha = alpha;
                Beta = beta;
            }

            public double Alpha
            {
                get => _Alpha;
                set => this.MutateAndNotify(ref _Alpha, value, RaisePropertyChanged, nameof(Alpha));
            }

            public double Beta
            {
                get => _Beta;
                set => this.MutateAndNotify(ref _Beta, value, RaisePropertyChanged, nameof(Beta));
            }

            public override ValidationResult Validate()
            {
                var messages = new List<string>();
                // Fully qualified because inside this class the name Beta refers to the Beta
                // property, not the MathNet type.
                if (!MathNet.Numerics.Distributions.Beta.IsValidParameterSet(Alpha, Beta))
                {
                    messages.Add("Invalid parameterization.");
                }
                return messages.ToValidationResult();
            }

            /// <summary>
            /// Copies α and β through the constructor, and the bounds and validator through the
            /// initializer.
            /// </summary>
            public new WithAlphaBeta Copy()
            {
                return new WithAlphaBeta(Alpha, Beta)
                {
                    AbsoluteMaximum = AbsoluteMaximum,
                    AbsoluteMinimum = AbsoluteMinimum,
                    Validator = Validator,
                };
            }
            protected override IDistributionParameters copy() => Copy();
        }
    }
}
