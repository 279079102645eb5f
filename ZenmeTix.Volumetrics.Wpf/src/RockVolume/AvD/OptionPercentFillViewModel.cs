/*
 * Exposes one zone's area-versus-depth rock volume model to a WPF view. When that model samples
 * the water contact by percent fill, it also builds a complex-trap editor for the percent-fill
 * sample. The constructor watches the model's trap option and rebuilds the editor on the
 * dispatcher thread whenever the option changes to one of the two complex-trap options. Property
 * setters raise change notifications, so bound views and the observation chain see new values.
 */
using System;
using System.Reactive.Linq;

using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public class OptionPercentFillViewModel : ReactiveObject, IZoneViewModel
    {
        private IZone _Zone;
        private AreaVsDepthRockVolumeModel _RockVolumeModel;
        private ComplexTrapViewModel _ComplexTrapVM;
        private IObservable<Boolean> _DisableProbabalisticInputsUpdate;

        public OptionPercentFillViewModel(IZone zone)
        {
            this.Zone = zone;
            this.RockVolumeModel = zone.Volume.AvDRockVolume;

            // WhenAnyValue also emits the current option at subscription, so the editor can be
            // built at once. Replacing RockVolumeModel or its ComplexTrap also triggers it again.
            this.WhenAnyValue(x => x.RockVolumeModel.ComplexTrap.Option).ObserveOnDispatcher().Subscribe((_) =>
            {
                if (zone.Volume.AvDRockVolume.Options.WaterContactSample != AvDOptionsTypes.WaterContactSample.PercentFill) return;

                // Any other option leaves an earlier ComplexTrapVM in place rather than clearing
                // it.
                if (this.RockVolumeModel.ComplexTrap.Option == RockVolumeOption.ComplexTrap1 || this.RockVolumeModel.ComplexTrap.Option == RockVolumeOption.ComplexTrap2)
                {
                    string name = "PercentFillSample";
                    var dp = DataPathHelper.To(zone, "Volume", "AvDRockVolume", name);


                    this.ComplexTrapVM = new ComplexTrapViewModel(zone, dp);
                    this.ComplexTrapVM.Name = $"(Fill, {"%"})";

                    // This pair turns stored sample values into percentage text for display and
                    // parses edited text back.
                    this.ComplexTrapVM.InstanceToViewConversion = (x) => ZenmeTix.Wpf.Converters.PercentageConverter.ConvertToString(x, $"0.##%");
                    this.ComplexTrapVM.ViewToInstanceConversion = (x) => ZenmeTix.Wpf.Converters.PercentageConverter.ConvertFromString(x);
                }
            });
        }

        public void DistributionUpdated()
        {
            // This only raises the model's flag; no recalculation happens here.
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
    
        public ComplexTrapViewModel ComplexTrapVM
        {
            get => _ComplexTrapVM;
            set => this.RaiseAndSetIfChanged(ref _ComplexTrapVM, value);
        }

        public IObservable<Boolean> DisableProbabalisticInputsUpdate
        {
            get => this._DisableProbabalisticInputsUpdate;
            set => this.RaiseAndSetIfChanged(ref this._DisableProbabalisticInputsUpdate, value);
        }

    }
}
