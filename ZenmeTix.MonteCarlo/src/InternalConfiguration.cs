/*
 * Supplies container registrations for the Monte Carlo module. Default scans loaded assemblies for
 * non-generic IDistributionParameters implementations, and GetCollectionTypeRegistrations hands
 * that list to the container as one collection registration under the interface. No single-type
 * registrations are produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZenmeTix.Bootstrapper;
using ZenmeTix.MonteCarlo.Distributions;

namespace ZenmeTix.MonteCarlo
{
    public sealed class InternalConfiguration : IInternalConfiguration
    {
        /// <summary>
        /// Each read runs a fresh assembly scan and returns a new instance. IsGenericType excludes
        /// both open and closed generic types.
        /// </summary>
        public static InternalConfiguration Default
        {
            get
            {
                return new InternalConfiguration
                {
                    DistributionParameters = AppDomainAssemblyTypeScanner
                        // Collect all non-generic IDistributionParameters.
                        .TypesOf<IDistributionParameters>()
                        .Where(x => !x.IsGenericType)
                        .ToList()
                };
            }
        }

        public IList<Type> DistributionParameters { get; set; }

        public IEnumerable<TypeRegistration> GetTypeRegistations()
        {
            return Enumerable.Empty<TypeRegistration>();
        }

        /// <summary>
        /// DistributionParameters is read when this is called, so the container sees whatever the
        /// list holds at that moment. The registration also passes "Key" and Lifetime.PerContainer.
        /// </summary>
        public IEnumerable<CollectionTypeRegistration> GetCollectionTypeRegistrations()
        {
            // Type | And List of Types
            return new[]
            {
                new CollectionTypeRegistration(
                    typeof(IDistributionParameters),
                    DistributionParameters,
                    "Key",
                    Lifetime.PerContainer),
            };
        }
    }
}
