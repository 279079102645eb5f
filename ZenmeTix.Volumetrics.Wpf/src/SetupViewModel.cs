/*
 * Keeps a prospect's zones, wells and related flags consistent as zones are switched on or off,
 * reordered, added or removed, and imports zones from an MMRA file. Assigning Prospect starts the
 * pipeline: one shared change-set stream over the zone collection feeds three subscribers, one
 * each for active flags, index changes and count changes. A pass relabels the active zones in
 * order, switches off wells and pwells whose zones are inactive, and, when exactly one zone stays
 * active, switches off segments, stratigraphic levels and zone thresholds. The zone-dependence
 * menu entry of the located MainViewModel is enabled only while two or more zones are active.
 */
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Wpf.Views.MMRAInput;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;
using System.Media;
using ZenmeTix.Volumetrics.Wpf.Properties;
using Serilog;
using Humanizer;
using ZenmeTix.Utility;
namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public class SetupViewModel : ReactiveObject
    {
        public SetupViewModel()
        {
            ///Wrapping everything in a big nested mess, reason is to ensure assigning/deleting zones happens AFTER the initial items are loaded
            this.WhenAnyValue(x => x.Prospect)
                .WhereNotNull()
                .Do(_ =>
                {
                    // Concat with Never keeps this stream from ever completing, and DynamicData's
                    // RefCount lets the three subscriptions below share one underlying
                    // subscription to the zone collection.
                    var changeSet =
                        Prospect.Data.Zones.ToObservableChangeSet<IZoneCollection, IZone>()
                            .Concat(Observable.Never<IChangeSet<IZone>>())
                            .RefCount();

                    // With the initial-value flag set, this fires once for each existing zone on
                    // subscribe and for each zone added later, as well as on every IsActive
                    // change.
                    changeSet
                        .WhenPropertyChanged(b => b.IsActive, true)
                        .Subscribe(s =>
                        {
                            //If there is only one active zone, don't use Zone Weighting
                            if (Prospect.Data.Zones.Where(y => y.IsActive).Count() < 2)
                            {
                                Locator.Current.GetService<MainViewModel>().MenuItems.FirstOrDefault(x => x.Title == @"Model Zone Dependence").IsEnabled = false;
                                // With fewer than two active zones, the chance dependence is reset
                                // to the enum value 0.
                                Prospect.Data.ProspectChanceDependence = (ProductTypes.ChanceDependence)0;
                            }
                            else
                            {
                                Locator.Current.GetService<MainViewModel>().MenuItems.FirstOrDefault(x => x.Title == @"Model Zone Dependence").IsEnabled = true;
                            }

                            ///Recalculate Zone Moniker Display names
                            AssignAbbreviations();

                            ///Update Well Zone Members if Zone/Zones is/are turned Inactive

                            foreach (var item in Prospect.Data.Wells)
                            {
                                // A well counts as all-inactive until one member zone is found
                                // active, so a well with no zone members is also switched off.
                                var AllInactive = true;

                                foreach (var member in item.ZoneMembers)
                                {
                                    //check if ANY ZenmeTix.IBooks are active
                                    if (Prospect.Data.Zones[member].IsActive)
                                    {
                                        AllInactive = false;
                                    }
                                }
                                if (AllInactive == true)
                                {
                                    // Wells are only switched off here; nothing in this handler
                                    // turns them back on when a zone is reactivated.
                                    item.IsActive = false;
                                }
                                foreach (var pw in item.Pwells)
                                {
                                    // Each pwell is tied to a single zone by ZoneGuid and follows
                                    // that zone's inactive state whatever the well's other zones
                                    // are doing.
                                    if (!Prospect.Data.Zones[pw.ZoneGuid].IsActive)
                                    {
                                        pw.IsActive = false;
                                    }
                                }
                            }

                            // Exactly one active zone means segments, levels and thresholds are
                            // all deactivated; with zero active zones they are left as they are.
                            if (Prospect.Data.Zones.Where(l => l.IsActive).Count() == 1)
                            {
                                var metaSegment = Prospect.Data.Zones.Where(m => m.IsActive).FirstOrDefault();
                                Prospect.Data.ProspectSegments.ForEach(x => x.IsActive = false);
                                Prospect.Data.StratigraphicLevels.ForEach(x => x.IsActive = false);
                                Prospect.Data.Zones.ForEach(x => x.ZoneThreshold.IsActive = false);
                            }
                        });

                    // Reordering zones changes which letter each active zone receives, so the
                    // labels are recomputed on every Index change.
                    changeSet
                        .WhenPropertyChanged(b => b.Index, true)
                        .Subscribe(s => AssignAbbreviations());

                    // Removing zones can leave a single active zone without any IsActive change
                    // firing, so the same single-zone cleanup also runs on count changes.
                    changeSet
                        .CountChanged()
                        .Subscribe(_ =>
                        {
                            //If there is ONLY ONE zone set to Active, set segments, levels and zone thresholds Inactive
                            if (Prospect.Data.Zones.Where(n => n.IsActive).Count() == 1)
                            {
                                Prospect.Data.ProspectSegments.ForEach(x => x.IsActive = false);
                                Prospect.Data.StratigraphicLevels.ForEach(x => x.IsActive = false);
                                Prospect.Data.Zones.ForEach(x => x.ZoneThreshold.IsActive = false);

                            }
                        });
                })
                .Subscribe();


        }

        private IProspect _Prospect;
        public IProspect Prospect
        {
            get { return _Prospect; }
            set { this.RaiseAndSetIfChanged(ref _Prospect, value); }
        }

        /// <summary>
        /// Labels active zones with consecutive letters from the sequence below in collection order
        /// and gives inactive ones a dash; for zones active, inactive, active the labels are A, ─,
        /// B, because index advances only on active zones.
        /// </summary>
        public void AssignAbbreviations()
        {
            var abbreviations = @"ABCDEFGHIJKLMNOPQRSTUVWXYZαβγδεζηθικλμνξοπρϲτυφχψω";
            var index = 0;

            for (int i = 0; i < Prospect.Data.Zones.Count; i++)
            {
                if (Prospect.Data.Zones[i].IsActive)
                {
                    Prospect.Data.Zones[i].Abbreviation = abbreviations[index].ToString();
                    index++;
                }
                else
                {
                    Prospect.Data.Zones[i].Abbreviation = @"─";
                }
                
            }
        }

        
        /// <summary>
        /// The file name is set before Validate and the prospect before LoadZone; the as-cast
        /// leaves loader.Prospect null when the current prospect is not the concrete Prospect type.
        /// </summary>
        public void ImportZoneFromMMRA(string filename)
        {
            var loader = new MMRAImporter();

            loader.FileName = filename;
            loader.Validate();
            loader.Prospect = this.Prospect as Prospect;
            loader.LoadZone();
        }
    }

    /// <summary>
    /// Non-generic base that ties WorkingOverlayView to MainViewModel through ReactiveUserControl,
    /// so the XAML partial class can derive from a plain type.
    /// </summary>
    public class WorkingOverlayViewBase : ReactiveUserControl<MainViewModel> { }
}
