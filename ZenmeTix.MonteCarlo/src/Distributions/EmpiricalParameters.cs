/*
 * Holds the settings of an empirical distribution: paired arrays of values and probabilities,
 * whether the probabilities are weights or discrete probabilities, and how values are
 * interpolated. Each property setter goes through MutateAndNotify with RaisePropertyChanged, so a
 * change raises a property-change notification. Validate gathers every problem it finds into one
 * result instead of stopping at the first. Copy builds a new instance whose arrays are fresh
 * copies rather than shared references.
 */
using ZenmeTix.Utility;
using ZenmeTix.Extensions;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Linq;
using System.Collections.Generic;
using System;

namespace ZenmeTix.MonteCarlo.Distributions
{
    public class EmpiricalParameters : DistributionParameterBase, ICopiesByValue<EmpiricalParameters>
	{
		public static string Key = "empirical";

		/// <summary>
		/// Left out of JSON because it only echoes the static Key.
		/// </summary>
		[JsonIgnore]
		public override string VirtualType { get { return Key; } }

		private ProbabilityType _ProbabilityType = ProbabilityType.Weight;
		/// <summary>
		/// Serialized as the enum member's name rather than its number.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public ProbabilityType ProbabilityType
		{
			get { return _ProbabilityType; }
			set { this.MutateAndNotify(ref _ProbabilityType, value, RaisePropertyChanged); }
		}

		private InterpolationMethod _ValueInterpolationMethod = InterpolationMethod.Linear;
		[JsonConverter(typeof(StringEnumConverter))]
		public InterpolationMethod ValueInterpolationMethod
		{
			get { return _ValueInterpolationMethod; }
			set { this.MutateAndNotify(ref _ValueInterpolationMethod, value, RaisePropertyChanged); }
		}

		private double[] _Probabilities;
		/// <summary>
		/// Gets or sets the peer probabilities. The peer probabilities and peer values need to have
		/// equal lengths.
		/// </summary>
		public double[] Probabilities
		{
			get { return _Probabilities; }
			set { this.MutateAndNotify(ref _Probabilities, value, RaisePropertyChanged); }
		}

		private double[] _Values;
		/// <summary>
		/// Gets or sets the peer values. The peer probabilities and peer values need to have
		/// equal lengths.
		/// </summary>
		public double[] Values
		{
			get { return _Values; }
			set { this.MutateAndNotify(ref _Values, value, RaisePropertyChanged); }
        }

        public override ValidationResult Validate()
        {
            var errors = new List<string>();

            if (Probabilities.IsNullOrEmpty() || Values.IsNullOrEmpty())
            {
                errors.Add($"The distribution is undefined.");
            }

            // If one array is null and the other is not, the null-lifted lengths differ and this
            // error is added. If both are null, the lengths compare equal, so only the undefined
            // error above is reported.
            if (Probabilities?.Length != Values?.Length)
            {
                errors.Add($"There is a mismatch between the values and probabilities.");
            }

            // Only the discrete type must sum to 1 within MoreMath.Epsilon: [0.2, 0.3, 0.5]
            // passes, while [2, 3, 5] fails here but would be accepted as weights.
            if (ProbabilityType == ProbabilityType.DiscreteProbability &&
                Probabilities != null &&
                !MoreMath.AlmostEquals(Probabilities.Sum(), 1, MoreMath.Epsilon))
            {
                errors.Add($"The probabilities don't sum to 100%. Perhaps you meant to use the Weights option?");
            }

            return errors.ToValidationResult();
        }

		/// <summary>
		/// Creates a copy of the parameters instance.
		/// </summary>
		public EmpiricalParameters Copy()
		{
			var copy = new EmpiricalParameters
			{
				AbsoluteMaximum = AbsoluteMaximum,
				AbsoluteMinimum = AbsoluteMinimum,
				Probabilities = new double[Probabilities?.Length ?? 1],
				Values = new double[Values?.Length ?? 1],
				ProbabilityType = ProbabilityType,
				ValueInterpolationMethod = ValueInterpolationMethod,
				Validator = Validator
			};

			// Copying element by element into the new arrays keeps later edits to either
			// instance's arrays from reaching the other.
			Probabilities?.CopyTo(copy.Probabilities, 0);
			Values?.CopyTo(copy.Values, 0);

			return copy;
		}

		protected override IDistributionParameters copy()
		{
			return Copy();
		}
	}
}
