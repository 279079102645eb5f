/*
 * Exposes a zone's area-vs-depth rock volume model to the view and, when the complex-trap option
 * changes, builds a ComplexTrapViewModel tied to the productive-area distribution path. The
 * constructor sets Zone and RockVolumeModel first, then subscribes to the option.
 * DistributionUpdated later refreshes that trap view model, if one exists, and flags the rock
 * volume model. Every property raises change notifications through ReactiveUI.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public class OptionProdAreaViewModel :
        ReactiveObject,
        IZoneViewModel
    {
        private IZone
            _Zone;

        private AreaVsDepthRockVolumeModel
            _RockVolumeModel;

        private ComplexTrapViewModel
            _ComplexTrapVM;

        private IObservable<bool>
            _DisableProbabalisticInputsUpdate;

        public OptionProdAreaViewModel(
            IZone zone)
        {
            this.Zone
                = zone;

            this.RockVolumeModel
                = zone.Volume.AvDRockVolume;

            // WhenAnyValue emits the current option at subscription time and again on each change
            // along the RockVolumeModel.ComplexTrap.Option chain, so a trap view model can be
            // built right away.
            this.WhenAnyValue(
                x => x.RockVolumeModel.ComplexTrap.Option
            ).Subscribe(z => {
                // Does nothing when no water contact sample is set or when it is GRV.
                if ((zone.Volume.AvDRockVolume?.Options?.WaterContactSample == null)
                    || (zone.Volume.AvDRockVolume?.Options?.WaterContactSample == AvDOptionsTypes.WaterContactSample.GRV))
                    return;
                // A new trap view model is created only for the two complex-trap options; any
                // other option leaves an existing one untouched.
                if (RockVolumeModel.ComplexTrap.Option == RockVolumeOption.ComplexTrap1
                   || RockVolumeModel.ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
                {
                    string distributionPath = DataPathHelper.To(zone, "Volume", "AvDRockVolume", nameof(zone.Volume.AvDRockVolume.ProductiveAreaSample));
                    this.ComplexTrapVM = new ComplexTrapViewModel(Zone, distributionPath);
                    // If no prospect is active, the units text renders empty inside the
                    // parentheses.
                    this.ComplexTrapVM.Name = $"(Area, {ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active?.Config.ProspectUnits.AreaUnitsString})";
                }
            });
        }

        public void DistributionUpdated()
        {
            // Null-conditional because ComplexTrapVM exists only after a complex-trap option has
            // been seen.
            this.ComplexTrapVM?.SetP99P10();
            this.RockVolumeModel.DistributionUpdated = true;
        }

        public IZone Zone
        {
            get { return this._Zone; }
            set { this.RaiseAndSetIfChanged(ref this._Zone, value); }
        }

        public AreaVsDepthRockVolumeModel RockVolumeModel
        {
            get { return this._RockVolumeModel; }
            set { this.RaiseAndSetIfChanged(ref this._RockVolumeModel, value); }
        }

        public ComplexTrapViewModel ComplexTrapVM
        {
            get { return this._ComplexTrapVM; }
            set { this.RaiseAndSetIfChanged(ref this._ComplexTrapVM, value); }
        }

        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get { return this._DisableProbabalisticInputsUpdate; }
            set { this.RaiseAndSetIfChanged(ref this._DisableProbabalisticInputsUpdate, value); }
        }
    }
}
