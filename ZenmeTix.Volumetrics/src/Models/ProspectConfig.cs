/*
 * Adds prospect-level run settings to the Monte Carlo portfolio configuration: units,
 * random-sequence mode, a volume threshold, distribution settings and several flags. The
 * constructor sets 1000 simulation trials, the random-sequence mode and the default units; the
 * other fields start from their initializers. Most settings notify through MutateAndNotify and the
 * RaisePropertyChanged that MonteCarloPortfolioConfig supplies. GeneratePortfolioRAData and
 * GenerateAPPRAData are plain auto-properties that raise nothing. Copy makes a new config that
 * copies the units by value and shares the other objects.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Options;

namespace ZenmeTix.Volumetrics.Models
{
    public class ProspectConfig : MonteCarloPortfolioConfig, IProspectConfig, ICopiesByValue<ProspectConfig>
    {
        ProspectUnitsModel _ProspectUnitsModel;
        RandomNumberSequenceGenerationOptions _RandomNumberSequenceOption;
        /// <summary>
        /// Both objects start non-null, so ProspectThreshold and DistributionSettings can be read
        /// without a null check unless a caller assigns null.
        /// </summary>
        Threshold _ProspectThreshold = new Threshold();
        DistributionSettingsModel _DistributionSettings = new DistributionSettingsModel();
        bool _ShouldAllowClips;
        
        /// <summary>
        /// Defaults to true; it is set directly, so a change raises no PropertyChanged.
        /// </summary>
        public bool GeneratePortfolioRAData { get; set; } = true;
        bool _P10IsLargerValue = true;

        public ProspectConfig()
        {
            this.SimulationTrials = 1000;
            this.RandomNumberSequenceOption = RandomNumberSequenceGenerationOptions.UseRandomSequence;
            // Copy calls ProspectUnits.Copy(), so this value must stay non-null; assigning null
            // later would make Copy throw.
            this.ProspectUnits = ProspectUnitsModel.Default;

        }

        public ProspectUnitsModel ProspectUnits
        {
            get { return _ProspectUnitsModel; }
            set { this.MutateAndNotify(ref _ProspectUnitsModel, value, this.RaisePropertyChanged, () => ProspectUnits); }
        }


        /// <summary>
        /// StringEnumConverter writes the option to JSON by its name rather than its number, so
        /// renaming an enum member stops older files from reading back.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public RandomNumberSequenceGenerationOptions RandomNumberSequenceOption
        {
            get { return _RandomNumberSequenceOption; }
            set { this.MutateAndNotify(ref _RandomNumberSequenceOption, value, this.RaisePropertyChanged, () => RandomNumberSequenceOption); }
        }

        public Threshold ProspectThreshold
        {
            get { return _ProspectThreshold; }
            set { this.MutateAndNotify(ref _ProspectThreshold, value, this.RaisePropertyChanged, () => ProspectThreshold); }
        }

        public DistributionSettingsModel DistributionSettings
        {
            get { return _DistributionSettings; }
            set { this.MutateAndNotify(ref _DistributionSettings, value, this.RaisePropertyChanged, () => DistributionSettings); }
        }

        public bool ShouldAllowClips
        {
            get { return _ShouldAllowClips; }
            set { this.MutateAndNotify(ref _ShouldAllowClips, value, this.RaisePropertyChanged, () => ShouldAllowClips); }
        }

        public bool P10IsLargerValue
        {
            get { return _P10IsLargerValue; }
            set { this.MutateAndNotify(ref _P10IsLargerValue, value, this.RaisePropertyChanged, () => P10IsLargerValue); }
        }

        public bool GenerateAPPRAData { get; set; } = false;

        private bool _IsCO2Enabled = true;
        public bool IsCO2Enabled 
        { 
            get { return _IsCO2Enabled; }
            set { this.MutateAndNotify(ref _IsCO2Enabled, value, this.RaisePropertyChanged, () => IsCO2Enabled); }
        }

        public ProspectConfig Copy()
        {
            // The copy gets its own ProspectUnits, but ProspectThreshold and DistributionSettings
            // are the same objects as in the source; changing, say, the copy's MMBOE_Limit changes
            // the source's too.
            return new ProspectConfig
            {
                ProspectUnits = this.ProspectUnits.Copy(),
                RandomNumberSequenceOption = this.RandomNumberSequenceOption,
                ProspectThreshold = this.ProspectThreshold,
                DistributionSettings = this.DistributionSettings,
                GeneratePortfolioRAData = this.GeneratePortfolioRAData,
                GenerateAPPRAData = this.GenerateAPPRAData,
                LastSimulationDate = this.LastSimulationDate,
                P10IsLargerValue = this.P10IsLargerValue,
                ShouldAllowClips = this.ShouldAllowClips,
                IsCO2Enabled = this.IsCO2Enabled,
            };
        }

        IProspectConfig ICopiesByValue<IProspectConfig>.Copy()
        {
            return this.Copy();
        }
    }
}
