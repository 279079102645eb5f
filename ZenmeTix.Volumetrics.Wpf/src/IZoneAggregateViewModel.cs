/*
 * Contract for a view model over an aggregate zone model: update and total zone counts, active and
 * expand-all flags, a remove command, and a reactive list of small zone item view models.
 */
using System.Reactive;
using ReactiveUI;
using ReactiveUI.Legacy;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Wpf.Views.Setup;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public interface IZoneAggregateViewModel
    {
        int Updated { get; set; }

        int TotalZones { get; set; }

        bool IsActive { get; set; }

        bool ExpandAll { get; set; }

        ReactiveCommand<Unit, Unit> Remove { get; set; }

        IAggregateZoneModel Model { get; set; }

        ReactiveList<SmallZoneListItemViewModel> ZoneItemVMs { get; set; }
    }
}
