/*
 * A zone is a book within a prospect, holding text inputs, chances, a threshold, product
 * identification, volume and yield models and a gas conversion factor. It exposes a ZoneRandom
 * with a Randomize method and notifies property changes. Json serialization keeps object
 * references and skips IsValid and Guid.
 */
using System;
using System.ComponentModel;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Volumetrics.Models.Yield;
using Newtonsoft.Json;

namespace ZenmeTix.Volumetrics.Models
{
    [JsonObject(IsReference = true)]
    public interface IZone : IBook, IHasNotes, IValidatable, ICopiesByValue<IBook>, INotifyPropertyChanged, ICopiesByValue<IZone>
    {
        string Type
        {
            get;
            set;
        }

        ZoneTextInputsModel TextInputs
        {
            get;
            set;
        }

        /// <summary>
        /// Prospect has no setter, so SetProspect is the only way this interface offers to attach a
        /// zone to its prospect.
        /// </summary>
        IProspect Prospect
        {
            get;
        }

        ZoneRandom Random
        {
            get;
        }

        void Randomize();

        ChanceModel Chances
        {
            get;
        }

        Threshold ZoneThreshold
        {
            get;
            set;
        }

        ProductIdentificationModel ProductIdentification
        {
            get;
            set;
        }

        VolumeModel Volume
        {
            get;
        }

        YieldModel Yield
        {
            get;
        }

        double GasConversionFactor
        {
            get;
            set;
        }

        [JsonIgnore]
        bool IsValid
        {
            get;
        }

        [JsonIgnore]
        Guid Guid
        {
            get;
        }

        /// <summary>
        /// Guid is read-only and not serialized, while SourceUid is settable and serialized; result
        /// collections index by a source Guid.
        /// </summary>
        Guid SourceUid
        {
            get;
            set;
        }

        ZoneGroupMembershipsModel GroupMemberships
        {
            get;
            set;
        }

        void SetProspect(IProspect prospect);
    }
}
