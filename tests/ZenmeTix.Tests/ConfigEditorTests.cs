using System;
using System.IO;
using Newtonsoft.Json;
using Xunit;
using ZenmeTix.Volumetrics;
using ModernizerHelpers = ZenmeTix.Volumetrics.Modernizer.Helpers;
using ZenmeTix.Volumetrics.Modernizer.Models;

namespace ZenmeTix.Tests
{
    // The configuration editor (ZenmeTix.Volumetrics.ConfigEditor.Wpf): its view models reach the config through the WPF App, so these tests
    // follow the same steps on the objects beneath them (App loads AppConfig, the pages edit it, MainViewModel saves it).
    public class ConfigEditorTests
    {
        static string TempConfigPath()
        {
            var dir = Path.Combine(Path.GetTempPath(), "ConfigEditorTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "corp.config.json");
        }

        [Fact]
        public void EditedAllowedUnitAndConversionFactor_AreSavedAndReadBack()
        {
            var path = TempConfigPath();
            File.WriteAllText(path, "{ \"Version\": \"v1.3.20221003\", \"CustomProspectConfig\": {} }");

            // App: a current custom config is read into AppConfig
            Assert.False(ModernizerHelpers.ShouldUpdate(path, FileType.CustomConfig));
            var config = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(path));

            // Allowed Prospect Units and Gas-Oil Conversion Factor pages
            config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_Hectares = false;
            config.CustomProspectConfig.ProspectUnits.DefaultGasConversionFactor = 5.8;

            // MainViewModel's Save
            var settings = new JsonSerializerSettings() { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Ignore };
            File.WriteAllText(path, JsonConvert.SerializeObject(config, settings));

            Assert.False(ModernizerHelpers.ShouldUpdate(path, FileType.CustomConfig));
            var saved = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(path));
            Assert.False(saved.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_Hectares);
            Assert.True(saved.CustomProspectConfig.ProspectUnits.AllowedUnits.IsAllowed_Acres);
            Assert.Equal(5.8, saved.CustomProspectConfig.ProspectUnits.DefaultGasConversionFactor);
            Assert.Equal("v1.3.20221003", saved.Version);
        }

        [Fact]
        public void OldOrBrokenCustomConfig_IsNotLoaded()
        {
            var path = TempConfigPath();

            // older than the last config modernizer: App starts the file modernizer instead
            File.WriteAllText(path, "{ \"Version\": \"v1.3.20220803\" }");
            Assert.True(ModernizerHelpers.ShouldUpdate(path, FileType.CustomConfig));

            // no version at all reads as 0.0.0
            File.WriteAllText(path, "{ }");
            Assert.True(ModernizerHelpers.ShouldUpdate(path, FileType.CustomConfig));

            // not JSON: the version check throws before anything is loaded
            File.WriteAllText(path, "{ \"Version\": ");
            Assert.ThrowsAny<JsonException>(() => ModernizerHelpers.ShouldUpdate(path, FileType.CustomConfig));
        }
    }
}
