/*
 * Holds serializable parameter sets that each describe a lognormal distribution in a different
 * way: by mean and P10-to-P90 ratio, by two percentiles, by a percentile and the mean, by a
 * percentile and a percentile ratio, or by μ and σ. Each set stores its inputs in properties that
 * raise change notifications and checks them in Validate. Each set also compares by value, and
 * every concrete set copies itself field by field. Every constructor sets AbsoluteMinimum to
 * DefaultMinimumValue, so a small positive floor is in place until a caller changes it. Each set's
 * VirtualType returns its Key, which names the parameterization and is kept out of JSON.
 */
using System;
using System.Collections.Generic;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo.Distributions
{
	/// <summary>
	/// Groups the lognormal parameter classes so they share the private DefaultMinimumValue of
	/// 1E-9.
	/// </summary>
	public static class LognormalParameters
	{
		/// <summary>
		/// Default minimum that will be applied in the event that
		/// no explicit minimum is provided.
		/// </summary>
		private static readonly double DefaultMinimumValue = 1E-9;
		
		/// <summary>
		/// Describes the distribution by its mean and the ratio between its P10 and P90 values;
		/// Validate requires Mean above zero and a ratio of at least 1.
		/// </summary>
		public class WithMeanPercentileRatio : DistributionParameterBase,
		                                       IMeanPercentileRatioParameters,
		                                       ICopiesByValue<WithMeanPercentileRatio>,
		                                       IEquatable<WithMeanPercentileRatio>
		{
			/// <summary>
			/// Returned by VirtualType to name this parameterization; as a public static field
			/// rather than a constant, reassigning it changes VirtualType for every instance.
			/// </summary>
			public static string Key = "lognormal (Mean & P10/P90 Ratio)";
			[JsonIgnore]
			public override string VirtualType
			{
				get { return Key; }
			}
			
			private double _Mean;
			private double _PercentileRatio;

			/// <summary>
			/// The parameterless form leaves Mean and PercentileRatio at 0, so a fresh instance
			/// fails Validate until both are set; Copy builds on this form.
			/// </summary>
			public WithMeanPercentileRatio()
			{
				AbsoluteMinimum = DefaultMinimumValue;
			}
			
			public WithMeanPercentileRatio( double mean,
			                                double percentileRatio)
			{
				AbsoluteMinimum = DefaultMinimumValue;
				Mean = mean;
				PercentileRatio = percentileRatio;
			}
			
			public double Mean
			{
				get { return _Mean; }
				set { this.MutateAndNotify( ref _Mean, value, RaisePropertyChanged, nameof( Mean ) ); }
			}
			public double PercentileRatio
			{
				get { return _PercentileRatio; }
				set { this.MutateAndNotify( ref _PercentileRatio, value, RaisePropertyChanged, nameof( PercentileRatio ) ); }
			}

			/// <summary>
			/// Gathers every failed check rather than stopping at the first, so one result can
			/// report the Validator message, the mean and the ratio together.
			/// </summary>
			public override ValidationResult Validate()
			{
				var messages = new List<string>();
				
				// The optional Validator delegate is given Mean only, and its message is kept only
				// when it reports failure.
				if( Validator != null )
				{
					var valResult = Validator( Mean );
					if( !valResult.Success )
					{
						messages.Add( valResult.Message );
					}
				}

				if( Mean <= 0.0 )
				{
					messages.Add( "Mean must be ≥ 0." );
				}
				
				// NaN needs its own test because every comparison with NaN, including NaN < 1.0,
				// is false.
				if( double.IsNaN( PercentileRatio ) || PercentileRatio < 1.0 )
				{
					messages.Add( "Ratio must be ≥ 1." );
				}

				return messages.ToValidationResult();
			}
			
			/// <summary>
			/// Builds through the parameterless constructor, then assigns limits, Validator and
			/// values in the written order; the copy shares the same Validator delegate.
			/// </summary>
			public WithMeanPercentileRatio Copy()
			{
				return new WithMeanPercentileRatio
				{
					AbsoluteMaximum = AbsoluteMaximum,
					AbsoluteMinimum = AbsoluteMinimum,
					Validator = Validator,
					Mean = Mean,
					PercentileRatio = PercentileRatio,
				};
			}
							
			protected override IDistributionParameters copy()
			{
				return Copy();
			} 
			
			public override string ToString()
			{
				return string.Format( "Mean = {0}, P10-to-P90 ratio = {1}",
				                      Mean,
				                      PercentileRatio );
			}
			
			/// <summary>
			/// Compares Mean and PercentileRatio within MoreMath.Epsilon rather than exactly;
			/// limits and Validator take no part in equality.
			/// </summary>
			public bool Equals(WithMeanPercentileRatio other)
			{
				if( other == null ) return false;
				return
					other.Mean.AlmostEquals( this.Mean, MoreMath.Epsilon )
					&& other.PercentileRatio.AlmostEquals( this.PercentileRatio, MoreMath.Epsilon );
			}
			/// <summary>
			/// Any object that is not a WithMeanPercentileRatio, null included, compares unequal.
			/// </summary>
			public override bool Equals(object obj)
			{
				return obj is WithMeanPercentileRatio && Equals( (WithMeanPercentileRatio)obj );
			}
			/// <summary>
			/// Hashes the same two values that Equals compares, through HashCodeHelper's chained
			/// Hash calls.
			/// </summary>
			public override int GetHashCode()
			{
				return HashCodeHelper.Initialize()
					.Hash( this.Mean )
					.Hash( this.PercentileRatio )
					.Value;
			}
			
			/// <summary>
			/// The casts to object keep the null checks from calling this operator again; with
			/// either side null, object.Equals returns true only when both are null.
			/// </summary>
			public static bool operator ==(WithMeanPercentileRatio lhs, WithMeanPercentileRatio rhs)
			{
				if( ( (object)lhs == null || (object)rhs == null ) ) return object.Equals( lhs, rhs );
				return lhs.Equals( rhs );
			}
			public static bool operator !=(WithMeanPercentileRatio lhs, WithMeanPercentileRatio rhs)
			{
				return ! ( lhs == rhs );
			}
		}
		
		/// <summary>
		/// Describes the distribution by two points on its cumulative curve, each a percentile with
		/// its value.
		/// </summary>
		public class WithPercentiles : PercentilesDistributionParameters,
		                               ICopiesByValue<WithPercentiles>
		{
			public static string Key = "lognormal (P90 & P10)";
			[JsonIgnore]
			public override string VirtualType
			{
				get { return Key; }
			}
			
			private double _Value1;
			private double _Value2;
			
			/// <summary>
			/// Passes P90 (0.9) and P10 (0.1) to the base, with both values at 0 until set.
			/// </summary>
			public WithPercentiles() : base( 0.9, 0, 0.1, 0 )
			{
				AbsoluteMinimum = DefaultMinimumValue;
			}
			
			public WithPercentiles(double percentile1,
			                       double value1,
			                       double percentile2,
			                       double value2) : base( percentile1, value1, percentile2, value2 )
			{
				AbsoluteMinimum = DefaultMinimumValue;
			}
			
			public override double Value1
			{
				get { return _Value1; }
				// Passes each assigned value through Clamp with the current AbsoluteMinimum as the
				// lower bound and double.MaxValue as the upper, so the floor in force at
				// assignment time is what applies.
				set { this.MutateAndNotify( ref _Value1, value.Clamp( AbsoluteMinimum, double.MaxValue ), RaisePropertyChanged, nameof( Value1 ) ); }
			}
			
			public override double Value2
			{
				get { return _Value2; }
				set { this.MutateAndNotify( ref _Value2, value.Clamp( AbsoluteMinimum, double.MaxValue ), RaisePropertyChanged, nameof( Value2 ) ); }
			}

			/// <summary>
			/// Runs the base checks first and carries over their message, then adds its own rule
			/// that both values are above zero.
			/// </summary>
			public override ValidationResult Validate()
			{
				var baseResult = base.Validate();
				var messages = new List<string>();
				
				if( !baseResult.Success )
				{
					messages.Add( baseResult.Message );
				}
				
				if( Value1 <= 0 || Value2 <= 0 )
				{
					messages.Add( "Values must be ≥ 0." );
				}

				return messages.ToValidationResult();
			}

			/// <summary>
			/// AbsoluteMinimum is assigned before Value1 and Value2 in the initializer, so the
			/// value setters clamp against the copied floor rather than the constructor's default.
			/// </summary>
			public WithPercentiles Copy()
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
							
			protected override IDistributionParameters copy()
			{
				return Copy();
			} 
			
			/// <summary>
			/// Compares all four percentile and value fields within MoreMath.Epsilon; limits and
			/// Validator are ignored.
			/// </summary>
			public bool Equals(WithPercentiles other)
			{
				if( other == null ) return false;
				return
					other.Percentile1.AlmostEquals( this.Percentile1, MoreMath.Epsilon )
					&& other.Value1.AlmostEquals( this.Value1, MoreMath.Epsilon )
					&& other.Percentile2.AlmostEquals( this.Percentile2, MoreMath.Epsilon )
					&& other.Value2.AlmostEquals( this.Value2, MoreMath.Epsilon );
			}
			/// <summary>
			/// A P99P01 instance passes the is test, so it can compare equal to a plain
			/// WithPercentiles holding the same four values.
			/// </summary>
			public override bool Equals(object obj)
			{
				return obj is WithPercentiles && Equals( (WithPercentiles)obj );
			}
			public override int GetHashCode()
			{
				return HashCodeHelper.Initialize()
					.Hash( this.Percentile1 )
					.Hash( this.Value1 )
					.Hash( this.Percentile2 )
					.Hash( this.Value2 )
					.Value;
			}
			
			public static bool operator ==(WithPercentiles lhs, WithPercentiles rhs)
			{
				if( ( (object)lhs == null || (object)rhs == null ) ) return object.Equals( lhs, rhs );
				return lhs.Equals( rhs );
			}
			public static bool operator !=(WithPercentiles lhs, WithPercentiles rhs)
			{
				return ! ( lhs == rhs );
			}
			
			/// <summary>
			/// Same two-point description, defaulting to P99 and P01 instead of P90 and P10; it
			/// reuses the parent's clamping, validation and equality.
			/// </summary>
			public class P99P01 : WithPercentiles,
			                      ICopiesByValue<P99P01>
			{
				/// <summary>
				/// new hides the parent's Key, so WithPercentiles.Key and P99P01.Key stay separate
				/// strings and VirtualType here returns this one.
				/// </summary>
				public static new string Key = "lognormal (P99 & P01)";
				[JsonIgnore]
				public override string VirtualType
				{
					get { return Key; }
				}
				
				/// <summary>
				/// Calls the parent's four-argument constructor with 0.99 and 0.01 and both values
				/// at 0; the parent constructor already sets AbsoluteMinimum, so this assignment
				/// repeats it.
				/// </summary>
				public P99P01() : base( 0.99, 0, 0.01, 0 )
				{
					AbsoluteMinimum = DefaultMinimumValue;
				}
				
				public P99P01(double percentile1,
			                       double value1,
			                       double percentile2,
			                       double value2) : base(percentile1, value1, percentile2, value2)
				{
					AbsoluteMinimum = DefaultMinimumValue;
				}
				
				/// <summary>
				/// new hides the parent's Copy so the result is typed as P99P01, and the copy
				/// override below sends untyped copies here too; the initializer then overwrites
				/// the 0.99 and 0.01 defaults with this instance's percentiles.
				/// </summary>
				public new P99P01 Copy()
				{
					return new P99P01
					{
						AbsoluteMaximum = AbsoluteMaximum,
						AbsoluteMinimum = AbsoluteMinimum,
						Validator = Validator,
						Percentile1 = Percentile1,
						Percentile2 = Percentile2,
						Value1 = Value1,
						Value2 = Value2,
					} ;
				}
								
				protected override IDistributionParameters copy()
				{
					return Copy();
				} 
			}
		}
		
		/// <summary>
		/// Describes the distribution by one percentile with its value plus the mean; Validate
		/// wants Percentile within 0 to 1 and Value and Mean above zero.
		/// </summary>
		public class WithPercentileMean : DistributionParameterBase,
		                                  IEquatable<WithPercentileMean>,
		                                  IPercentileMeanDistributionParameters
		{
			public static string Key = "lognormal with percentile mean";
			[JsonIgnore]
			public override string VirtualType
			{
				get { return Key; }
			}
			
			private double _Percentile;
			private double _Value;
			private double _Mean;

			public WithPercentileMean()
			{
				AbsoluteMinimum = DefaultMinimumValue;
			}
			
			public WithPercentileMean( double percentile,
			                           double value,
			                           double mean )
			{
				AbsoluteMinimum = DefaultMinimumValue;
				Percentile = percentile;
				Value = value;
				Mean = mean;
			}
			
			public double Percentile
			{
				get { return _Percentile; }
				set { this.MutateAndNotify( ref _Percentile, value, RaisePropertyChanged, nameof( Percentile ) ); }
			}
			public double Value
			{
				get { return _Value; }
				set { this.MutateAndNotify( ref _Value, value, RaisePropertyChanged, nameof( Value ) ); }
			}
			public double Mean
			{
				get { return _Mean; }
				set { this.MutateAndNotify( ref _Mean, value, RaisePropertyChanged, nameof( Mean ) ); }
			}

			public override ValidationResult Validate()
			{
				var messages = new List<string>();
				
				if( Validator != null )
				{
					// Here the Validator delegate checks Value, not Mean.
					var valResult = Validator( Value );
					if( !valResult.Success )
					{
						messages.Add( valResult.Message );
					}
				}

				// Percentile is a fraction, so 0.9 means P90; the bounds 0 and 1 themselves pass.
				if( Percentile < 0.0 || Percentile > 1.0 )
				{
					messages.Add( "Percentile must be ≥ 0% and ≤ 100%" );
				}
				if( Value <= 0.0 )
				{
					messages.Add( "Value must be > 0" );
				}

				if( Mean <= 0.0 )
				{
					messages.Add( "Mean must be > 0" );
				}
				
				return messages.ToValidationResult();
			}
			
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
							
			protected override IDistributionParameters copy()
			{
				return Copy();
			} 
			
			/// <summary>
			/// Compares through object.Equals on boxed doubles, so values must match exactly and
			/// two NaN values count as equal, unlike the tolerance used by most other sets here.
			/// </summary>
			public bool Equals( WithPercentileMean other )
			{
				if( other == null ) return false;
				return
					object.Equals( other.Percentile, Percentile )
					&& object.Equals( other.Value, Value )
					&& object.Equals( other.Mean, Mean );
			}
			public override bool Equals( object obj )
			{
				return obj is WithPercentileMean && Equals( (WithPercentileMean)obj );
			}
			public override int GetHashCode()
			{
				// unchecked makes the multiplications wrap on overflow even if overflow checking
				// is enabled for the build; the two constants are the FNV offset basis and prime.
				unchecked
				{
					int hashCode = (int)2166136261;
					hashCode = ( hashCode * 16777619 ) ^ Percentile.GetHashCode();
					hashCode = ( hashCode * 16777619 ) ^ Value.GetHashCode();
					hashCode = ( hashCode * 16777619 ) ^ Mean.GetHashCode();
					return hashCode;
				}
			}
			
			public static bool operator ==( WithPercentileMean lhs, WithPercentileMean rhs )
			{
				if( ( (object)lhs == null || (object)rhs == null ) ) return object.Equals( lhs, rhs );
				return lhs.Equals( rhs );
			}
			public static bool operator !=( WithPercentileMean lhs, WithPercentileMean rhs )
			{
				return !( lhs == rhs );
			}
			
			/// <summary>
			/// Shows the percentile scaled by 100; for example Percentile 0.9, Value 50 and Mean 40
			/// give "P90 = 50, Mean = 40".
			/// </summary>
			public override string ToString()
			{
				return string.Format( "P{0} = {1}, Mean = {2}",
				                      Percentile * 100,
				                      Value,
				                      Mean );
			}
		}
		
		/// <summary>
		/// Abstract base for a percentile with its value plus the P10:P90 ratio; subclasses decide
		/// which percentile is held.
		/// </summary>
		public abstract class WithPercentileAndPercentileRatio : DistributionParameterBase,
		                                                         IEquatable<WithPercentileAndPercentileRatio>
		{
			private double _Percentile;
			private double _Value;
			private double _PercentileRatio;
			
			public WithPercentileAndPercentileRatio()
			{
				AbsoluteMinimum = DefaultMinimumValue;
			}
			
			public WithPercentileAndPercentileRatio(
				double percentile,
				double value,
				double p10p90ratio )
			{
				AbsoluteMinimum = DefaultMinimumValue;
				Percentile = percentile;
				Value = value;
				PercentileRatio = p10p90ratio;
			}
			
			/// <summary>
			/// The setter is protected, so only a subclass such as P01 chooses the percentile;
			/// outside code sees it as read-only.
			/// </summary>
			public double Percentile
			{
				get { return _Percentile; }
				protected set { this.MutateAndNotify( ref _Percentile, value, RaisePropertyChanged, nameof( Percentile ) ); }
			}
			
			public double Value
			{
				get { return _Value; }
				set { this.MutateAndNotify( ref _Value, value, RaisePropertyChanged, nameof( Value ) ); }
			}

			public double PercentileRatio
			{
				get { return _PercentileRatio; }
				set { this.MutateAndNotify( ref _PercentileRatio, value, RaisePropertyChanged, nameof( PercentileRatio ) ); }
			}

			public override ValidationResult Validate()
			{
				var messages = new List<string>();
				
				if( Validator != null )
				{
					var valResult = Validator( Value );
					if( !valResult.Success )
					{
						messages.Add( valResult.Message );
					}
				}

				if( Percentile < 0.0 || Percentile > 1.0 )
				{
					messages.Add( "Percentile must be ≥ 0% and ≤ 100%" );
				}
				if( Value <= 0.0 )
				{
					messages.Add( "Value must be > 0" );
				}

				// A ratio of exactly 1 is rejected here, while WithMeanPercentileRatio accepts it;
				// NaN is tested separately because comparisons with NaN are false.
				if( double.IsNaN( PercentileRatio ) || PercentileRatio <= 1.0 )
				{
					messages.Add( "Ratio must be > 1." );
				}
				
				return messages.ToValidationResult();
			}
			
			/// <summary>
			/// Compares Percentile, Value and PercentileRatio within MoreMath.Epsilon; limits and
			/// Validator are ignored.
			/// </summary>
			public bool Equals(WithPercentileAndPercentileRatio other)
			{
				if( other == null ) return false;
				return
					other.Percentile.AlmostEquals( this.Percentile, MoreMath.Epsilon )
					&& other.Value.AlmostEquals( this.Value, MoreMath.Epsilon )
					&& other.PercentileRatio.AlmostEquals( this.PercentileRatio, MoreMath.Epsilon );
			}
			public override bool Equals(object obj)
			{
				return obj is WithPercentileAndPercentileRatio && Equals( (WithPercentileAndPercentileRatio)obj );
			}
			public override int GetHashCode()
			{
				return HashCodeHelper.Initialize()
					.Hash( this.Percentile )
					.Hash( this.Value )
					.Hash( this.PercentileRatio )
					.Value;
			}
			
			public static bool operator ==(WithPercentileAndPercentileRatio lhs, WithPercentileAndPercentileRatio rhs)
			{
				if( ( (object)lhs == null || (object)rhs == null ) ) return object.Equals( lhs, rhs );
				return lhs.Equals( rhs );
			}
			public static bool operator !=(WithPercentileAndPercentileRatio lhs, WithPercentileAndPercentileRatio rhs)
			{
				return ! ( lhs == rhs );
			}
			
			/// <summary>
			/// For a P01 with Value 3 and ratio 2 this gives "P1 = 3, P10:P90 = 2".
			/// </summary>
			public override string ToString()
			{
				return string.Format( "P{0} = {1}, P10:P90 = {2}",
				                      Percentile * 100,
				                      Value,
				                      PercentileRatio );
			}
			
			/// <summary>
			/// Fixes the percentile at 0.01; the parameterless form starts at Value 1 and ratio
			/// 1.1, which pass Validate's own range checks.
			/// </summary>
			public class P01 : WithPercentileAndPercentileRatio,
			                   ICopiesByValue<P01>
			{
				public static new string Key = "lognormal with p01, p10:p90";
				[JsonIgnore]
				public override string VirtualType
				{
					get { return Key; }
				}
				
				/// <summary>
				/// Creates an instance and sets the Percentile to 0.01 so that histograms and other tools
				/// can automatically gather the 0.01 percentile from the ModelEvaluator that contains
				/// an instance of this type.
				/// </summary>
				public P01()
				{
					AbsoluteMinimum = DefaultMinimumValue;
					Percentile = 0.01;
					Value = 1;
					PercentileRatio = 1.1;
				}
				
				/// <summary>
				/// Creates an instance and sets the Percentile to 0.01 so that histograms and other tools
				/// can automatically gather the 0.01 percentile from the ModelEvaluator that contains
				/// an instance of this type.
				/// </summary>
				/// <param name="value">
				/// The value to set.
				/// </param>
				/// <param name="p10p90ratio">
				/// The P10:P90 ratio to set.
				/// </param>
				public P01(
					double value,
					double p10p90ratio )
				{
					AbsoluteMinimum = DefaultMinimumValue;
					Value = value;
					PercentileRatio = p10p90ratio;
					// Percentile is set last here; the order has no effect since each setter
					// writes only its own field.
					Percentile = 0.01;
				}
				
				public bool Equals(P01 other)
				{
					if( other == null ) return false;
					return
						other.Percentile.AlmostEquals( this.Percentile, MoreMath.Epsilon )
						&& other.Value.AlmostEquals( this.Value, MoreMath.Epsilon )
						&& other.PercentileRatio.AlmostEquals( this.PercentileRatio, MoreMath.Epsilon );
				}
				public override bool Equals(object obj)
				{
					var other = obj as P01;
					return other != null && Equals( other );
				}
				public override int GetHashCode()
				{
					return HashCodeHelper.Initialize()
						.Hash( this.Percentile )
						.Hash( this.Value )
						.Hash( this.PercentileRatio )
						.Value;
				}
				
				public static bool operator ==(P01 lhs, P01 rhs)
				{
					if( ( (object)lhs == null || (object)rhs == null ) ) return object.Equals( lhs, rhs );
					return lhs.Equals( rhs );
				}
				public static bool operator !=(P01 lhs, P01 rhs)
				{
					return ! ( lhs == rhs );
				}
				
				/// <summary>
				/// Percentile is not copied because the parameterless constructor already sets it
				/// to 0.01, the only value P01's own code assigns; the initializer then replaces
				/// the default Value 1 and ratio 1.1.
				/// </summary>
				public P01 Copy()
				{
					return new P01
					{
						AbsoluteMaximum = AbsoluteMaximum,
						AbsoluteMinimum = AbsoluteMinimum,
						Validator = Validator,
						PercentileRatio = PercentileRatio,
						Value = Value,
					} ;
				}
								
				protected override IDistributionParameters copy()
				{
					return Copy();
				} 
			}
		}
		
		/// <summary>
		/// Describes the distribution directly by μ and σ, the mean and standard deviation of the
		/// logarithm of the variable.
		/// </summary>
		public class WithMuSigma : DistributionParameterBase,
		                           ICopiesByValue<WithMuSigma>,
		                           IEquatable<WithMuSigma>
		{
			public static string Key = "lognormal with μ, σ";
			[JsonIgnore]
			public override string VirtualType
			{
				get { return Key; }
			}
			
			private double _Mu;
			private double _Sigma;
			
			public WithMuSigma()
			{
				AbsoluteMinimum = DefaultMinimumValue;
			}
			
			public WithMuSigma(double mu, double sigma)
			{
				AbsoluteMinimum = DefaultMinimumValue;
				Mu = mu;
				Sigma = sigma;
			}
			
			public double Mu
			{
				get { return _Mu; }
				set { this.MutateAndNotify( ref _Mu, value, RaisePropertyChanged, nameof( Mu ) ); }
			}
			
			public double Sigma
			{
				get { return _Sigma; }
				set { this.MutateAndNotify( ref _Sigma, value, RaisePropertyChanged, nameof( Sigma ) ); }
			}

			public override ValidationResult Validate()
			{
				var messages = new List<string>();
				
				if( Validator != null )
				{
					// The Validator delegate receives Mu, a log-scale location, rather than a
					// value on the distribution's own scale.
					var valResult = Validator( Mu );
					if( !valResult.Success )
					{
						messages.Add( valResult.Message );
					}
				}
				
				// MathNet's LogNormal.IsValidParameterSet decides which μ and σ pairs are
				// accepted; any rejection yields one generic message.
				if( !MathNet.Numerics.Distributions.LogNormal.IsValidParameterSet( Mu, Sigma ) )
				{
					messages.Add( "Invalid parameterization." );
				}
				
				return messages.ToValidationResult();
			}
			
			public WithMuSigma Copy()
			{
				return new WithMuSigma
				{
					AbsoluteMaximum = AbsoluteMaximum,
					AbsoluteMinimum = AbsoluteMinimum,
					Validator = Validator,
					Mu = Mu,
					Sigma = Sigma,
				};
			}
							
			protected override IDistributionParameters copy()
			{
				return Copy();
			} 
			
			/// <summary>
			/// Exact equality through boxed doubles, as in WithPercentileMean, so NaN equals NaN
			/// and no tolerance applies.
			/// </summary>
			public bool Equals(WithMuSigma other)
			{
				if( other == null ) return false;
				return
					object.Equals( other.Mu, Mu )
					&& object.Equals( other.Sigma, Sigma );
			}
			public override bool Equals(object obj)
			{
				return obj is WithMuSigma && Equals( (WithMuSigma)obj );
			}
			public override int GetHashCode()
			{
				unchecked
				{
					int hashCode = (int)2166136261;
					hashCode = ( hashCode * 16777619 ) ^ Mu.GetHashCode();
					hashCode = ( hashCode * 16777619 ) ^ Sigma.GetHashCode();
					return hashCode;
				}
			}
			
			public static bool operator ==(WithMuSigma lhs, WithMuSigma rhs)
			{
				if( ( (object)lhs == null || (object)rhs == null ) ) return object.Equals( lhs, rhs );
				return lhs.Equals( rhs );
			}
			public static bool operator !=(WithMuSigma lhs, WithMuSigma rhs)
			{
				return ! ( lhs == rhs );
			}
			
			public override string ToString()
			{
				return string.Format( "μ = {0}, σ = {1}", Mu, Sigma );
			}
		}
	}
}
