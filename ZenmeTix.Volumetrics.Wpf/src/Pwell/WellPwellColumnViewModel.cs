/*
 * Builds the per-zone input rows for one well, taking zones in Index order and adding a missing
 * pwell record to the well model for zones the well belongs to. Four counters summarize the rows,
 * and ActiveAreaCount is kept current from change notifications raised by the rows.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Units;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Linq;
using System.Reactive.Disposables;
using Volume = ZenmeTix.Volumetrics.Models.Volume;

namespace ZenmeTix.Volumetrics.Wpf.Views.Pwell
{
    public class WellPwellColumnViewModel : ReactiveObject
    {
        public WellModel Well { get; set; }
        /// <summary>
        /// ChangeTrackingEnabled makes ItemChanged fire when a row raises a property change, and
        /// the constructor relies on this to refresh ActiveAreaCount.
        /// </summary>
        public ReactiveList<PwellInputViewModel> ZonePwellInputs { get; set; } = new ReactiveList<PwellInputViewModel>() { ChangeTrackingEnabled = true };

        int _ActiveZoneCount;
        public int ActiveZoneCount
        {
            get => _ActiveZoneCount;
            set => this.RaiseAndSetIfChanged(ref _ActiveZoneCount, value);
        }

        int _TotalZoneCount;
        public int TotalZoneCount
        {
            get => _TotalZoneCount;
            set => this.RaiseAndSetIfChanged(ref _TotalZoneCount, value);
        }

        int _ActiveAreaCount;
        public int ActiveAreaCount
        {
            get => _ActiveAreaCount;
            set => this.RaiseAndSetIfChanged(ref _ActiveAreaCount, value);
        }

        int _TotalAreaCount;
        public int TotalAreaCount
        {
            get => _TotalAreaCount;
            set => this.RaiseAndSetIfChanged(ref _TotalAreaCount, value);
        }

        public WellPwellColumnViewModel(WellModel well, IProspect prospect)
        {
            Well = well;

            foreach (var zone in prospect.Data.Zones.OrderBy(x => x.Index))
            {
                // A zone is usable only when it is active and its rock volume uses one of these
                // three area-vs-depth methods. Otherwise its row is marked empty.
                var isActive = (zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopDepth
                    || zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopAndBaseDepth
                    || zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDGRV) && zone.IsActive;

                // A pwell is created only if none matches the zone and the well lists the zone
                // among its members. It starts active only if the zone is usable, and this step
                // changes the well model passed in.
                if (well.Pwells.Where(x => x.ZoneGuid == zone.Uid).Count() == 0 && well.ZoneMembers.Contains(zone.Uid))
                {
                    well.Pwells.Add(new PwellModel() { ZoneGuid = zone.Guid, WellGuid = well.Guid, IsActive = isActive });
                }
                // A row is added only when exactly one pwell matches, so zero or duplicate matches
                // leave the zone without a row.
                if (well.Pwells.Where(x => x.ZoneGuid == zone.Uid).Count() == 1)
                {
                    ZonePwellInputs.Add(new PwellInputViewModel(well.Pwells.Where(x => x.ZoneGuid == zone.Uid).First()) { IsEmpty = !isActive });
                }
            }
            // Example: four rows, one of them empty, with pwells active on two rows, give
            // TotalZoneCount 4, ActiveZoneCount 3, TotalAreaCount 3 and ActiveAreaCount 2.
            // ActiveAreaCount counts any row whose pwell is active, whether the row is empty or
            // not.
            ActiveZoneCount = ZonePwellInputs.Where(x => !x.IsEmpty).Count();
            TotalZoneCount = ZonePwellInputs.Count();
            TotalAreaCount = ActiveZoneCount;
            ActiveAreaCount = ZonePwellInputs.Where(x => x.Pwell.IsActive).Count();
            ZonePwellInputs.ItemChanged.Subscribe(_ =>
            {
                ActiveAreaCount = ZonePwellInputs.Where(x => x.Pwell.IsActive).Count();
            });
        }
    }
}
