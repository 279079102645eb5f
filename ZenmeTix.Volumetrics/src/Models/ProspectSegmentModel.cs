/*
 * Holds one prospect segment for binding: a name, a Guid identity, an active flag, a color, an
 * ordering index, its text inputs, a list of member Guids and an aggregate chance. Every setter
 * passes its backing field, the new value and RaisePropertyChanged to MutateAndNotify, which
 * connects property writes to PropertyChanged listeners. Number is read-only and worked out from
 * Index on each read. Copy gives a second segment that keeps the same Guid but owns its own member
 * list and text inputs.
 */
#nullable enable
using ZenmeTix.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZenmeTix.Volumetrics.Models
{
    public class ProspectSegmentModel : INotifyPropertyChanged, IAggregateZoneModel
    {
        /// <summary>
        /// Default name for a new segment; nothing marks it as unedited, so code reads it like any
        /// other name.
        /// </summary>
        private string _Name = "New Prospect Segment - Click here to edit";

        /// <summary>
        /// Each new instance gets a fresh Guid here, but Copy overwrites it with the source's Guid,
        /// so a copy and its original share one identity.
        /// </summary>
        private Guid _Guid = Guid.NewGuid();

        private bool _IsActive = true;

        // TextInputsModel
        private ProspectSegmentTextInputsModel _TextInputs = new ProspectSegmentTextInputsModel();

        // List of wells that overlap with this zone
        private List<Guid> _ZoneMembers = new List<Guid>();

        // Color of zone
        private string _ColorHex;

        // Index ordering.
        private int _Index;

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Builds a new delegate on each read that raises PropertyChanged with this object as
        /// sender; with no subscribers the null-conditional call does nothing.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => (args) => PropertyChanged?.Invoke(this, args);

        // ==========================================================================

        // Major Name
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this.MutateAndNotify(ref _Name, value, RaisePropertyChanged);
            }
        }

        public Guid Guid
        {
            get
            {
                return _Guid;
            }
            set
            {
                this.MutateAndNotify(ref _Guid, value, RaisePropertyChanged);
            }
        }

        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                this.MutateAndNotify(ref _IsActive, value, RaisePropertyChanged);
            }
        }

        public string ColorHex
        {
            get
            {
                return _ColorHex;
            }
            set
            {
                this.MutateAndNotify(ref _ColorHex, value, RaisePropertyChanged);
            }
        }

        public int Index
        {
            get
            {
                return _Index;
            }
            set
            {
                this.MutateAndNotify(ref _Index, value, RaisePropertyChanged);
            }
        }

        // Simple property to display a 1-indexed ID of this zone.
        public int Number
        {
            // Derived on every read: Index 0 gives Number 1 and Index 4 gives Number 5. It has no
            // field or setter of its own.
            get
            {
                return _Index + 1;
            }
        }

        public ProspectSegmentTextInputsModel TextInputs
        {
            get
            {
                return _TextInputs;
            }
            set
            {
                this.MutateAndNotify(ref _TextInputs, value, RaisePropertyChanged);
            }
        }

        /// <summary>
        /// The getter hands out the live list, so Add or Remove on it changes this segment without
        /// going through MutateAndNotify. Only assigning a whole new list passes through the
        /// setter.
        /// </summary>
        public List<Guid> ZoneMembers
        {
            get
            {
                return _ZoneMembers;
            }
            set
            {
                this.MutateAndNotify(ref _ZoneMembers, value, RaisePropertyChanged);
            }
        }

        private double _AggregateChance;
        public double AggregateChance
        {
            get
            {
                return _AggregateChance;
            }
            set
            {
                this.MutateAndNotify(ref _AggregateChance, value, RaisePropertyChanged);
            }
        }

        public ProspectSegmentModel Copy()
        {
            // ZoneMembers gets a new list via ToList and TextInputs its own copy, so editing the
            // copy's membership or inputs leaves the original alone.
            return new ProspectSegmentModel()
            {
                Name = this.Name,
                Guid = this.Guid,
                ColorHex = this.ColorHex,
                Index = this.Index,
                IsActive = this.IsActive,
                TextInputs = this.TextInputs.Copy(),
                AggregateChance = this.AggregateChance,
                ZoneMembers = this.ZoneMembers.ToList()
            };
        }
    }
}
