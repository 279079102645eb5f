using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Modernizer.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ZenmeTix.Volumetrics.Modernizer.Modernizers_RoseRA
{
    /// <summary>
    /// 1_3_20220913 - Removes duplicate enabled and active distributions for each zone
    /// </summary>
    public static class u1_3_20220913
    {
        /// <summary>
        /// The 1.3.20220913 Prospect version discriminator
        /// </summary>
        public static string ThisVersion = "v1.3.20220913";
        /// <summary>
        /// Update the json file version v1_3_20220913
        /// </summary>
        /// <param name="file">FileData object containing the file to update in memory</param>
        /// <returns></returns>
        public static bool Update(FileData file)
        {
            ModernizerApp app = ModernizerApp.Current;
            app.Log.Information($"Starting {file.Name} Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");

            bool output = false;
            try
            {
                Prospect prospect = JObject.Parse(System.IO.File.ReadAllText(file.Path)).ToObject<Prospect>(ModernizerApp.Current.Serializer);
                var zoneIds = prospect.Data.Zones.Select(x => x.Guid).ToList();
                foreach (var g in zoneIds)
                {
                    // Substring matching on the zone Guid gathers every distribution whose
                    // property path mentions this zone, whatever property it targets.
                    var removeDists = prospect.Distributions.Where(x => x.Property.Contains(g.ToString())).Select(x => x).ToList();
                    // Iterates a copy because the loop body only reads removeDists while entries
                    // are removed from prospect.Distributions.
                    foreach (var d in removeDists.ToList())
                    {
                        // Only distributions that are both enabled and active count as duplicates;
                        // disabled or inactive entries for the same property are kept.
                        var distList = removeDists.Where(x => x.Property == d.Property && x.IsEnabled && x.IsActive).ToList();
                        if (distList.Count > 1)
                        {
                            // Counting down to index 1 keeps the first match and removes the rest,
                            // e.g. three duplicates leave only distList[0].
                            for (int i = distList.Count - 1; i > 0; i--)
                            {
                                prospect.Distributions.Remove(distList[i]);
                            }
                        }
                    }
                }
                // Success is reported only when SaveProspect returns true.
                if (Files.SaveProspect(file.Path, ThisVersion, prospect))
                {
                    ModernizerApp.Current.Log.Information("Finished Prospect Update 1_3_20220913");
                    output = true;
                }
            }
            catch (Exception e)
            {
                app.Log.Error(e, $"Error applying Prospect Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
            }
            return output;
        }
    }
    /// <summary>
    /// 1_3_20221008 - Re-saves the prospect with this version
    /// </summary>
    public static class u1_3_20221008
    {
        /// <summary>
        /// The 1.3.20221008 Prospect version discriminator
        /// </summary>
        public static string ThisVersion = "v1.3.20221008";
        /// <summary>
        /// Update the json file version 1_3_20221008
        /// </summary>
        /// <param name="file">FileData object containing the file to update in memory</param>
        /// <returns></returns>
        public static bool Update(FileData file)
        {
            ModernizerApp.Current.Log.Information($"Starting {file.Name} Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
            bool output = false;
            try
            {
                // These steps make no data change; parsing and saving through the shared
                // serializer rewrites the file in the current model shape with the new version
                // tag.
                Prospect prospect = JObject.Parse(System.IO.File.ReadAllText(file.Path)).ToObject<Prospect>(ModernizerApp.Current.Serializer);
                if (Files.SaveProspect(file.Path, ThisVersion, prospect))
                {
                    ModernizerApp.Current.Log.Information($"Finished Prospect Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
                    output = true;
                }
            }
            catch (Exception e)
            {
                ModernizerApp.Current.Log.Error(e, $"Error applying Prospect Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
            }
            return output;
        }
    }
    /// <summary>
    /// 1_3_20221123 - Re-saves the prospect with this version
    /// </summary>
    public static class u1_3_20221123
    {
        /// <summary>
        /// 1.3.20221123 Prospect version discriminator
        /// </summary>
        public static string ThisVersion = "v1.3.20221123";
        /// <summary>
        /// Update the json file version 1_3_20221123
        /// </summary>
        /// <param name="file">FileData object containing the file to update in memory</param>
        public static bool Update(FileData file)
        {
            ModernizerApp.Current.Log.Information($"Starting {file.Name} Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
            bool output = false;
            try
            {
                Prospect prospect = JObject.Parse(System.IO.File.ReadAllText(file.Path)).ToObject<Prospect>(ModernizerApp.Current.Serializer);
                if (Files.SaveProspect(file.Path, ThisVersion, prospect))
                {
                    ModernizerApp.Current.Log.Information($"Finished Prospect Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
                    output = true;
                }
            }
            catch (Exception e)
            {
                ModernizerApp.Current.Log.Error(e, $"Error applying Prospect Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
            }
            return output;
        }
    }
    /// <summary>
    /// For seperation and migration of crossCheckProductiveAreaSample.
    /// </summary>
    public static class u1_3_20230804
    {
        /// <summary>
        /// 1.3.20230804 Prospect version discriminator
        /// </summary>
        public static string ThisVersion = "v1.3.20230804";
        /// <summary>
        /// Update the json file version 1_3_20230804
        /// </summary>
        /// <param name="file">FileData object containing the file to update in memory</param>
        public static bool Update(FileData file)
        {
            ModernizerApp.Current.Log.Information($"Starting {file.Name} Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
            bool output = false;
            try
            {
                JObject json = JObject.Parse(File.ReadAllText(file.Path));
                Prospect prospect = json.ToObject<Prospect>(ModernizerApp.Current.Serializer);

                // The distribution tokens come from the text just read from disk, while the zone
                // tokens come from the file's original JSON held in memory, so the sampled area
                // value is taken from the pre-upgrade content even if earlier steps have already
                // rewritten the file.
                JArray dists = (JArray)json["Distributions"];
                json = file.OriginalJSON;
                JArray zones = (JArray)json["Data"]["Zones"];
                foreach (var zoneToken in zones)
                {
                    // A missing or unconvertible ProductiveAreaSample becomes NaN rather than
                    // failing, so zones without a sample still get a cross-check value written.
                    double crossCheckProductiveArea = ZenmeTixConvert.ToDouble(zoneToken["Volume"]["NetRockVolume"]["ProductiveAreaSample"], double.NaN);
                    // Zones are keyed by Guid in the prospect, so an unparsable Uid throws and the
                    // whole update is logged as failed with nothing saved.
                    Guid g = Guid.Parse(zoneToken["Uid"].ToString());
                    prospect.Data.Zones[g].Volume.NetRockVolume.CrossCheckProductiveAreaSample = crossCheckProductiveArea;
                    foreach (var dToken in dists)
                    {
                        // A distribution is moved only when its property path names this zone and
                        // both NetRockVolume and ProductiveAreaSample, so samples on other zones
                        // or other volume terms stay in place.
                        if ((dToken["Property"].ToString().Contains(g.ToString())) && 
                            (dToken["Property"].ToString().Contains("NetRockVolume")) && 
                            (dToken["Property"].ToString().Contains("ProductiveAreaSample")))
                        {
                            var dist = dToken.ToObject<DistributionMapping>(ModernizerApp.Current.Serializer);
                            // The replacement renames every ProductiveAreaSample occurrence in the
                            // path, for example "...NetRockVolume.ProductiveAreaSample" becomes
                            // "...NetRockVolume.CrossCheckProductiveAreaSample".
                            dist.Property = dist.Property.Replace("ProductiveAreaSample", "CrossCheckProductiveAreaSample");
                            // The renamed copy is added before the old property is removed by its
                            // path string, so the distribution exists under exactly one name
                            // afterwards.
                            prospect.Distributions.Add(dist);
                            prospect.Distributions.Remove(dToken["Property"].ToString());
                        }
                    }
                }
                if (Files.SaveProspect(file.Path, ThisVersion, prospect))
                {
                    ModernizerApp.Current.Log.Information($"Finished Prospect Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
                    output = true;
                }
            }
            catch (Exception e)
            {
                ModernizerApp.Current.Log.Error(e, $"Error applying Prospect Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
            }
            return output;
        }
    }

    /// <summary>
    /// For First Run
    /// </summary>
    public static class FirstRun
    {
        /// <summary>
        /// Update the json file version FirstRun
        /// </summary>
        /// <param name="file">FileData object containing the file to update in memory</param>
        public static bool Update(FileData file)
        {
            ModernizerApp.Current.Log.Information($"Starting {file.Name} Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
            bool output = false;
            try
            {
                JObject json = JObject.Parse(File.ReadAllText(file.Path));
                // Correlation data is rewritten on the raw JSON before any typed load, so this
                // step works on files the Prospect model may not yet read.
                CorrelationModernizer.Modernize(ref json);
                // The file is written back without a version tag, unlike the versioned steps that
                // go through SaveProspect.
                File.WriteAllText(file.Path, json.ToString());
                output = true;
            }
            catch(Exception e)
            {
                ModernizerApp.Current.Log.Error(e, $"Error Modernizing Correlation in First Run");
                // Returning here skips the finished log line, so it appears only after a
                // successful write.
                return false;
            }

            ModernizerApp.Current.Log.Information($"Finished Prospect Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
            return output;
        }
    }
}
