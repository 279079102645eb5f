/*
 * Holds one well for binding: name, Guid identity, active flag, color, ordering index, text
 * inputs, the Guids of zones it overlaps, a list of PwellModel items and an aggregate chance. Each
 * setter passes its backing field, the new value and RaisePropertyChanged to MutateAndNotify,
 * which ties property writes to PropertyChanged listeners. Number is computed from Index on every
 * read. Copy builds a second well with its own text inputs and zone list.
 */
#nullable enable
using ZenmeTix.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZenmeTix.Volumetrics.Models
{
    public class WellModel : INotifyPropertyChanged, IAggregateZoneModel
    {
        /// <summary>
        /// Private members
        /// </summary>
        private string _Name = "New Well - Click here to edit";

        private Guid _Guid = Guid.NewGuid();

        private bool _IsActive = true;

        // TextInputsModel
        private WellTextInputsModel _TextInputs = new WellTextInputsModel();

        // List of zones that overlap with this well
        private List<Guid> _ZoneMembers = new List<Guid>();

        /// <summary>
        /// Like ZoneMembers, this list is handed out live by its getter, so Add or Remove on it
        /// bypasses MutateAndNotify and raises nothing here. Replacing the whole list goes through
        /// the setter.
        /// </summary>
        private List<PwellModel> _Pwells = new List<PwellModel>();

        private string _ColorHex;

        // Index ordering.
        private int _Index;

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Each read returns a new lambda that raises PropertyChanged with this well as sender, and
        /// does nothing when no handler is attached.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => (args) => PropertyChanged?.Invoke(this, args);

        // ==========================================================================

        /// <summary>
        /// Public members
        /// </summary>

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
            // Index 0 reads as Number 1 and Index 2 as Number 3; with no setter, Number changes
            // only through Index.
            get
            {
                return _Index + 1;
            }
        }

        public WellTextInputsModel TextInputs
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
        /// Stores zone Guids rather than zone objects, and a List lets the same Guid appear more
        /// than once. The live list is returned, so in-place edits raise no notification.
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

        public List<PwellModel> Pwells
        {
            get
            {
                return _Pwells;
            }
            set
            {
                this.MutateAndNotify(ref _Pwells, value, RaisePropertyChanged);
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

        /// <summary>
        /// All values are assigned through public setters inside the object initializer, so each
        /// MutateAndNotify call runs on the new well before any handler can be attached to it.
        /// </summary>
        public WellModel Copy()
        {
            // TextInputs and ZoneMembers are copied here, so edits to either through the copy
            // leave the original well alone.
            WellModel copy = new WellModel()
            {
                Name = this.Name,
                Guid = default(Guid),
                ColorHex = this.ColorHex,
                Index = this.Index,
                IsActive = this.IsActive,
                TextInputs = this.TextInputs.Copy(),
                AggregateChance = this.AggregateChance,
                ZoneMembers = this.ZoneMembers.ToList()
            };
            return copy;
        }
    }
}
