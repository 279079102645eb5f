/*
 * Migrates the custom application config file to the layout of version v1.3.20220803. Update loads
 * the custom file into c1 and the default file into c2. It turns c1's Version into an integer and
 * runs, in date order, each block whose date is above that integer, so a config already past a
 * stage skips the older blocks. The first four blocks save the file as soon as they change
 * something; the rest edit c1 in memory only. At the end, correlations from the default file that
 * c1 lacks are appended, Version is set to ThisVersion and c1 is written back over the custom
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models.Options;

namespace ZenmeTix.Volumetrics.Modernizer.Modernizers_Config
{
    /// <summary>
    /// Holds one migration step. Its only state is ThisVersion, which Update stamps onto the
    /// migrated config.
    /// </summary>
    public static class u1_3_20220803
    {
        /// <summary>
        /// Written into c1.Version just before the final save, so the next run reads this value as
        /// the stored version.
        /// </summary>
        public static string ThisVersion = "v1.3.20220803";
        /// <summary>
        /// Returns true only when every block, the correlation merge and the final write all
        /// finished; an exception that escapes a block is logged and yields false. Blocks must stay
        /// in ascending date order because later ones rename keys that earlier ones add or edit.
        /// For example, the legacy geometric correction key added in the 20201001 block is renamed
        /// in the 20220713 block.
        /// </summary>
        public static bool Update()
        {
            // define the current application
            ModernizerApp app = ModernizerApp.Current;

            // DeclaringType.Name resolves to the class name u1_3_20220803, so the start, finish
            // and error log lines all carry the same tag.
            app.Log.Information("Starting Config Update " + MethodBase.GetCurrentMethod().DeclaringType.Name);
            // Stays false unless the try block reaches its last statement; the catch never sets
            // it.
            bool _success = false;
            try
            {
                #region Local Environment
                // The custom file is both the config being migrated and the target of every write
                // in this method.
                string localConfigFilePath = app.CustomConfigFilePath;
                // The default file is only read here: once for c2, and again near the end to pull
                // in its correlations.
                string newConfigFilePath = app.DefaultConfigFilePath;

                #endregion

                //load into apporopriate models
                IAppConfig c1 = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(localConfigFilePath));
                // c2 comes from the default file and supplies descriptions (20211030) and
                // OilProportion entries (20220713). c1, read from the custom file, is the object
                // every block edits and the one finally written out.
                IAppConfig c2 = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(newConfigFilePath));


                // these models are used to write files back out to the custom file
                var writeSettings = new JsonSerializerSettings()
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore
                };

                // An empty Version leaves version at 0, which is below every block's date, so all
                // blocks run. Otherwise the converted value decides. With version 20211109, the
                // blocks up to 20211109 are skipped because 20211109 < 20211109 is false, and the
                // blocks from 20220104 on run.
                int version = 0;
                if (c1.Version != "")
                {
                    version = ZenmeTixConvert.ToInt(c1.Version, int.MinValue);
                }

                // ** Sequentially add updates here
                // ------------------------    (the script run foor each version)
                //
                //   if (version < ##YyyyMmDd) { }
                //

                if (version < 20200822)
                {
                    // Works on the raw JSON text of the custom file rather than on c1, and writes
                    // it straight back unindented. Later writes serialize c1 and replace the whole
                    // file, so the final content comes from c1, not from this JObject.
                    JObject joConfig = JObject.Parse(File.ReadAllText(localConfigFilePath));
                    // The indexer yields the property's value, or null when the key is absent; in
                    // that case nothing is removed or written.
                    JToken jsonDefaultProductsToken = joConfig["DefaultProducts"];
                    if (jsonDefaultProductsToken != null)
                    {
                        // The value's Parent is its JProperty, so removing it drops the whole
                        // DefaultProducts key and value from the object.
                        jsonDefaultProductsToken?.Parent?.Remove();
                        File.WriteAllText(localConfigFilePath, JsonConvert.SerializeObject(joConfig));
                    }
                }
                // The Finished log lines run whether or not their block's date test passed, so
                // they don't show which blocks actually changed anything.
                app.Log.Information("Finished legacy Config Update  20200822");

                if (version < 20201001)
                {
                    // Builds a distribution entry whose only allowed choice is the uniform P90/P10
                    // option.
                    DistributionInfo di = new DistributionInfo("Geometric Correction Factor (Legacy)", "", new System.Collections.ObjectModel.ObservableCollection<string>() { "uniform (P90 & P10)" });
                    KeyValuePair<string, DistributionInfo> newDist = new KeyValuePair<string, DistributionInfo>("RockVolume.GeometricCorrectionSample_Legacy", di);
                    // The ContainsKey test stops a rerun from adding the key twice, for example
                    // when an earlier run saved here but failed before Version was updated.
                    if (!c1.AllowedDistributions.ContainsKey("RockVolume.GeometricCorrectionSample_Legacy"))
                    {
                        c1.AllowedDistributions.Add(newDist);
                        // Saved at once with the indented, null-skipping settings, so the file
                        // keeps this change even if a later step throws.
                        var json = JsonConvert.SerializeObject(c1, writeSettings);
                        File.WriteAllText(localConfigFilePath, json);
                    }
                }
                app.Log.Information("Finished legacy Config Update  20201001");

                if (version < 20201204)
                {
                    // FirstOrDefault returns null when no definition pairs these two keys; the
                    // Contains test below then skips the removal and the write.
                    CorrelationDefinition remove = c1.CorrelationDefinitions.Where(y => y.Primary == "RockVolume.AxNP.GrossIntervalSample" && y.Secondary == "RockVolume.GeometricCorrectionSample").FirstOrDefault();
                    if (c1.CorrelationDefinitions.Contains(remove))
                    {
                        // Only the first matching definition is removed; any further ones with the
                        // same pair stay.
                        c1.CorrelationDefinitions.Remove(remove);
                        var json = JsonConvert.SerializeObject(c1, writeSettings);
                        File.WriteAllText(localConfigFilePath, json);
                    }
                }
                app.Log.Information("Finished legacy Config Update  20201204");

                if (version < 20210610)
                {
                    // Acts only on an empty list, so an existing list, along with its name and
                    // description, is left as it is.
                    if (c1.TextInputLibrary.Prospect_ProspectType.Items.Count == 0)
                    {
                        c1.TextInputLibrary.Prospect_ProspectType.Name = "ProspectType";
                        c1.TextInputLibrary.Prospect_ProspectType.Description = "Prospect Type";
                        c1.TextInputLibrary.Prospect_ProspectType.Items.Add(new StringItem("Exploration"));
                        c1.TextInputLibrary.Prospect_ProspectType.Items.Add(new StringItem("Exploitation"));
                        c1.TextInputLibrary.Prospect_ProspectType.Items.Add(new StringItem("Appraisal"));
                        c1.TextInputLibrary.Prospect_ProspectType.Items.Add(new StringItem("Development"));

                        // Saved at once, like the blocks above; the blocks after this one rely on
                        // the final save instead.
                        var json = JsonConvert.SerializeObject(c1, writeSettings);
                        File.WriteAllText(localConfigFilePath, json);
                    }
                }
                app.Log.Information("Finished legacy Config Update  20210610");


                if (version < 20211030)
                {
                    // Copies each description from the default config onto the c1 entry with the
                    // same key. Keys found only in c1 keep their description. A key found only in
                    // c2 makes the indexer fail, and the empty catch skips it.
                    foreach (var distItem in c2.AllowedDistributions)
                    {
                        try
                        {
                            // Only Description changes; the entry's name and distribution list in
                            // c1 stay as they were.
                            c1.AllowedDistributions[distItem.Key].Description = distItem.Value.Description;
                        }
                        catch
                        {
                        }
                    }
                }
                app.Log.Information("Finished legacy Config Update  20211030");

                if (version < 20211109)
                {
                    try
                    {
                        // Drops the choice spelled with a trailing space and inserts the spelling
                        // without it at position 0, making it the first choice. If the
                        // GasExpansionFactor key is absent, the catch absorbs the failure and the
                        // config is unchanged.
                        c1.AllowedDistributions["Volumetrics.GasExpansionFactor"].Distributions.Remove("lognormal (P90 & P10) ");
                        c1.AllowedDistributions["Volumetrics.GasExpansionFactor"].Distributions.Insert(0, "lognormal (P90 & P10)");
                    }
                    catch (Exception)
                    {
                        // The Gasexpansionfactor distributions have not been created yet.
                    }
                }
                app.Log.Information("Finished legacy Config Update  20211109");

                if (version < 20220104)
                {
                    // Works in two passes: it first gathers the keys whose lists hold the old
                    // beta-pert label, then edits each of those lists.
                    List<string> itemList = new List<string>();
                    foreach (var distItem in c1.AllowedDistributions)
                    {
                        if (distItem.Value.Distributions.Contains("beta - pert(min, mode, max)"))
                        {
                            itemList.Add(distItem.Key);
                        }
                    }

                    foreach (var item in itemList)
                    {
                        c1.AllowedDistributions[item].Distributions.Remove("beta - pert(min, mode, max)");
                        // Add appends, so the label moves to the end: ["uniform", "beta -
                        // pert(min, mode, max)", "normal"] becomes ["uniform", "normal",
                        // "beta-pert (percentiles)"].
                        c1.AllowedDistributions[item].Distributions.Add("beta-pert (percentiles)");
                    }
                }
                app.Log.Information("Finished legacy Config Update  20220104");

                if (version < 20220111)
                {
                    try
                    {
                        // If this key is missing, the exception jumps to the catch and the second
                        // rename is skipped as well. These Name values go with the entries when
                        // the 20220713 block moves them to new keys.
                        c1.AllowedDistributions["RockVolume.GrossIntervalSample"].Name = "Gross Reservoir Thickness";
                        c1.AllowedDistributions["RockVolume.AxNP.GrossIntervalSample"].Name = "Gross Pay/Reservoir Thickness";
                    }
                    catch
                    {
                        //fail silently
                    }
                }
                app.Log.Information("Finished legacy Config Update  20220111");

                if (version < 20220202)
                {
                    try
                    {
                        //Get The correlation
                        CorrelationDefinition remove = c1.CorrelationDefinitions.First(x => x.Primary == "Volumetrics.OilRecoveryEfficiency" && x.Secondary == "Volumetrics.GasRecoveryEfficiency");
                        // First on the line above throws when the recovery-efficiency pair is
                        // absent; the catch absorbs it and the definitions stay as they were.
                        CorrelationDefinition cnew = remove.Copy();

                        // Remove is given the copy, not the instance First found. A definition
                        // with the same pair, flags, default rho and maximum rho, but a minimum
                        // rho of -1, is then appended.
                        c1.CorrelationDefinitions.Remove(cnew);
                        c1.CorrelationDefinitions.Add(new CorrelationDefinition(
                            primary: cnew.Primary,
                            secondary: cnew.Secondary,
                            isReadOnly: cnew.IsReadOnly,
                            defaultRho: cnew.DefaultRho,
                            minimumRho: -1,
                            maximumRho: cnew.MaximumRho,
                            isEnabled: cnew.IsEnabled)
                            );
                    }
                    catch
                    {
                        //fail silently
                    }
                }
                app.Log.Information("Finished legacy Config Update  20220202");

                if (version < 20220204)
                {
                    // Both fields get their name and description each time this block runs; their
                    // default items are added only to empty lists.
                    c1.TextInputLibrary.Prospect_BlockName.Name = "Prospect_BlockName";
                    c1.TextInputLibrary.Prospect_BlockName.Description = "Block Name";
                    if (c1.TextInputLibrary.Prospect_BlockName.Items.Count == 0)
                    {
                        // Three placeholder block names are seeded only when the list has no
                        // entries.
                        c1.TextInputLibrary.Prospect_BlockName.Items.Add(new StringItem("Block A"));
                        c1.TextInputLibrary.Prospect_BlockName.Items.Add(new StringItem("Block B"));
                        c1.TextInputLibrary.Prospect_BlockName.Items.Add(new StringItem("Block C"));
                    }
                    c1.TextInputLibrary.Prospect_TaxRegime.Name = "Prospect_TaxRegime";
                    c1.TextInputLibrary.Prospect_TaxRegime.Description = "Tax Regime";
                    if (c1.TextInputLibrary.Prospect_TaxRegime.Items.Count == 0)
                    {
                        // Two regime choices are seeded, again only into an empty list.
                        c1.TextInputLibrary.Prospect_TaxRegime.Items.Add(new StringItem("Production Sharing Contract"));
                        c1.TextInputLibrary.Prospect_TaxRegime.Items.Add(new StringItem("Royalty"));
                    }
                }
                app.Log.Information("Finished legacy Config Update  20220204");

                if (version < 20220504)
                {
                    //Cover case where the config originally lacked a timing migration
                    //We just want to add a preservation from degradation chance node to the timing migration node.

                    if (c1.LocalGeologicChanceTemplates["Universal"].Components[1].Name == "Timing/Migration")
                    {
                        // Acts only when the second component of the Universal template is
                        // Timing/Migration with exactly three children, so the new child is added
                        // once and brings the count to four.
                        if (c1.LocalGeologicChanceTemplates["Universal"].Components[1].Components.Count() == 3)
                        {
                            // The child is appended, so it becomes the fourth entry under
                            // Timing/Migration.
                            c1.LocalGeologicChanceTemplates["Universal"].Components[1].Components.Add(new SimpleChance(1, "Preservation from Degradation"));
                        }
                    }
                }
                app.Log.Information("Finished legacy Config Update  20220504");

                //Move distributions related to Volumetric partition to the NRV namespace.
                if (version < 20220713)
                {
                    // Maps each old distribution key to its new key. The loop further down moves
                    // each entry found in c1 and skips the rest.
                    var DistRenames = new Dictionary<string, string>();
                    DistRenames.Add("RockVolume.NetRockVolumeSample", "RockVolume.NRV.NetRockVolume");
                    DistRenames.Add("RockVolume.AxNP_PercentFillSample", "RockVolume.AxNP.PercentFill");

                    DistRenames.Add("RockVolume.ClosedAreaSample", "RockVolume.AxNP.ClosedArea");
                    DistRenames.Add("RockVolume.ProductiveAreaSample", "RockVolume.AvD.ProductiveArea");

                    DistRenames.Add("RockVolume.ColumnHeightSample", "RockVolume.AvD.ColumnHeight");
                    DistRenames.Add("RockVolume.ColumnHeightPercentSample", "RockVolume.AvD.ColumnHeightPercent");

                    DistRenames.Add("RockVolume.GasWaterContactSample", "RockVolume.AvD.GasWaterContact");
                    DistRenames.Add("RockVolume.GasOilContactSample", "RockVolume.AvD.GasOilContact");
                    DistRenames.Add("RockVolume.OilWaterContactSample", "RockVolume.AvD.OilWaterContact");
                    DistRenames.Add("RockVolume.NumberOfPayZonesSample", "RockVolume.AxNP.NumberOfPayZones");
                    DistRenames.Add("RockVolume.MaxSpillPointSample", "RockVolume.AxNP.MaxSpillPoint");
                    DistRenames.Add("RockVolume.CrestalDepthSample", "RockVolume.AxNP.CrestalDepth");
                    DistRenames.Add("RockVolume.GeometricCorrectionSample", "RockVolume.AxNP.GeometricCorrection");
                    DistRenames.Add("RockVolume.GeometricCorrectionSample_Legacy", "RockVolume.AxNP.GeometricCorrection_Legacy");

                    // First throws when c1 has no OilProportion key, and there is no local catch,
                    // so the outer catch fails the whole update. The entry is captured before the
                    // three OilProportion keys are removed below, so its list stays usable after
                    // its key is dropped.
                    var itemToCopy = c1.AllowedDistributions.Where(x => x.Key.Contains("OilProportion")).First();

                    var copyList = c2.AllowedDistributions.Where(x => x.Key.Contains("OilProportion")).ToList();
                    foreach (var item in copyList)
                    {
                        // Each OilProportion entry from the default config gets its choices
                        // replaced by the list of c1's first OilProportion entry. This changes
                        // c2's objects in memory only.
                        item.Value.Distributions.Clear();
                        foreach (var d in itemToCopy.Value.Distributions)
                        {
                            item.Value.Distributions.Add(d);
                        }

                        //edgecases

                        if (!c1.AllowedDistributions.ContainsKey(item.Key))
                        {
                            // Only keys c1 lacks are added; an entry c1 already has under that key
                            // is kept as it was.
                            c1.AllowedDistributions.Add(item);
                        }

                    }
                    //Edge cases
                    c1.AllowedDistributions.Remove("RockVolume.OilProportionPercentSample");
                    // These old keys are removed even if the loop above just added one of them
                    // from c2.
                    c1.AllowedDistributions.Remove("RockVolume.OilProportionPercent");
                    c1.AllowedDistributions.Remove("RockVolume.OilProportion");

                    // fix similar  "RockVolume.GrossRockVolumeSample" distributions names
                    try
                    {
                        // Both partition keys receive the value stored under GrossRockVolume, and
                        // the older GrossRockVolumeSample key is dropped without being moved. If
                        // GrossRockVolume is missing, First throws and this step changes nothing.
                        // If an Add fails, the removals already made stay in place.
                        var GrossBulk = c1.AllowedDistributions.Where(x => x.Key == "RockVolume.GrossRockVolume").First();
                        var newzBulk = new KeyValuePair<string, DistributionInfo>("RockVolume.NRV.GrossRockVolume", GrossBulk.Value);
                        var newAreaDepth = new KeyValuePair<string, DistributionInfo>("RockVolume.AvD.GrossRockVolume", GrossBulk.Value);

                        c1.AllowedDistributions.Remove(GrossBulk.Key);
                        c1.AllowedDistributions.Remove("RockVolume.GrossRockVolumeSample");
                        c1.AllowedDistributions.Add(newzBulk);
                        c1.AllowedDistributions.Add(newAreaDepth);
                    }
                    catch
                    {
                        // pass
                    }

                    // fix similar  "RockVolume.PercentFillSample" distributions names
                    try
                    {
                        // One PercentFillSample entry becomes two keys, NRV and AvD, both holding
                        // its value.
                        var PercentFill = c1.AllowedDistributions.Where(x => x.Key == "RockVolume.PercentFillSample").First();
                        var newzPercentFill = new KeyValuePair<string, DistributionInfo>("RockVolume.NRV.PercentFill", PercentFill.Value);
                        var newAreaDepthPercentFill = new KeyValuePair<string, DistributionInfo>("RockVolume.AvD.PercentFill", PercentFill.Value);

                        c1.AllowedDistributions.Remove(PercentFill.Key);
                        c1.AllowedDistributions.Add(newzPercentFill);
                        c1.AllowedDistributions.Add(newAreaDepthPercentFill);
                    }
                    catch
                    {
                        // pass
                    }
                    // fix similar  "RockVolume.NetToGrossRatio" distributions names / values
                    try
                    {
                        // Both source keys must exist: if either is missing, First throws before
                        // any removal. The NRV key takes the Ratio entry and the AvD key takes the
                        // Sample entry.
                        var NetToGrossRatio = c1.AllowedDistributions.Where(x => x.Key == "RockVolume.NetToGrossRatio").First();
                        var NetToGrossSample = c1.AllowedDistributions.Where(x => x.Key == "RockVolume.NetToGrossSample").First();

                        var newzNetToGross = new KeyValuePair<string, DistributionInfo>("RockVolume.NRV.NetToGross", NetToGrossRatio.Value);
                        var newAreaDepthNetToGross = new KeyValuePair<string, DistributionInfo>("RockVolume.AvD.NetToGross", NetToGrossSample.Value);

                        c1.AllowedDistributions.Remove(NetToGrossRatio.Key);
                        c1.AllowedDistributions.Remove(NetToGrossSample.Key);
                        c1.AllowedDistributions.Add(newzNetToGross);
                        c1.AllowedDistributions.Add(newAreaDepthNetToGross);
                    }
                    catch
                    {
                        // pass
                    }

                    // add new volumetric partition thickness vars "RockVolume.NRV.GrossInterval"
                    try
                    {
                        // Carries any Name set in the 20220111 block into both new GrossInterval
                        // keys.
                        var GrossInterval = c1.AllowedDistributions.Where(x => x.Key == "RockVolume.GrossIntervalSample").First();

                        var newNRV = new KeyValuePair<string, DistributionInfo>("RockVolume.NRV.GrossInterval", GrossInterval.Value);
                        var newAvD = new KeyValuePair<string, DistributionInfo>("RockVolume.AvD.GrossInterval", GrossInterval.Value);

                        // After the first Remove the key is gone, so the second call finds nothing
                        // to remove.
                        c1.AllowedDistributions.Remove(GrossInterval.Key);
                        c1.AllowedDistributions.Remove(GrossInterval.Key);
                        c1.AllowedDistributions.Add(newNRV);
                        c1.AllowedDistributions.Add(newAvD);
                    }
                    catch
                    {
                        // pass
                    }

                    // fix similar "RockVolume.NetPaySample" distributions names
                    try
                    {
                        // The NetPaySample entry is dropped, not renamed.
                        c1.AllowedDistributions.Remove("RockVolume.NetPaySample");
                    }
                    catch
                    {
                        // pass
                    }

                    try
                    {
                        // add new var names for remaining volumetric partition components
                        var keysToCopy = new List<string>();

                        // Works through the DistRenames pairs in the order they were added.
                        foreach (var pair in DistRenames)
                        {
                            try
                            {
                                // A key absent from c1 makes First throw; the inner catch records
                                // it and the loop moves on to the next pair. For instance,
                                // RockVolume.CrestalDepthSample moves to
                                // RockVolume.AxNP.CrestalDepth with its value unchanged.
                                var InitPair = c1.AllowedDistributions.Where(x => x.Key == pair.Key).First();
                                var newPair = new KeyValuePair<string, DistributionInfo>(pair.Value, InitPair.Value);

                                c1.AllowedDistributions.Remove(InitPair.Key);
                                c1.AllowedDistributions.Add(newPair);
                            }
                            catch { keysToCopy.Add(pair.Key); }
                        }
                    }
                    catch
                    {
                        //pass
                    }

                    // rename "Volumetrics" distributions to "Yield" and drop the "Sample" suffix from AxNP distributions
                    foreach (var s in c1.AllowedDistributions.Select(x => x.Key).ToList() )
                    {
                        // The keys are copied with ToList first, so entries can be removed and
                        // added during the loop. Replace swaps every occurrence:
                        // Volumetrics.GasExpansionFactor becomes Yield.GasExpansionFactor.
                        if (s.Contains("Volumetrics"))
                        {
                            // The value is read under the old key before that key is removed, then
                            // re-added under the new key.
                            var NewPair = new KeyValuePair<string, DistributionInfo>(s.Replace("Volumetrics", "Yield"), c1.AllowedDistributions[s]);
                            c1.AllowedDistributions.Remove(s);
                            c1.AllowedDistributions.Add(NewPair);
                        }
                        // Removes every Sample in the key, so RockVolume.AxNP.NetPaySample becomes
                        // RockVolume.AxNP.NetPay. Keys renamed earlier in this block, such as
                        // RockVolume.AxNP.PercentFill, have no Sample and are left alone.
                        if (s.Contains("AxNP") && s.Contains("Sample"))
                        {

                            var NewPair = new KeyValuePair<string, DistributionInfo>(s.Replace("Sample", ""), c1.AllowedDistributions[s]);
                            c1.AllowedDistributions.Remove(s);
                            c1.AllowedDistributions.Add(NewPair);
                        }
                    }

                    // need to update the names in the correlations block
                    {
                        // Replacements and removals are gathered first and applied after the loop,
                        // so the collection is not changed while foreach walks it. Each matched
                        // definition is rebuilt with new names, and every other field is copied.
                        var toAdd = new List<CorrelationDefinition>();
                        var toRemove = new List<CorrelationDefinition>();

                        foreach (var c in c1.CorrelationDefinitions)
                        {
                            // Rewrites both names. Volumetrics.OilRecoveryEfficiency with
                            // Volumetrics.GasRecoveryEfficiency becomes
                            // Yield.OilRecoveryEfficiency with Yield.GasRecoveryEfficiency,
                            // keeping the rho bounds, including a minimum of -1 if the 20220202
                            // block set it.
                            if (c.Primary.Contains("Volumetrics") || c.Secondary.Contains("Volumetrics"))
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    c.Primary.Replace("Volumetrics", "Yield"),
                                    c.Secondary.Replace("Volumetrics", "Yield"),
                                    c.IsReadOnly,
                                    c.DefaultRho,
                                    c.MinimumRho,
                                    c.MaximumRho,
                                    c.IsEnabled));
                                toRemove.Add(c);
                            }
                            // The AxNP pairs below drop Sample from both names through Replace. A
                            // name without Sample, such as RockVolume.AxNP.AvgNetThickness, passes
                            // through unchanged.
                            if (c.Primary == "RockVolume.AxNP.ProductiveAreaSample" && c.Secondary == "RockVolume.AxNP.NetPaySample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: c.Primary.Replace("Sample", ""),
                                    secondary: c.Secondary.Replace("Sample", ""),
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.AxNP.ProductiveAreaSample" && c.Secondary == "RockVolume.AxNP.GrossIntervalSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: c.Primary.Replace("Sample", ""),
                                    secondary: c.Secondary.Replace("Sample", ""),
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.AxNP.ProductiveAreaSample" && c.Secondary == "RockVolume.AxNP.AvgNetThickness")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: c.Primary.Replace("Sample", ""),
                                    secondary: c.Secondary.Replace("Sample", ""),
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.AxNP.ProductiveAreaSample" && c.Secondary == "RockVolume.AxNP.NetToGrossSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: c.Primary.Replace("Sample", ""),
                                    secondary: c.Secondary.Replace("Sample", ""),
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.AxNP.GrossIntervalSample" && c.Secondary == "RockVolume.AxNP.NetToGrossSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: c.Primary.Replace("Sample", ""),
                                    secondary: c.Secondary.Replace("Sample", ""),
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            // The secondary is spelled out in full because the legacy key moved
                            // into the AxNP namespace; Replace alone would give
                            // RockVolume.GeometricCorrection_Legacy.
                            if (c.Primary == "RockVolume.AxNP.GrossIntervalSample" && c.Secondary == "RockVolume.GeometricCorrectionSample_Legacy")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: c.Primary.Replace("Sample", ""),
                                    secondary: "RockVolume.AxNP.GeometricCorrection_Legacy",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.AxNP.AvgNetThickness" && c.Secondary == "RockVolume.GeometricCorrectionSample_Legacy")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: c.Primary.Replace("Sample", ""),
                                    secondary: "RockVolume.AxNP.GeometricCorrection_Legacy",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            // The pay-zone secondary likewise gets its new AxNP name spelled out,
                            // matching the DistRenames entry for NumberOfPayZonesSample.
                            if (c.Primary == "RockVolume.AxNP.GrossIntervalSample" && c.Secondary == "RockVolume.NumberOfPayZonesSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: c.Primary.Replace("Sample", ""),
                                    secondary: "RockVolume.AxNP.NumberOfPayZones",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.AxNP.AvgNetThickness" && c.Secondary == "RockVolume.NumberOfPayZonesSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: c.Primary.Replace("Sample", ""),
                                    secondary: "RockVolume.AxNP.NumberOfPayZones",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.AxNP.NetPaySample" && c.Secondary == "RockVolume.NumberOfPayZonesSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: c.Primary.Replace("Sample", ""),
                                    secondary: "RockVolume.AxNP.NumberOfPayZones",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            // From here on, the old unpartitioned Sample names map to the AvD
                            // keys, following the renames made to the distributions above.
                            if (c.Primary == "RockVolume.GrossRockVolumeSample" && c.Secondary == "RockVolume.NetToGrossSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: "RockVolume.AvD.GrossRockVolume",
                                    secondary: "RockVolume.AvD.NetToGross",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.ProductiveAreaSample" && c.Secondary == "RockVolume.NetToGrossSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: "RockVolume.AvD.ProductiveArea",
                                    secondary: "RockVolume.AvD.NetToGross",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.ColumnHeightSample" && c.Secondary == "RockVolume.NetToGrossSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: "RockVolume.AvD.ColumnHeight",
                                    secondary: "RockVolume.AvD.NetToGross",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.GrossIntervalSample" && c.Secondary == "RockVolume.NetToGrossSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: "RockVolume.AvD.GrossInterval",
                                    secondary: "RockVolume.AvD.NetToGross",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.GrossIntervalSample" && c.Secondary == "RockVolume.ProductiveAreaSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: "RockVolume.AvD.GrossInterval",
                                    secondary: "RockVolume.AvD.ProductiveArea",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.GrossIntervalSample" && c.Secondary == "RockVolume.ColumnHeightSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: "RockVolume.AvD.GrossInterval",
                                    secondary: "RockVolume.AvD.ColumnHeight",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.GrossIntervalSample" && c.Secondary == "RockVolume.PercentFillSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: "RockVolume.AvD.GrossInterval",
                                    secondary: "RockVolume.AvD.PercentFill",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.GrossIntervalSample" && c.Secondary == "RockVolume.GasWaterContactSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: "RockVolume.AvD.GrossInterval",
                                    secondary: "RockVolume.AvD.GasWaterContact",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.GrossIntervalSample" && c.Secondary == "RockVolume.GasOilContactSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: "RockVolume.AvD.GrossInterval",
                                    secondary: "RockVolume.AvD.GasOilContact",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            if (c.Primary == "RockVolume.GrossIntervalSample" && c.Secondary == "RockVolume.OilWaterContactSample")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: "RockVolume.AvD.GrossInterval",
                                    secondary: "RockVolume.AvD.OilWaterContact",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                            // The Ratio pair maps to NRV, mirroring the NetToGrossRatio entry that
                            // moved to RockVolume.NRV.NetToGross.
                            if (c.Primary == "RockVolume.GrossRockVolume" && c.Secondary == "RockVolume.NetToGrossRatio")
                            {
                                toAdd.Add(new CorrelationDefinition(
                                    primary: "RockVolume.NRV.GrossRockVolume",
                                    secondary: "RockVolume.NRV.NetToGross",
                                    isReadOnly: c.IsReadOnly,
                                    defaultRho: c.DefaultRho,
                                    minimumRho: c.MinimumRho,
                                    maximumRho: c.MaximumRho,
                                    isEnabled: c.IsEnabled));
                                toRemove.Add(c);
                            }
                        }

                        // All removals run before the additions, and the rebuilt definitions are
                        // appended at the end of the collection.
                        foreach (var cRemove in toRemove)
                        {
                            c1.CorrelationDefinitions.Remove(cRemove);
                        }
                        foreach (var c3 in toAdd)
                        {
                            c1.CorrelationDefinitions.Add(c3);
                        }
                    }
                }

                app.Log.Information("Finished legacy Config Update  20220713");

                // The default file is read again instead of reusing c2, whose OilProportion
                // entries were changed in memory above. This merge runs on every call, whatever
                // the stored version.
                AppConfig WS = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(newConfigFilePath));
                foreach (CorrelationDefinition cd in WS.CorrelationDefinitions)
                {
                    // A definition is appended only when the Contains test does not find it in c1,
                    // so one already present by that test is not added a second time on a rerun.
                    if (!c1.CorrelationDefinitions.Contains(cd))
                    {
                        c1.CorrelationDefinitions.Add(cd);
                    }
                }
                // Logged only after the whole default list has been checked.
                app.Log.Information("Finished Adding New Coorelations");


                // set the app version, making downgrade protection go into effect
                c1.Version = ThisVersion;

                // serialize and save the relevant files locally
                var jsonSer = JsonConvert.SerializeObject(c1, writeSettings);
                // Overwrites the custom file with the full migrated c1. This is the only write
                // that carries the blocks that make no save of their own.
                File.WriteAllText(localConfigFilePath, jsonSer);

                // Reached only when every step and the final write finished without throwing.
                app.Log.Information("Finished Config Update " + MethodBase.GetCurrentMethod().DeclaringType.Name);

                _success = true;
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown. Writes made earlier in the run stay on disk
                // while Version keeps its old value, so the next run repeats the blocks.
                app.Log.Error(ex, "Error applying Config Update " + MethodBase.GetCurrentMethod().DeclaringType.Name);
            }
            return _success;
        }
    }
}
