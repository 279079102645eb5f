using ZenmeTix.Annotations;
using ZenmeTix.Json;
using ZenmeTix.ReactiveList;
using ZenmeTix.Utility;
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace ZenmeTix.MonteCarlo
{
	/// <summary>
	/// Deserialised as CorrelationOptions through the converter, since the interface cannot be
	/// created itself.
	/// </summary>
	[JsonConverter(typeof(ConcreteImplConverter<CorrelationOptions>))]
	public interface ICorrelationOptions
	{
		/// <summary>If ≥ zero, coefficients lying outside of -1 + this number and 1 - this number will be adjusted to that range as an improvement over boolean bounds checking (inclusive) coefficients will occur.  There will always be N + 1 iterations where N is the value of this property.</summary>
		[JsonProperty]
		Double ExtremesAdjustment_MaximumDeviation { get; set; }

		/// <summary>If ≥ 2, coefficients lying outside of -1 + <see cref="ExtremesAdjustment_MaximumDeviation" /> and 1 - <see cref="ExtremesAdjustment_MaximumDeviation" /> will be adjusted to that range in this number of incremental steps as an improvement over boolean bounds checking (inclusive) coefficients.  There will always be N + 1 iterations where N is the value of this property.</summary>
		/// <seealso cref="ExtremesAdjustment_MaximumDeviation" />
		[JsonProperty]
		UInt32 ExtremesAdjustment_MaximumSteps { get; set; }

		/// <summary>The Higham NCM algorithm implementation will be given this value as its "Maximal Number of Iterations" </summary>
		/// <remarks>Higham recommends this is no less than 100</remarks>
		[JsonProperty]
		UInt32 HighamNCM_MaximumIterations { get; set; }

		/// <summary>The Higham NCM algorithm implementation will be given this value as its "Minimum Eigenvalue" </summary>
		/// <remarks>Higham recommends this is no less than 0.0001</remarks>
		[JsonProperty]
		Double HighamNCM_MinimumEigenvalue { get; set; }

		/// <summary>The Higham NCM algorithm implementation will be given this value as its "Tolerance" </summary>
		/// <remarks>Higham recommends this is no less than sqrt(2.2041E-16)</remarks>
		[JsonProperty]
		Double HighamNCM_Tolerance { get; set; }

		/// <summary>
		/// The coefficient that is applied between arrays when they are expanded.
		/// </summary>
		[JsonProperty]
		Double ArrayExpansion_InterArrayCorrelationCoefficient { get; set; }

		[JsonProperty]
		bool CorrelationsAreEnabled { get; set; }

		/// <summary>
		/// Despite the parameter name, the argument is the object this instance's values are copied
		/// into.
		/// </summary>
		void CopyTo (ICorrelationOptions source);
	}
}
