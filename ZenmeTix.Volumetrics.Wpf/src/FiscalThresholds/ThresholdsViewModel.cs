/*
 * Keeps the active prospect's zone thresholds in step with a settings screen made of an on/off
 * switch, a choice between one shared limit and per-zone limits, and a shared MMBOE value. The
 * active prospect comes from the app's prospect stream, and its zone collection feeds Zones. The
 * zones' current thresholds set the switches, and changing a switch writes IsActive and
 * MMBOE_Limit back onto every zone. With one zone or none, the prospect-level threshold drives the
 * switch and the shared value instead. BuildVMs rebuilds one line view model per active zone
 * whenever the zones, their count or the per-zone choice changes.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.FiscalThresholds
{
    public class ThresholdsViewModel : ReactiveObject
    {
        private bool _UseZonesThreshold;
        public bool UseZonesThreshold
        {
            get
            {
                return _UseZonesThreshold;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _UseZonesThreshold, value);
            }
        }

        private bool _UseSeperateZonesThreshold;
        public bool UseSeperateZonesThreshold
        {
            get
            {
                return _UseSeperateZonesThreshold;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _UseSeperateZonesThreshold, value);
            }
        }

        private double _ZonesThresholdMMBOE;
        public double ZonesThresholdMMBOE
        {
            get
            {
                return _ZonesThresholdMMBOE;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ZonesThresholdMMBOE, value);
                // Every set pushes the value onto all zones, even when it is unchanged. Zones
                // is null while the prospect has no zone collection.
                if (Zones == null) { return; }
                foreach (Zone z in Zones)
                {
                    z.ZoneThreshold.MMBOE_Limit = value;
                }
            }
        }

        /// <summary>
        /// Null emissions are filtered out, so this holds the last non-null active prospect and is
        /// null only until the first one arrives.
        /// </summary>
        private readonly ObservableAsPropertyHelper<IProspect> _Prospect;
        public IProspect Prospect => _Prospect.Value;

        private IZoneCollection _Zones;
        public IZoneCollection Zones
        {
            get
            {
                return _Zones;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Zones, value);
            }
        }

        /// <summary>
        /// Change tracking lets the list report property changes made inside its line view models,
        /// not only adds and removes.
        /// </summary>
        private ReactiveList<ThresholdLineViewModel> _ThresholdLineViewModels = new ReactiveList<ThresholdLineViewModel>
        {
            ChangeTrackingEnabled = true
        };
        public ReactiveList<ThresholdLineViewModel> ThresholdLineViewModels
        {
            get { return _ThresholdLineViewModels; }
            set { this.RaiseAndSetIfChanged(ref _ThresholdLineViewModels, value); }
        }

        public ThresholdsViewModel()
        {
            ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.ActiveChanged
                .WhereNotNull()
                .ToProperty(this, x => x.Prospect, out _Prospect, scheduler: RxApp.MainThreadScheduler);

            this.WhenAnyValue(x => x.Prospect)
                .Subscribe(_ =>
                {
                    if (Prospect == null) { return; }

                    // Zones always follows the active prospect, even when it has none.
                    Zones = Prospect.Data.Zones;
                });

            this.WhenAnyValue(x => x.Zones)
                .Subscribe(_ =>
                {
                    // With absent or empty zones only the lines are cleared, and both switches
                    // keep their previous values.
                    if (Zones == null || Zones?.Count == 0) { BuildVMs(); return; }

                    // If this actually turns the switch off, the UseZonesThreshold subscription
                    // below then clears IsActive on every zone.
                    if (Zones.Any(x => x.ZoneThreshold.IsActive == false))
                    {
                        UseZonesThreshold = false;
                    }
                    else
                    {
                        UseZonesThreshold = true;
                        //are any of them different?

                        if (Zones.All(x => x.ZoneThreshold.MMBOE_Limit == Zones[0].ZoneThreshold.MMBOE_Limit))
                        {
                            UseSeperateZonesThreshold = false;
                            ZonesThresholdMMBOE = Zones[0].ZoneThreshold.MMBOE_Limit;
                        }
                        else
                        {
                            UseSeperateZonesThreshold = true;
                        }
                    }

                    BuildVMs();
                });

            this.WhenAnyValue(x => x.Prospect.Config.ProspectThreshold.MMBOE_Limit, x => x.Prospect.Config.ProspectThreshold.IsActive)
                .Subscribe(_ =>
                {
                    if (Zones == null) { return; }
                    // With more than one zone, the zones' own thresholds govern and the prospect
                    // threshold is ignored.
                    if (Zones.Count > 1) { return; }

                    if (Prospect.Config.ProspectThreshold.IsActive)
                    {
                        UseZonesThreshold = true;
                        // The setter copies the prospect limit onto the single zone.
                        ZonesThresholdMMBOE = Prospect.Config.ProspectThreshold.MMBOE_Limit;
                    }
                    else
                    {
                        UseZonesThreshold = false;
                    }
                });

            //this is for count changed
            this.WhenAnyValue(x => x.Prospect.Data.Zones.Count).Subscribe(_ => BuildVMs());

            // Turning per-zone mode off overwrites every zone limit with the shared value, so
            // zones at 4 and 6 with a shared value of 10 both become 10. Turning it on only
            // rebuilds the lines.
            this.WhenAnyValue(x => x.UseSeperateZonesThreshold)
                .Subscribe(_ =>
                {
                    if (UseSeperateZonesThreshold)
                    {
                        BuildVMs();
                    }
                    else
                    {
                        if (Zones == null) { return; }

                        foreach (var z in Zones)
                        {
                            z.ZoneThreshold.MMBOE_Limit = ZonesThresholdMMBOE;
                        }
                    }
                });

            // The subscription also fires once with the initial value, while Zones is still null,
            // so that first run does nothing.
            this.WhenAnyValue(x => x.UseZonesThreshold)
                .Subscribe(_ =>
                {
                    if (Zones == null) { return; }
                    foreach (Zone zone in Zones)
                    {
                        zone.ZoneThreshold.IsActive = _UseZonesThreshold;
                    }
                });
        }

        /// <summary>
        /// Clears the list before its checks, so lines from a previous prospect never remain. Every
        /// item in Zones must be a Zone, or Cast throws.
        /// </summary>
        public void BuildVMs()
        {
            _ThresholdLineViewModels.Clear();

            if (Zones == null) { return; }

            if (Zones?.Count == 0 || Zones == null) { return; }

            // This filters on the zone's own IsActive, not on its threshold's IsActive.
            foreach (var badZone in Zones.Where(z => z.IsActive == true).Cast<Zone>())
            {
                _ThresholdLineViewModels.Add(new ThresholdLineViewModel(badZone));
            }
        }
    }
}
