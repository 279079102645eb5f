/*
 * Reads recorded per-trial property values out of a trial data storage, and saves or restores a
 * tracked instance together with its storage as JSON, BSON or a zipped JSON file. GetStates and
 * GetState find a property from a path string, an expression or a tracked property, then read from
 * the list of values the storage returns. DumpToDisk wraps the instance and storage in
 * InstanceWithStates and serializes them with a TrackedPropertyJsonConverter bound to that
 * instance. TryLoadFromDisk reverses this: it reads the instance first, so that a converter built
 * from it is registered before the state store is deserialized.
 */
using ZenmeTix.Helpers;
using ZenmeTix.IO;
using ZenmeTix.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;

namespace ZenmeTix.MonteCarlo
{
    public static class ITrialDataStorageExt
    {
        public static IReadOnlyList<object> GetStates<TInstance>(
            this IReadOnlyTrialDataStorage storage,
            TInstance instance,
            string propertyPath)
            where TInstance : class
        {
            // When the path cannot be turned into an expression, an empty list is returned instead
            // of an exception.
            if (Reflection.TryGetExpressionFromString(instance, propertyPath, out Expression prop))
            {
                return storage.GetTrialData<TInstance>(instance, prop);
            }
            return new List<object>();
        }

        public static TProperty GetState<TInstance, TProperty>(
            this IReadOnlyTrialDataStorage  storage,
            TInstance                       instance,
            Expression<Func<TInstance,
            TProperty>>                     propertyExpression,
            int                             index)
            where TInstance : class
        {
            // The index picks one entry from the values the storage returns for this property; no
            // bounds check is made here.
            return storage.GetTrialData<TInstance, TProperty>(
                                        instance,
                                        propertyExpression)[index];
        }
        public static object GetState(
            this IReadOnlyTrialDataStorage storage,
            ITrackedProperty trackedProperty,
            int index)
        {
            // The tracked property supplies both the owning instance and the expression, and the
            // result is typed as object.
            return storage.GetTrialData<object>(
                           trackedProperty.Instance,
                           trackedProperty.PropertyExpression)[index];
        }
        public enum JsonDumpFormat
        {
            AsJson,
            AsBson,
            AsZip
        }
        public static void DumpToDisk<T>(
                    this ITrialDataStorage      storage,
                          T                     instance,
                          string                filePath = null,
                          JsonSerializer        serializer = null,
                          JsonDumpFormat        format = JsonDumpFormat.AsJson)
                          where T : class
        {
            Ensure.ArgumentNotNull(storage, nameof(storage));
            // The converter is added to the serializer that was passed in, so a caller-supplied
            // serializer keeps it after the call.
            serializer = serializer ?? JsonSerializer.CreateDefault();
            serializer.Converters.Add(new TrackedPropertyJsonConverter<T>(instance));
            // The default file number is the last trial's index: a TrialCount of 5 gives
            // PropertyStateStorage004.json, and a TrialCount of 0 gives
            // PropertyStateStorage000.json.
            var trialCount = storage.TrialCount > 0 ? storage.TrialCount -  1 : 0;
            filePath = filePath ?? Path.Combine(ZenmeTixEnvironment.Current.DesktopPath, $"PropertyStateStorage{trialCount:000}.json");

            var instanceWithStates = new InstanceWithStates<T>(instance,
                                    storage);
            if (format == JsonDumpFormat.AsJson)
            {
                // Keeping converters makes the settings carry the tracked-property converter added
                // above into the serialization.
                var json = JsonConvert.SerializeObject(instanceWithStates, serializer.Settings(JsonSerializerExtensions.ShouldKeepConverters.Yes));
                File.WriteAllText(filePath, json);
            }
            else if (format == JsonDumpFormat.AsBson)
            {
                var bsonBytes = instanceWithStates.ToBson( serializer.Settings(JsonSerializerExtensions.ShouldKeepConverters.Yes));
                File.WriteAllBytes(
                    filePath,
                    bsonBytes
                    );            
            }
            else
            {
                // Serialize to JSON first...
                var json = JsonConvert.SerializeObject(instanceWithStates, serializer.Settings(JsonSerializerExtensions.ShouldKeepConverters.Yes));

                // ... then to zip:
                string zipFilePath = filePath;
                // A path such as out.json becomes out.json.zip, while the entry inside the archive
                // keeps the name out.json.
                if (zipFilePath.Substring(zipFilePath.Length - 4, 4) != ".zip")
                {
                    zipFilePath = zipFilePath + ".zip";
                }
                using (var zipFileStream = new FileStream(zipFilePath, FileMode.Create))
                using (var arch = new ZipArchive(zipFileStream, ZipArchiveMode.Update))
                using (var stream = new StreamWriter(arch.CreateEntry(Path.GetFileName(filePath)).Open()))
                {
                    stream.Write(json);
                }
            }
        }
        public static (bool wasLoaded, T instance, ITrialDataStorage dataStorage, Exception exception) TryLoadFromDisk<T>(
                                            string              filePath, 
            JsonSerializerSettings              serializerSettings = null,
                                            bool                InstanceOnly = false)
            where T : class
        {
            // A blank path returns not loaded with a null exception, unlike read or parse
            // failures, which return the exception.
            if (String.IsNullOrWhiteSpace(filePath))
            {
                return (false, default(T), null, null);
            }
            var serializer = JsonSerializer.Create(serializerSettings);
            // An IoC contract resolver on the container's registrations replaces any other
            // resolver in the given settings.
            if (!(serializer.ContractResolver is IoCContractResolver))
            {
                serializer.ContractResolver = new IoCContractResolver(Registrations.Container);
            }

            try
            {
                var json = "";

                // The check matches ".zip" anywhere in the path, not only as the extension.
                if (filePath.Contains(".zip"))
                {
                    // Open Zip file:
                    using (var archive = System.IO.Compression.ZipFile.OpenRead(filePath))
                    {
                        // Each entry goes through a temporary file, so json ends up holding the
                        // text of the last entry in the archive.
                        foreach (var zippedFile in archive.Entries)
                        {
                            var unzippedFilePath = Path.GetTempFileName();
                            zippedFile.ExtractToFile(unzippedFilePath, overwrite: true);
                            json = File.ReadAllText(unzippedFilePath);
                            File.Delete(unzippedFilePath);
                        }
                    }
                }
                else
                {
                    // Open JSON file:
                    json = File.ReadAllText(filePath);
                }

                var containerJson = JObject.Parse(json);
                // The instance must be deserialized before the converter below is built from it,
                // because the state store's tracked properties refer to it.
                var instance = containerJson["Instance"].ToObject<T>(serializer);

                var instanceConverter = new TrackedPropertyJsonConverter<T>(instance);
                serializer.Converters.Add(instanceConverter);
                BsonEncodedTrialDataStorage stateStore = null;
                // With InstanceOnly set, the storage in the result is null.
                if (!InstanceOnly)
                {
                    stateStore = containerJson["StateStore"].ToObject<BsonEncodedTrialDataStorage>(serializer);
                    // The store keeps the settings as given, which may be null.
                    stateStore.SerializerSettings = serializerSettings;
                }
                return (true, instance, stateStore, null);
            }
            catch (Exception ex)
            {
                // Any failure while reading, unzipping or deserializing is returned here rather
                // than thrown.
                return (false, default(T), null, ex);
            }
        }
    }
    /// <summary>
    /// Holds the two values whose property names become the "Instance" and "StateStore" keys that
    /// TryLoadFromDisk reads back. TypeNameHandling.All writes type names for both, so their
    /// concrete types can be restored.
    /// </summary>
    internal class InstanceWithStates<T> where T : class
    {
        public InstanceWithStates(T instance, ITrialDataStorage stateStore)
        {
            this.Instance = instance;
            this.StateStore = stateStore;
        }
        [JsonProperty(TypeNameHandling = TypeNameHandling.All)]
        public T Instance { get; }
        [JsonProperty(TypeNameHandling = TypeNameHandling.All)]
        public ITrialDataStorage StateStore { get; }
    }
}
