using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using System;
using System.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
    /// <summary>
    /// View-model for VariableChanceLine.xaml.cs
    /// </summary>
    public class VariableChanceLineViewModel : ReactiveObject
    {
        /// <summary>
        /// Type of line VariableChanceLine can be.
        /// </summary>
        public enum LineType
        {
            Unset = 0,
            Components = 1,
            Prospect = 2,
            Totals = 3
        }

        /// <summary>
        /// Initializes new instance
        /// </summary>
        /// <param name="type"></param>
        /// <param name="project"></param>
        /// <param name="componentIndex"></param>
        public VariableChanceLineViewModel(LineType type, IProspect project, int componentIndex,double dependenceValue = 0)
        {
            Type = type;
            DependenceValue = dependenceValue;
            Prospect = project;
            ComponentIndex = componentIndex;

            this.WhenAnyValue(x => x.SharedChance)
                .Subscribe(_ =>
                {
                    // Every line type writes its shared chance here, so when several lines share
                    // one prospect, the last line to update wins.
                    Prospect.Data.ComponentImpliedSharedChance = SharedChance;
                });

            if (Type == LineType.Components)
            {
                this.WhenAnyValue(x => x.DependenceValue)
                    .Subscribe(_ =>
                    {
                        // Each component line writes only its own slot, so
                        // ComponentDependenceValues must have an entry at ComponentIndex.
                        Prospect.Data.ComponentDependenceValues[ComponentIndex] = DependenceValue;
                    });

                this.WhenAnyValue(x => x.SharedChance)
                    .Subscribe(_ =>
                    {
                        Prospect.Data.ComponentDependenceResults[ComponentIndex] = SharedChance;
                    });
            }

            if (Type == LineType.Prospect)
            {
                this.WhenAnyValue(x => x.DependenceValue)
                    .Subscribe(_ =>
                    {
                        Prospect.Data.DependenceValue = DependenceValue;
                    });
            }
        }

        private bool _ShowHeader = true;
        /// <summary>
        /// Gets or sets whether the header is shown
        /// </summary>
        public bool ShowHeader { get => _ShowHeader; set => this.RaiseAndSetIfChanged(ref _ShowHeader, value); }

        private bool _ShowSlider = true;
        /// <summary>
        /// Gets or sets whether the slider is shown
        /// </summary>
        public bool ShowSlider { get => _ShowSlider; set => this.RaiseAndSetIfChanged(ref _ShowSlider, value); }

        private string _Name;
        /// <summary>
        /// Gets or sets the component name
        /// </summary>
        public string Name { get => _Name; set => this.RaiseAndSetIfChanged(ref _Name, value); }

        private double _DependenceValue;
        /// <summary>
        /// Gets or sets the component dependence chance
        /// </summary>
        public double DependenceValue {
            get => _DependenceValue;
            set
            {
                // A NaN from the text input is ignored and the previous value stays; values above
                // 1 are clamped, but negative values pass through.
                if (double.IsNaN(value)) return;
                if (value > 1) value = 1;

                this.RaiseAndSetIfChanged(ref _DependenceValue, value);
            }
        }

        private double _SharedChance;
        /// <summary>
        /// Starts at 1, so unless it is set, the conditional chance below is just the zone chance
        /// divided by the shared chance.
        /// </summary>
        private double _ProspectSharedChance = 1;
        /// <summary>
        /// Gets or sets the conditional chance between all zones
        /// </summary>
        public double SharedChance { get => _SharedChance; set => this.RaiseAndSetIfChanged(ref _SharedChance, value); }

        private IZoneCollection _Zones;
        /// <summary>
        /// Gets or sets zones collection
        /// </summary>
        public IZoneCollection Zones { get => _Zones; set => this.RaiseAndSetIfChanged(ref _Zones, value); }

        public double ProspectSharedChance { get => _ProspectSharedChance; set => this.RaiseAndSetIfChanged(ref _ProspectSharedChance, value); }

        private int _ComponentIndex;
        /// <summary>
        /// Gets or sets the associated componennt index
        /// </summary>
        public int ComponentIndex
        {
            get => _ComponentIndex;
            set => this.RaiseAndSetIfChanged(ref _ComponentIndex, value);
        }

        /// <summary>
        /// Gets type of line to display
        /// </summary>
        public LineType Type { get; }

        private IProspect _Prospect;
        /// <summary>
        /// Gets or sets the Prospect being edited
        /// </summary>
        public IProspect Prospect { get =>_Prospect; set => this.RaiseAndSetIfChanged(ref  _Prospect, value); }

        /// <summary>
        /// Updates the percent chances for each zone.
        /// </summary>
        public void UpdateChances()
        {
            double _geochance = 0;

            if (Zones == null) return;
            if (!Zones.Any(x => x.IsActive == true)) return;

            // Nothing is updated if no zone is active. For Totals, _geochance stays 0, so the shared
            // chance becomes 1 - d.
            if (Type == LineType.Components)
                _geochance = Zones
                    .Where(x => x.IsActive == true)
                    .Max(m => m.Chances.GeologicChance.Components[ComponentIndex].Chance);
            
            if (Type == LineType.Prospect)
                _geochance = Zones
                    .Where(x => x.IsActive == true)
                    .Max(m => m.Chances.GeologicChance.Chance);

            // If d = 1 and the highest chance is 0, the shared chance is 0 and the divisions below
            // give infinity or NaN.
            double sharedChance = 1 - DependenceValue * (1 - _geochance);

            foreach (IZone zone in Zones.Where(x => x.IsActive == true))
            {
                double geoElementChance = 0;

                if (Type == LineType.Components)
                {
                    geoElementChance = zone.Chances.GeologicChance.Components[ComponentIndex].Chance;
                    zone.Chances.GeologicChance.Components[ComponentIndex].VariableChanceDependence = geoElementChance * ProspectSharedChance / sharedChance;
                    // For component lines, zone DependenceValue takes the conditional chance,
                    // while prospect lines store the shared chance instead.
                    zone.Chances.DependenceValue = geoElementChance * ProspectSharedChance / sharedChance;
                }

                if (Type == LineType.Prospect)
                {
                    geoElementChance = zone.Chances.GeologicChance.Chance;
                    zone.Chances.ZoneVariableChanceDependence = geoElementChance * ProspectSharedChance / sharedChance;
                    zone.Chances.DependenceValue = sharedChance;
                }
            }

            SharedChance = sharedChance;

            if (Type == LineType.Prospect)
                Prospect.Data.DependenceValue = DependenceValue;
        }
    }
}
