/*
 * Holds one zone's group memberships as bindable properties: a stratigraphic level id, a prospect
 * segment id and a list of well ids. Each setter passes its field, the new value and
 * RaisePropertyChanged to MutateAndNotify, and Copy builds an independent duplicate.
 */
using ZenmeTix.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZenmeTix.Volumetrics.Models
{
    public class ZoneGroupMembershipsModel : INotifyPropertyChanged
    {

        private Guid _StratigraphicLevelGuid = Guid.Empty;
        public Guid StratigraphicLevelGuid
        {
            get => _StratigraphicLevelGuid;
            set => this.MutateAndNotify(ref _StratigraphicLevelGuid, value, RaisePropertyChanged);
        }

        private Guid _ProspectSegmentGuid = Guid.Empty;
        public Guid ProspectSegmentGuid
        {
            get => _ProspectSegmentGuid;
            set => this.MutateAndNotify(ref _ProspectSegmentGuid, value, RaisePropertyChanged);
        }

        /// <summary>
        /// Assigning a new list goes through MutateAndNotify, but adding or removing wells on the
        /// existing list raises nothing from this class.
        /// </summary>
        private List<Guid> _WellGuids = new List<Guid>();
        public List<Guid> WellGuids
        {
            get => _WellGuids;
            set => this.MutateAndNotify(ref _WellGuids, value, RaisePropertyChanged);
        }

        public ZoneGroupMembershipsModel Copy()
        {
            var copy = new ZoneGroupMembershipsModel();

            copy.StratigraphicLevelGuid = StratigraphicLevelGuid;
            copy.ProspectSegmentGuid = ProspectSegmentGuid;

            // ToList builds a new list, so editing the copy's wells leaves the source's list
            // unchanged; the Guid elements are values.
            copy.WellGuids = WellGuids.ToList();

            return copy;
        }



        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns a fresh delegate on each read; with no subscribers, the null-conditional call
        /// does nothing.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            get => args => PropertyChanged?.Invoke(this, args);
        }
    }
}
