/*
 * Contract for turning a distribution parameter set into a distribution, untyped or as T, with an
 * optional random source; both methods may return null.
 */
using MathNet.Numerics.Distributions;
using ZenmeTix.Annotations;
using ZenmeTix.MonteCarlo.Distributions;
using System;
using System.Runtime.CompilerServices;

namespace ZenmeTix.MonteCarlo
{
	public interface IDistributionFactory
	{
		[CanBeNull]
		IDistribution CreateDistribution(IDistributionParameters parameters, Random randomSource = null);
		[CanBeNull]
		T CreateDistribution<T> (IDistributionParameters parameters, Random randomSource = null) where T : class, IDistribution;
	}
}
