/*
 * Tracks the application's active prospect and mirrors that prospect's active zones into a private
 * list. From that list it derives one NotesDumpViewModel per zone, each using the same ten segment
 * definitions. Invalidate does no work itself, and its execution only serves as a signal that the
 * view observes to refresh the dumps.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views {
    using System;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Subjects;
    using System.Collections.Generic;
    using ReactiveUI;
    using ReactiveUI.Legacy;
    using ZenmeTix.Extensions;
    
    using ZenmeTix.Wpf;
    using System.Windows.Controls;
    using System.Windows;
    using ZenmeTix.Volumetrics.Models;
    using ZenmeTix.Wpf.Controls;
    
    public class NotesViewModel : ReactiveObject {
        /// <summary>
        /// Backs Prospect, which is filled from the app's ActiveChanged stream in the constructor.
        /// </summary>
        private readonly ObservableAsPropertyHelper<IProspect> _Project;
        public IProspect Prospect => _Project.Value;

        private ReactiveList<IZone> Zones { get; } = new ReactiveList<IZone>();
        public IReactiveDerivedList<NotesDumpViewModel> ZoneVms { get; }

        /// <summary>
        /// Each entry pairs a section key with its display title. One list instance is shared by
        /// every zone's dump.
        /// </summary>
        private readonly List<NotesDumpItemDefinition> segmentDefinitions = new List<NotesDumpItemDefinition> {
            new NotesDumpItemDefinition("ZoneTextInput", "Zone Text Input"),
            new NotesDumpItemDefinition("IdentifyProducts", "Identify Products"),
            new NotesDumpItemDefinition("RockVolume", "Rock Volume"),
            new NotesDumpItemDefinition("Yield", "Yield"),
            new NotesDumpItemDefinition("ZoneChance", "Zone Chance"),
            new NotesDumpItemDefinition("ZoneDependence", "Zone Dependence"),
            new NotesDumpItemDefinition("CommercialThresholds", "Commercial Thresholds"),
            new NotesDumpItemDefinition("IdentifyWells", "Identify Wells"),
            new NotesDumpItemDefinition("WellTextInput", "Well Text Input"),
            new NotesDumpItemDefinition("Pwell", "Pwell")
        };

        public NotesViewModel() {
            ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.ActiveChanged
                .ToProperty(this, x => x.Prospect, out _Project);

            // This fires when the prospect, its data or its zone collection changes.
            this.WhenAnyValue(x => x.Prospect.Data.Zones)
                .Subscribe(x => {
                    // When the zones are null or empty, the list is cleared, so the view shows no
                    // zone dumps.
                    if (x.IsNullOrEmpty()) {
                        Zones.Clear();
                        return;
                    }

                    // Inactive zones are filtered out here, before they reach the derived list.
                    Zones.Fill(x.Where(a => a.IsActive));
                });

            // The derived list applies the IsActive filter again and labels each dump with its
            // zone's name.
            ZoneVms = this.Zones.CreateDerivedCollection(x => new NotesDumpViewModel(x, this.segmentDefinitions) { EntityName = x.Name }, z => z.IsActive);
            ZoneVms.ChangeTrackingEnabled = true;

            // NoOp makes each execution a pure signal, which the view turns into refreshes of the
            // dumps.
            Invalidate = ReactiveCommand.Create(RxUiHelpers.NoOp);
        }

        public ReactiveCommand<Unit, Unit> Invalidate { get; }
    }
}
