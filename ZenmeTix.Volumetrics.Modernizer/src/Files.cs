/*
 * Reads version stamps, names and raw JSON from the three kinds of file the modernizer handles,
 * and writes prospects back. GetFileData is the entry point: it picks a file type from the
 * extension, calls the matching version and name readers, asks Helpers.ShouldUpdate for the status
 * and keeps a parsed copy of the content. Each version reader returns 0.0.0 when the stamp is
 * missing or unparseable, so an unstamped file compares below every registered modernizer. Saving
 * goes through SaveProspect, which stamps the version before serializing, while results archives
 * are read and rewritten through TryLoadFromDisk and DumpToDisk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.Volumetrics;
using Newtonsoft.Json.Linq;
using System.IO;
using Newtonsoft.Json;
using ZenmeTix.Volumetrics.Models;
using System.IO.Compression;
using ZenmeTix.MonteCarlo;
using NuGet.Versioning;
using ZenmeTix.Volumetrics.Modernizer.Models;

namespace ZenmeTix.Volumetrics.Modernizer
{
    // File Access Methods for MODERNIZER App
    public static class Files
    {
        /// <summary>
        /// Data must exist at the top level; only a missing Metadata or AppVersion falls back to
        /// 0.0.0. A stamp such as "v1.3.20221123" loses its lowercase v and parses as 1.3.20221123,
        /// and text that fails TryParse also gives 0.0.0.
        /// </summary>
        public static SemanticVersion GetVersionFromFile_Prospect(string filePath)
        {
            var top = JObject.Parse(File.ReadAllText(filePath));
            var metadata = top["Data"]["Metadata"];

            if (metadata == null)
                return new SemanticVersion(0, 0, 0);

            var versionString = metadata["AppVersion"]?.Value<string>() ?? string.Empty;

            if (versionString.StartsWith("v"))
                versionString = versionString.Remove(0, 1);

            if (!string.IsNullOrWhiteSpace(versionString))
                if (SemanticVersion.TryParse(versionString, out var ver))
                    return ver;

            return new SemanticVersion(0, 0, 0);
        }
        /// <summary>
        /// Config files keep their stamp in a top-level Version property rather than under
        /// Metadata.
        /// </summary>
        public static SemanticVersion GetVersionFromFile_Config(string filePath)
        {
            var top = JObject.Parse(File.ReadAllText(filePath));
            var version = top["Version"];

            if (version == null)
                return new SemanticVersion(0, 0, 0);

            var versionString = version?.Value<string>() ?? string.Empty;

            if (versionString.StartsWith("v"))
                versionString = versionString.Remove(0, 1);

            // A bare number with no dot gets a "0.0." prefix, so "20221003" becomes 0.0.20221003,
            // which compares below every registered config modernizer at 1.3.
            if (!versionString.Contains("."))
                versionString = "0.0." + versionString;

            if (!string.IsNullOrWhiteSpace(versionString))
                if (SemanticVersion.TryParse(versionString, out var ver))
                    return ver;

            return new SemanticVersion(0, 0, 0);
        }
        public static SemanticVersion GetVersionFromFile_Results(string filePath)
        {
            var json = "";
            // Entries are read straight from the archive; nothing is written to disk.
            var baseDirectory = Path.GetDirectoryName(filePath);
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator stops a sibling folder from passing the prefix test: with
            // base C:\data\, an entry resolving to C:\data2\x.json is rejected, which a bare
            // C:\data prefix would let through.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            using (var archive = ZipFile.OpenRead(filePath))
            {
                // Each accepted entry overwrites json, so only the last entry that passes the path
                // check is parsed.
                foreach (var e in archive.Entries)
                {
                    // Entries whose resolved path falls outside the archive folder, such as ones
                    // using "..", are skipped rather than read.
                    string entryPath = Path.GetFullPath(Path.Combine(baseDirectory, e.FullName));
                    if (!entryPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        continue;
                    using (var reader = new StreamReader(e.Open()))
                        json = reader.ReadToEnd();
                }
            }

            // If no entry was accepted, json is still empty and JObject.Parse throws; Instance and
            // Data must exist, and only Metadata may be missing.
            var top = JObject.Parse(json);
            var metadata = top["Instance"]["Data"]["Metadata"];

            if (metadata == null)
                return new SemanticVersion(0, 0, 0);

            var versionString = metadata["AppVersion"]?.Value<string>() ?? string.Empty;

            if (versionString.StartsWith("v"))
                versionString = versionString.Remove(0, 1);

            if (!string.IsNullOrWhiteSpace(versionString))
                if (SemanticVersion.TryParse(versionString, out var ver))
                    return ver;

            return new SemanticVersion(0, 0, 0);
        }
        public static string GetProspectNameFromFile(string filePath)
        {
            var top = JObject.Parse(File.ReadAllText(filePath));
            var metadata = top["Data"]["Metadata"];

            if (metadata == null)
                return "";

            var name = metadata["Name"]?.Value<string>() ?? string.Empty;

            return name;
        }
        public static string GetProspectNameFromResultsFile(string filePath)
        {

            // Load the existing legacy prospect from the legacy file
            var result = ITrialDataStorageExt.TryLoadFromDisk<ZenmeTix.Volumetrics.Models.Prospect>(
                filePath,
                ModernizerApp.Current.Serializer.MCSerializerSettings()
                );
            // A load that reports failure yields an empty name instead of an exception.
            if (!result.wasLoaded)
            {
                return "";
            }

            return result.Item2.Data.Metadata.Name;
        }
        public static FileData GetFileData(string filePath)
        {

            var version = new SemanticVersion(0, 0, 0);
            var data = new FileData();
            data.Name = "Test";
            data.Path = filePath;

            // Extension matching is case-sensitive; anything that is neither .rosera nor .zip
            // counts as a config file, whose OldVersion stays 0.0.0 because no version reader is
            // called for it.
            if (filePath.EndsWith(".rosera"))
                data.Type = FileType.ProspectFile;
            else if (filePath.EndsWith(".zip"))
                data.Type = FileType.ResultsFile;
            else
                data.Type = FileType.CustomConfig;

            // Get File Metadata Version
            if (data.Type == FileType.ProspectFile)
                version = GetVersionFromFile_Prospect(filePath);
            if (data.Type == FileType.ResultsFile)
                version = GetVersionFromFile_Results(filePath);

            // The last registered prospect modernizer is the newest only while that list is kept
            // in ascending version order.
            data.NewVersion = Registrations_ProspectModernizer.ProspectModernizers.Last().Item1.ToString();
            data.OldVersion = version.ToString();

            // Get File Name
            if (data.Type == FileType.ProspectFile)
                data.Name = GetProspectNameFromFile(filePath);
            if (data.Type == FileType.ResultsFile)
                data.Name = GetProspectNameFromResultsFile(filePath);

            // ShouldUpdate opens and parses the file again instead of reusing version.
            data.Status = Helpers.ShouldUpdate(filePath, data.Type) ? UpdateStatus.Outdated : UpdateStatus.Current;

            // A results file holds its prospect, as stored, under "Instance" in the archive's last
            // entry; the copy is only for visual comparison.
            if (data.Type == FileType.ResultsFile)
            {
                // The Instance value is cast to JObject, so it must be a JSON object; a missing
                // Instance leaves OriginalJSON null.
                using (var archive = ZipFile.OpenRead(filePath))
                using (var reader = new StreamReader(archive.Entries.Last().Open()))
                    data.OriginalJSON = (JObject)JObject.Parse(reader.ReadToEnd())["Instance"];
            }
            else
                data.OriginalJSON = JObject.Parse(File.ReadAllText(filePath)); // Copy of the File, purely for Visual Comparisons

            return data;
        }
        public static bool SaveProspect(string path, string version, Prospect prospect)
        {
            // Fresh settings are used instead of the app serializer's, so its converters and
            // type-name handling do not apply; output is indented and null properties are left
            // out.
            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore
            };

            try
            {
                // Stamping happens before serialization so the written file carries the version;
                // the passed prospect keeps the stamp even if a later step fails and false is
                // returned.
                prospect.Data.Metadata.SetAppVersion(version);
                var json = JsonConvert.SerializeObject(prospect, settings);
                File.WriteAllText(path, json);

                return true;
            }
            catch (Exception ex)
            {
                ModernizerApp.Current.Log.Error(ex, "Error Saving legacy Prospect Update" + version);
                return false;
            }
        }
        public static bool ExtractProspectToFile(string extractPath, string resultsFilePath)
        {
            var result = ITrialDataStorageExt.TryLoadFromDisk<ZenmeTix.Volumetrics.Models.Prospect>(
                resultsFilePath, 
                ModernizerApp.Current.Serializer.MCSerializerSettings(),
                InstanceOnly: false
                );

            // A failed load writes nothing and returns false; exceptions from serializing or
            // writing are not caught here.
            if (result.wasLoaded)
            {
                var settings = new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore
                };

                var json = JsonConvert.SerializeObject(result.Item2, settings);
                File.WriteAllText(extractPath, json);
            }
            return result.wasLoaded;
        }
        public static bool SaveProspectToResultsFile(string extractPath, string resultsFilePath)
        {
            try
            {
                // The original archive is loaded first for its dataStorage, which DumpToDisk then
                // uses to rewrite the same path as a zip holding the edited prospect.
                var originalResult = ITrialDataStorageExt.TryLoadFromDisk<ZenmeTix.Volumetrics.Models.Prospect>(
                    resultsFilePath,
                    ModernizerApp.Current.Serializer.MCSerializerSettings(),
                    InstanceOnly: false
                    );

                // The extracted file is read with the app serializer, so it must be in the shape
                // that serializer expects.
                var prosFromExtract = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(extractPath)).ToObject<Prospect>(ModernizerApp.Current.Serializer);

                originalResult.dataStorage.DumpToDisk(prosFromExtract, resultsFilePath, ModernizerApp.Current.Serializer, ITrialDataStorageExt.JsonDumpFormat.AsZip);
                return true;
            }
            catch (Exception ex)
            {
                ModernizerApp.Current.Log.Error(ex, "There was an error saving the Prospect into the Results File.");
                return false;
            }

        }
        public static bool InsertVersionIntoFile(string path, string version)
        {
            var wasUpgraded = false;

            var text = File.ReadAllText(path);
            // Parsing and deserializing happen outside any try, so malformed JSON throws to the
            // caller; only the save step reports failure as false.
            var prospect = JObject.Parse(text)
                .ToObject<Prospect>(ModernizerApp.Current.Serializer);

            if (SaveProspect(path, version, prospect))
            {
                wasUpgraded = true;
            }

            return wasUpgraded;
        }
    }
}
