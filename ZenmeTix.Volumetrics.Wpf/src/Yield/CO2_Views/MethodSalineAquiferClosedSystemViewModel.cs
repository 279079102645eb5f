/*
 * Holds the zone being edited for the saline-aquifer closed-system CO2 method, and builds a
 * storage-efficiency view model from that same zone. Each property raises ReactiveUI change
 * notifications, so bound views see replacements. The matching view passes
 * DisableProbabalisticInputsUpdate to each of its probabilistic input bindings.
 */
using System;

using ReactiveUI;
using Serilog;

using ZenmeTix.Volumetrics.Models;



namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public class MethodSalineAquiferClosedSystemViewModel : ICO2InjectionViewModel
    {
        public MethodSalineAquiferClosedSystemViewModel(IZone zone)
        {
            Zone = zone;
            // Zone is assigned first, and the same zone instance is handed on, so both view models
            // edit one zone.
            StorageEfficiencyVM = new StorageEfficiencyViewModel(zone);

        }

        private IZone _Zone;
        public IZone Zone
        {
            get => _Zone;
            set => this.RaiseAndSetIfChanged(ref _Zone, value);
        }

        private StorageEfficiencyViewModel _StorageEfficiencyVM;
        public StorageEfficiencyViewModel StorageEfficiencyVM
        {
            get => _StorageEfficiencyVM;
            set => this.RaiseAndSetIfChanged(ref _StorageEfficiencyVM, value);
        }

        private System.IObservable<bool> _DisableProbabalisticInputsUpdate;
        public System.IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get => _DisableProbabalisticInputsUpdate;
            set => this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value);
        }
    }
}
