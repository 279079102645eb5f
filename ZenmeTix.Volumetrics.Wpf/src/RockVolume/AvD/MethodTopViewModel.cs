/*
 * Exposes a zone's area-versus-depth rock volume model and simulated maximum values to a view, and
 * keeps the model's maximum spill point in step with its top reservoir inputs. The constructor
 * subscribes to item changes in TopReservoirInputs. Each change is sent to the main thread
 * scheduler and calls SetMaxSpill, which copies the last input's area and depth into the spill
 * point fields.
 */
#region

using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Humanizer;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ReactiveUI;

#endregion

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public class MethodTopViewModel : ReactiveObject, IZoneViewModel
    {
        #region Fields

        private IZone _Zone;
        private AreaVsDepthRockVolumeModel _RockVolumeModel;
        private MaxSimulatedValues _MaxValues;

        #endregion

        #region Constructor

        public MethodTopViewModel(IZone zone)
        {
            this.Zone             = zone;
            // The zone and its Volume are dereferenced here, so neither may be null.
            this.RockVolumeModel = zone.Volume.AvDRockVolume;

            // Both commands only return Unit.Default.
            this.PasteFromClipboard = ReactiveCommand.Create(() => Unit.Default);
            this.RemoveAll = ReactiveCommand.Create(() => Unit.Default);

            MaxValues = zone.Volume.SimulatedMaxValues;

            // The sender is selected but ignored: any item change recomputes the spill point from
            // the last input, on the UI thread.
            RockVolumeModel.TopReservoirInputs.ItemChanged.Select(x => x.Sender)
                       .ObserveOn(RxApp.MainThreadScheduler)
                       .Subscribe(x => SetMaxSpill());
        }
        #endregion

        #region Commands

        public ReactiveCommand<Unit, Unit> PasteFromClipboard { get; }

        public ReactiveCommand<Unit, Unit> RemoveAll { get; }

        #endregion Commands

        #region Properties

        public IObservable<bool> DisableProbabalisticInputsUpdate { get; set; }


        public IZone Zone
        {
            get
            {
                return _Zone;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Zone, value);
            }
        }

        public AreaVsDepthRockVolumeModel RockVolumeModel
        {
            get
            {
                return _RockVolumeModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _RockVolumeModel, value);
            }
        }
        public MaxSimulatedValues MaxValues
        {
            get => _MaxValues;
            set => this.RaiseAndSetIfChanged(ref _MaxValues, value);
        }

        #endregion 

        public void SetMaxSpill()
        {
            // With no inputs, the spill point keeps its earlier values. Last means last in list
            // order, not the deepest. For example, inputs ordered at depths 1100, 1000 set the
            // spill depth to 1000.
            if (RockVolumeModel.TopReservoirInputs.Count > 0)
            {
                RockVolumeModel.MaxSpillPointArea = RockVolumeModel.TopReservoirInputs.Last().Area;
                RockVolumeModel.MaxSpillPointDepth = RockVolumeModel.TopReservoirInputs.Last().Depth;
            }
        }
             

    }


}
