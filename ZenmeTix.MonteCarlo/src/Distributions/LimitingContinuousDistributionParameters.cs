/*
 * Parameters that wrap a base distribution's parameters and add a Minimum and Maximum cut.
 * Absolute limits, the validator and validation all come from the base, so the base must be set
 * before the validator is used or Validate runs. Minimum and Maximum are clamped to the base's
 * absolute limits when set, and NaN takes the base limit itself. SetLimits pushes new limits to
 * the base before tightening the cut, and equality compares both limits within a tolerance and
 * then the bases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ZenmeTix.Annotations;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenmeTix.MonteCarlo.Distributions {
	abstract public class LimitingContinuousDistributionParameters<T> : DistributionParameterBase, ILimitingContinuousDistributionParameters<T>, IEquatable<LimitingContinuousDistributionParameters<T>>
		where T : IDistributionParameters {

		private T _BaseDistribution;
		private double _Maximum;
		private double _Minimum;

		[JsonIgnore]
		public override string VirtualType { get; }

		/// <summary>
		/// Default cut is [0, +∞); with no base yet, the setters clamp against this object's
		/// absolute limits, which are −∞ and +∞ while the base is null.
		/// </summary>
		protected LimitingContinuousDistributionParameters() {
			Maximum = Double.PositiveInfinity;
			Minimum = 0.0;
		}

		/// <summary>
		/// TypeNameHandling.All writes the concrete type of the base so the generic base can be
		/// read back.
		/// </summary>
		[JsonProperty(TypeNameHandling = TypeNameHandling.All)]
		virtual public T BaseDistribution {
			get
			{
				return _BaseDistribution;
			}
			set
			{
				this.MutateAndNotify(
					ref _BaseDistribution,
					value,
					RaisePropertyChanged);
			}
		}
		/// <summary>
		/// Exposes the typed base through the non-generic interface so chain walkers can follow it.
		/// </summary>
		IDistributionParameters IHasBaseDistributionParameters.BaseDistribution {
			get
			{
				return BaseDistribution;
			}
		}

		/// <summary>
		/// Reads the base's absolute limits; with no base the range is unbounded.
		/// </summary>
		override public double AbsoluteMinimum {
			get
			{
				var baseDistribution = BaseDistribution;
				if (baseDistribution == null) {
					return Double.NegativeInfinity;
				}

				return baseDistribution.AbsoluteMinimum;
			}
		}

		override public double AbsoluteMaximum {
			get
			{
				var baseDistribution = BaseDistribution;
				if (baseDistribution == null) {
					return Double.PositiveInfinity;
				}

				return baseDistribution.AbsoluteMaximum;
			}
		}

		/// <summary>
		/// The base is narrowed first, then the cut is tightened only where it lies outside the new
		/// limits; a cut already inside is kept.
		/// </summary>
		override public void SetLimits(double newAbsoluteMinimum, double newAbsoluteMaximum) {
			BaseDistribution?.SetLimits(newAbsoluteMinimum, newAbsoluteMaximum);

			if (Maximum > newAbsoluteMaximum) {
				Maximum = newAbsoluteMaximum;
			}
			if (Minimum < newAbsoluteMinimum) {
				Minimum = newAbsoluteMinimum;
			}
		}

		virtual public double Maximum {
			get
			{
				return _Maximum;
			}
			set
			{
				// NaN takes the base's absolute maximum and reads the base directly, so it needs a
				// base set; other values are capped at the base's absolute maximum, or this
				// object's with no base: setting 50 against a base maximum of 10 stores 10.
				double newValue = double.IsNaN(value) ?
					BaseDistribution.AbsoluteMaximum : MoreMath.Clamp(
					value,
					double.MinValue,
					(BaseDistribution?.AbsoluteMaximum ?? AbsoluteMaximum));

				this.MutateAndNotify(
					ref _Maximum,
					newValue,
					RaisePropertyChanged);
			}
		}

		virtual public double Minimum {
			get
			{
				return _Minimum;
			}
			set
			{
				// Mirror of Maximum: NaN takes the base's absolute minimum, and other values are
				// raised to at least that minimum.
				double newValue = double.IsNaN(value) ?
					BaseDistribution.AbsoluteMinimum : MoreMath.Clamp(
					value,
					(BaseDistribution?.AbsoluteMinimum ?? AbsoluteMinimum),
					double.MaxValue);

				this.MutateAndNotify(
					ref _Minimum,
					newValue,
					RaisePropertyChanged);
			}
		}

		[JsonIgnore]
		override public Validator<double> Validator {
			get
			{
				return BaseDistribution.Validator;
			}
			set
			{
				var baseDistribution = BaseDistribution;
				baseDistribution.Validator = value;
			}
		}

		/// <summary>
		/// Collects every failing message rather than stopping at the first: base errors, validator
		/// errors for each limit, swapped limits, and limits equal within tolerance.
		/// </summary>
		public override ValidationResult Validate() {
			var baseResult = BaseDistribution.Validate();
			var results = new List<string>();

			if (!baseResult.Success) {
				results.Add(baseResult.Message);
			}

			if (Validator != null) {
				var minResult = Validator(Minimum);
				if (!minResult.Success) {
					results.Add(minResult.Message);
				}

				var maxResult = Validator(Maximum);
				if (!maxResult.Success) {
					results.Add(maxResult.Message);
				}
			}

			if (Maximum < Minimum) {
				results.Add("The limits appear to be switched.");
			}

			if (MoreMath.AlmostEquals(Maximum, Minimum)) {
				results.Add("The limits cannot be equal.");
			}

			return results.ToValidationResult();
		}

		public bool Equals(LimitingContinuousDistributionParameters<T> other) {
			if (other == null) {
				return false;
			}

			// Limits are compared within tolerance before the bases; the base comparison calls
			// Equals on other's base.
			if (MoreMath.AlmostEquals(other.Maximum, Maximum) && MoreMath.AlmostEquals(other.Minimum, Minimum)) {
				return other.BaseDistribution.Equals(BaseDistribution);
			}

			return false;
		}

		public override bool Equals(object obj) {
			return obj is LimitingContinuousDistributionParameters<T>
				&& Equals((LimitingContinuousDistributionParameters<T>)obj);
		}

		public override int GetHashCode() {
			var hash = HashCodeHelper.Initialize();
			hash = hash.Hash(Minimum);
			hash = hash.Hash(Maximum);
			hash = hash.Hash(BaseDistribution);
			return hash.Value;
		}

		public static bool operator ==(LimitingContinuousDistributionParameters<T> lhs, LimitingContinuousDistributionParameters<T> rhs) {
			// Null on either side is settled by Object.Equals: two nulls are equal, one null is
			// not.
			if (lhs is null || rhs is null) {
				return Object.Equals(lhs, rhs);
			}
			//Because of the above check we won't be calling == recursively
			return lhs.Equals(rhs);
		}

		public static bool operator !=(LimitingContinuousDistributionParameters<T> lhs, LimitingContinuousDistributionParameters<T> rhs) {
			return !(lhs == rhs);
		}

	}
}
