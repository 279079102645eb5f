/*
 * Holds the state behind the brine-filled trap CO2 view: the zone, a storage efficiency view model
 * built from that zone, and an optional signal passed to the view's probabilistic input binding.
 * Every property raises change notifications, which the view's WhenAnyValue subscriptions depend
 * on.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Volumetrics.Models.Yield;
using R = ZenmeTix.Volumetrics.Wpf.Properties.Resources;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public class MethodBrineFilledTrapViewModel : ICO2InjectionViewModel
    {
        IZone _Zone;
        StorageEfficiencyViewModel _StorageEfficiencyVM;
        IObservable<bool> _DisableProbabalisticInputsUpdate;

        public MethodBrineFilledTrapViewModel(IZone zone)
        {
            Zone = zone;
            // Built once from the constructor's zone; assigning Zone later does not rebuild it.
            StorageEfficiencyVM = new StorageEfficiencyViewModel(zone);
        }

        public IZone Zone
        {
            get => _Zone;
            set => this.RaiseAndSetIfChanged(ref _Zone, value);
        }

        public StorageEfficiencyViewModel StorageEfficiencyVM
        {
            get => _StorageEfficiencyVM;
            set => this.RaiseAndSetIfChanged(ref _StorageEfficiencyVM, value);
        }

        /// <summary>
        /// Not set by the constructor, so it stays null until a caller assigns it, and the view
        /// passes it to the binding unchanged.
        /// </summary>
        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get => _DisableProbabalisticInputsUpdate;
            set => this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value);
        }
    }
}
