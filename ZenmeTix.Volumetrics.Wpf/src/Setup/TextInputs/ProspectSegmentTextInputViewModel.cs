/*
 * Supplies the segment text input view with its segment model, the shared text input library from
 * app config, the app's active prospect, and names and colours for the zones the segment belongs
 * to. The zone list is rebuilt from the active prospect's zones each time the segment's colour or
 * model changes.
 */
using System;
using ReactiveUI;
using ReactiveUI.Legacy;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
    public class ProspectSegmentTextInputViewModel : ReactiveObject
    {
        public ReactiveList<ZoneNameAndColor> ZoneNamesAndColors { get; set; } = new ReactiveList<ZoneNameAndColor>
        { ChangeTrackingEnabled = true };

        public ProspectSegmentTextInputViewModel(ProspectSegmentModel model)
        {
            // Null emissions are skipped, so Prospect keeps the last non-null active prospect.
            ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.ActiveChanged
                .WhereNotNull().ToProperty(this, x => x.Prospect, out _Prospect);

            Model = model;

            TextInputLibrary = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.TextInputLibrary;

            // WhenAnyValue fires once with the current value on subscribe, so the zone list is
            // already filled when construction finishes.
            this.WhenAnyValue(x => x.Model.ColorHex).Subscribe(_ =>
            {
                ZoneNamesAndColors.Clear();

                var zones = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones;

                foreach (Guid zoneGuid in Model.ZoneMembers)
                {
                    ZoneNamesAndColors.Add(new ZoneNameAndColor { ZoneName = zones[zoneGuid].Name, ZoneColor = zones[zoneGuid].ColorHex });
                }
            });
        }

        public TextInputLibraryModel TextInputLibrary { get; set; }

        private readonly ObservableAsPropertyHelper<IProspect> _Prospect;

        public IProspect Prospect { get { return _Prospect.Value; } }

        private ProspectSegmentModel _Model;
        public ProspectSegmentModel Model
        {
            get { return _Model; }
            set { this.RaiseAndSetIfChanged(ref _Model, value); }
        }
    }
}
