/*
 * Holds one named pick list (a TextInputItemModel) for each descriptive text field, grouped by the
 * prefixes Prospect_, Zone_, SL_, PS_ and WL_, plus the unprefixed PlayType and MainHydrocarbon.
 * Each property starts as a fresh empty list, so a new library is complete but has no choices.
 * Copy builds an independent library by copying every one of these lists, which in turn copies
 * their entries, so the result shares no pick lists or entries with the source. Property setters
 * raise no change notification, so replacing a whole pick list is not announced to listeners.
 */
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
        /// <summary>
        /// Copies made by Copy start with no subscribers, because the initializer creates a new
        /// instance and never touches this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exposed as a delegate so helpers can raise change events for this instance.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            get
            {
                // The lambda reads PropertyChanged each time it runs, not when the getter is
                // called, so handlers added after the delegate is obtained are still reached; with
                // no handlers, the null-conditional call does nothing.
                return args => PropertyChanged?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Each item is copied, so editing a pick list through either library leaves the other
        /// alone. Any new field must also be added here, otherwise it will be left at its default
        /// in copies.
        /// </summary>
        public TextInputLibraryModel Copy()
        {
            // Every property is dereferenced here, so each must be non-null; if a caller has set
            // one to null, Copy throws NullReferenceException. Initializer order differs from
            // declaration order, which is harmless because each assignment copies a separate,
            // independent list.
            return new TextInputLibraryModel
            {
                Prospect_BusinessUnit = Prospect_BusinessUnit.Copy(),
                Prospect_Country = Prospect_Country.Copy(),
                Prospect_BasinName = Prospect_BasinName.Copy(),
                Prospect_BasinType = Prospect_BasinType.Copy(),
                Prospect_SeismicType = Prospect_SeismicType.Copy(),
                PlayType = PlayType.Copy(),
                MainHydrocarbon = MainHydrocarbon.Copy(),
                Prospect_Stage = Prospect_Stage.Copy(),
                Prospect_ReadyToDrill = Prospect_ReadyToDrill.Copy(),
                Prospect_ProspectType = Prospect_ProspectType.Copy(),
                Prospect_DiscoveryOrDryHole = Prospect_DiscoveryOrDryHole.Copy(),
                Prospect_SuccessFailureStatus = Prospect_SuccessFailureStatus.Copy(),
                Prospect_OnshoreOffShore = Prospect_OnshoreOffShore.Copy(),
                Prospect_Terrain_Onshore = Prospect_Terrain_Onshore.Copy(),
                Prospect_Terrain_Offshore = Prospect_Terrain_Offshore.Copy(),
                Prospect_State = Prospect_State.Copy(),
                Prospect_Province = Prospect_Province.Copy(),
                Prospect_LeaseType = Prospect_LeaseType.Copy(),
                Prospect_BlockName = Prospect_BlockName.Copy(),
                Prospect_TaxRegime = Prospect_TaxRegime.Copy(),
                Zone_PrePostDrill = Zone_PrePostDrill.Copy(),
                Zone_PredictedUncertaintyType = Zone_PredictedUncertaintyType.Copy(),
                Zone_SeismicAmplitude = Zone_SeismicAmplitude.Copy(),
                SL_ReservoirPeriod = SL_ReservoirPeriod.Copy(),
                SL_ReservoirEpoch = SL_ReservoirEpoch.Copy(),
                SL_ReservoirDepositional = SL_ReservoirDepositional.Copy(),
                SL_ReservoirAge = SL_ReservoirAge.Copy(),
                SL_FracturedReservoir = SL_FracturedReservoir.Copy(),
                SL_SealType = SL_SealType.Copy(),
                SL_ReservoirLithology = SL_ReservoirLithology.Copy(),
                SL_SourceRockType = SL_SourceRockType.Copy(),
                PS_TrapType = PS_TrapType.Copy(),
                WL_WellClass = WL_WellClass.Copy(),
                WL_DiscretionaryCapital = WL_DiscretionaryCapital.Copy(),
            };
        }

        /// <summary>
        /// Every item starts out non-null, so callers can read Items without checking for null.
        /// </summary>
        public TextInputItemModel Prospect_BusinessUnit
        {
            // The setter replaces the whole pick list without raising PropertyChanged; a view
            // bound to the old instance keeps showing it.
            get;
            set;
        } = new TextInputItemModel();

        /// <summary>
        /// Each Prospect_ property, like this one, holds its own TextInputItemModel instance; no
        /// two properties share a list, so editing one leaves the rest unchanged.
        /// </summary>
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

        /// <summary>
        /// PlayType and MainHydrocarbon carry no prefix but are initialized and copied the same way
        /// as the Prospect_ lists.
        /// </summary>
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

        /// <summary>
        /// The onshore and offshore terrain lists are separate instances, so choices added to one
        /// are not offered by the other.
        /// </summary>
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

        /// <summary>
        /// Zone_ lists begin here; in Copy, Zone_PredictedUncertaintyType is assigned before
        /// Zone_SeismicAmplitude, the reverse of this declaration order, with no effect on the
        /// result.
        /// </summary>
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

        /// <summary>
        /// SL_ lists begin here and continue through SL_SourceRockType; each is copied in Copy,
        /// though listed there in a different order.
        /// </summary>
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

        /// <summary>
        /// PS_TrapType is the only PS_ property; like the others it starts empty and is copied in
        /// Copy.
        /// </summary>
        public TextInputItemModel PS_TrapType
        {
            get;
            set;
        } = new TextInputItemModel();

        /// <summary>
        /// WL_ lists start here; WL_WellClass and WL_DiscretionaryCapital are the last two
        /// properties copied in Copy.
        /// </summary>
        public TextInputItemModel WL_WellClass
        {
            get;
            set;
        } = new TextInputItemModel();

        /// <summary>
        /// As the final property, this must stay matched by a line in Copy; a list omitted there
        /// would be left as a new empty list in copies instead of carrying its choices.
        /// </summary>
        public TextInputItemModel WL_DiscretionaryCapital
        {
            get;
            set;
        } = new TextInputItemModel();
    }
}
