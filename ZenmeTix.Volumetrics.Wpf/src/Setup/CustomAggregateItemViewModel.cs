/*
 * Backs one editable aggregate entry in the setup screen: a stratigraphic level, a prospect
 * segment or a well, chosen by GroupingType. The constructor wires four commands: Remove, MoveUp,
 * MoveDown and Copy. Each command's subscriber edits the active prospect's matching list, reached
 * through ZenmeTixApp.GetCurrent, and then bumps Updated. IsActive is mirrored onto the model. A
 * watcher over ZoneItemVMs recomputes the model's blended color and TotalZones whenever a zone's
 * selection flips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup;

public class CustomAggregateItemViewModel : ReactiveObject, IZoneAggregateViewModel
{
	private ZoneGroupingType _GroupingType;

	/// <summary>
	/// Counter raised after each Remove, move or Copy that changes a list, so that subscribers to
	/// Updated are notified even when no other property on this object changed.
	/// </summary>
	private int _Updated;

	private int _TotalZones;

	private bool _IsActive;

	private bool _ExpandAll;

	/// <summary>
	/// ChangeTrackingEnabled is what makes ItemChanged report property changes on the items. The
	/// IsSelected watcher set up in the constructor depends on it.
	/// </summary>
	public ReactiveList<SmallZoneListItemViewModel> ZoneItemVMs { get; set; } = new ReactiveList<SmallZoneListItemViewModel>
	{
		ChangeTrackingEnabled = true
	};


	public ZoneGroupingType GroupingType
	{
		get
		{
			return _GroupingType;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _GroupingType, value, "GroupingType");
		}
	}

	public int Updated
	{
		get
		{
			return _Updated;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _Updated, value, "Updated");
		}
	}

	public int TotalZones
	{
		get
		{
			return _TotalZones;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _TotalZones, value, "TotalZones");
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
			this.RaiseAndSetIfChanged(ref _IsActive, value, "IsActive");
		}
	}

	public bool ExpandAll
	{
		get
		{
			return _ExpandAll;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _ExpandAll, value, "ExpandAll");
		}
	}

	public ReactiveCommand<Unit, Unit> Remove { get; set; }

	public ReactiveCommand<Unit, Unit> MoveUp { get; set; }

	public ReactiveCommand<Unit, Unit> MoveDown { get; set; }

	public ReactiveCommand<Unit, Unit> Copy { get; set; }

	public IAggregateZoneModel Model { get; set; }

	/// <summary>
	/// Every handler reads Model and GroupingType, and model is dereferenced straight away for
	/// IsActive, so it must not be null.
	/// </summary>
	public CustomAggregateItemViewModel(IAggregateZoneModel model, ZoneGroupingType groupingType)
	{
		Model = model;
		GroupingType = groupingType;
		IsActive = model.IsActive;
		// WhenAnyValue emits the current value on subscribe. Model.IsActive is therefore written
		// once right away, with the value just copied from it, and again on every later change.
		IObservable<bool> source = this.WhenAnyValue((CustomAggregateItemViewModel x) => x.IsActive);
		Action<bool> onNext = delegate
		{
			Model.IsActive = IsActive;
		};

		source.Subscribe(onNext);
		// The commands only emit Unit. All the work is done in the Subscribe handler attached to
		// each command.
		Remove = ReactiveCommand.Create(() => Unit.Default);
		IObservable<Unit> remove = Remove;
		Action<Unit> onNext2 = delegate
		{
			// First clears the link from each zone to this aggregate. For levels and segments that
			// is a single Guid reset to Guid.Empty; for wells it is an entry removed from the
			// WellGuids list.
			foreach (SmallZoneListItemViewModel zoneItemVM in ZoneItemVMs)
			{
				if (GroupingType == ZoneGroupingType.StratigraphicLevel && zoneItemVM.Zone.GroupMemberships.StratigraphicLevelGuid == Model.Guid)
				{
					zoneItemVM.Zone.GroupMemberships.StratigraphicLevelGuid = Guid.Empty;
				}
				if (GroupingType == ZoneGroupingType.ProspectSegment && zoneItemVM.Zone.GroupMemberships.ProspectSegmentGuid == Model.Guid)
				{
					zoneItemVM.Zone.GroupMemberships.ProspectSegmentGuid = Guid.Empty;
				}
				if (GroupingType == ZoneGroupingType.Well && zoneItemVM.Zone.GroupMemberships.WellGuids.Contains(Model.Guid))
				{
					zoneItemVM.Zone.GroupMemberships.WellGuids.Remove(Model.Guid);
				}
			}
			// Then drops the model itself from the active prospect's list that matches
			// GroupingType.
			if (GroupingType == ZoneGroupingType.StratigraphicLevel)
			{
				Volumetrics.App app = ZenmeTixApp.GetCurrent<Volumetrics.App>();
				app.Prospects.Active.Data.StratigraphicLevels.Remove(Model as StratigraphicLevelModel);
			}
			else if (GroupingType == ZoneGroupingType.ProspectSegment)
			{
				Volumetrics.App app2 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
				app2.Prospects.Active.Data.ProspectSegments.Remove(Model as ProspectSegmentModel);
			}
			else if (GroupingType == ZoneGroupingType.Well)
			{
				Volumetrics.App app3 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
				app3.Prospects.Active.Data.Wells.Remove(Model as WellModel);
			}
			Updated++;
		};

		remove.Subscribe(onNext2);
		MoveUp = ReactiveCommand.Create(() => Unit.Default);
		IObservable<Unit> moveUp = MoveUp;
		Action<Unit> onNext3 = delegate
		{
			// Index 0 is the top, so moving up there does nothing and Updated is left unchanged.
			if (Model.Index != 0)
			{
				// Swaps indices with the entry above, which relies on each Index equalling its
				// list position. Example: Model at 2 becomes 1, the entry still at position 1 goes
				// from 1 to 2, and the sort puts the two in their new order. The neighbour is
				// looked up before the sort, while the list is still in its old order.
				Model.Index--;
				if (GroupingType == ZoneGroupingType.StratigraphicLevel)
				{
					Volumetrics.App app5 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
					app5.Prospects.Active.Data.StratigraphicLevels[Model.Index].Index++;
					Volumetrics.App app6 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
					app6.Prospects.Active.Data.StratigraphicLevels.Sort((StratigraphicLevelModel x, StratigraphicLevelModel y) => x.Index.CompareTo(y.Index));
				}
				else if (GroupingType == ZoneGroupingType.ProspectSegment)
				{
					Volumetrics.App app7 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
					app7.Prospects.Active.Data.ProspectSegments[Model.Index].Index++;
					Volumetrics.App app8 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
					app8.Prospects.Active.Data.ProspectSegments.Sort((ProspectSegmentModel x, ProspectSegmentModel y) => x.Index.CompareTo(y.Index));
				}
				else if (GroupingType == ZoneGroupingType.Well)
				{
					Volumetrics.App app9 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
					app9.Prospects.Active.Data.Wells[Model.Index].Index++;
					Volumetrics.App app10 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
					app10.Prospects.Active.Data.Wells.Sort((WellModel x, WellModel y) => x.Index.CompareTo(y.Index));
				}
				Updated++;
			}
		};

		moveUp.Subscribe(onNext3);
		MoveDown = ReactiveCommand.Create(() => Unit.Default);
		IObservable<Unit> moveDown = MoveDown;
		Action<Unit> onNext4 = delegate
		{
			// num is the length of the list for this grouping type. The last position is num - 1,
			// and moving down stops there.
			int num = 0;
			if (GroupingType == ZoneGroupingType.StratigraphicLevel)
			{
				Volumetrics.App app = ZenmeTixApp.GetCurrent<Volumetrics.App>();
				num = app.Prospects.Active.Data.StratigraphicLevels.Count;
			}
			else if (GroupingType == ZoneGroupingType.ProspectSegment)
			{
				Volumetrics.App app2 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
				num = app2.Prospects.Active.Data.ProspectSegments.Count;
			}
			else if (GroupingType == ZoneGroupingType.Well)
			{
				Volumetrics.App app3 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
				num = app3.Prospects.Active.Data.Wells.Count;
			}
			if (Model.Index != num - 1)
			{
				// Mirrors MoveUp. In a list of 3, Model at 1 becomes 2, the entry still at
				// position 2 drops to 1, and the sort then reorders them.
				Model.Index++;
				if (GroupingType == ZoneGroupingType.StratigraphicLevel)
				{
					Volumetrics.App app4 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
					app4.Prospects.Active.Data.StratigraphicLevels[Model.Index].Index--;
					Volumetrics.App app5 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
					app5.Prospects.Active.Data.StratigraphicLevels.Sort((StratigraphicLevelModel x, StratigraphicLevelModel y) => x.Index.CompareTo(y.Index));
				}
				else if (GroupingType == ZoneGroupingType.ProspectSegment)
				{
					Volumetrics.App app6 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
					app6.Prospects.Active.Data.ProspectSegments[Model.Index].Index--;
					Volumetrics.App app7 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
					app7.Prospects.Active.Data.ProspectSegments.Sort((ProspectSegmentModel x, ProspectSegmentModel y) => x.Index.CompareTo(y.Index));
				}
				else if (GroupingType == ZoneGroupingType.Well)
				{
					Volumetrics.App app8 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
					app8.Prospects.Active.Data.Wells[Model.Index].Index--;
					Volumetrics.App app9 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
					app9.Prospects.Active.Data.Wells.Sort((WellModel x, WellModel y) => x.Index.CompareTo(y.Index));
				}
				Updated++;
			}
		};

		moveDown.Subscribe(onNext4);
		Copy = ReactiveCommand.Create(() => Unit.Default);
		IObservable<Unit> copy = Copy;
		Action<Unit> onNext5 = delegate
		{
			if (GroupingType == ZoneGroupingType.StratigraphicLevel)
			{
				// The copy gets a fresh Guid so it is a separate aggregate, an empty ZoneMembers
				// list, and Index 0. It is appended to the end of the list without a sort.
				StratigraphicLevelModel stratigraphicLevelModel = (Model as StratigraphicLevelModel).Copy();
				stratigraphicLevelModel.Guid = Guid.NewGuid();
				stratigraphicLevelModel.ZoneMembers = new List<Guid>();
				stratigraphicLevelModel.Index = 0;
				Volumetrics.App app = ZenmeTixApp.GetCurrent<Volumetrics.App>();
				app.Prospects.Active.Data.StratigraphicLevels.Add(stratigraphicLevelModel);
				Updated++;
			}
			if (GroupingType == ZoneGroupingType.ProspectSegment)
			{
				ProspectSegmentModel prospectSegmentModel = (Model as ProspectSegmentModel).Copy();
				prospectSegmentModel.Guid = Guid.NewGuid();
				prospectSegmentModel.ZoneMembers = new List<Guid>();
				prospectSegmentModel.Index = 0;
				Volumetrics.App app2 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
				app2.Prospects.Active.Data.ProspectSegments.Add(prospectSegmentModel);
				Updated++;
			}
			if (GroupingType == ZoneGroupingType.Well)
			{
				WellModel wellModel = (Model as WellModel).Copy();
				wellModel.Guid = Guid.NewGuid();
				wellModel.ZoneMembers = new List<Guid>();
				wellModel.Index = 0;
				Volumetrics.App app3 = ZenmeTixApp.GetCurrent<Volumetrics.App>();
				app3.Prospects.Active.Data.Wells.Add(wellModel);
				Updated++;
			}
		};

		copy.Subscribe(onNext5);
		// Whenever any zone's IsSelected changes, the color and the count are rebuilt from all
		// currently selected zones, not only from the one that changed.
		ZoneItemVMs.ItemChanged.Where((IReactivePropertyChangedEventArgs<SmallZoneListItemViewModel> x) => x.PropertyName == "IsSelected").Select((IReactivePropertyChangedEventArgs<SmallZoneListItemViewModel> x) => x.Sender)
			.Subscribe(delegate
			{
				// The offset depends on the grouping type: 0 for levels, 50 for segments, -50 for
				// wells, and 0 for any other type. It is passed to CombineHexColors along with the
				// selected zones' colors.
				int offset = 0;
				if (GroupingType == ZoneGroupingType.StratigraphicLevel)
				{
					offset = 0;
				}
				else if (GroupingType == ZoneGroupingType.ProspectSegment)
				{
					offset = 50;
				}
				else if (GroupingType == ZoneGroupingType.Well)
				{
					offset = -50;
				}
				Model.ColorHex = VolumetricsUiHelpers.CombineHexColors(ZoneItemVMs.Where((SmallZoneListItemViewModel y) => y.IsSelected).Select((SmallZoneListItemViewModel z) => z.Zone.ColorHex)
					.ToList(), offset);
				TotalZones = ZoneItemVMs.Count((SmallZoneListItemViewModel c) => c.IsSelected);
			});
		// Adds one row per zone of the active prospect, each carrying this aggregate's Guid and
		// GroupingType. Adding an item is not an IsSelected change, so the watcher above does not
		// fire for these rows.
		foreach (IZone zone in ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones)
		{
			ZoneItemVMs.Add(new SmallZoneListItemViewModel(zone, Model.Guid, GroupingType));
		}
		// Sets the initial count here. The color is only recomputed once a selection changes.
		TotalZones = ZoneItemVMs.Count((SmallZoneListItemViewModel c) => c.IsSelected);
	}
}
