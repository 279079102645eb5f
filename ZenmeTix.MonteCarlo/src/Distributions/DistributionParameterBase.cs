/*
 * Base for distribution parameter objects: holds the absolute limits, an optional value validator
 * and a property-changed event, and leaves the type key, validation and copying to subclasses.
 * Public Copy forwards to the protected copy so subclasses can also offer a typed Copy.
 */
using System;
using System.ComponentModel;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo.Distributions {
	abstract public class DistributionParameterBase : IDistributionParameters {
		private double _AbsoluteMinimum;

		public abstract string VirtualType { get; }

		[JsonProperty]
		virtual public double AbsoluteMinimum {
			get
			{
				return _AbsoluteMinimum;
			}
			protected set
			{
				_AbsoluteMinimum = value;
			}
		}

		/// <summary>
		/// Json.NET calls this by name, so AbsoluteMinimum is written only when negative; zero, the
		/// field default, is left out.
		/// </summary>
		public bool ShouldSerializeAbsoluteMinimum() {
			return AbsoluteMinimum < 0;
		}

		public abstract ValidationResult Validate();

		public virtual void SetLimits(double newAbsoluteMinimum, double newAbsoluteMaximum) {
			AbsoluteMinimum = newAbsoluteMinimum;
			AbsoluteMaximum = newAbsoluteMaximum;
		}

		[JsonIgnore]
		virtual public double AbsoluteMaximum {
			get;
			protected set;
		} = Double.PositiveInfinity;

		[JsonIgnore]
		virtual public Validator<double> Validator {
			get;
			set;
		}

		public IDistributionParameters Copy() {
			return copy();
		}

		abstract protected IDistributionParameters copy();

		public event PropertyChangedEventHandler PropertyChanged;

		protected Action<PropertyChangedEventArgs> RaisePropertyChanged => args => PropertyChanged?.Invoke(this, args);
	}
}
