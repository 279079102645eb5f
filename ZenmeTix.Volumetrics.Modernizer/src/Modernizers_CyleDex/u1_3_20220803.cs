/*
 * Upgrades a saved prospect JSON file in place by running a chain of version-gated migration steps
 * and then stamping it with ThisVersion. Update reads the file's version once and calls each step
 * whose threshold that version is below. Each step re-reads the file from disk, changes either the
 * raw JObject or a deserialised Prospect, and saves, so it sees what the previous step wrote. The
 * steps catch and log their own exceptions, so a step that throws does not stop the chain.
 * copyAndExpand serves the two correlation steps: it returns a copy of a group whose matrix has
 * been resized to an identity before new parameters are added.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Modernizer.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZenmeTix.Volumetrics.Modernizer.Modernizers_CyleDex
{
    public static class u1_3_20220803
    {
        /// <summary>
        /// Update sets the metadata app version to this string and passes it to Files.SaveProspect
        /// in the final save, after all migration steps have run.
        /// </summary>
        public static string ThisVersion = "v1.3.20220803";
        /// <summary>
        /// Returns true only when the final reparse, stamp and save succeed and SaveProspect
        /// reports true. An exception while reading the version or during that final save is logged
        /// and gives false. A step that fails is not seen here, because the steps return nothing
        /// and catch their own errors.
        /// </summary>
        public static bool Update(FileData file)
        {
            var app = ModernizerApp.Current;
            app.Log.Information($"Starting {file.Name} Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");

            var success = false;

            try
            {
                // The version is read once, so every gate below compares against the file's
                // original version, not against any version string a step writes. Example: a file
                // at 1.1.20211230 runs the 1.3.20220409 step first. It skips the five gates from
                // 1.1.20200507 to 1.1.20211229, then runs 1.1.20211231, 1.1.20220105, 1.2.20220712
                // and 1.3.20220609.
                var fileVersion = Files.GetVersionFromFile_Prospect(file.Path);

                // This step runs ahead of the older ones even though its threshold is the highest.
                // It edits only each zone's product identification in the raw JSON and sets the
                // app version to "v1.0.0". That version does not change the gates below, because
                // fileVersion is already held.
                if (fileVersion < new NuGet.Versioning.SemanticVersion(1, 3, 20220409))
                {
                    modernize_lt_1_3_20220409(file.Path);
                }

                // The gate is 1.1.20200507, so a file at exactly 1.1.20200506 still gets this
                // step.
                if (fileVersion < new NuGet.Versioning.SemanticVersion(1, 1, 20200507))
                {
                    modernize_lt_1_1_20200506(file.Path);
                }
                if (fileVersion < new NuGet.Versioning.SemanticVersion(1, 1, 20200518))
                {
                    modernize_lt_1_1_20200518(file.Path);
                }
                if (fileVersion < new NuGet.Versioning.SemanticVersion(1, 1, 20200814))
                {
                    modernize_lt_1_1_20200814(file.Path);
                }
                if (fileVersion < new NuGet.Versioning.SemanticVersion(1, 1, 20210915))
                {
                    modernize_lt_1_1_20210915(file.Path);
                }
                if (fileVersion < new NuGet.Versioning.SemanticVersion(1, 1, 20211229))
                {
                    modernize_lt_1_1_20211229(file.Path);
                }
                if (fileVersion < new NuGet.Versioning.SemanticVersion(1, 1, 20211231))
                {
                    modernize_lt_1_1_20211231(file.Path);
                }
                if (fileVersion < new NuGet.Versioning.SemanticVersion(1, 1, 20220105))
                {
                    modernize_lt_1_1_20220105(file.Path);
                }
                if (fileVersion < new NuGet.Versioning.SemanticVersion(1, 2, 20220712))
                {
                    // This step edits correlation CodeName values, while the 1.3.20220609 step
                    // after it edits distribution Property and correlation DataPath values. The
                    // "Sample" removal here and the "Sample" additions there therefore touch
                    // different fields.
                    modernize_lt_1_2_20220712(file.Path);
                }
                if (fileVersion < new NuGet.Versioning.SemanticVersion(1, 3, 20220609))
                {
                    modernize_lt_1_3_20220609(file.Path);
                }

                //Finish by assigning the latest Modernizer Current version.
                var fileData = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(file.Path)).ToObject<Prospect>(app.Serializer);
                // fileData is read back from disk after all the steps, so the stamp lands on the
                // output of the last step that saved. SetAppVersion and the version argument to
                // SaveProspect both use ThisVersion.
                fileData.Data.Metadata.SetAppVersion(ThisVersion);
                // success is set only when SaveProspect returns true. A false return is neither
                // logged nor thrown, so Update simply returns false.
                if (Files.SaveProspect(file.Path, ThisVersion, fileData))
                {
                    ModernizerApp.Current.Log.Information($"Finished {file.Name} Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
                    success = true;
                }
            }
            catch (Exception ex)
            {
                // This catch covers reading the version and the final reparse and save. Errors
                // inside the steps never reach it, because each step has its own catch.
                app.Log.Error(ex, $"Error applying Prospect Update {MethodBase.GetCurrentMethod().DeclaringType.Name}");
            }
            return success;
        }

        /// <summary>
        /// Works on raw JSON because these legacy type names are read from the "$type" strings
        /// before deserialising to Prospect. Spiking parameters are flattened: the base
        /// distribution's Minimum and Maximum (and a triangular or PERT's Likeliest) move up onto
        /// the parameter object and BaseDistribution is removed.
        /// </summary>
        private static void modernize_lt_1_1_20200506(string path)
        {
            ModernizerApp.Current.Log.Information($"Starting legacy Prospect Update 1_1_20200506");
            try
            {
                JObject asJson = JObject.Parse(System.IO.File.ReadAllText(path));
                // A file without a top-level "Distributions" array fails here: null makes ToList
                // throw, and another token type makes the cast throw. The catch logs it and
                // nothing is saved.
                var distro = (JArray)asJson["Distributions"];
                // The loop runs over a snapshot because matching elements are removed and a
                // replacement is appended during it. The appended replacements are not visited
                // again.
                foreach (var element in distro.ToList())
                {
                    var param = element["Parameters"];
                    // Matching is by substring of the "$type" string, so a spiking entry is
                    // recognised by its type string containing both its own name and its base
                    // distribution's name. Uniform is tested first, then beta-PERT, then
                    // triangular.
                    var type = param["$type"].ToString();

                    if (type.Contains("UniformParameters"))
                    {
                        if (type.Contains("SpikingDistributionParameters"))
                        {
                            var baseDist = param["BaseDistribution"];
                            var max = ZenmeTixConvert.ToDouble(baseDist["Maximum"]);
                            var min = ZenmeTixConvert.ToDouble(baseDist["Minimum"]);
                            param["Maximum"] = max;
                            param["Minimum"] = min;
                            param["$type"] = "ZenmeTix.MonteCarlo.Distributions.UniformParameters+WithMinMax, ZenmeTix.MonteCarlo";
                            // BaseDistribution's Parent is the JProperty that holds it, so
                            // removing the parent deletes the whole key from the parameters
                            // object, not only its value.
                            param["BaseDistribution"].Parent.Remove();

                            // For this one property, the flattened fields above are discarded with
                            // the element and a new spiking uniform mapping is built. It uses the
                            // 0.9 percentile at min and the 0.1 percentile at max, bounded by the
                            // same min and max. Example: min 0.6 and max 0.9 give (0.9, 0.6) and
                            // (0.1, 0.9), with spike bounds 0.6 and 0.9.
                            if (element["Property"].ToString().Contains("GeometricCorrectionFactorSampleArray"))
                            {
                                DistributionMapping dm = new DistributionMapping();
                                dm.Parameters =
                                    SpikingDistributionParameters.CreateNew<UniformParameters.WithPercentiles.P90P10>(
                                        new UniformParameters.WithPercentiles.P90P10(
                                            0.9,
                                            min,
                                            0.1,
                                            max),
                                        min,
                                        max);
                                dm.Property = element["Property"].ToString();
                                // The rebuilt mapping is enabled and active whatever the removed
                                // element held.
                                dm.IsEnabled = true;
                                dm.IsActive = true;
                                element.Remove();
                                // The mapping is serialised with JsonConvert's default settings,
                                // not ModernizerApp.Current.Serializer, and appended at the end of
                                // the Distributions array.
                                var written = JsonConvert.SerializeObject(dm);
                                distro.Add(JObject.Parse(written));
                            }
                        }
                        else
                        {
                            // A plain uniform only has its "$type" renamed. Its existing fields
                            // are kept as they are.
                            param["$type"] = "ZenmeTix.MonteCarlo.Distributions.UniformParameters+WithMinMax, ZenmeTix.MonteCarlo";
                        }
                    }
                    else if (type.Contains("BetaPertParameters"))
                    {
                        // Only spiking beta-PERT entries change here. A plain one is left as it is
                        // and is rewrapped later by modernize_lt_1_1_20220105. That step runs
                        // whenever this one does, because any version below 1.1.20200507 is also
                        // below 1.1.20220105.
                        if (type.Contains("SpikingDistributionParameters"))
                        {
                            var baseDist = param["BaseDistribution"];
                            var max = ZenmeTixConvert.ToDouble(baseDist["Maximum"]);
                            var min = ZenmeTixConvert.ToDouble(baseDist["Minimum"]);
                            param["Maximum"] = max;
                            param["Minimum"] = min;
                            param["Likeliest"] = ZenmeTixConvert.ToDouble(baseDist["Likeliest"]);
                            param["$type"] = "ZenmeTix.MonteCarlo.Distributions.BetaPertParameters, ZenmeTix.MonteCarlo";
                            param["BaseDistribution"].Parent.Remove();
                        }
                    }
                    else if (type.Contains("TriangularParameters"))
                    {
                        // Spiking triangular entries are flattened the same way as beta-PERT, with
                        // Likeliest lifted too. Plain triangular entries are not touched.
                        if (type.Contains("SpikingDistributionParameters"))
                        {
                            var baseDist = param["BaseDistribution"];
                            var max = ZenmeTixConvert.ToDouble(baseDist["Maximum"]);
                            var min = ZenmeTixConvert.ToDouble(baseDist["Minimum"]);
                            param["Maximum"] = max;
                            param["Minimum"] = min;
                            param["Likeliest"] = ZenmeTixConvert.ToDouble(baseDist["Likeliest"]);
                            param["$type"] = "ZenmeTix.MonteCarlo.Distributions.TriangularParameters, ZenmeTix.MonteCarlo";
                            param["BaseDistribution"].Parent.Remove();
                        }
                    }
                }

                // The edited JSON becomes a Prospect through the app serializer, and that object,
                // not the raw text, is what SaveProspect writes.
                var newprospect = asJson.ToObject<Prospect>(ModernizerApp.Current.Serializer);
                if (Files.SaveProspect(path, "v1.1.20200506", newprospect))
                {
                    ModernizerApp.Current.Log.Information($"Finished legacy Prospect Update 1_1_20200506");
                }
            }
            catch (Exception ex)
            {
                ModernizerApp.Current.Log.Error(ex, $"Error applying legacy Prospect Update 1_1_20200506");
            }
        }
        /// <summary>
        /// Round-trips the whole file through Prospect with the app serializer and saves it,
        /// stamped v1.1.20200518. The per-zone loop writes nothing back into the JSON. If any zone
        /// lacks Yield or GasYield, the indexing throws, the catch logs it, and the file keeps its
        /// previous content.
        /// </summary>
        private static void modernize_lt_1_1_20200518(string path)
        {
            ModernizerApp.Current.Log.Information($"Starting legacy Prospect Update 1_1_20200518");
            try
            {
                JObject bsonInput = JObject.Parse(System.IO.File.ReadAllText(path));
                foreach (var element in bsonInput["Data"]["Zones"].Children())
                {
                    var gasYield = element["Yield"]["GasYield"];
                    var CondensateRecoveryType = gasYield["CondensateRecoveryType"];
                    var gasYieldJson = JsonConvert.SerializeObject(gasYield.ToObject<ZenmeTix.Volumetrics.Models.Yield.GasYield>().Copy());
                }
                var newprospect = bsonInput.ToObject<Prospect>(ModernizerApp.Current.Serializer);
                if (Files.SaveProspect(path, "v1.1.20200518", newprospect))
                {
                    ModernizerApp.Current.Log.Information($"Finished legacy Prospect Update 1_1_20200518");
                }
            }
            catch (Exception ex)
            {
                ModernizerApp.Current.Log.Error(ex, $"Error applying legacy Prospect Update 1_1_20200518");
            }
        }




        /// <summary>
        /// Drops Data.Products from the raw JSON before deserialising, so the Prospect model never
        /// sees it. The null-conditional chain lets a file without Products pass through with only
        /// the round-trip. A file without Data still throws into the catch, and nothing is saved.
        /// </summary>
        private static void modernize_lt_1_1_20200814(string path)
        {
            ModernizerApp.Current.Log.Information($"Starting legacy Prospect Update 1_1_20200814");
            try
            {
                JObject asJson = JObject.Parse(System.IO.File.ReadAllText(path));
                var products = asJson["Data"]["Products"];
                // The value's Parent is its JProperty, so removing it takes the key away along
                // with the value.
                products?.Parent?.Remove();
                var newprospect = asJson.ToObject<Prospect>(ModernizerApp.Current.Serializer);
                if (Files.SaveProspect(path, "v1.1.20200814", newprospect))
                {
                    ModernizerApp.Current.Log.Information($"Finished legacy Prospect Update 1_1_20200814");
                }
            }
            catch (Exception ex)
            {
                ModernizerApp.Current.Log.Error(ex, $"Error applying legacy Prospect Update 1_1_20200814");
            }
        }
        /// <summary>
        /// Returns a copy of a correlation group whose matrix is set to a finalOrder by finalOrder
        /// identity: ones on the diagonal, zeros elsewhere, with none of the old coefficients
        /// copied in. Callers then add parameters for the new rows. An order equal to the current
        /// row count is accepted and still resets the matrix; for example, 7 rows with finalOrder 7
        /// gives a 7×7 identity. A smaller order throws ArgumentOutOfRangeException.
        /// </summary>
        private static ICorrelation copyAndExpand(ICorrelation source, int finalOrder)
        {
            ZenmeTix.Helpers.Ensure.ArgumentNotNull(source, nameof(source));
            if (finalOrder < source.CorrelationMatrix.RowCount)
            {
                throw new ArgumentOutOfRangeException(nameof(finalOrder), $"Order must be >{source.CorrelationMatrix.RowCount}");
            }

            //Resize
            var output = source.Copy();
            output.CorrelationMatrix = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseIdentity(finalOrder);
            return output;
        }

        /// <summary>
        /// Expands each correlation group that holds the ColumnHeight code name to order 9 and
        /// appends four sample parameters after the existing ones. The work is done on the
        /// deserialised Prospect, so the changed Correlations list is what gets saved. A matching
        /// group with more than nine rows makes copyAndExpand throw, which abandons the whole step
        /// without saving.
        /// </summary>
        private static void modernize_lt_1_1_20210915(string path)
        {
            ModernizerApp.Current.Log.Information($"Starting legacy Prospect Update 1_1_20210915");
            try
            {
                JObject asJson = JObject.Parse(System.IO.File.ReadAllText(path));
                var pros = asJson.ToObject<Prospect>(ModernizerApp.Current.Serializer);

                //Expand any correlation groups that contain Column Height
                var correlations = pros.Correlations;
                // The loop runs over a snapshot because groups are removed and their copies
                // appended inside it. A replaced group therefore moves to the end of
                // pros.Correlations, and its copy is not visited again.
                foreach (var correlation in correlations.ToList())
                {
                    if (correlation.ContainsCodeName("RockVolume.AvD.ColumnHeight"))
                    {
                        //This one is missing all of the extra parameters
                        var copy = copyAndExpand(correlation, 9);
                        // The first parameter's path is used as the prefix for the new paths. The
                        // new sample names are added onto it as properties beside that parameter.
                        var preceder = correlation.Parameters[0].DataPath.Path;
                        //Move to end and re-order to maintain old
                        copy.Parameters.Add((DataPath)(preceder + ".PercentFillSample"), "RockVolume.PercentFillSample");
                        copy.Parameters.Add((DataPath)(preceder + ".GasWaterContactSample"), "RockVolume.AvD.GasWaterContact");
                        copy.Parameters.Add((DataPath)(preceder + ".GasOilContactSample"), "RockVolume.AvD.GasOilContact");
                        copy.Parameters.Add((DataPath)(preceder + ".OilWaterContactSample"), "RockVolume.AvD.OilWaterContact");
                        // ForceConsistency is called only when the expanded group fails
                        // IsInternallyConsistent.
                        if (!copy.IsInternallyConsistent)
                        {
                            copy.ForceConsistency();
                        }
                        correlations.Remove(correlation);
                        correlations.Add(copy);
                    }
                }

                if (Files.SaveProspect(path, "v1.1.20210915", pros))
                {
                    ModernizerApp.Current.Log.Information($"Finished legacy Prospect Update 1_1_20210915");
                }
            }
            catch (Exception ex)
            {
                ModernizerApp.Current.Log.Error(ex, $"Error applying legacy Prospect Update 1_1_20210915");
            }
        }

        /// <summary>
        /// Adds NumberOfPayZonesSample to each correlation group that has a parameter on an
        /// AreaXNetPayRockVolume path, resizing the group to order 7. A 7-row group that already
        /// has that parameter is left alone. Any other matching group, including a 7-row one
        /// without it, gets a fresh 7×7 identity matrix.
        /// </summary>
        private static void modernize_lt_1_1_20211229(string path)
        {
            ModernizerApp.Current.Log.Information($"Starting legacy Prospect Update 1_1_20211229");
            try
            {
                //Fixes broken NumOfPay/AxNPRV correlations
                JObject asJson = JObject.Parse(System.IO.File.ReadAllText(path));
                var pros = asJson.ToObject<Prospect>(ModernizerApp.Current.Serializer);

                //Expand any correlation groups that should contain the NumberOfPayZonesSample by adding a new param and changing the matrix dims
                var correlations = pros.Correlations;
                foreach (var correlation in correlations.ToList())
                {
                    if (correlation.Parameters.Any(x => x.DataPath.Contains("AreaXNetPayRockVolume")))
                    {
                        // The skip needs both conditions: exactly 7 rows and a parameter path
                        // containing NumberOfPayZonesSample.
                        if (correlation.CorrelationMatrix.RowCount == 7)
                        {
                            // Only this group is skipped; the groups after it are still processed
                            // and the file is saved.
                            if (correlation.Parameters.Any(x => x.DataPath.Contains("NumberOfPayZonesSample"))){
                                //Must already have been fixed
                                continue;
                            }
                        }

                        // A matching group with more than seven rows throws here, and the catch
                        // abandons the whole step, so no group is saved. A 6-row group becomes a
                        // 7×7 identity before the new parameter is set.
                        var copy = copyAndExpand(correlation, 7);
                        var preceder = correlation.Parameters[0].DataPath.Path;    //could be malformed...
                        // The new path is the first parameter's path plus
                        // ".NumberOfPayZonesSample", the same scheme as the ColumnHeight step.
                        copy.Parameters.UpdateOrAdd((DataPath)(preceder + ".NumberOfPayZonesSample"), "RockVolume.NumberOfPayZonesSample");
                        if (!copy.IsInternallyConsistent)
                        {
                            copy.ForceConsistency();
                        }
                        correlations.Remove(correlation);
                        correlations.Add(copy);
                    }
                }
                if (Files.SaveProspect(path, "v1.1.20211229", pros))
                {
                    ModernizerApp.Current.Log.Information($"Finished legacy Prospect Update 1_1_20211229");
                }
            }
            catch (Exception ex)
            {
                ModernizerApp.Current.Log.Error(ex, $"Error applying legacy Prospect Update 1_1_20211229");
            }
        }

        /// <summary>
        /// Reads the gas conversion factor from the indented JSON text and copies it to the units
        /// default and to every zone. The first occurrence of the name in the text wins, whichever
        /// key containing it comes first.
        /// </summary>
        private static void modernize_lt_1_1_20211231(string path)
        {
            ModernizerApp.Current.Log.Information($"Starting legacy Prospect Update 1_1_20211231");
            try
            {
                //Applies a push of prospect GCF to zones

                JObject asJson = JObject.Parse(System.IO.File.ReadAllText(path));
                var asString = asJson.ToString();
                // The offset skips the 19-character name, its closing quote, the colon and the
                // space that JObject.ToString puts after it. In "GasConversionFactor": 5.82, an
                // offset of 22 from the G lands on the 5. A longer key that ends in this name also
                // matches if it appears first.
                var index = asString.IndexOf("GasConversionFactor") + 22;
                // The value runs up to the comma or line end after it, so "5.82" is read whole.
                var single = asString.Substring(index, asString.IndexOfAny(new[] { ',', '\r', '\n' }, index) - index);
                double factor = 6;
                // The value is parsed with the invariant culture, so a '.' decimal point is read
                // the same on any locale. A value that does not parse, such as null or a quoted
                // string, shows a message box and returns before saving. The file then keeps the
                // previous step's output, and Update goes on to the next step.
                if (!double.TryParse(single, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out factor))
                {
                    System.Windows.MessageBox.Show("Unable to push Gas Conversion Factor to Zones. Defaults will be used.", "Update Failed", System.Windows.MessageBoxButton.OK);
                    return;
                }
                var pros = asJson.ToObject<Prospect>(ModernizerApp.Current.Serializer);

                // The same factor goes to the units default and to each zone, overwriting any
                // per-zone value already present.
                pros.Config.ProspectUnits.DefaultGasConversionFactor = factor;
                foreach (var item in pros.Data.Zones)
                {
                    item.GasConversionFactor = factor;
                }
                if (Files.SaveProspect(path, "v1.1.20211231", pros))
                {
                    ModernizerApp.Current.Log.Information($"Finished legacy Prospect Update 1_1_20211231");
                }
            }
            catch (Exception ex)
            {
                ModernizerApp.Current.Log.Error(ex, $"Error applying legacy Prospect Update 1_1_20211231");
            }
        }

        /// <summary>
        /// Rewraps each mapping whose parameters are BetaPertParameters as a spiking beta-PERT
        /// built from (0.99, Minimum, Likeliest, 0.01, Maximum), with spike bounds Minimum and
        /// Maximum. Example: 10, 20, 40 gives (0.99, 10, 20, 0.01, 40) with bounds 10 and 40.
        /// Property, IsEnabled and IsActive are carried over.
        /// </summary>
        private static void modernize_lt_1_1_20220105(string path)
        {
            ModernizerApp.Current.Log.Information($"Starting legacy Prospect Update 1_1_20220105");
            try
            {
                //Replace pert distros with spiked ones
                JObject asJson = JObject.Parse(System.IO.File.ReadAllText(path));
                var pros = asJson.ToObject<Prospect>(ModernizerApp.Current.Serializer);

                // The loop runs over a snapshot because mappings are removed and added. A
                // rewrapped mapping moves to the end of the list and is not checked again, so it
                // is wrapped at most once in a run.
                foreach (var mapping in pros.Distributions.ToList())
                {
                    if (mapping.Parameters is BetaPertParameters)
                    {
                        var o = (BetaPertParameters)mapping.Parameters;
                        var copy = new MonteCarlo.DistributionMapping
                        {
                            Parameters = MonteCarlo.Distributions.SpikingDistributionParameters.CreateNew<BetaPertParameters.WithPercentiles>(
                            new BetaPertParameters.WithPercentiles(0.99, o.Minimum, o.Likeliest, 0.01, o.Maximum), o.Minimum, o.Maximum),
                            Property = mapping.Property.ToString(),
                            IsEnabled = mapping.IsEnabled,
                            IsActive = mapping.IsActive,
                        };
                        pros.Distributions.Remove(mapping);
                        pros.Distributions.Add(copy);
                    }
                }
                if (Files.SaveProspect(path, "v1.1.20220105", pros))
                {
                    ModernizerApp.Current.Log.Information($"Finished legacy Prospect Update 1_1_20220105");
                }
            }
            catch (Exception ex)
            {
                ModernizerApp.Current.Log.Error(ex, $"Error applying legacy Prospect Update 1_1_20220105");
            }
        }

        /// <summary>
        /// Renames correlation parameter code names: "Volumetrics" becomes "Yield" and "Sample" is
        /// deleted. A rock-volume method segment is then inserted based on the data path. The first
        /// inner loop over a group finishes before the second starts, so the method checks see the
        /// renamed code names.
        /// </summary>
        private static void modernize_lt_1_2_20220712(string path)
        {
            ModernizerApp.Current.Log.Information($"Starting legacy Prospect Update 1_1_20220712");
            try
            {
                //Replace Volumetrics sample names
                JObject asJson = JObject.Parse(System.IO.File.ReadAllText(path));
                var pros = asJson.ToObject<Prospect>(ModernizerApp.Current.Serializer);



                for (int i = 0; i < pros.Correlations.Count(); i++)
                {
                    for (int j = 0; j < pros.Correlations[i].Parameters.Count; j++)
                    {
                        if (pros.Correlations[i].Parameters[j].CodeName.Contains("Volumetrics"))
                        {
                            pros.Correlations[i].Parameters[j].CodeName = pros.Correlations[i].Parameters[j].CodeName.Replace("Volumetrics", "Yield");
                        }
                        // "Sample" is removed wherever it appears in the name, so
                        // "RockVolume.PercentFillSample" becomes "RockVolume.PercentFill".
                        if (pros.Correlations[i].Parameters[j].CodeName.Contains("Sample"))
                        {
                            pros.Correlations[i].Parameters[j].CodeName = pros.Correlations[i].Parameters[j].CodeName.Replace("Sample", "");
                        }
                    }
                    // string.Replace changes every dot, not only the first: "A.B" becomes
                    // "A.NRV.B", and "A.B.C" becomes "A.NRV.B.NRV.C". The Contains guard keeps a
                    // segment out of a name that already has it. AreaXNetPayRockVolume paths do
                    // not match "NetRockVolume", because "Pay" sits between Net and Rock.
                    for (int j = 0; j < pros.Correlations[i].Parameters.Count; j++)
                    {
                        if (pros.Correlations[i].Parameters[j].DataPath.Contains("NetRockVolume") && !pros.Correlations[i].Parameters[j].CodeName.Contains("NRV"))
                        {
                            pros.Correlations[i].Parameters[j].CodeName = pros.Correlations[i].Parameters[j].CodeName.Replace(".", ".NRV.");
                        }
                        if (pros.Correlations[i].Parameters[j].DataPath.Contains("AvDRockVolume") && !pros.Correlations[i].Parameters[j].CodeName.Contains("AvD"))
                        {
                            pros.Correlations[i].Parameters[j].CodeName = pros.Correlations[i].Parameters[j].CodeName.Replace(".", ".AvD.");
                        }
                        if (pros.Correlations[i].Parameters[j].DataPath.Contains("AreaXNetPayRockVolume") && !pros.Correlations[i].Parameters[j].CodeName.Contains("AxNP"))
                        {
                            pros.Correlations[i].Parameters[j].CodeName = pros.Correlations[i].Parameters[j].CodeName.Replace(".", ".AxNP.");
                        }
                    }

                }
                if (Files.SaveProspect(path, "v1.1.20220712", pros))
                {
                    ModernizerApp.Current.Log.Information($"Finished legacy Prospect Update 1_1_20220712");
                }
            }
            catch (Exception ex)
            {
                ModernizerApp.Current.Log.Error(ex, $"Error applying legacy Prospect Update 1_1_20220712");
            }
        }

        /// <summary>
        /// The whole file is never deserialised, and the result is written with File.WriteAllText
        /// instead of Files.SaveProspect. Everything outside the zones' ProductIdentification and
        /// the app version is written back as parsed, re-indented by JObject.ToString.
        /// </summary>
        private static void modernize_lt_1_3_20220409(string path)
        {
            ModernizerApp.Current.Log.Information($"Starting legacy Prospect Update 1_3_20220409");
            try
            {
                //Rebuild zone product lists from the legacy product identification. Only each
                //zone's product identification goes through the model and back into the raw JSON,
                //so the legacy data that the later raw-JSON steps read stays as it is.
                JObject asJson = JObject.Parse(System.IO.File.ReadAllText(path));

                // Zones is iterated directly. Replacing a zone's ProductIdentification changes
                // that zone object, not the Zones array, so the loop is unaffected. A file without
                // Data.Zones throws, and the step ends without writing.
                var productsV2 = asJson["Data"]["Zones"];
                foreach (var zone in productsV2)
                {
                    // Each zone's list is cleared before it is refilled.
                    var ident = zone["ProductIdentification"];
                    var primary = ident["PrimaryProducts"];
                    var identification = ident.ToObject<ZenmeTix.Volumetrics.Models.Options.ProductIdentificationModel>(ModernizerApp.Current.Serializer);
                    identification.Products.Clear();
                    // PrimaryProducts 0 maps to oil, 1 to gas and 2 to both. Any other number adds
                    // no primary product.
                    if (ZenmeTixConvert.ToDouble(primary) == 0)
                    {
                        identification.Products.AddSafely(Products.PrimaryOil);
                    }
                    else if (ZenmeTixConvert.ToDouble(primary) == 1)
                    {
                        identification.Products.AddSafely(Products.PrimaryGas);
                    }
                    else if (ZenmeTixConvert.ToDouble(primary) == 2)
                    {
                        identification.Products.AddSafely(Products.PrimaryOil);
                        identification.Products.AddSafely(Products.PrimaryGas);
                    }

                    // A missing SecondaryProducts object or flag makes the indexing or ToString
                    // throw, and a flag that is not boolean text makes bool.Parse throw. The empty
                    // catch keeps the flags already added and skips the rest; the primary products
                    // stay.
                    try
                    {
                        var secondary = ident["SecondaryProducts"];
                        if (bool.Parse(secondary["SolutionGas"].ToString()))
                        {
                            identification.Products.AddSafely(Products.SolutionGas);
                        }
                        if (bool.Parse(secondary["CondensateFromFreeGas"].ToString()))
                        {
                            identification.Products.AddSafely(Products.CondensateFromFreeGas);
                        }
                        if (bool.Parse(secondary["CondensateFromSolutionGas"].ToString()))
                        {
                            identification.Products.AddSafely(Products.CondensateFromSolutionGas);
                        }
                    }
                    catch { }
                    // JObject.FromObject uses a default serializer, not
                    // ModernizerApp.Current.Serializer.
                    zone["ProductIdentification"] = JObject.FromObject(identification);
                }
                asJson["Data"]["Metadata"]["AppVersion"] = "v1.0.0";
                System.IO.File.WriteAllText(path, asJson.ToString());
                ModernizerApp.Current.Log.Information($"Finished legacy Prospect Update 1_3_20220409");
            }
            catch (Exception ex)
            {
                ModernizerApp.Current.Log.Error(ex, $"Error applying legacy Prospect Update 1_3_20220409");
            }
        }

        /// <summary>
        /// Appends "Sample" to distribution property names and correlation data paths that contain
        /// one of the listed terms and do not already contain "Sample". Once "Sample" is added,
        /// every later check in the same pass skips, so at most one suffix is added. Repeated terms
        /// such as "Condensate" and "CondensateRecoveryEfficiency" have no further effect. Example:
        /// "X.Porosity" becomes "X.PorositySample".
        /// </summary>
        private static void modernize_lt_1_3_20220609(string path)
        {
            ModernizerApp.Current.Log.Information($"Starting legacy Prospect Update 1_3_20220609");
            try
            {
                //Adds "Sample" suffix to params
                JObject asJson = JObject.Parse(System.IO.File.ReadAllText(path));
                var pros = asJson.ToObject<Prospect>(ModernizerApp.Current.Serializer);

                // Plain foreach is enough here because mappings are only edited, not added or
                // removed.
                foreach (var mapping in pros.Distributions)
                {
                    if (mapping.Property.Contains("Porosity"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("Saturation"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("FormationVolumeFactor"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("RecoveryEfficiency"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("SolutionGasGOR"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("SolutionGasRecoveryEfficiency"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("Condensate"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("CondensateRecoveryEfficiency"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("SolutionGasShrinkage"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("GasExpansionFactor"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("Condensate"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("SurfaceLossFlared"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("SurfaceLossNonHC"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("CondensateRecoveryEfficiency"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    if (mapping.Property.Contains("FreeGasShrinkage"))
                    {
                        if (!mapping.Property.Contains("Sample"))
                        {
                            mapping.Property += "Sample";
                        }
                    }
                    // InitialOilSaturation contains "Saturation", so unless it already had
                    // "Sample" it arrives here as "InitialOilSaturationSample". It leaves as
                    // "InitialOilSaturationSample_DoNotUse". This suffix has no Contains guard.
                    if (mapping.Property.Contains("InitialOilSaturation"))
                    {
                        mapping.Property += "_DoNotUse";
                    }
                }
                // Correlation data paths get the same "Sample" rule, applied through a cast to
                // string and back to DataPath. Data paths get no "_DoNotUse" rename.
                foreach (var correlation in pros.Correlations)
                {
                    for (int i = 0; i < correlation.Parameters.Count(); i++)
                    {
                        if (correlation.Parameters[i].DataPath.Contains("Porosity")&&!correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("Saturation") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("FormationVolumeFactor") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("RecoveryEfficiency") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("SolutionGasGOR") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("SolutionGasRecoveryEfficiency") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("Condensate") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("CondensateRecoveryEfficiency") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("SolutionGasShrinkage") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("GasExpansionFactor") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("Condensate") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("SurfaceLossFlared") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("SurfaceLossNonHC") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("CondensateRecoveryEfficiency") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                        if (correlation.Parameters[i].DataPath.Contains("FreeGasShrinkage") && !correlation.Parameters[i].DataPath.Contains("Sample"))
                        {
                            correlation.Parameters[i].DataPath = (DataPath)((string)correlation.Parameters[i].DataPath + "Sample");
                        }
                    }
                }
                // Only the Prospect's Distributions and Correlations were changed; the rest of the
                // model is saved as it was deserialised.
                if (Files.SaveProspect(path, "v1.3.20220609", pros))
                {
                    ModernizerApp.Current.Log.Information($"Finished legacy Prospect Update 1_3_20220609");
                }
            }
            catch (Exception ex)
            {
                ModernizerApp.Current.Log.Error(ex, $"Error applying legacy Prospect Update 1_3_20220609");
            }
        }
    }
}
