/*
 * Holds a zone, a volumetric and displacement efficiency view model built from that zone, and an
 * observable flag that the view passes to its probabilistic inputs. Each setter raises a change
 * notification only when the new value differs from the stored one.
 */
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using Serilog;
using System;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public class Method_DepletedGasReservoirRGZViewModel : ICO2InjectionViewModel
    {
        private IZone _Zone;
        private VolumetricAndDisplacementEfficiencyViewModel _VolumetricAndDisplacementEfficiencyVMVM;
        private IObservable<bool> _DisableProbabalisticInputsUpdate;

        public Method_DepletedGasReservoirRGZViewModel(IZone zone)
        {
            Zone =zone;
            // The child is built from the same zone argument just assigned to Zone. Setting Zone
            // later does not rebuild this child.
            VolumetricAndDisplacementEfficiencyVM = new VolumetricAndDisplacementEfficiencyViewModel(zone);
        }

        public IZone Zone
        {
            get => _Zone;
            set => this.RaiseAndSetIfChanged(ref _Zone, value);
        }

        public VolumetricAndDisplacementEfficiencyViewModel VolumetricAndDisplacementEfficiencyVM
        {
            get => _VolumetricAndDisplacementEfficiencyVMVM;
            set => this.RaiseAndSetIfChanged(ref _VolumetricAndDisplacementEfficiencyVMVM, value);
        }

        /// <summary>
        /// Nothing here assigns this, so it stays null until a caller sets it before the view binds
        /// its inputs.
        /// </summary>
        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get => _DisableProbabalisticInputsUpdate;
            set => this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value);
        }
    }
}
