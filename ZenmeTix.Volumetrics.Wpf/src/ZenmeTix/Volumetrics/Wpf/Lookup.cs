/*
 * Static helpers that reach the running Volumetrics app through ZenmeTixApp.GetCurrent and its
 * active prospect. They return the app config, the active prospect, a zone, the rock volume model
 * a zone's evaluation method selects, and product flags summed over a set of zones. No state is
 * held here. Each call resolves the current app and active prospect again, so results follow
 * whichever prospect is active at call time.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using System;
using System.Collections.Generic;

namespace ZenmeTix.Volumetrics.Wpf
{
    public static class Lookup
    {
        public static AppConfig GetAppConfig()
        {
            // The `as` cast yields null instead of throwing when Config is not an AppConfig.
            return ZenmeTixApp.GetCurrent<Volumetrics.App>().Config as AppConfig;
        }

        public static Prospect ActiveProspect()
        {
            return ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active as Prospect;
        }

        public static Zone GetZone(Guid guid)
        {
            return ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones[guid] as Zone;
        }

        /// <summary>
        /// Picks the zone's rock volume model from its RockVolumeEvaluationMethod and returns it
        /// with its runtime type. Any method not listed below gives (null, null).
        /// </summary>
        public static (IRockVolumeModel, Type) GetRockVolumeModel(Guid zoneGuid)
        {
            Zone playSegment = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones[zoneGuid] as Zone;

            if (playSegment.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AreaXNet)
            {
                return (playSegment.Volume.AreaXNetPayRockVolume, playSegment.Volume.AreaXNetPayRockVolume.GetType());
            }
            else if (playSegment.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.NetRockVolume)
            {
                return (playSegment.Volume.NetRockVolume, playSegment.Volume.NetRockVolume.GetType());
            }
            else if (playSegment.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth
                || playSegment.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth
                || playSegment.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDGRV)
            {
                return (playSegment.Volume.AvDRockVolume, playSegment.Volume.AvDRockVolume.GetType());
            }
            return (null, null);
        }

        /// <summary>
        /// Returns (oil, gas, CO2) flags that are true if any listed zone has that product. For
        /// example, zone A with primary oil and zone B with only CO2 give (true, false, true). An
        /// empty list gives all false.
        /// </summary>
        public static (bool, bool, bool) HasPrimaryProducts(List<Guid> zoneGuids)
        {
            bool hasOil = false;
            bool hasGas = false;
            bool hasCO2 = false;

            foreach (var guid in zoneGuids)
            {
                // The active prospect is resolved again for each check, so every zone guid must
                // exist in the currently active prospect.
                if (Products.HasPrimaryOil(ActiveProspect().Data.Zones[guid].ProductIdentification.Products))
                {
                    hasOil = true;
                }
                if (Products.HasPrimaryGas(ActiveProspect().Data.Zones[guid].ProductIdentification.Products))
                {
                    hasGas = true;
                }
                if (Products.HasCO2(ActiveProspect().Data.Zones[guid].ProductIdentification.Products))
                {
                    hasCO2 = true;
                }
            }
            return (hasOil, hasGas, hasCO2);
        }
    }
}
