using ZenmeTix.Utility;
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Generic;

namespace ZenmeTix.MonteCarlo
{
	/// <summary>
	/// A correlation matrix together with its options, parameter list and consistency repair.
	/// </summary>
	public interface ICorrelation : IValidatable, ICopiesByValue<ICorrelation>
	{
		ICorrelationOptions Options { get; }
		/// <summary>Gets the correlations self-reported by the distributions in a simulation.</summary>
		/// <remarks>A simulation - a list of <see cref="IMonteCarloPortfolio&lt;Distribution,TestResults,TestBook,TestBookResult&gt;.Distributions"/> - usually knows how its distributions are correlated.  Assuming that correlation is coming from or defined in a file somewhere, the implementers of <see cref="IDistributionParameters"/> will import and take on the correlation data and part of that job is to include their <see cref="CorrelationDefinition"/> in this list.  They must also check that their lists don't already contain it.</remarks>
		IList<CorrelationDefinition> Definitions { get; }
		/// <summary>
		/// Has to stay in line with Parameters; use ForceConsistency after changing either one.
		/// </summary>
		Matrix<double> CorrelationMatrix { get; set; }
		CorrelationType CorrelationType { get; set; }
		/// <summary>Gets or sets all the custom correlation parameters.</summary>
		/// <remarks>Although the collection is indexable and it's bounds can be deduced, one should not calculate a position in the collection from some row–column pair, because <see cref="CorrelatedParameterInfoList.Add"/> automatically sorts in order maintain a principled order of <see cref="CorrelatedParameterInfo"/> > <see cref="CorrelatedParameterInfo.Property1"/> > <see cref="CorrelatedParameterInfo.Property2"/>.</remarks>
		CorrelatedParameterInfoList Parameters { get; set; }
		/// <summary>
		/// Reports whether the coefficients currently form a valid correlation matrix.
		/// </summary>
		bool IsInternallyConsistent { get; }
		/// <summary>Adjusts <see cref="CorrelationMatrix"/> and other parameters as needed to restore internal consistency.</summary>
		/// <remarks>If <see cref="Parameters"/> > <see cref="CorrelatedParameterInfo.CorrelationCoefficient"/>, the <see cref="CorrelatedParameterInfo "/>at row <b>i</b> ≠ column <b>j</b>, is validated and determined to be out of bounds, the other coefficients in the matrix column <b>j</b> row <b>i</b>, for all <b>i</b> ≠ <b>j</b>, are scaled towards zero until they become valid.  Furthermore and recursively the other coefficients in row <b>i</b> column <b>k</b>, for all <b>i</b> ≠ <b>k</b>, are scaled towards zero until they become valid, and so on</remarks>
		ForceCorrelationConsistencyResult ForceConsistency((int, int)? current = null);

		/// <summary>Returns <c>True</c> if these two correlations are mostly equal in that differences between correlation coefficients should be ignored.</summary>
		bool MostlyEquals(ICorrelation other);

		/// <summary>
		/// Switches this correlation on or off without removing it.
		/// </summary>
		bool IsEnabled { get; set; }
		/// <summary>
		/// Copies this instance's state onto the target that is passed in.
		/// </summary>
		void CopyInternals(ICorrelation target);
	}

	/// <summary>
	/// A list of correlations that raises change notifications and can be validated and copied as a
	/// whole.
	/// </summary>
	public interface ICorrelationList : IList<ICorrelation>, IValidatable, ICopiesByValue<ICorrelationList>, System.ComponentModel.INotifyPropertyChanged
	{
		bool IsEnabled { get; set; }
		void AddRange(IEnumerable<ICorrelation> correlations);
		/// <inheritdoc cref="List{T}.RemoveAll(Predicate{T})" />
		int RemoveAll(System.Predicate<ICorrelation> predicate);

		ICorrelation Find(System.Predicate<ICorrelation> match);
	}
}
