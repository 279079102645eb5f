/*
 * Chooses which chance-dependence editor to show for the application's active prospect. Prospect
 * follows the app's active-prospect stream. Each new prospect clears the editor view-models,
 * copies its stored ChanceDependence into SelDependentChance and calls SetDependenceVM. When the
 * user changes SelDependentChance, the new value is written back to the prospect data before
 * SetDependenceVM runs, so that method's equality check passes.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using static ZenmeTix.Volumetrics.Models.Options.ProductTypes;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
    /// <summary>
    /// View-model for the zone chance dependence view
    /// </summary>
    public class ZoneChanceDependenceViewModel : ReactiveObject
    {
        /// <summary>
        /// Loads a variable prospect viewmodel
        /// </summary>
        public ZoneChanceDependenceViewModel()
        {
            // Null active-prospect values are dropped, so Prospect keeps the last non-null
            // prospect. Updates are delivered on the UI thread.
            ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.ActiveChanged
                .WhereNotNull()
                .ToProperty(this, x => x.Prospect, out _Prospect, scheduler: RxApp.MainThreadScheduler);

            this.WhenAnyValue(x => x.Prospect)
                .Subscribe(_ =>
                {
                    // Old editors are cleared first, so a prospect whose stored mode builds
                    // nothing is left with no editor selected.
                    SelectedDependenceViewModel = null;
                    ConditionalProspectViewModel = null;
                    ConditionalZoneViewModel = null;

                    if (Prospect == null) return;

                    // Setting this can also fire the SelDependentChance subscription below, when
                    // the value differs from the previous one.
                    SelDependentChance = Prospect.Data.ProspectChanceDependence;
                    SetDependenceVM();
                });

            this.WhenAnyValue(x => x.SelDependentChance)
                .Subscribe(_ =>
                {
                    if (Prospect == null) return;

                    // None is never written back to the prospect, and no editor is built for it.
                    if (SelDependentChance == ChanceDependence.None) return;

                    Prospect.Data.ProspectChanceDependence = SelDependentChance;
                    SetDependenceVM();
                });
        }

        /// <summary>
        /// Builds only when a prospect exists, the selection is not None, and the selection matches
        /// the stored ProspectChanceDependence; otherwise the current view-models are left as they
        /// are. Any other mode falls through to the final loop, which makes each zone's dependent
        /// chance equal its geologic chance, so 0.3 stays 0.3.
        /// </summary>
        private void SetDependenceVM()
        {
            if (Prospect == null) return;

            if (SelDependentChance == ChanceDependence.None) return;

            if (SelDependentChance != Prospect.Data.ProspectChanceDependence) return;

            else if (SelDependentChance == ChanceDependence.VariableConditionalZone)
            {
                // The editor is built from the app's current active prospect and tagged with the
                // mode it edits.
                ConditionalZoneViewModel = new VariableConditionalDependenceViewModel(ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active, ChanceDependence.VariableConditionalZone);
                SelectedDependenceViewModel = ConditionalZoneViewModel;
            }

            else if (SelDependentChance == ChanceDependence.VariableConditionalProspect)
            {
                ConditionalProspectViewModel = new VariableConditionalDependenceViewModel(ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active, ChanceDependence.VariableConditionalProspect);
                SelectedDependenceViewModel = ConditionalProspectViewModel;
            }
            else // independence
                foreach (var zone in Prospect.Data.Zones)
                    zone.Chances.ZoneVariableChanceDependence = zone.Chances.GeologicChance.Chance;
        }

        /// <summary>
        /// Filled by ToProperty; it holds null until the first non-null active prospect arrives.
        /// </summary>
        private readonly ObservableAsPropertyHelper<IProspect> _Prospect;
        /// <summary>
        /// Gets the prospect.
        /// </summary>
        public IProspect Prospect => _Prospect.Value;

        private ChanceDependence _SelDependentChance;
        /// <summary>
        /// Gets or sets the selected dependent chance type
        /// </summary>
        public ChanceDependence SelDependentChance
        {
            get => _SelDependentChance;
            set { this.RaiseAndSetIfChanged(ref _SelDependentChance, value); }
        }

        /// <summary>
        /// Gets ot sets the selected dependence viewmodel
        /// </summary>
        private VariableConditionalDependenceViewModel _SelectedDependenceViewModel;
        /// <summary>
        /// Gets ot sets the selected dependence viewmodel
        /// </summary>
        public VariableConditionalDependenceViewModel SelectedDependenceViewModel
        {
            get => _SelectedDependenceViewModel;
            set { this.RaiseAndSetIfChanged(ref _SelectedDependenceViewModel, value); }
        }

        /// <summary>
        /// Gets or sets the conditioning prospect viewmodel
        /// <para>DependentChance == VariableByProspect available</para>
        /// </summary>
        private VariableConditionalDependenceViewModel ConditionalProspectViewModel { get; set; }

        /// <summary>
        /// Gets or sets the conditioning zone viewmodel
        /// <para>DependentChance == VariableByLAS available</para>
        /// </summary>
        private VariableConditionalDependenceViewModel ConditionalZoneViewModel { get; set; }
    }
}
