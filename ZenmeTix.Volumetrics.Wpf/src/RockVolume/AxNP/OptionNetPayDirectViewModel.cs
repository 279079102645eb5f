/*
 * Wraps one zone for a WPF view along with an observable stream of flags. Both properties set
 * their backing field through ReactiveUI, which raises change notifications only when the new
 * value differs.
 */
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    public class OptionNetPayDirectViewModel : ReactiveObject, IZoneViewModel
    {
        private IZone _Zone;
        private IObservable<bool> _DisableProbabalisticInputsUpdate;

        public OptionNetPayDirectViewModel(IZone zone)
        {
            Zone = zone;
        }

        public IZone Zone { get => _Zone; set => this.RaiseAndSetIfChanged(ref _Zone, value); }
        /// <summary>
        /// Stays null until a caller assigns it, because the constructor sets only Zone.
        /// </summary>
        public IObservable<bool> DisableProbabalisticInputsUpdate { get => _DisableProbabalisticInputsUpdate; set => this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
    }
}
