using System.Collections.Generic;

namespace ZenmeTix.MonteCarlo
{
	/// <summary>
	/// Ties a set of variables to the correlation that is used to sample them jointly.
	/// </summary>
	public interface ICorrelatedVariables
	{
		ICorrelation Correlation { get; }
		IList<IVariable> Variables { get; }

		/// <summary>Build, or rebuild, the variable copula.</summary>
		/// <returns><c>True</c> if an adjustment to the correlation matrix was necessary and therefore the copula was built from a new matrix (a new copula where the matrix is called <see cref="Correlation" /> and is of type <see cref="CorrelationDefinition" />).</returns>
		/// <remarks>If the <see cref="ICorrelation">correlation</see> specifies a Spearman Rank Correlation or a Kendall Rank Correlation then it is not possible to ensure that the correlations specified by the user-supplied correlation matrix are maintained in the sampled data and therefore in such a case <see cref="Correlation" /> will become of type <see cref="CustomCorrelationDefinition" />.</remarks>
		bool BuildCopula(System.Random randomSource = null);
		/// <summary>
		/// Draws new correlated samples and writes them to the variables; a copula has to be built
		/// first.
		/// </summary>
		void SampleAndUpdate();
	}
}
