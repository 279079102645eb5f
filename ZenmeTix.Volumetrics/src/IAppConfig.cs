/*
 * Declares the application-wide settings for the volumetrics program, combining Monte Carlo,
 * general application and units configuration with its own members. It exposes a default and a
 * custom prospect configuration, three string-keyed dictionaries of nested chance templates, a
 * text input library, and a few settable switches and limits.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using System.Collections.Generic;

namespace ZenmeTix.Volumetrics
{
    /// <summary>
    /// Configuration for the Volumetrics Application
    /// </summary>
    public interface IAppConfig : IMonteCarloApplicationConfiguration, IApplicationConfiguration, IUnitsConfig
    {
        string Version
        {
            get;
            set;
        }

        ProspectConfig DefaultProspectConfig
        {
            get;
        }

        ProspectConfig CustomProspectConfig
        {
            get;
        }

        /// <summary>
        /// Each template has the same two-level shape as IProspectData.SharedChance: an aggregate
        /// of aggregates of simple chances.
        /// </summary>
        IDictionary<string, AggregateChance<AggregateChance<SimpleChance>>> SharedChanceTemplates
        {
            get;
        }

        IDictionary<string, AggregateChance<AggregateChance<SimpleChance>>> LocalGeologicChanceTemplates
        {
            get;
        }

        IDictionary<string, AggregateChance<AggregateChance<SimpleChance>>> LocalMechanicalChanceTemplates
        {
            get;
        }

        TextInputLibraryModel TextInputLibrary
        {
            get;
        }

        bool ExcludeSharedChance
        {
            get;
            set;
        }

        bool AllowCO2Sequestration
        {
            get;
            set;
        }

        double MaxPayZones
        {
            get;
            set;
        }

        DistributionSettingsModel DistributionSettings
        {
            get;
            set;
        }
    }
}
