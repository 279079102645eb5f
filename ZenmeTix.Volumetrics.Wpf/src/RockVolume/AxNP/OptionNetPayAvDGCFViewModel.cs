/*
 * Wraps one zone model for binding. It raises property-change notifications when the zone, or the
 * observable that can disable probabilistic input updates, is replaced. It also exposes a help
 * command that only emits Unit for the view to observe.
 */
using ReactiveUI;
using System;
using System.Reactive;
using Model = ZenmeTix.Volumetrics.Models;
namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    public class OptionNetPayAvDGCFViewModel : ReactiveObject, IZoneViewModel
    {
        #region Fields

        private Model.IZone _Zone;
        private IObservable<bool> _DisableProbabalisticInputsUpdate;

        #endregion

        public OptionNetPayAvDGCFViewModel(Model.IZone zone)
        {
            Zone = zone;
            // The command body just returns Unit.Default, so any visible effect comes from
            // whatever subscribes to or binds this command.
            ShowTrapHelp = ReactiveCommand.Create(() => Unit.Default);

        }
        #region Public Properties

        public Model.IZone Zone
        {
            get { return _Zone; }
            set { this.RaiseAndSetIfChanged(ref _Zone, value); }
        }

        /// <summary>
        /// True/False Observerable to be able to disable updating inputs via latest simulation
        /// </summary>
        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get { return _DisableProbabalisticInputsUpdate; }
            set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
        }

        public ReactiveCommand<Unit, Unit> ShowTrapHelp { get; }
        #endregion

    }
}
