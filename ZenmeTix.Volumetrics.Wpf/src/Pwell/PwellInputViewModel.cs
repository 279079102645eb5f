/*
 * Holds the state behind one Pwell input panel: the Pwell model, its zone and an IsActive flag
 * mirrored into the model. Without a model it creates a blank one and marks itself empty. With a
 * model it looks up the zone by ZoneGuid in the active prospect. If that zone is inactive, it
 * replaces the zone's simulated area statistics with a new DistributionStatistics and marks itself
 * empty.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using System.Diagnostics.CodeAnalysis;
using ZenmeTix.Volumetrics.Wpf;

namespace ZenmeTix.Volumetrics.Wpf.Views.Pwell
{
    public class PwellInputViewModel : ReactiveObject
    {
        private PwellModel _Pwell;

        public PwellModel Pwell
        {
            get => _Pwell;
            set => this.RaiseAndSetIfChanged(ref _Pwell, value);
        }

        /// <summary>
        /// Zone stays null when the view model is built without a Pwell.
        /// </summary>
        public IZone Zone { get; set; }

        /// <summary>
        /// IsEmpty has no change notification and is assigned only in the constructor.
        /// </summary>
        public bool IsEmpty { get; set; }

        #region IsActive

        private bool _IsActive;

        public bool IsActive
        {
            get => _IsActive;
            set => this.RaiseAndSetIfChanged(ref _IsActive, value);
        }
        #endregion

        /* constructors ******************************************************/

        public PwellInputViewModel(PwellModel pwell = null)
        {
            if (pwell == null)
            {
                this.IsEmpty = true;

                this.Pwell = new PwellModel();
            }

            else
            {
                this.Pwell = pwell;

                // IsActive is copied from the model before the subscription below, so the first
                // value the subscription pushes back is the model's own value.
                this.IsActive = this.Pwell.IsActive;

                // This needs an active prospect whose zones contain ZoneGuid.
                this.Zone = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones[this.Pwell.ZoneGuid];

                if (!this.Zone.IsActive)
                {
                    // This assigns the statistics on the zone object held in the active prospect's
                    // data, not on a copy kept by this view model.
                    this.Zone.Volume.SimulatedMaxValues.AreaStatistics = new DistributionStatistics();

                    this.IsEmpty = true;
                }

                // From here on, every IsActive change, starting with the current value, is written
                // into Pwell.IsActive.
                this.WhenAnyValue(x => x.IsActive)
                    .Subscribe(value => this.Pwell.IsActive = value);
            }
        }
    }
}
