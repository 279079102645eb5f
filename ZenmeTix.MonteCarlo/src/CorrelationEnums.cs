/*
 * Lists correlation measures and the outcomes a correlation consistency adjustment can report.
 */
namespace ZenmeTix.MonteCarlo
{
	public enum CorrelationType { PearsonLinear, SpearmanRank, KendallRank }

	public enum ForceCorrelationConsistencyResult
	{
		NoAdjustments,
		AdjustmentsMadeToUndefinedPairs,
		AdjustmentsMadeToAllPairs,
		UnableToFindSolution
	}
}
