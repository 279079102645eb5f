/*
 * Per-prospect settings on top of the Monte Carlo portfolio config: a threshold, units,
 * distribution settings and several boolean switches for data generation, P10 ordering, clipping
 * and CO2. The settings raise property-change notifications and can be copied by value.
 */
using System.ComponentModel;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Options;

namespace ZenmeTix.Volumetrics.Models
{
    /// <summary>
    /// Settings relevant for a Prospect.
    /// </summary>
    public interface IProspectConfig : IMonteCarloPortfolioConfig, IPortfolioConfig, INotifyPropertyChanged, ICopiesByValue<IProspectConfig>
    {
        Threshold ProspectThreshold
        {
            get;
            set;
        }

        ProspectUnitsModel ProspectUnits
        {
            get;
            set;
        }

        /// <summary>
        /// IAppConfig declares a DistributionSettings of the same type, so a prospect config can
        /// hold a value separate from the application one.
        /// </summary>
        DistributionSettingsModel DistributionSettings
        {
            get;
            set;
        }

        bool GeneratePortfolioRAData
        {
            get;
            set;
        }

        bool GenerateAPPRAData
        {
            get;
            set;
        }

        bool P10IsLargerValue
        {
            get;
            set;
        }

        bool ShouldAllowClips
        {
            get;
            set;
        }

        bool IsCO2Enabled
        {
            get;
            set;
        }
    }
}
