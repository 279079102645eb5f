/*
 * Brings the custom configuration file up to v1.3.20221003. It adds any correlation definitions
 * from the default configuration that the custom file lacks, stamps the new version and writes the
 * file back in place as indented JSON. Update reads both paths from the current ModernizerApp and
 * logs its start and finish. It returns true only when every step completes, and any exception is
 * logged and yields false.
 */
using ZenmeTix.MonteCarlo;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;

namespace ZenmeTix.Volumetrics.Modernizer.Modernizers_Config
{
    public static class u1_3_20221003
    {
        public static string ThisVersion = "v1.3.20221003";

        public static bool Update()
        {
            var app = ModernizerApp.Current;
            app.Log.Information("Starting Config Update " + MethodBase.GetCurrentMethod().DeclaringType.Name);
            bool result = false;

            try
            {
                string customConfigFilePath = app.CustomConfigFilePath;
                string defaultConfigFilePath = app.DefaultConfigFilePath;
                IAppConfig customConfig = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(customConfigFilePath));
                var defaultConfig = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(defaultConfigFilePath));

                // Null properties are left out of the rewritten file rather than written as null.
                JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
                {
                    Formatting = Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore
                };

                if (customConfig.Version != "")
                {
                    var vNum = ZenmeTixConvert.ToInt(customConfig.Version, int.MinValue);
                }

                var orig = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(defaultConfigFilePath));
                int numOrigCorrelations = customConfig.CorrelationDefinitions.Count;

                // Missing definitions are appended after the existing ones, so the custom order is
                // kept. One already found by Contains is not added again.
                foreach (var cd in ((IMonteCarloApplicationConfiguration)orig).CorrelationDefinitions)
                {
                    if (!customConfig.CorrelationDefinitions.Contains(cd))
                        customConfig.CorrelationDefinitions.Add(cd);
                }
                app.Log.Information("Finished Adding New Coorelations");

                customConfig.Version = ThisVersion;
                string cstr = JsonConvert.SerializeObject(customConfig, jsonSerializerSettings);
                // This overwrites the custom file in place. An exception before this line leaves
                // the file unchanged.
                File.WriteAllText(customConfigFilePath, cstr);

                app.Log.Information("Finished Config Update " + MethodBase.GetCurrentMethod().DeclaringType.Name);
                result = true;

            }
            catch (Exception ex)
            {

                app.Log.Error(ex, "Error applying Config Update " + MethodBase.GetCurrentMethod().DeclaringType.Name);
            }

            return result;
        }
    }
}
