/*
 * Keeps a change-tracked list of item view models that mirrors one collection of the active
 * prospect: stratigraphic levels, prospect segments or wells, chosen by the grouping type. The
 * active prospect comes from the application's prospect list. A new prospect, an "Updated" notice
 * from any item, or a successful AddCustomAggregate each lead to BuildVMs. BuildVMs clears and
 * recreates the list, renumbers the model indices and rebuilds the text inputs. AddCustomAggregate
 * appends a model to the prospect only while unassigned zones remain, and for wells always.
 */
using DynamicData;
using DynamicData.Binding;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs;
using ZenmeTix.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup
{
    public class CustomAggregateListViewModel : ReactiveObject
    {
        /// <summary>
        /// Selects which prospect collection the list mirrors. Any other value leaves the list
        /// empty and makes AddCustomAggregate return false.
        /// </summary>
        public ZoneGroupingType GroupingType { get; set; }

        /// <summary>
        /// Starts as null and follows the application's active prospect; because nulls are filtered
        /// out, it never returns to null once set.
        /// </summary>
        private readonly ObservableAsPropertyHelper<IProspect> _Prospect;
        public IProspect Prospect => _Prospect.Value;

        //Used for handling text input aggregates
        public TextInputsHostViewModel TextInputsVM { get; set; }

        /// <summary>
        /// ChangeTrackingEnabled makes items' property changes arrive through ItemChanged, which
        /// both this class and the view rely on. Those subscriptions attach to the list instance
        /// present at the time, so replacing the list through the setter leaves them on the old
        /// one.
        /// </summary>
        private ReactiveList<IZoneAggregateViewModel> _LevelLineViewModels = new ReactiveList<IZoneAggregateViewModel>() { ChangeTrackingEnabled = true };
        public ReactiveList<IZoneAggregateViewModel> LevelLineViewModels
        {
            get => _LevelLineViewModels;
            set => this.RaiseAndSetIfChanged(ref _LevelLineViewModels, value);
        }

        public CustomAggregateListViewModel(ZoneGroupingType groupingType)
        {
            GroupingType = groupingType;
            LevelLineViewModels = new ReactiveList<IZoneAggregateViewModel>() { ChangeTrackingEnabled = true };

            TextInputsVM = new TextInputsHostViewModel(GroupingType);

            // ToProperty subscribes at once (deferSubscription is false) with null as the initial
            // value.
            _Prospect = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.ActiveChanged
                .WhereNotNull()
                .ToProperty(this, x => x.Prospect, default(IProspect), false, null);

            // An item raising "Updated" triggers a full rebuild, which is queued on the UI thread
            // scheduler rather than run inside the item's own notification.
            LevelLineViewModels.ItemChanged
                .Where(x => x.PropertyName == "Updated")
                .Select(x => x.Sender)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => BuildVMs());

            // WhenAnyValue also emits the current value at once; while that value is null,
            // BuildVMs returns without doing anything.
            this.WhenAnyValue(x => x.Prospect)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => BuildVMs());
        }

        /// <summary>
        /// Counts the zones whose membership Guid for this grouping is empty and takes the
        /// collection's current size as the new index. For example, 3 levels and 2 unassigned zones
        /// give a new level with Index 3 and a result of true, while 0 unassigned zones add nothing
        /// and return false. Wells are always treated as having one zone available.
        /// </summary>
        public bool AddCustomAggregate()
        {
            int totalAvailableZones = 0;
            int index = 0;

            if (GroupingType == ZoneGroupingType.StratigraphicLevel)
            {
                totalAvailableZones = Prospect.Data.Zones
                    .Where(x => x.GroupMemberships.StratigraphicLevelGuid.Equals(Guid.Empty))
                    .Count();

                index = Prospect.Data.StratigraphicLevels.Count();
            }

            if (GroupingType == ZoneGroupingType.ProspectSegment)
            {
                totalAvailableZones = Prospect.Data.Zones
                    .Where(x => x.GroupMemberships.ProspectSegmentGuid.Equals(Guid.Empty))
                    .Count();

                index = Prospect.Data.ProspectSegments.Count();
            }

            if (GroupingType == ZoneGroupingType.Well)
            {
                totalAvailableZones = 1;
                index = Prospect.Data.Wells.Count();
            }
            

            if (totalAvailableZones > 0)
            {
                if(GroupingType == ZoneGroupingType.StratigraphicLevel)
                {
                    Prospect.Data.StratigraphicLevels.Add(new StratigraphicLevelModel() { Index = index });
                }

                if (GroupingType == ZoneGroupingType.ProspectSegment)
                {
                    Prospect.Data.ProspectSegments.Add(new ProspectSegmentModel() { Index = index });
                }

                if (GroupingType == ZoneGroupingType.Well)
                {
                    Prospect.Data.Wells.Add(new WellModel() { Index = index});
                }
                
                // The rebuild makes the new model appear in the list and renumbers every index.
                BuildVMs();
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates one item per model in collection order, each starting expanded. It then sets
        /// each model's Index to its position in the list and rebuilds the text inputs.
        /// </summary>
        public void BuildVMs()
        {
            try
            {
                // Nothing is rebuilt until a prospect is active; a prospect with no active zone
                // gets an empty list, not the previous prospect's groups.
                if (Prospect == null) return;

                LevelLineViewModels.Clear();

                // With no active zone the list stays empty and the text inputs are not rebuilt.
                if (Prospect.Data.Zones.Where(x => x.IsActive).Count() == 0) return;

                if (GroupingType == ZoneGroupingType.StratigraphicLevel)
                {
                    foreach (StratigraphicLevelModel zl in Prospect.Data.StratigraphicLevels)
                    {
                        LevelLineViewModels.Add(new CustomAggregateItemViewModel(zl, GroupingType) { ExpandAll = true });
                    }
                }

                if (GroupingType == ZoneGroupingType.ProspectSegment)
                {
                    foreach (ProspectSegmentModel ps in Prospect.Data.ProspectSegments)
                    {
                        LevelLineViewModels.Add(new CustomAggregateItemViewModel(ps, GroupingType) { ExpandAll = true });
                    }
                }

                if (GroupingType == ZoneGroupingType.Well)
                {
                    foreach (WellModel w in Prospect.Data.Wells)
                    {
                        LevelLineViewModels.Add(new CustomAggregateItemViewModel(w, GroupingType) { ExpandAll = true });
                    }
                }

                // Indices are made to match list positions, so models holding 0, 2 and 5 end up
                // with 0, 1 and 2.
                for(int i = 0; i < LevelLineViewModels.Count; i++)
                {
                    LevelLineViewModels[i].Model.Index = i;
                }

                TextInputsVM.BuildVMs();
            }
            catch(Exception)
            {

            }
        }
    }
}
