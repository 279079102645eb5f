using System;
using System.ComponentModel;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Models.Options
{
    /// <summary>
    /// Pick lists offered for the descriptive text fields on prospects, zones, stratigraphic levels
    /// and wells.
    /// </summary>
    public class TextInputLibraryModel : INotifyPropertyChanged, ICopiesByValue<TextInputLibraryModel>
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exposed as a delegate so helpers can raise change events for this instance.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            get
            {
                return args => PropertyChanged?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Shallow copy: the new library points at the same item instances, so editing an item
        /// through either library changes it for both. Any new field must also be added here,
        /// otherwise it will be left at its default in copies.
        /// </summary>
        public TextInputLibraryModel Copy()
        {
            return new TextInputLibraryModel
            {
                Prospect_BusinessUnit = Prospect_BusinessUnit,
                Prospect_Country = Prospect_Country,
                Prospect_BasinName = Prospect_BasinName,
                Prospect_BasinType = Prospect_BasinType,
                Prospect_SeismicType = Prospect_SeismicType,
                PlayType = PlayType,
                MainHydrocarbon = MainHydrocarbon,
                Prospect_Stage = Prospect_Stage,
                Prospect_ReadyToDrill = Prospect_ReadyToDrill,
                Prospect_ProspectType = Prospect_ProspectType,
                Prospect_DiscoveryOrDryHole = Prospect_DiscoveryOrDryHole,
                Prospect_SuccessFailureStatus = Prospect_SuccessFailureStatus,
                Prospect_OnshoreOffShore = Prospect_OnshoreOffShore,
                Prospect_Terrain_Onshore = Prospect_Terrain_Onshore,
                Prospect_Terrain_Offshore = Prospect_Terrain_Offshore,
                Prospect_State = Prospect_State,
                Prospect_Province = Prospect_Province,
                Prospect_LeaseType = Prospect_LeaseType,
                Prospect_BlockName = Prospect_BlockName,
                Prospect_TaxRegime = Prospect_TaxRegime,
                Zone_PrePostDrill = Zone_PrePostDrill,
                Zone_PredictedUncertaintyType = Zone_PredictedUncertaintyType,
                Zone_SeismicAmplitude = Zone_SeismicAmplitude,
                SL_ReservoirPeriod = SL_ReservoirPeriod,
                SL_ReservoirEpoch = SL_ReservoirEpoch,
                SL_ReservoirDepositional = SL_ReservoirDepositional,
                SL_ReservoirAge = SL_ReservoirAge,
                SL_FracturedReservoir = SL_FracturedReservoir,
                SL_SealType = SL_SealType,
                SL_ReservoirLithology = SL_ReservoirLithology,
                SL_SourceRockType = SL_SourceRockType,
                PS_TrapType = PS_TrapType,
                WL_WellClass = WL_WellClass,
                WL_DiscretionaryCapital = WL_DiscretionaryCapital,
            };
        }

        /// <summary>
        /// Every item starts out non-null, so callers can read Items without checking for null.
        /// </summary>
        public TextInputItemModel Prospect_BusinessUnit
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_Country
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_BasinName
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_BasinType
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_SeismicType
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel PlayType
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel MainHydrocarbon
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_Stage
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_ReadyToDrill
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_ProspectType
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_DiscoveryOrDryHole
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_SuccessFailureStatus
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_OnshoreOffShore
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_Terrain_Onshore
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_Terrain_Offshore
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_State
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_Province
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_LeaseType
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_BlockName
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Prospect_TaxRegime
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Zone_PrePostDrill
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Zone_SeismicAmplitude
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel Zone_PredictedUncertaintyType
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel SL_ReservoirPeriod
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel SL_ReservoirEpoch
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel SL_ReservoirAge
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel SL_ReservoirLithology
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel SL_ReservoirDepositional
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel SL_FracturedReservoir
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel SL_SealType
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel SL_SourceRockType
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel PS_TrapType
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel WL_WellClass
        {
            get;
            set;
        } = new TextInputItemModel();

        public TextInputItemModel WL_DiscretionaryCapital
        {
            get;
            set;
        } = new TextInputItemModel();
    }
}
