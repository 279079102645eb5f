/*
 * Holds a triangular distribution's minimum, likeliest and maximum values, relying on the
 * min-mode-max base for storage and checks and adding a JSON-ignored type key and a typed copy.
 */
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo.Distributions
{
	public class TriangularParameters : MinModeMaxDistributionParameters,
	                                    ICopiesByValue<TriangularParameters>
	{
		public static string Key = "triangular";
		[JsonIgnore]
		public override string VirtualType
		{
			get { return Key; }
		}
		
		public TriangularParameters()
		{
		}
		
		public TriangularParameters(double minimum, double likeliest, double maximum) : base( minimum, likeliest, maximum )
		{
		}
		
		/// <summary>
		/// Limits are assigned before the three values in the initializer, and the copy shares the
		/// same Validator delegate.
		/// </summary>
		public TriangularParameters Copy()
		{
			return new TriangularParameters
			{
				AbsoluteMaximum = AbsoluteMaximum,
				AbsoluteMinimum = AbsoluteMinimum,
				Validator = Validator,
				Minimum = Minimum,
				Maximum = Maximum,
				Likeliest = Likeliest,
			};
		}
						
		protected override IDistributionParameters copy()
		{
			return Copy();
		} 
	}
}
