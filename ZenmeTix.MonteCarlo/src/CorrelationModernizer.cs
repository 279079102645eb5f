using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// Upgrades older saved correlation JSON in place before it is deserialized.
    /// </summary>
    public static class CorrelationModernizer
    {
        public static void Modernize(ref JObject jo)
            => lt_0_1_555(ref jo);

        /// <summary>
        /// Rebuilds each old correlation from its parallel Lookups (code names) and DataPaths arrays
        /// into Parameters; correlations already in the Parameters shape (no Lookups) are kept.
        /// </summary>
        public static void lt_0_1_555(ref JObject jo)
        {
            var correlationTokens = jo.SelectTokens("Correlations");
            var corrListNew = new CorrelationList();
            foreach (var ct in correlationTokens.Children())
            {
                var corrNew = JsonConvert.DeserializeObject<Correlation>(ct.ToString());

                var lookups = ct.SelectTokens("Lookups").OfType<JArray>().FirstOrDefault();
                var paths = ct.SelectTokens("DataPaths").OfType<JArray>().FirstOrDefault();

                // Entries without Lookups are kept as read; old entries without both arrays are left
                // out of the rebuilt list.
                if (lookups == null) corrListNew.Add(corrNew);
                else if (!lookups.IsNullOrEmpty() && !paths.IsNullOrEmpty())
                {
                    // A count mismatch drops the whole Correlations property, so every saved
                    // correlation is discarded.
                    if (lookups.Count != paths.Count)
                    {
                        var prop = jo.Property("Correlations");
                        if (prop == null) return;
                        prop.Remove();
                        return;
                    }

                    for (int i = 0; i < lookups.Count; i++)
                    {
                        string codeName = lookups[i].ToString();
                        string dataPath = string.Empty;
                        if (i < paths.Count) dataPath = paths[i].ToString();

                        corrNew.Parameters.Add((DataPath)dataPath, codeName);
                    }

                    corrListNew.Add(corrNew);
                }
            }

            JArray jarr = JArray.FromObject(corrListNew);
            jo["Correlations"]?.Replace(jarr);
        }
    }
}
