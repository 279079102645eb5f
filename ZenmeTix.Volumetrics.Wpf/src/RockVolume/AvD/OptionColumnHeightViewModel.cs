/*
 * Exposes a zone's area-versus-depth rock volume model to a WPF view. When water contacts are
 * sampled by column height and the trap option is one of the two complex-trap choices, it builds a
 * complex trap view model keyed to the zone's column height sample. The constructor's subscription
 * rebuilds that view model whenever the trap option changes. DistributionUpdated passes
 * distribution changes on to the trap view model and then flags them on the rock volume model.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public class OptionColumnHeightViewModel : ReactiveObject, IZoneViewModel
    {
        private IZone _Zone;
        private AreaVsDepthRockVolumeModel _RockVolumeModel;
        private double _GrossRockVolume;
        private double _NetRockVolume;
        private ComplexTrapViewModel _ComplexTrapVM;
        private IObservable<bool> _DisableProbabalisticInputsUpdate;

        public OptionColumnHeightViewModel(IZone zone)
        {
            Zone = zone;
            RockVolumeModel = zone.Volume.AvDRockVolume;

            // WhenAnyValue emits the current option on subscription, so the check also runs during
            // construction. It emits again whenever RockVolumeModel, its ComplexTrap or the Option
            // changes.
            this.WhenAnyValue(x => x.RockVolumeModel.ComplexTrap.Option)
            .Subscribe(_ =>
            {
                // Reads the options through the captured zone parameter rather than
                // RockVolumeModel. Any other water contact sample type leaves ComplexTrapVM as it
                // was.
                if (zone.Volume.AvDRockVolume.Options.WaterContactSample != AvDOptionsTypes.WaterContactSample.ColumnHeight)
                {
                    return;
                }

                if (RockVolumeModel.ComplexTrap.Option == RockVolumeOption.ComplexTrap1
                || RockVolumeModel.ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
                {
                    var key = DataPathHelper.To(Zone, "Volume", "AvDRockVolume", "ColumnHeightSample");
                    ComplexTrapVM = new ComplexTrapViewModel(Zone, key);
                    // With no active prospect, units is null and the name below shows an empty
                    // unit slot.
                    var units = ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Prospects.Active?.Config.ProspectUnits.DepthAndThicknessUnitsString;
                    ComplexTrapVM.Name = $"(HC Col Ht, {units})";
                }
            });
        }

        public void DistributionUpdated()
        {
            // Skipped when no complex trap view model has been built.
            this.ComplexTrapVM?.SetP99P10();
            this.RockVolumeModel.DistributionUpdated = true;
        }

        public IZone Zone
        {
            get => _Zone;
            set => this.RaiseAndSetIfChanged(ref _Zone, value);
        }

        public AreaVsDepthRockVolumeModel RockVolumeModel
        {
            get => _RockVolumeModel;
            set => this.RaiseAndSetIfChanged(ref _RockVolumeModel, value);
        }

        public double GrossRockVolume
        {
            get => _GrossRockVolume;
            set => this.RaiseAndSetIfChanged(ref _GrossRockVolume, value);
        }

        public double NetRockVolume
        {
            get => _NetRockVolume;
            set => this.RaiseAndSetIfChanged(ref _NetRockVolume, value);
        }

        public ComplexTrapViewModel ComplexTrapVM
        {
            get => _ComplexTrapVM;
            set => this.RaiseAndSetIfChanged(ref _ComplexTrapVM, value);
        }

        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get => _DisableProbabalisticInputsUpdate;
            set => this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value);
        }
    }
}
