using System;
using System.Collections.Generic;
using ZenmeTix.Annotations;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo.Distributions {
	public abstract class PercentilesDistributionParameters : DistributionParameterBase, IPercentilesDistributionParameters {
		private double _Percentile1;
		private double _Value1;
		private double _Percentile2;
		private double _Value2;

		protected PercentilesDistributionParameters()
			: this(0.9, 0, 0.1, 0)
		{ }

		/// <summary>
		/// 	Constructor for percentiles class.
		/// </summary>
		/// <param name="percentile1"> first percentile as a value on [0,1] </param>
		/// <param name="value1"> value corresponding to first percentile. </param>
		/// <param name="percentile2"> second percentile as a value on [0,1] </param>
		/// <param name="value2"> value corresponding to second percentile. </param>
		protected PercentilesDistributionParameters(double percentile1, double value1, double percentile2, double value2) {
			Percentile1 = percentile1;
			Value1 = value1;
			Percentile2 = percentile2;
			Value2 = value2;
		}

		/// <summary>
		/// 	First percentile as a value on [0,1]
		/// </summary>
		public double Percentile1 {
			get
			{
				return _Percentile1;
			}
			set
			{
				this.MutateAndNotify(
					ref _Percentile1,
					value,
					RaisePropertyChanged);
			}
		}

		/// <summary>
		/// 	Value corresponding to the first percentile
		/// </summary>
		public virtual double Value1 {
			get
			{
				return _Value1;
			}
			set
			{
				this.MutateAndNotify(
					ref _Value1,
					value,
					RaisePropertyChanged);
			}
		}

		/// <summary>
		/// 	Second percentile as a value on [0,1]
		/// </summary>
		public double Percentile2 {
			get
			{
				return _Percentile2;
			}
			set
			{
				this.MutateAndNotify(
					ref _Percentile2,
					value,
					RaisePropertyChanged);
			}
		}

		/// <summary>
		/// 	Value corresponding to the second percentile.
		/// </summary>
		public virtual double Value2 {
			get
			{
				return _Value2;
			}
			set
			{
				this.MutateAndNotify(
					ref _Value2,
					value,
					RaisePropertyChanged);
			}
		}

		public override void SetLimits(double newAbsoluteMinimum, double newAbsoluteMaximum) {
			base.SetLimits(newAbsoluteMinimum, newAbsoluteMaximum);

			if (Value1 < newAbsoluteMinimum) {
				Value1 = newAbsoluteMinimum;
			}
			if (Value2 > newAbsoluteMaximum) {
				Value2 = newAbsoluteMaximum;
			}
		}

		public override ValidationResult Validate() {
			var results = individualValidations();

			if (Value1 < AbsoluteMinimum || Value2 < AbsoluteMinimum) {
				results.Add(String.Format("Must be ≥ {0}", AbsoluteMinimum));
			}

			if (Value1 > AbsoluteMaximum || Value2 > AbsoluteMaximum) {
				results.Add(String.Format("Must be ≤ {0}", AbsoluteMaximum));
			}

			if (Value1 > Value2) {
				results.Add("The percentile values appear to be switched.");
			}

			if (Percentile1 == Percentile2) {
				results.Add("The percentiles cannot be equal.");
			}

			if (Percentile1 <= 0 || Percentile1 >= 1 || Percentile2 <= 0 || Percentile2 >= 1) {
				results.Add("The percentile values must be > 0% or < 100%");
			}

			return results.ToValidationResult();
		}

		public List<string> individualValidations() {
			var messages = new List<string>();
			if (Validator == null) {
				return messages;
			}

			var result = Validator(Value1);
			if (!result.Success) {
				messages.Add(result.Message);
			}

			result = Validator(Value2);
			if (!result.Success) {
				messages.Add(result.Message);
			}

			return messages;
		}

		public override string ToString() {
			return String.Format("P{0}={1}, P{2}={3}", Percentile1 * 100, Value1, Percentile2 * 100, Value2);
		}
	}
}
