using System;
using System.Linq;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs;

/// <summary>
///     View Model for <see cref="TextInputsHost" />
/// </summary>
public class TextInputsHostViewModel : ReactiveObject
{
    public TextInputsHostViewModel(ZoneGroupingType groupType)
    {
        // Null active prospects are filtered out, so Prospect keeps its last non-null value once
        // set.
        ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.ActiveChanged
            .WhereNotNull()
            .ToProperty(this, x => x.Prospect, out _Prospect);
        GroupType = groupType;

        //Anytime there's a change in the prospect make sure we rebuild our VM list.
        this.WhenAnyValue(x => x.Prospect)
            .Select(p => p)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => BuildVMs());
    }

    public void BuildVMs()
    {
        if (Prospect is null) return;
        // Clearing before re-adding means a rebuild never duplicates cards for the same prospect,
        // and a prospect with no active zone shows no cards of the previous prospect.
        TextInputVMs.Clear();
        if (Prospect.Data.Zones.Where(x => x.IsActive).Count() == 0) return; 

        // Only one grouping fills the list; any other GroupType leaves it empty after the clear.
        if (GroupType == ZoneGroupingType.StratigraphicLevel)
            foreach (var level in Prospect.Data.StratigraphicLevels)
                TextInputVMs.Add(new StratigraphicTextInputsViewModel(level));
        else if (GroupType == ZoneGroupingType.ProspectSegment)
            foreach (var segment in Prospect.Data.ProspectSegments)
                TextInputVMs.Add(new ProspectSegmentTextInputViewModel(segment));
        else if (GroupType == ZoneGroupingType.Well)
            foreach (var well in Prospect.Data.Wells)
                TextInputVMs.Add(new WellTextInputViewModel(well));
    }

    public ReactiveList<ReactiveObject> TextInputVMs { get; set; } = new() { ChangeTrackingEnabled = true };
    public IProspect Prospect => _Prospect.Value;

    public ZoneGroupingType GroupType { get; set; }

    private readonly ObservableAsPropertyHelper<IProspect> _Prospect;
}
