using System;
using System.Linq;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Volumetrics.Wpf
{
    /// <summary>
    /// Switches off the distributions of a zone's inputs that its chosen methods no longer use, so
    /// the simulation stops sampling them; an input view that binds a distribution again turns it
    /// back on.
    /// </summary>
    public static class DistributionMapHelpers
    {
        /// <summary>
        /// Every distribution under the zone's rock volume (its "Volume" data path) of the active
        /// prospect.
        /// </summary>
        public static void MakeRockVolumeDistributionsInactive(Guid zoneGuid)
        {
            var zone = Lookup.GetZone(zoneGuid);
            var volumePath = DataPathHelper.To(zone, "Volume") + ".";
            foreach (var mapping in zone.Prospect.Distributions.Where(x => x.Property.StartsWith(volumePath)))
            {
                mapping.IsActive = false;
            }
        }

        /// <summary>
        /// The distribution of one yield input of the zone, named by its path under Yield (for
        /// example "GasYield.RecoveryEfficiencySample"); nothing happens when it has none.
        /// </summary>
        public static void MakeYieldDistributionInactive(this Guid zoneGuid, string yieldProperty)
        {
            var zone = Lookup.GetZone(zoneGuid);
            var mapping = zone.Prospect.Distributions[DataPathHelper.To(zone, "Yield", yieldProperty)];
            if (mapping != null)
            {
                mapping.IsActive = false;
            }
        }

        /// <summary>
        /// Adds each mapping of <paramref name="source"/> to <paramref name="target"/>, replacing
        /// a mapping there for the same property.
        /// </summary>
        public static void MergeInto(this IDistributionMap source, IDistributionMap target)
        {
            foreach (var mapping in source)
            {
                target.Remove(mapping.Property);
                target.Add(mapping);
            }
        }
    }
}
