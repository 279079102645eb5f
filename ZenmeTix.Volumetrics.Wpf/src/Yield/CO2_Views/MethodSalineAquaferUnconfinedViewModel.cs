/*
 * Holds the zone shown by the saline aquifer unconfined view together with its storage efficiency
 * sub-view-model. Its setters raise change notifications, which the view's WhenAnyValue
 * subscriptions rely on to rebind and recalculate.
 */
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Utility;
using ReactiveUI;
using ZenmeTix.Extensions;
using System;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public class MethodSalineAquaferUnconfinedViewModel : ICO2InjectionViewModel
    {
        public MethodSalineAquaferUnconfinedViewModel(IZone zone)
        {
            Zone = zone;
            // Built only from the constructor's zone, so a later Zone assignment does not rebuild
            // it.
            StorageEfficiencyVM = new StorageEfficiencyViewModel(zone);
        }

        IZone _Zone;
        public IZone Zone
        {
            get { return _Zone; }
            set { this.RaiseAndSetIfChanged(ref _Zone, value); }
        }

        StorageEfficiencyViewModel _StorageEfficiencyVM;
        public StorageEfficiencyViewModel StorageEfficiencyVM
        {
            get { return _StorageEfficiencyVM; }
            set { this.RaiseAndSetIfChanged(ref _StorageEfficiencyVM, value); }
        }

        /// <summary>
        /// Left unset by the constructor, and the view passes it to the probabilistic input binding
        /// as it stands.
        /// </summary>
        IObservable<bool> _DisableProbabalisticInputsUpdate;
        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get { return _DisableProbabalisticInputsUpdate; }
            set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
        }


    }
}
