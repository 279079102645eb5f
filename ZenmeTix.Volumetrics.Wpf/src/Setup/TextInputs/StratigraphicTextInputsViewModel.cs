/*
 * Serves one stratigraphic level to its text-input view. Model is passed in at construction,
 * Prospect follows the app's non-null active prospect, and TextInputLibrary comes from the app
 * Config. ZoneNamesAndColors is rebuilt from the level's ZoneMembers once at subscription and
 * again whenever Model or its ColorHex changes.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using ZenmeTix.Wpf.Converters;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
    public class StratigraphicTextInputsViewModel : ReactiveObject
    {
        public IProspect Prospect => _Prospect.Value;
        private readonly ObservableAsPropertyHelper<IProspect> _Prospect;
        public ReactiveList<ZoneNameAndColor> ZoneNamesAndColors { get; set; } = new ReactiveList<ZoneNameAndColor>()
        {
            ChangeTrackingEnabled = true
        };

        public TextInputLibraryModel TextInputLibrary { get; set; }

        private StratigraphicLevelModel _Model;
        public StratigraphicLevelModel Model
        {
            get => _Model;
            set => this.RaiseAndSetIfChanged(ref _Model, value);
        }

        public StratigraphicTextInputsViewModel(StratigraphicLevelModel model)
        {
            _Prospect = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects
                .ActiveChanged.WhereNotNull().ToProperty(
                    this, x => x.Prospect);

            Model = model;

            TextInputLibrary = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.TextInputLibrary;

            this.WhenAnyValue(x => x.Model.ColorHex).Subscribe(_ =>
            {
                // Clearing first keeps rebuilds from adding duplicate rows.
                ZoneNamesAndColors.Clear();

                var zones = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones;
                // Each ZoneMembers entry is looked up in the Zones of Prospects.Active, read at
                // rebuild time, not in the Prospect property.
                foreach (var item in Model.ZoneMembers)
                {
                    ZoneNamesAndColors.Add(new ZoneNameAndColor()
                    {
                        ZoneName = zones[item].Name,
                        ZoneColor = zones[item].ColorHex,
                    });
                }
            });
        }
    }
    /// <summary>
    /// A row for the view's IncludedZones list, holding a zone's name and color as they were at
    /// rebuild time.
    /// </summary>
    public class ZoneNameAndColor
    {
        public string ZoneName { get; set; }
        public string ZoneColor { get; set; }
    }
}
