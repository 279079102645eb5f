/*
 * Represents one zone's membership in one group, which is a stratigraphic level, a prospect
 * segment or a well, and keeps both sides of that membership in step. The constructor takes the
 * initial selection from the zone's own membership record. For levels and segments, it also
 * mirrors the zone's current group into ZoneGroupGuid. Toggling IsSelected then adds or removes
 * the zone's Guid in that group's ZoneMembers list on the active prospect and updates the zone's
 * record to match. The view reads ZoneGroupGuid to decide whether the toggle is enabled.
 */
using System;
using System.Linq;
using ReactiveUI;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup
{
    public class SmallZoneListItemViewModel : ReactiveObject 
    {
        public SmallZoneListItemViewModel(IZone zone, Guid gGuid, ZoneGroupingType groupingType)
        {
            Zone = zone;
            GroupGuid = gGuid;
            GroupingType = groupingType;

            // A zone holds a single level Guid and a single segment Guid but a list of well Guids,
            // so wells are matched with Contains instead of equality.
            if(GroupingType == ZoneGroupingType.StratigraphicLevel) {
                IsSelected = Zone.GroupMemberships.StratigraphicLevelGuid == GroupGuid;
                this.WhenAnyValue(x => x.Zone.GroupMemberships.StratigraphicLevelGuid).Subscribe(_ => {
                    ZoneGroupGuid = Zone.GroupMemberships.StratigraphicLevelGuid;
                });
            }
            if(GroupingType == ZoneGroupingType.ProspectSegment) {
                IsSelected = Zone.GroupMemberships.ProspectSegmentGuid == GroupGuid;
                this.WhenAnyValue(x => x.Zone.GroupMemberships.ProspectSegmentGuid).Subscribe(_ => {
                    ZoneGroupGuid = Zone.GroupMemberships.ProspectSegmentGuid;
                });
            }
            if(GroupingType == ZoneGroupingType.Well) {
                // Wells get no ZoneGroupGuid subscription, so for them ZoneGroupGuid stays
                // Guid.Empty until this item is toggled.
                IsSelected = Zone.GroupMemberships.WellGuids.Contains(GroupGuid);
            }

            // WhenAnyValue emits the current value on subscription, so this handler runs once
            // immediately. If the zone starts selected, that first run adds it to the group's
            // ZoneMembers when it is missing. If it starts unselected for a level, the zone's
            // level Guid differs from GroupGuid, so nothing is removed.
            this.WhenAnyValue(x => x.IsSelected).Subscribe((_) =>
            {
                if (GroupingType == ZoneGroupingType.StratigraphicLevel)
                {
                    // Looks up this item's level in the active prospect by GroupGuid.
                    var zoneMemberships = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.StratigraphicLevels.FirstOrDefault(x => x.Guid == GroupGuid).ZoneMembers;
                    if (IsSelected)
                    {
                        // The Contains check keeps the list free of duplicates when the handler
                        // reruns, for example on the initial emission.
                        if (!zoneMemberships.Contains(Zone.Guid))
                        {
                            ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.StratigraphicLevels.FirstOrDefault(x => x.Guid == GroupGuid).ZoneMembers.Add(Zone.Guid);
                            // Setting the zone's level Guid also fires the subscription registered
                            // in the constructor, which sets ZoneGroupGuid to the same value.
                            Zone.GroupMemberships.StratigraphicLevelGuid = GroupGuid;
                            ZoneGroupGuid = GroupGuid;
                        }
                    }
                    else
                    {
                        // Deselecting only detaches the zone if it currently points at this level.
                        // A zone assigned to level B is left alone when an item for level A is
                        // unchecked.
                        if(GroupGuid == Zone.GroupMemberships.StratigraphicLevelGuid)
                        {
                            // Remove drops only the first matching Guid, whereas the well branch
                            // uses RemoveAll.
                            zoneMemberships.Remove(Zone.Guid);
                            Zone.GroupMemberships.StratigraphicLevelGuid = Guid.Empty;
                            ZoneGroupGuid = Guid.Empty;
                        }
                    }
                }
                else if (GroupingType == ZoneGroupingType.ProspectSegment)
                {
                    var zoneMemberships = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.ProspectSegments.FirstOrDefault(x => x.Guid == GroupGuid).ZoneMembers;
                    if (IsSelected)
                    {
                        if (!zoneMemberships.Contains(Zone.Guid))
                        {
                            ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.ProspectSegments.FirstOrDefault(x => x.Guid == GroupGuid).ZoneMembers.Add(Zone.Guid);
                            Zone.GroupMemberships.ProspectSegmentGuid = GroupGuid;
                            ZoneGroupGuid = GroupGuid;
                        }
                    }
                    else
                    {
                        // The same ownership check as for levels, so unchecking one segment's item
                        // does not detach a zone held by another segment.
                        if (GroupGuid == Zone.GroupMemberships.ProspectSegmentGuid)
                        {
                            zoneMemberships.Remove(Zone.Guid);
                            Zone.GroupMemberships.ProspectSegmentGuid = Guid.Empty;
                            ZoneGroupGuid = Guid.Empty;
                        }
                    }
                }
                else if (GroupingType == ZoneGroupingType.Well)
                {
                    // The well object is kept so that its per-zone Pwells entries can be removed
                    // on deselection.
                    var pwell = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Wells.FirstOrDefault(x => x.Guid == GroupGuid);
                    var zoneMemberships = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Wells.FirstOrDefault(x => x.Guid == GroupGuid).ZoneMembers;
                    if (IsSelected)
                    {
                        if (!zoneMemberships.Contains(Zone.Guid))
                        {
                            ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Wells.FirstOrDefault(x => x.Guid == GroupGuid).ZoneMembers.Add(Zone.Guid);
                            // A zone can list many wells, so GroupGuid is added only if it is not
                            // there yet.
                            if (!Zone.GroupMemberships.WellGuids.Contains(GroupGuid)) {
                                Zone.GroupMemberships.WellGuids.Add(GroupGuid);
                            }
                            ZoneGroupGuid = GroupGuid;
                        }
                    }
                    else
                    {
                        if (Zone.GroupMemberships.WellGuids.Contains(GroupGuid))
                        {
                            // RemoveAll clears every copy of the Guid on both sides, not just the
                            // first.
                            zoneMemberships.RemoveAll(x => x == Zone.Guid);
                            Zone.GroupMemberships.WellGuids.RemoveAll(x => x == GroupGuid);
                            // Deselecting a well also deletes that well's Pwells entries for this
                            // zone.
                            pwell.Pwells.RemoveAll(x => x.ZoneGuid == Zone.Guid);
                            ZoneGroupGuid = Guid.Empty;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Set in the constructor; the IsSelected handler reads it on every toggle to locate the
        /// group.
        /// </summary>
        public Guid GroupGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Raises change notifications so the view re-evaluates whether the toggle is enabled.
        /// </summary>
        public Guid ZoneGroupGuid
        {
            get{
                return _ZoneGroupGuid;
            }
            set{
                this.RaiseAndSetIfChanged(ref _ZoneGroupGuid, value);
            }
        }

        public ZoneGroupingType GroupingType
        {
            get;
            set;
        }

        public bool IsSelected
        {
            get{
                return _IsSelected;
            }
            set{
                this.RaiseAndSetIfChanged(ref _IsSelected, value);
            }
        }

        public IZone Zone
        {
            get {
                return _Zone;
            }
            set {
                this.RaiseAndSetIfChanged(ref _Zone, value);
            }
        }

        private Guid _ZoneGroupGuid;

        private bool _IsSelected;

        private IZone _Zone;
    }
}
