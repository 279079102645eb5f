/*
 * Turns distribution type keys into selection entries for the UI, either from the types a variable
 * may use or from the types a distribution map already holds for a property. It builds an entry
 * only for keys found in Catalog. The allowed types come from an explicit dictionary, else
 * AllowedDistributionProvider, else the running Monte Carlo config. Catalog also gives display
 * titles for parameter objects, and MaybeApplyLimits wraps parameters whose type is in
 * limitableDistributionTypes, using the replaceable limitingDistributionProvider.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf
{
    public static class DistributionService
    {
        /// <summary>
        /// Holds factories rather than instances, so every caller gets a fresh entry whose Mapping
        /// can be set without touching others; labels are rebuilt through UnitService on each call.
        /// A duplicate key in this initializer throws when the class is first used.
        /// </summary>
        static readonly IDictionary<string, Func<DistributionSelectionInfo>> Catalog = new Dictionary<string, Func<DistributionSelectionInfo>>()
        {
            {BetaPertParameters.Key,                        () => new DistributionSelectionInfo("Beta Pert (Min, Mode, Max)",   BetaPertParameters.Key)},
            {EmpiricalParameters.Key,                       () => new DistributionSelectionInfo("Custom Distribution",          EmpiricalParameters.Key)},
            { BetaPertParameters.WithPercentiles.Key,              () => new DistributionSelectionInfo($"Beta Pert ({UnitService.GetPercentileString(0.99)}, Mode, {UnitService.GetPercentileString(0.01)})",  BetaPertParameters.WithPercentiles.Key)},
            {LognormalParameters.WithPercentiles.Key,       () => new DistributionSelectionInfo($"Lognormal ({UnitService.GetPercentileString(0.9)} & {UnitService.GetPercentileString(0.1)})",            LognormalParameters.WithPercentiles.Key)},
            {LognormalParameters.WithPercentiles.P99P01.Key,() => new DistributionSelectionInfo($"Lognormal ({UnitService.GetPercentileString(0.99)} & {UnitService.GetPercentileString(0.01)})",         LognormalParameters.WithPercentiles.P99P01.Key)},
            {LognormalParameters.WithMeanPercentileRatio.Key,() => new DistributionSelectionInfo($"Lognormal (Mean & {UnitService.GetPercentileString(0.1)}:{UnitService.GetPercentileString(0.9)})",         LognormalParameters.WithMeanPercentileRatio.Key)},
            {LognormalParameters.WithPercentileAndPercentileRatio.P01.Key, () => new DistributionSelectionInfo($"Lognormal ({UnitService.GetPercentileString(0.01)} & {UnitService.GetPercentileString(0.1)}:{UnitService.GetPercentileString(0.9)})",         LognormalParameters.WithPercentileAndPercentileRatio.P01.Key)},
            {TriangularParameters.Key,                      () => new DistributionSelectionInfo("Triangular",                   TriangularParameters.Key)},
            {BetaParameters.WithPercentiles.Key,            () => new DistributionSelectionInfo($"Beta ({UnitService.GetPercentileString(0.9)} & {UnitService.GetPercentileString(0.1)})",                 BetaParameters.WithPercentiles.Key)},
            {NormalParameters.WithPercentiles.Key,          () => new DistributionSelectionInfo($"Normal ({UnitService.GetPercentileString(0.9)} & {UnitService.GetPercentileString(0.1)})",               NormalParameters.WithPercentiles.Key)},
            {UniformParameters.WithMinMax.Key,              () => new DistributionSelectionInfo("Uniform",                      UniformParameters.WithMinMax.Key)},
            {UniformParameters.WithPercentiles.P90P10.Key,  () => new DistributionSelectionInfo("Uniform (P90 & P10)",          UniformParameters.WithPercentiles.P90P10.Key)},
            {UniformParameters.WithPercentiles.P99P01.Key,  () => new DistributionSelectionInfo($"Uniform ({UnitService.GetPercentileString(0.99)} & {UnitService.GetPercentileString(0.01)})",          UniformParameters.WithPercentiles.P99P01.Key)},
        };

        /// <summary>
        /// Keys whose parameters MaybeApplyLimits wraps; it includes types with no Catalog entry
        /// because it is matched against a parameter's own VirtualType, not against the catalog.
        /// </summary>
        static readonly IList<string> limitableDistributionTypes = new List<string>()
        {
            LognormalParameters.WithPercentileAndPercentileRatio.P01.Key,
            LognormalParameters.WithMeanPercentileRatio.Key,
            LognormalParameters.WithMuSigma.Key,
            LognormalParameters.WithPercentileMean.Key,
            LognormalParameters.WithPercentiles.Key,
            LognormalParameters.WithPercentiles.P99P01.Key,

            NormalParameters.WithMeanStdDev.Key,
            NormalParameters.WithMeanVar.Key,
            NormalParameters.WithPercentileMean.Key,
            NormalParameters.WithPercentiles.Key,

            BetaParameters.WithAlphaBeta.Key,
            BetaParameters.WithPercentiles.Key,
            BetaPertParameters.WithPercentiles.Key,

            UniformParameters.WithPercentiles.P90P10.Key,
            UniformParameters.WithPercentiles.P99P01.Key
        };

        /// <summary>
        /// Second source in the lookup chain; if it is null or returns null, the lookup falls
        /// through to the app config.
        /// </summary>
        public static Func<IDictionary<string, DistributionInfo>> AllowedDistributionProvider { get; set; }

        public static IEnumerable<DistributionSelectionInfo> DistributionsFor(string variableName, IDictionary<string, DistributionInfo> allowedDistributions = null)
        {
            List<string> virtualTypes = new List<string>();

            // The order is the argument, then the provider, then the config; the result is empty
            // only when all three give null.
            allowedDistributions = allowedDistributions ?? AllowedDistributionProvider?.Invoke() ?? ZenmeTixApp.CurrentMonteCarlo.Config.AllowedDistributions;
            if (allowedDistributions == null)
            {
                return Enumerable.Empty<DistributionSelectionInfo>();
            }

            // A variable with no entry gives an empty sequence, not an error.
            if (allowedDistributions.TryGetValue(variableName, out var info))
            {
                virtualTypes.AddRange(info.Distributions);
            }

            // Keys unknown to Catalog are dropped, and duplicates collapse to one entry.
            return virtualTypesToSelectionInfos(virtualTypes);
        }

        public static string DescriptionFor(string variableName, IDictionary<string, DistributionInfo> allowedDistributions = null)
        {
            allowedDistributions = allowedDistributions ?? AllowedDistributionProvider?.Invoke() ?? ZenmeTixApp.CurrentMonteCarlo.Config.AllowedDistributions;
            if (allowedDistributions == null)
            {
                return "";
            }

            // Uses the same fallback chain as DistributionsFor; an unknown variable or no source
            // at all gives an empty string.
            if (allowedDistributions.TryGetValue(variableName, out var info))
            {
                return info.Description;
            }

            return "";
        }

        public static IEnumerable<DistributionSelectionInfo> DistributionsFromMap(IDistributionMap map, string propertyPath, bool shouldGetMappings = false)
        {
            // Property paths match case-insensitively, and entries without parameters are skipped;
            // each entry is reduced to the VirtualType of GetDeepestBase(), so Catalog is looked
            // up by that type rather than by the entry's own parameters type.
            var infos = virtualTypesToSelectionInfos(map
                .Where(x => string.Equals(x.Property, propertyPath, StringComparison.InvariantCultureIgnoreCase) && x.Parameters != null)
                .Select(x => x.Parameters.GetDeepestBase().VirtualType));

            if(shouldGetMappings)
            {
                // infos is a concrete list, so the Mapping set here stays on the returned objects;
                // a lazily built sequence would create fresh entries on each pass and lose it.
                foreach (var info in infos)
                {
                    // When several map entries share a type, the first one in map order becomes
                    // the Mapping.
                    info.Mapping = map.FirstOrDefault(y => y.Property == propertyPath && y.Parameters != null && y.Parameters.GetDeepestBase().VirtualType == info.VirtualType);
                }
            }

            return infos;
        }

        static IEnumerable<DistributionSelectionInfo> virtualTypesToSelectionInfos(IEnumerable<string> virtualTypes)
        {
            // Filled eagerly, so every enumeration of the result returns the same objects.
            IList<DistributionSelectionInfo> results = new List<DistributionSelectionInfo>();

            foreach (var virtualType in virtualTypes.Distinct())
            {
                if (Catalog.TryGetValue(virtualType, out var selectionInfoCreator))
                {
                    results.Add(selectionInfoCreator());
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the Catalog label for the deepest base type of the parameters, or an empty
        /// string when that type has no entry; a throwaway entry is created only to read its name.
        /// </summary>
        public static string ConvertKeyToTitle(IDistributionParameters parameters)
        {
            var title = string.Empty;
            var key = parameters.GetDeepestBase().VirtualType;

            if (Catalog.TryGetValue(key, out var creator))
            {
                title = creator.Invoke().DisplayName;
            }

            return title;
        }

        /// <summary>
        /// Replaceable hook; by default it wraps the parameters in spiking parameters, with NaN for
        /// both extra arguments.
        /// </summary>
        public static Func<IDistributionParameters, ILimitingContinuousDistributionParameters> limitingDistributionProvider = x => SpikingDistributionParameters.CreateNew(x, double.NaN, double.NaN);

        /// <summary>
        /// Types outside limitableDistributionTypes, e.g. Triangular, come back unchanged. Listed
        /// types, such as Normal with percentiles, come back as whatever
        /// limitingDistributionProvider returns. The match uses the parameters' own VirtualType,
        /// with exact, case-sensitive comparison.
        /// </summary>
        public static IDistributionParameters MaybeApplyLimits<T>(this T parameters)
             where T : IDistributionParameters
        {
            if(limitableDistributionTypes.Contains(parameters.VirtualType))
            {
                return limitingDistributionProvider.Invoke(parameters);
            }
            return parameters;
        }
    }
}
