using System;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.Annotations;
using ZenmeTix.Helpers;

namespace ZenmeTix.MonteCarlo.Distributions {
	static public class DistributionExtensions {
		/// <summary>
		/// 	Not fully tested - do not trust: Does this distribution or any of its wrapped distributions have limits?
		/// </summary>
		static public bool HasLimits(this IDistributionParameters distribution) {
			return distribution
				.GetDistributionParameterChain()
				.Any(x => x.GetType().GetInterfaces().Contains(typeof(ILimitingContinuousDistributionParameters)));
		}

		/// <summary>
		/// 	Not fully tested - do not trust: Gets the limits of the most recent limiting distribution or of one that is discovered from its base distribution chain. If no limiting distribution is found it returns null.
		/// </summary>
		[CanBeNull]
		static public ILimitingContinuousDistributionParameters GetLimits([CanBeNull]this IDistributionParameters distribution) {
			var limitingDistributions = distribution
				?.GetDistributionParameterChain()
				?.OfType<ILimitingContinuousDistributionParameters>();

			if (limitingDistributions != null && limitingDistributions.Any()) {
				return limitingDistributions.First();
			}

			return null;
		}

		/// <summary>
		/// 	Not fully tested - do not trust: Are there limits on this distributions? Set the minimum to the lowest you will allow and the maximum to the largest.
		/// </summary>
		static public bool IsLimited(this ILimitingContinuousDistributionParameters limitedDistributionParameters,
			double allowedMinimum = double.NegativeInfinity,
			double allowedMaximum = double.PositiveInfinity) {
			Ensure.ArgumentNotNull(limitedDistributionParameters, nameof(limitedDistributionParameters));

			return (limitedDistributionParameters.Minimum > allowedMinimum) || (limitedDistributionParameters.Maximum < allowedMaximum);
		}

		/// <summary>
		/// 	Not fully tested - do not trust: Gets the distribution wrapped by the outer most distribution parameters. I.e. gets the second item in the chain of base distributions.
		/// </summary>
		/// <remarks> Example Use case: PercentilesDistributionParameters can not be compared for equality while normal distributionParameters can, so 
		/// if you want to compare equality you can unwrap until you either get two Normal distributions or two things that are not Normal distributions. </remarks>
		static public IDistributionParameters Unwrap(this IDistributionParameters distribution) {
			return distribution.GetDistributionParameterChain().Skip(1).FirstOrDefault();
		}

		/// <summary>
		/// 	Gets a list of distribution parameters where each subsequent item is the base of the previous. The first item is the distribution provided to the method.
		/// </summary>
		static private IEnumerable<IDistributionParameters> GetDistributionParameterChain(this IDistributionParameters distribution) {
			Ensure.ArgumentNotNull(distribution, nameof(distribution));

			var chain = new List<IDistributionParameters>();

			IDistributionParameters current = distribution;
			chain.Add(current);

			while (true) {
				if (!(current is IHasBaseDistributionParameters hasBase)) {
					break;
				}

				current = hasBase.BaseDistribution;
				chain.Add(current);
			}

			return chain;
		}

		/// <summary>
		/// 	Gets the base distribution of the outermost distribution provided. E.g. if you give it a truncated standard deviates distribution it will return the standard deviates distribution that was truncated. 
		/// </summary>
		static public T GetDeepestBase<T>(this IDistributionParameters distribution) where T : class {
			return distribution.GetDeepestBase() as T;
		}

		/// <summary>
		/// 	Gets the base distribution of the outermost distribution provided. E.g. if you give it a truncated standard deviates distribution it will return the standard deviates distribution that was truncated. 
		/// </summary>
		static public IDistributionParameters GetDeepestBase(this IDistributionParameters distribution) {
			Ensure.ArgumentNotNull(distribution, nameof(distribution));

			IDistributionParameters current = distribution;
			while (true) {
				if (!(current is IHasBaseDistributionParameters hasBase)) {
					break;
				}

				current = hasBase.BaseDistribution;
			}

			return current;
		}
	}
}
