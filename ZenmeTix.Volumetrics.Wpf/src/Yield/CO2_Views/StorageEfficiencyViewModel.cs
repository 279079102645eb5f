/*
 * Holds the zone the storage efficiency view edits, and the observable the view hands to its
 * probabilistic inputs. Both properties raise change notifications, so the view's WhenAnyValue
 * chains react to them.
 */
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using System;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public class StorageEfficiencyViewModel : ReactiveObject
    {
        private IZone _Zone;
        public IZone Zone
        {
            get { return _Zone; }
            set { this.RaiseAndSetIfChanged(ref _Zone, value); }
        }

        /// <summary>
        /// The constructor does not set it, so it stays null until it is assigned.
        /// </summary>
        private IObservable<bool> _DisableProbabalisticInputsUpdate;
        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get { return _DisableProbabalisticInputsUpdate; }
            set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
        }

        public StorageEfficiencyViewModel(IZone zone)
        {
            Zone = zone;
        }
    }
}
