/*
 * View model for one zone's calculated net rock volume inputs, holding the zone's net rock volume
 * model and the active prospect's distribution map. The constructor watches the complex trap
 * option and builds a complex trap view model whenever one of the two complex trap options is
 * chosen. DistributionUpdated passes a distribution change on to that view model, if there is one,
 * and flags the rock volume model. Each property raises change notifications through ReactiveUI.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV {
    using ZenmeTix.MonteCarlo;
    using ZenmeTix.Volumetrics.Models;
    using ZenmeTix.Volumetrics.Models.Volume;
    using ZenmeTix.Wpf;
    using ZenmeTix.Wpf.Controls;
    using ReactiveUI;
    using System;
    using Telerik.Windows.Controls;

    public class CalculatedNRVViewModel : ReactiveObject, IZoneViewModel {
        private IZone _Zone;
        private IDistributionMap _DistMap;
        private NetRockVolumeModel _RockVolumeModel;
        private ComplexTrapViewModel _ComplexTrapVM;
        private IObservable<bool> _DisableProbabalisticInputsUpdate;
        private IObservable<DistributionParameterViewType> _ExpandProbabilisticInputs;

        public CalculatedNRVViewModel(IZone zone) {
            Zone = zone;
            RockVolume = Zone.Volume.NetRockVolume;

            // The map is read once, from whichever prospect is active at construction, and the
            // direct cast throws InvalidCastException if that prospect is not an
            // IMonteCarloPortfolio.
            DistMap = ((IMonteCarloPortfolio)ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active).Distributions;

            // WhenAnyValue emits the current option at once, so an option already set to a complex
            // trap builds the view model during construction; choosing another option leaves any
            // earlier ComplexTrapVM in place.
            this.WhenAnyValue(x => x.RockVolume.ComplexTrap.Option)
                .Subscribe(_ => {
                    if(RockVolume.ComplexTrap.Option == RockVolumeOption.ComplexTrap1 ||
                       RockVolume.ComplexTrap.Option == RockVolumeOption.ComplexTrap2) {
                        // Each qualifying change builds a new view model bound to the zone's
                        // Volume.NetRockVolume.GrossRockVolumeSample path.
                        var path = DataPathHelper.To(Zone, nameof(IZone.Volume), nameof(VolumeModel.NetRockVolume), nameof(NetRockVolumeModel.GrossRockVolumeSample));
                        ComplexTrapVM = new ComplexTrapViewModel(Zone, path);
                    }
                });
        }

        public void DistributionUpdated() {
            // Skipped when no complex trap option has been chosen yet.
            ComplexTrapVM?.SetP99P10();
            RockVolume.DistributionUpdated = true;
        }

        public IZone Zone {
            get => _Zone;
            set => this.RaiseAndSetIfChanged(ref _Zone, value);
        }

        public IDistributionMap DistMap {
            get => _DistMap;
            set => this.RaiseAndSetIfChanged(ref _DistMap, value);
        }

        public NetRockVolumeModel RockVolume {
            get => _RockVolumeModel;
            set => this.RaiseAndSetIfChanged(ref _RockVolumeModel, value);
        }

        public ComplexTrapViewModel ComplexTrapVM {
            get => _ComplexTrapVM;
            set => this.RaiseAndSetIfChanged(ref _ComplexTrapVM, value);
        }

        public IObservable<bool> DisableProbabalisticInputsUpdate {
            get => _DisableProbabalisticInputsUpdate;
            set => this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value);
        }

        public IObservable<DistributionParameterViewType> ExpandProbabilisticInputs {
            get => _ExpandProbabilisticInputs;
            set => this.RaiseAndSetIfChanged(ref _ExpandProbabilisticInputs, value);
        }
    }
}
