/*
 * Loads a prospect from a JSON file. FromFile reads the text, and FromJson parses it into a
 * JObject, passes it through ModernizeJson and deserializes a Prospect with the injected
 * serializer. FromObject then links each zone back to its prospect and runs the registered
 * PostLoadActions. Back in FromFile, the prospect gets unit overrides from the application's
 * custom prospect config, a fixed P10 direction, a product list cut down to Gas and Oil, and each
 * zone's large pay-zone count. The private modernize_* methods rewrite a parsed JObject, or the
 * application config file, for older layouts; most do it by deserializing to Prospect, editing it
 * and re-serializing with the serializer's settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NuGet.Versioning;
using System.IO;

using ZenmeTix.Json;
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Yield;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;

namespace ZenmeTix.Volumetrics
{
    /// <summary>
    /// Implements the generic loader for IProspect and, through the explicit FromFile below, the
    /// non-generic IPortfolioLoader, so both entry points share one load path.
    /// </summary>
    public class DataLoader : IPortfolioLoader<IProspect>
    {
        #region Fields

        /// <summary>
        /// Shared by FromJson and every modernizer that calls ToObject&lt;Prospect&gt;; the
        /// modernizers also take its Settings() when re-serializing, and fall back to default
        /// JsonSerializerSettings only when the field is null.
        /// </summary>
        private readonly JsonSerializer _serializer;

        #endregion Fields

        #region Constructors

        public DataLoader(JsonSerializer serializer)
        {
            _serializer = serializer;
            // Starts empty; callers add actions after construction and FromObject runs them on
            // every prospect it returns.
            PostLoadActions = new List<Action<IProspect>>();
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// Only the reference is read-only; the list itself stays open for callers to add or remove
        /// actions between loads.
        /// </summary>
        public IList<Action<IProspect>> PostLoadActions { get; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// The file read sits outside the try, so I/O errors surface without the dialog; only parse
        /// and deserialize failures show it. After FromJson succeeds, the same prospect instance is
        /// mutated in place and returned.
        /// </summary>
        public IProspect FromFile(string filePath)
        {
            // Stays null only if FromJson throws, and that path rethrows, so the code after the
            // try always sees the loaded prospect.
            var prospect = default(IProspect);
            var json = File.ReadAllText(filePath);
            try
            {
                prospect = FromJson(json);
            }
            catch (Exception)
            {
                // Tells the user before the exception leaves; the bare throw keeps the original
                // exception and stack trace for the caller.
                MessageBox.Show("There was an error opening up the Prospect. Verify the CyleDex file is valid with the FileModernizer.exe tool first.", "Error", MessageBoxButton.OK);
                throw;
            }
            // Set only after FromObject has run, so any PostLoadAction sees the prospect before
            // Path is assigned.
            prospect.Path = filePath;
            // With no custom prospect config, the unit settings read from the file are kept as
            // they are.
            if (App.Current.Config.CustomProspectConfig != null)
            {
                // The lock flag and default factor are copied onto the prospect first, because the
                // check just below reads the flag from the prospect, not from the config.
                prospect.Config.ProspectUnits.IsGasConversionFactorLocked = App.Current.Config.CustomProspectConfig.ProspectUnits.IsGasConversionFactorLocked;
                prospect.Config.ProspectUnits.DefaultGasConversionFactor = App.Current.Config.CustomProspectConfig.ProspectUnits.DefaultGasConversionFactor;
                if (prospect.Config.ProspectUnits.IsGasConversionFactorLocked)
                {
                    // When locked, every zone's own GasConversionFactor is overwritten with the
                    // config default, discarding whatever the file held per zone.
                    prospect.Data.Zones.ForEach(zone =>
                        zone.GasConversionFactor = ZenmeTixApp.GetCurrent<App>().Config.CustomProspectConfig.ProspectUnits.DefaultGasConversionFactor);
                }

                // The equivalent resource is replaced only when the config locks it; otherwise the
                // file's choice stays.
                if (App.Current.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.IsLocked_EquivalentResource)
                {
                    prospect.Config.ProspectUnits.EquivalentResource = App.Current.Config.CustomProspectConfig.ProspectUnits.AllowedUnits.LockedEquivalentResource;
                }

                // Assigned last; the locked-resource check above reads the config's AllowedUnits,
                // so this order does not change that result.
                prospect.Config.ProspectUnits.AllowedUnits = App.Current.Config.CustomProspectConfig.ProspectUnits.AllowedUnits;
            }

            // Forced on every load, whatever the file stored.
            prospect.Config.P10IsLargerValue = true;

            // ToList takes a snapshot so items can be removed from Products during the loop. The
            // match is exact and case-sensitive: a product named "gas" or "Gas " is removed.
            foreach (var product in prospect.Data.Products.ToList())
                if (product.Name != "Gas" && product.Name != "Oil")
                    prospect.Data.Products.Remove(product);

            // The explicit Zone cast in the foreach throws InvalidCastException if Zones yields
            // any other implementation.
            foreach (Zone zone in prospect.Data.Zones)
                zone.Volume.AreaXNetPayRockVolume.NumberOfPayZonesLarge = App.Current.Config.MaxPayZones;
            return prospect;
        }

        /// <summary>
        /// Explicit interface member; it returns the same post-processed IProspect, treated as an
        /// IPortfolio.
        /// </summary>
        IPortfolio IPortfolioLoader.FromFile(string filePath)
        {
            return FromFile(filePath);
        }

        /// <summary>
        /// Does none of FromFile's config overlays or product trimming; callers that need those
        /// must go through FromFile. JObject.Parse throws if the text is not a JSON object.
        /// </summary>
        public IProspect FromJson(string json)
        {
            var jObject = JObject.Parse(json);
            // Passed by ref so a rewrite can replace the whole object, and the deserialization
            // below then reads the replacement.
            ModernizeJson(ref jObject);

            var prospect = jObject.ToObject<Prospect>(_serializer);
            return FromObject(prospect);
        }

        /// <summary>
        /// Usable on its own for a prospect built elsewhere. When Data or Zones is null, zone
        /// linking is skipped but the post-load actions still run.
        /// </summary>
        public IProspect FromObject(IProspect prospect)
        {
            // SetProspect runs before the actions so that each action sees zones already linked to
            // their owner.
            prospect.Data?.Zones?.ForEach(x => x.SetProspect(prospect));
            PostLoadActions.ForEach(x => x.Invoke(prospect));
            return prospect;
        }

        /// <summary>
        /// As written it leaves jObject unchanged, so FromJson deserializes the parsed text as it
        /// is.
        /// </summary>
        public void ModernizeJson(ref JObject jObject)
        {
        }

        #region Modernization
        /// <summary>
        /// Walks the top-level Distributions array and rewrites each item's Parameters by matching
        /// substrings of its $type. Spiking variants have the Minimum and Maximum of their nested
        /// BaseDistribution lifted to the parameters level before that node is dropped.
        /// </summary>
        private void modernize_lt_1_1_20200506(ref JObject jObject)
        {
            JArray distributions = (JArray)jObject["Distributions"];
            foreach (var item in distributions)
            {
                var parameters = item["Parameters"];
                // The nested checks need the $type text to contain both names, e.g. a spiking type
                // whose name also mentions UniformParameters, before the spiking branch is taken.
                var parameterType = parameters["$type"].ToString();
                if (parameterType.Contains("UniformParameters"))
                {
                    if (parameterType.Contains("SpikingDistributionParameters"))
                    {
                        var spikingMainDistributionJson = parameters["BaseDistribution"];
                        // The bounds are read from BaseDistribution before it is removed; doing it
                        // the other way round would lose them.
                        var maxValue = spikingMainDistributionJson["Maximum"].ToDouble(double.NaN);
                        var minValue = spikingMainDistributionJson["Minimum"].ToDouble(double.NaN);
                        parameters["Maximum"] = maxValue;
                        parameters["Minimum"] = minValue;
                        parameters["$type"] = "ZenmeTix.MonteCarlo.Distributions.UniformParameters+WithMinMax, ZenmeTix.MonteCarlo";
                        // The value's Parent is its JProperty, so Remove deletes the whole
                        // BaseDistribution entry from the parameters object.
                        parameters["BaseDistribution"].Parent.Remove();

                        var p = item["Property"].ToString();
                        if (p.Contains("GeometricCorrectionFactorSampleArray"))
                        {
                            // Rebuilds the mapping as a spiking distribution around a uniform
                            // given by percentiles, with the minimum at 0.9 and the maximum at
                            // 0.1; with min 2 and max 8 that is P90 = 2 and P10 = 8, with bounds 2
                            // and 8.
                            var previousDistMapping = new DistributionMapping()
                            {
                                Parameters = SpikingDistributionParameters.CreateNew(new UniformParameters.WithPercentiles.P90P10(0.9, minValue, 0.1, maxValue), minValue, maxValue),
                                Property = item["Property"].ToString(),
                                IsEnabled = true,
                                IsActive = true,
                            };
                            item.Parent.Remove();
                            // Serialized with JsonConvert's default settings; Add(string) stores
                            // the result in the array as a string value holding that JSON text.
                            string jsonString = JsonConvert.SerializeObject(previousDistMapping);
                            distributions.Add(jsonString);
                        }
                    }
                    else
                    {
                        // Plain uniform parameters are only retyped to the min/max form; their
                        // existing fields are left where they are.
                        parameters["$type"] = "ZenmeTix.MonteCarlo.Distributions.UniformParameters+WithMinMax, ZenmeTix.MonteCarlo";
                    }
                }
                else if (parameterType.Contains("BetaPertParameters"))
                {
                    if (parameterType.Contains("SpikingDistributionParameters"))
                    {
                        var spikingMainDistributionJson = parameters["BaseDistribution"];
                        var maxValue = spikingMainDistributionJson["Maximum"].ToDouble(double.NaN);
                        var minValue = spikingMainDistributionJson["Minimum"].ToDouble(double.NaN);
                        parameters["Maximum"] = maxValue;
                        parameters["Minimum"] = minValue;
                        // Only Minimum and Maximum are lifted from the base distribution; the type
                        // becomes plain BetaPertParameters.
                        parameters["$type"] = "ZenmeTix.MonteCarlo.Distributions.BetaPertParameters, ZenmeTix.MonteCarlo";
                        parameters["BaseDistribution"].Parent.Remove();
                    }
                }
                else if (parameterType.Contains("TriangularParameters"))
                {
                    if (parameterType.Contains("SpikingDistributionParameters"))
                    {
                        var spikingMainDistributionJson = parameters["BaseDistribution"];
                        var maxValue = spikingMainDistributionJson["Maximum"].ToDouble(double.NaN);
                        var minValue = spikingMainDistributionJson["Minimum"].ToDouble(double.NaN);
                        parameters["Maximum"] = maxValue;
                        parameters["Minimum"] = minValue;
                        // Spiking triangular parameters are retyped to UniformParameters, keeping
                        // just the lifted Minimum and Maximum.
                        parameters["$type"] = "ZenmeTix.MonteCarlo.Distributions.UniformParameters, ZenmeTix.MonteCarlo";
                        parameters["BaseDistribution"].Parent.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Needs Data.Zones to be a JSON array (the cast throws otherwise) and each zone to have
        /// Yield.GasYield.
        /// </summary>
        private void modernize_lt_1_1_20200518(ref JObject jObject)
        {
            JToken dataJson = jObject["Data"];
            JArray zones = (JArray)dataJson["Zones"];
            foreach (var zone in zones)
            {
                JToken yieldJson = zone["Yield"];
                JToken gasYieldJsonArray = yieldJson["GasYield"];
                JToken jsonValue = gasYieldJsonArray["CondensateRecoveryType"];
                JToken pathValue = jsonValue;
                // Deserializes the zone's gas yield with the shared serializer and takes a Copy of
                // the result.
                var gasTypeYield = gasYieldJsonArray.ToObject<GasYield>(_serializer).Copy();
                gasYieldJsonArray = JsonConvert.SerializeObject(gasTypeYield);
            }
        }

        /// <summary>
        /// Drops the whole Data.Products property when present; the value's Parent is its
        /// JProperty, so Remove takes out the key and its value together.
        /// </summary>
        private void modernize_lt_1_1_20200814(ref JObject jObject)
        {
            JToken dataJson = jObject["Data"];
            JToken productsJsonArrayOld = dataJson["Products"];
            if (productsJsonArrayOld != null)
            {
                productsJsonArrayOld?.Parent?.Remove();
            }
        }

        private void modernize_lt_1_1_20200930(ref JObject jObject)
        {
            // Describes the column-height-percent input with three allowed normal and beta choices
            // and an empty second argument.
            var gasYieldIntervalDistribution = new DistributionInfo("Percent of HC Column Height Oil", "", new System.Collections.ObjectModel.ObservableCollection<string>()
            {
                "normal (Mean & P10/P90 Ratio)",
                "normal (P90 & P10)",
                "beta (P90 & P10)",
            });
            // Pairs that description with the RockVolume.AvD.ColumnHeightPercent key.
            KeyValuePair<string, DistributionInfo> newAllowedDistributions = new KeyValuePair<string, DistributionInfo>("RockVolume.AvD.ColumnHeightPercent", gasYieldIntervalDistribution);
        }

        /// <summary>
        /// Returns a copy whose matrix is a finalOrder-sized identity, so all existing coefficients
        /// are dropped, not padded: a 5×5 matrix with 0.6 entries, widened to 9, becomes a 9×9
        /// identity. Parameters are copied unchanged; callers add the new ones. A finalOrder equal
        /// to the current size is accepted.
        /// </summary>
        private ICorrelation copyAndExpand(ICorrelation source, int finalOrder)
        {
            Ensure.ArgumentNotNull(source, nameof(source));
            if (finalOrder < source.CorrelationMatrix.RowCount)
            {
                throw new ArgumentOutOfRangeException(nameof(finalOrder), $"Order must be >{source.CorrelationMatrix.RowCount}");
            }

            var copyItem = source.Copy();
            copyItem.CorrelationMatrix = MathNet.Numerics.LinearAlgebra.Double.Matrix.Build.DenseIdentity(finalOrder);
            return copyItem;
        }

        /// <summary>
        /// Deserializes the prospect and widens every correlation that mentions
        /// RockVolume.AvD.ColumnHeight to order 9. It adds four contact and fill parameters, then
        /// writes the edited prospect back into jObject.
        /// </summary>
        private void modernize_lt_1_1_20210915(ref JObject jObject)
        {
            Prospect prospect = jObject.ToObject<Prospect>(_serializer);
            var correlations = prospect.Correlations;
            // The loop runs over a snapshot because matching correlations are removed from and
            // added to the live collection inside it.
            var itemsToUpdate = correlations.ToList();
            foreach (var correlation in itemsToUpdate)
            {
                var path = CorrelationExt.ContainsCodeName(correlation, "RockVolume.AvD.ColumnHeight");
                if (path)
                {      //If the correlation contains AvD.ColumnHeight    
                    var newCorrelation = copyAndExpand(correlation, 9);         // we are going to set the order to 9 (order is keeping track of how many mappings are in the correlation)
                    // The first parameter's path is the prefix, so the correlation must have at
                    // least one parameter. It is joined to each new suffix with no separator
                    // added.
                    var translatedParamIn = correlation.Parameters[0].DataPath.Path;
                    newCorrelation.Parameters.Add(translatedParamIn + "PercentFillSample", "RockVolume.PercentFillSample");
                    newCorrelation.Parameters.Add(translatedParamIn + "GasWaterContactSample", "RockVolume.AvD.GasWaterContact");
                    newCorrelation.Parameters.Add(translatedParamIn + "GasOilContactSample", "RockVolume.AvD.GasOilContact");
                    newCorrelation.Parameters.Add(translatedParamIn + "OilWaterContactSample", "RockVolume.AvD.OilWaterContact");
                    // Setting a new identity matrix and adding parameters can leave the
                    // correlation inconsistent; ForceConsistency brings it back in line before
                    // storage.
                    if (!newCorrelation.IsInternallyConsistent)
                    {
                        newCorrelation.ForceConsistency();
                    }
                    // Remove then Add moves the replacement to the end of the collection, so
                    // correlation order changes.
                    correlations.Remove(correlation);
                    correlations.Add(newCorrelation);
                }

            }
            // Reassigning through ref hands the caller a fresh JObject built from the edited
            // prospect.
            jObject = JObject.Parse(JsonConvert.SerializeObject(prospect, _serializer?.Settings() ?? new JsonSerializerSettings()));

        }

        /// <summary>
        /// Works on the live application config, not on the prospect JSON, and runs only when the
        /// custom config file exists on disk.
        /// </summary>
        private void modernize_lt_1_1_20211009(ref JObject jObject)
        {
            var currentAppConfigPath = App.Current.CustomConfigFilePath;
            if (System.IO.File.Exists(currentAppConfigPath))
            {
                // Swaps the label that has a trailing space for the trimmed one and puts it first
                // in the list.
                App.Current.Config.AllowedDistributions["Volumetrics.GasExpansionFactor"].Distributions.Remove("lognormal (P90 & P10) ");
                App.Current.Config.AllowedDistributions["Volumetrics.GasExpansionFactor"].Distributions.Insert(0, "lognormal (P90 & P10)");
                // The whole config is written back indented, with null members left out,
                // overwriting the custom config file.
                var configSettings = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented, NullValueHandling = NullValueHandling.Ignore };
                var config = App.Current.Config;
                string json = JsonConvert.SerializeObject(config, configSettings);
                File.WriteAllText(currentAppConfigPath, json);

            }
        }

        /// <summary>
        /// This checks the default config for description updates and applies the changes.
        /// </summary>
        private void modernize_lt_1_1_20211030(ref JObject jObject)
        {
            var currentAppConfigPath = App.Current.CustomConfigFilePath;
            if (System.IO.File.Exists(currentAppConfigPath))
            {
                // The default config file is read without an existence check, so a missing file
                // throws here.
                var defaultConfigPath = App.Current.DefaultConfigFilePath;
                string defaultJson = File.ReadAllText(defaultConfigPath);
                var defaultAppConfig = JsonConvert.DeserializeObject<AppConfig>(defaultJson);
                foreach (var keyValuePair in defaultAppConfig.AllowedDistributions)
                {
                    try
                    {
                        // The empty catch skips keys that the current config lacks, or anything
                        // else that fails, so descriptions are copied only for keys both configs
                        // can handle.
                        App.Current.Config.AllowedDistributions[keyValuePair.Key].Description = keyValuePair.Value.Description;
                    }
                    catch (Exception) { }
                }
                var configSettings = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented, NullValueHandling = NullValueHandling.Ignore };
                var config = App.Current.Config;
                string json = JsonConvert.SerializeObject(config, configSettings);
                File.WriteAllText(currentAppConfigPath, json);
            }
        }

        /// <summary>
        /// Finds correlations with any parameter on an AreaXNetPayRockVolume path and widens them
        /// to order 7 with an added NumberOfPayZonesSample parameter, then writes the prospect back
        /// into jObject.
        /// </summary>
        private void modernize_lt_1_1_20211229(ref JObject jObject)
        {
            Prospect prospect = jObject.ToObject<Prospect>(_serializer);
            var correlations = prospect.Correlations;
            var itemsToUpdate = correlations.ToList();
            foreach (var correlation in itemsToUpdate)
            {
                var path = correlation.Parameters.Any(x => x.DataPath.Contains("AreaXNetPayRockVolume"));
                if (path)
                {
                    if (correlation.CorrelationMatrix.RowCount == 7)
                    {
                        if (correlation.Parameters.Any(x => x.DataPath.Contains("NumberOfPayZonesSample")))
                        {
                            // This return leaves the whole method, so later correlations are not
                            // visited and jObject stays as it was passed in.
                            return;
                        }
                    }
                    // copyAndExpand throws if the correlation already has more than 7 rows.
                    var newCorrelation = copyAndExpand(correlation, 7);
                    var translatedParamIn = correlation.Parameters[0].DataPath.Path;
                    // UpdateOrAdd maps the prefixed NumberOfPayZonesSample key to the first
                    // parameter's own path.
                    newCorrelation.Parameters.UpdateOrAdd(translatedParamIn + "NumberOfPayZonesSample", correlation.Parameters[0].DataPath.Path);
                    if (!newCorrelation.IsInternallyConsistent)
                    {
                        newCorrelation.ForceConsistency();
                    }
                    correlations.Remove(correlation);
                    correlations.Add(newCorrelation);
                }
            }
            jObject = JObject.Parse(JsonConvert.SerializeObject(prospect, _serializer?.Settings() ?? new JsonSerializerSettings()));
        }

        /// <summary>
        /// Reads the first GasConversionFactor value straight from the JSON text, then applies it
        /// as the prospect default and to every zone.
        /// </summary>
        private void modernize_lt_1_1_20211231(ref JObject jObject)
        {
            var jsonText = jObject.ToString();
            // The name is 19 characters; adding 22 skips it plus the closing quote, colon and
            // space of indented output. In "GasConversionFactor": 6.0 the three characters taken
            // are "6.0". Exactly three characters are always read.
            var index = (jsonText.IndexOf("GasConversionFactor") + 22);
            var value = jsonText.Substring(index, 3);
            var success = 6.0;
            // The starting 6.0 is overwritten by TryParse either way; on failure the method
            // returns with jObject untouched.
            if (!double.TryParse(value, out success))
            {
                MessageBox.Show("Unable to push Gas Conversion Factor to Zones. Defaults will be used.", "Update Failed");
                return;
            }
            var newProspect = jObject.ToObject<Prospect>(_serializer);
            newProspect.Config.ProspectUnits.DefaultGasConversionFactor = success;
            foreach (var zone in newProspect.Data.Zones)
            {
                zone.GasConversionFactor = success;
            }
            jObject = JObject.Parse(JsonConvert.SerializeObject(newProspect, _serializer?.Settings() ?? new JsonSerializerSettings()));
        }

        /// <summary>
        /// Replaces every BetaPert distribution with a spiking distribution around a percentile
        /// BetaPert. It writes the prospect back only if one was found, then renames the BetaPert
        /// entry in the custom config file.
        /// </summary>
        private void modernize_lt_1_1_20220105(ref JObject jObject)
        {
            Prospect prospect = jObject.ToObject<Prospect>(_serializer);
            bool updated = false;
            foreach (var dist in prospect.Distributions.ToList())
            {
                // The is test also matches any type derived from BetaPertParameters.
                if (dist.Parameters is BetaPertParameters)
                {
                    updated = true;
                    var oldDist = dist.Parameters as BetaPertParameters;
                    // Minimum becomes the 0.99 point and maximum the 0.01 point, with Likeliest
                    // kept as the mode: min 1, mode 3, max 9 gives P99 = 1 and P1 = 9, bounded by
                    // 1 and 9.
                    var betaPert = new DistributionMapping()
                    {
                        Parameters = SpikingDistributionParameters.CreateNew(new BetaPertParameters.WithPercentiles(0.99, oldDist.Minimum, oldDist.Likeliest, 0.01, oldDist.Maximum), oldDist.Minimum, oldDist.Maximum),
                        Property = dist.Property.ToString(),
                        IsEnabled = dist.IsEnabled,
                        IsActive = dist.IsEnabled,
                    };
                    prospect.Distributions.Remove(dist);
                    prospect.Distributions.Add(betaPert);
                }
            }
            if (updated)
            {
                jObject = JObject.Parse(JsonConvert.SerializeObject(prospect, _serializer?.Settings() ?? new JsonSerializerSettings()));
            }

            // The path comes from AppSettings; a missing key gives null, and File.Exists returns
            // false for null, so the config step is skipped.
            var currentAppConfigPath = ConfigurationManager.AppSettings["AppCustomConfigPath"];
            if (System.IO.File.Exists(currentAppConfigPath))
            {
                var currentJson = File.ReadAllText(currentAppConfigPath);
                var currentAppConfig = JsonConvert.DeserializeObject<AppConfig>(currentJson);
                // Keys are gathered first; each one then loses the old label, and the new label is
                // appended at the end of its list.
                var allowedDists = new List<string>();
                foreach (var keyValuePair in currentAppConfig.AllowedDistributions)
                {
                    if (keyValuePair.Value.Distributions.Contains("beta - pert(min, mode, max)"))
                    {
                        allowedDists.Add(keyValuePair.Key);
                    }
                }
                foreach (var key in allowedDists)
                {
                    currentAppConfig.AllowedDistributions[key].Distributions.Remove("beta - pert(min, mode, max)");
                    currentAppConfig.AllowedDistributions[key].Distributions.Add("beta-pert (percentiles)");
                }
                var configSettings = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented, NullValueHandling = NullValueHandling.Ignore };
                string json = JsonConvert.SerializeObject(currentAppConfig, configSettings);
                File.WriteAllText(currentAppConfigPath, json);

            }
        }

        /// <summary>
        /// Turns each zone's numeric PrimaryProducts code and SecondaryProducts flags into entries
        /// in the deserialized zone's Products, matching zones by Uid.
        /// </summary>
        private void modernize_lt_1_3_20220407(ref JObject jObject)
        {//Add Product Bools
            Prospect prospect = jObject.ToObject<Prospect>(_serializer);
            JToken data = jObject["Data"];
            JToken zonesArray = data["Zones"];
            foreach (JToken zone in zonesArray)
            {
                var uid = zone["Uid"];
                JToken productIdentification = zone["ProductIdentification"];
                var primaryProducts = productIdentification["PrimaryProducts"];
                // 0 adds oil, 1 adds gas and 2 adds both. A result of NaN matches no branch,
                // because NaN never compares equal, so no primary product is added.
                if (primaryProducts.ToDouble(double.NaN) == 0)
                {
                    prospect.Data.Zones[Guid.Parse(uid.ToString())].ProductIdentification.Products.AddSafely(Products.PrimaryOil);
                }
                else if (primaryProducts.ToDouble(double.NaN) == 1)
                {
                    prospect.Data.Zones[Guid.Parse(uid.ToString())].ProductIdentification.Products.AddSafely(Products.PrimaryGas);
                }
                else if (primaryProducts.ToDouble(double.NaN) == 2)
                {
                    prospect.Data.Zones[Guid.Parse(uid.ToString())].ProductIdentification.Products.AddSafely(Products.PrimaryOil);
                    prospect.Data.Zones[Guid.Parse(uid.ToString())].ProductIdentification.Products.AddSafely(Products.PrimaryGas);
                }
                // The empty catch covers a missing SecondaryProducts object or flag, or text
                // bool.Parse rejects. Flags added before the failure stay, and later ones are
                // skipped.
                try
                {
                    var secondaryProducts = productIdentification["SecondaryProducts"];
                    if (bool.Parse(secondaryProducts["SolutionGas"].ToString()))
                    {
                        prospect.Data.Zones[Guid.Parse(uid.ToString())].ProductIdentification.Products.AddSafely(Products.SolutionGas);
                    }
                    if (bool.Parse(secondaryProducts["CondensateFromFreeGas"].ToString()))
                    {
                        prospect.Data.Zones[Guid.Parse(uid.ToString())].ProductIdentification.Products.AddSafely(Products.CondensateFromFreeGas);
                    }
                    if (bool.Parse(secondaryProducts["CondensateFromSolutionGas"].ToString()))
                    {
                        prospect.Data.Zones[Guid.Parse(uid.ToString())].ProductIdentification.Products.AddSafely(Products.CondensateFromSolutionGas);
                    }
                }
                catch { }
            }
            jObject = JObject.Parse(JsonConvert.SerializeObject(prospect, _serializer?.Settings() ?? new JsonSerializerSettings()));
        }

        /// <summary>
        /// Adds a "Sample" suffix to distribution properties and correlation data paths that name
        /// one of the listed inputs and do not already contain "Sample".
        /// </summary>
        private void modernize_lt_1_3_20220609(ref JObject jObject)
        {
            Prospect prospect = jObject.ToObject<Prospect>(_serializer);
            foreach (var dist in prospect.Distributions)
            {
                // Every check also tests !Contains("Sample"), so once one check appends the suffix
                // the later ones fail; each item gains at most one "Sample", e.g. "Yield.Porosity"
                // becomes "Yield.PorositySample".
                if (dist.Property.Contains("Porosity") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("Saturation") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("FormationVolumeFactor") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("RecoveryEfficiency") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("SolutionGasGOR") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("SolutionGasRecoveryEfficiency") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("Condensate") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("CondensateRecoveryEfficiency") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("SolutionGasShrinkage") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("GasExpansionFactor") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("Condensate") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("SurfaceLossFlared") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("SurfaceLossNonHC") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("CondensateRecoveryEfficiency") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                if (dist.Property.Contains("FreeGasShrinkage") && !dist.Property.Contains("Sample"))
                {
                    dist.Property += "Sample";
                }
                // This check has no Sample guard. "InitialOilSaturation" first matches the
                // Saturation check, so it ends as "…InitialOilSaturationSample_DoNotUse".
                if (dist.Property.Contains("InitialOilSaturation"))
                {
                    dist.Property += "_DoNotUse";
                }
            }
            foreach (var correlation in prospect.Correlations)
            {
                for (int i = 0; i < correlation.Parameters.Count; i++)
                {
                    if (correlation.Parameters[i].DataPath.Contains("Porosity") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("Saturation") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("FormationVolumeFactor") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("RecoveryEfficiency") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("SolutionGasGOR") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("SolutionGasRecoveryEfficiency") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("Condensate") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("CondensateRecoveryEfficiency") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("SolutionGasShrinkage") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("GasExpansionFactor") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("Condensate") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("SurfaceLossFlared") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("SurfaceLossNonHC") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("CondensateRecoveryEfficiency") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                    if (correlation.Parameters[i].DataPath.Contains("FreeGasShrinkage") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                    {
                        correlation.Parameters[i].DataPath = correlation.Parameters[i].DataPath + "Sample";
                    }
                }
            }
            
        }

        /// <summary>
        /// Rewrites correlation parameter code names: "Volumetrics" becomes "Yield", "Sample" is
        /// removed, and a rock-volume tag is inserted based on the data path. Any exception clears
        /// every correlation, and the result goes back into jObject.
        /// </summary>
        private void modernize_lt_1_2_20220712(ref JObject jObject)
        {
            Prospect prospect = jObject.ToObject<Prospect>(_serializer);
            try
            {
                for (int c = 0; c < prospect.Correlations.Count(); c++)
                {
                    for (int i = 0; i < prospect.Correlations[c].Parameters.Count; i++)
                    {
                        if (prospect.Correlations[c].Parameters[i].CodeName.Contains("Volumetrics"))
                        {
                            prospect.Correlations[c].Parameters[i].CodeName = prospect.Correlations[c].Parameters[i].CodeName.Replace("Volumetrics", "Yield");
                        }
                        if (prospect.Correlations[c].Parameters[i].CodeName.Contains("Sample"))
                        {
                            prospect.Correlations[c].Parameters[i].CodeName = prospect.Correlations[c].Parameters[i].CodeName.Replace("Sample", "");
                        }
                    }
                    // Runs after the first loop, so the NRV, AvD and AxNP checks see the
                    // already-renamed code names.
                    for (int i = 0; i < prospect.Correlations[c].Parameters.Count; i++)
                    {
                        if (prospect.Correlations[c].Parameters[i].DataPath.Contains("NetRockVolume") && !prospect.Correlations[c].Parameters[i].CodeName.Contains("NRV"))
                        {
                            // Replace changes every dot, not only the first: "Yield.Porosity"
                            // becomes "Yield.NRV.Porosity", and "A.B.C" becomes "A.NRV.B.NRV.C".
                            prospect.Correlations[c].Parameters[i].CodeName = prospect.Correlations[c].Parameters[i].CodeName.Replace(".", ".NRV.");
                        }
                        if (prospect.Correlations[c].Parameters[i].DataPath.Contains("AvDRockVolume") && !prospect.Correlations[c].Parameters[i].CodeName.Contains("AvD"))
                        {
                            prospect.Correlations[c].Parameters[i].CodeName = prospect.Correlations[c].Parameters[i].CodeName.Replace(".", ".AvD.");
                        }
                        if (prospect.Correlations[c].Parameters[i].DataPath.Contains("AreaXNetPayRockVolume") && !prospect.Correlations[c].Parameters[i].CodeName.Contains("AxNP"))
                        {
                            prospect.Correlations[c].Parameters[i].CodeName = prospect.Correlations[c].Parameters[i].CodeName.Replace(".", ".AxNP.");
                        }
                    }
                }
            }
            catch
            {
                MessageBox.Show("Correlation matrices are corrupted. Resetting to defaults.", "Error", MessageBoxButton.OK);

                // After the dialog, all correlations are dropped rather than partly kept, and the
                // method goes on to serialize the prospect without them.
                prospect.Correlations.Clear();
            }

            jObject = JObject.Parse(JsonConvert.SerializeObject(prospect, _serializer?.Settings() ?? new JsonSerializerSettings()));
        }
        /// <summary>
        /// This checks the containing parameters set for keywords that would cause a unit change to a distribution. If these keywords are in the parameters being saved out as a child the conversion kicks in.
        /// </summary>
        private void delveDistributionsAndConvertValues(IEnumerable<JProperty> parameterChildren, Func<double, double> conversion)
        {
            // Only properties with these names are touched; any other numeric field in the
            // parameters is left in its original units.
            string[] whitelist = new string[]
                {
                "Value1",
                "Value2",
                "Minimum",
                nameof(MinModeMaxDistributionParameters.Likeliest),
                "Maximum",
                "Mean",
                "Value",
                "Mu",
                "BaseDistribution",
                };
            foreach (var childProperty in parameterChildren.Where(x => whitelist.Contains(x.Name)))
            {
                if (childProperty.HasValues)
                    foreach (var childValue in childProperty.Children())
                    {
                        // Only tokens stored as floats are converted: "Minimum": 5.0 goes through
                        // the conversion, while an integer-typed "Minimum": 5 is left as is.
                        if (childValue.Type == JTokenType.Float)
                        {
                            childValue.Replace(conversion.Invoke(childValue.Value<double>()));
                        }
                        if (childValue.Type == JTokenType.Object)
                        {
                            // Nested objects such as a BaseDistribution are searched with the same
                            // whitelist, so inner bounds are converted too.
                            delveDistributionsAndConvertValues(childValue.Children().OfType<JProperty>(), conversion);
                        }
                    }
            }
        }
        /// <summary>
        /// Reads Data.Metadata.AppVersion as a semantic version, falling back to 0.0.0 when
        /// metadata or version is missing, blank or unparseable. A missing Data node makes the
        /// Metadata lookup throw.
        /// </summary>
        private SemanticVersion getVersionFromJson(JObject jObject)
        {
            JToken dataPropertyToken = jObject[$"Data"];
            JToken metaDataProperty = dataPropertyToken[$"Metadata"];
            if (metaDataProperty == null)
                return new SemanticVersion(0, 0, 0);
            JToken appVersionProperty = metaDataProperty["AppVersion"];
            var versionString = appVersionProperty?.Value<string>() ?? string.Empty;
            // Only a lowercase leading "v" is stripped: "v1.3.2" parses as 1.3.2, while text
            // starting with "V" keeps it and falls back to 0.0.0.
            if (versionString.StartsWith("v"))
                versionString = versionString.Remove(0, 1);
            return !string.IsNullOrWhiteSpace(versionString) && SemanticVersion.TryParse(versionString, out var result)
                ? result
                : new SemanticVersion(0, 0, 0);
        }
        #endregion Modernization
        #endregion Methods
    }
}
