/*
 * Holds the volumetrics application's settings on top of the Monte Carlo base configuration and
 * builds an instance from a JSON file. LoadFromFile reads the whole file as text and hands it to
 * Newtonsoft.Json with the caller's serializer settings, so keys in the file map onto the
 * properties declared here and in the base class.
 */
namespace ZenmeTix.Volumetrics
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ZenmeTix.MonteCarlo;
    using ZenmeTix.Volumetrics.Models;
    using ZenmeTix.Volumetrics.Models.Options;
    using Newtonsoft.Json;
    using Serilog;

    public class AppConfig : MonteCarloApplicationConfiguration, IAppConfig
    {
        /// <summary>
        /// Initialized to a new model, so an instance built from JSON that lacks this key still has
        /// one; the nullable type permits an explicit null.
        /// </summary>
        public DistributionSettingsModel? DistributionSettings { get; set; } = new();

        public bool ExcludeSharedChance { get; set; } = true;

        public bool ShowCO2Formulas { get; set; } = true;

        public double MaxPayZones { get; set; } = 10;

        public AppConfig()
            : base()
        {
        }

        /// <inheritdoc/>
        public string Version { get; set; }

        /// <inheritdoc/>
        public IDictionary<string, AggregateChance<AggregateChance<SimpleChance>>> SharedChanceTemplates { get; set; }

        /// <inheritdoc/>
        public IDictionary<string, AggregateChance<AggregateChance<SimpleChance>>> LocalGeologicChanceTemplates { get; set; }

        /// <inheritdoc/>
        public IDictionary<string, AggregateChance<AggregateChance<SimpleChance>>> LocalMechanicalChanceTemplates { get; set; }

        /// <inheritdoc/>
        public TextInputLibraryModel? TextInputLibrary { get; set; }

        /// <inheritdoc/>
        public ProspectConfig DefaultProspectConfig { get; set; }

        /// <inheritdoc/>
        public ProspectConfig CustomProspectConfig { get; set; }

        /// <inheritdoc/>
        public bool AllowCO2Sequestration { get; set; }

        public static IAppConfig LoadFromFile(
            string filePath,
            JsonSerializerSettings serializerSettings,
            bool shouldThrow = true)
        {
            // A null, empty or whitespace-only path returns null without touching the disk,
            // whatever shouldThrow says.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }

            var fileContent = string.Empty;
            IAppConfig config = null;
            try
            {
                // When reading fails and shouldThrow is false, the exception is dropped and
                // fileContent stays empty, so the deserialization step below still runs, on an
                // empty string.
                fileContent = File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                if (shouldThrow)
                {
                    throw;
                }
            }

            try
            {
                // With shouldThrow false a parse failure leaves config null and the caller gets
                // null; with shouldThrow true the bare throw rethrows the original exception with
                // its stack intact.
                config = JsonConvert.DeserializeObject<AppConfig>(fileContent, serializerSettings);
            }
            catch (Exception ex)
            {
                if (shouldThrow)
                {
                    throw;
                }
            }

            return config;
        }
    }
}
