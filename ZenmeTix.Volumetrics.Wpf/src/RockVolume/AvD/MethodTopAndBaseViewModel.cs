namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
  using ZenmeTix.Volumetrics.Models;
  using ZenmeTix.Volumetrics.Models.Volume;
  using ReactiveUI;
  using System;
  using System.Linq;
  using System.Reactive;
  using System.Reactive.Linq;

  /// <summary>
  /// View model for the top and base area versus depth rock volume method of a zone.
  /// </summary>
  public class MethodTopAndBaseViewModel : ReactiveObject, IZoneViewModel
  {
    private IZone _Zone;
    private AreaVsDepthRockVolumeModel _RockVolumeModel;
    private MaxSimulatedValues _MaxValues;

    /// <summary>
    /// Initializes a new instance of the <see cref="MethodTopAndBaseViewModel" /> class.
    /// </summary>
    /// <param name="zone">The zone.</param>
    public MethodTopAndBaseViewModel(IZone zone)
    {
      this.Zone = zone;
      this.RockVolumeModel = zone.Volume.AvDRockVolume;

      // Create commands
      this.PasteFromClipboard = ReactiveCommand.Create(() => Unit.Default);
      this.RemoveAll = ReactiveCommand.Create(() => Unit.Default);
      this.MaxValues = zone.Volume.SimulatedMaxValues;
      this.RefreshWaterContactsGraph = ReactiveCommand.Create(() => Unit.Default);

      // Whenever an input row changes, update the max spill point
      this
        .RockVolumeModel
        .TopAndBaseReservoirInputs
        .ItemChanged
        .Select(x => x.Sender)
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(x => { this.SetMaxSpill(); });
    }

    /// <summary>
    /// The parent zone object.
    /// </summary>
    public IZone Zone
    {
      get { return this._Zone; }
      set { this.RaiseAndSetIfChanged(ref this._Zone, value); }
    }

    /// <summary>
    /// Gets the rock volume model.
    /// </summary>
    /// <value>
    /// The rock volume model.
    /// </value>
    public AreaVsDepthRockVolumeModel RockVolumeModel
    {
      get { return this._RockVolumeModel; }
      set { this.RaiseAndSetIfChanged(ref this._RockVolumeModel, value); }
    }

    public MaxSimulatedValues MaxValues
    {
      get { return this._MaxValues; }
      set { this.RaiseAndSetIfChanged(ref this._MaxValues, value); }
    }

    /// <summary>
    /// Gets the paste from clipboard command.
    /// </summary>
    /// <value>
    /// The paste from clipboard command.
    /// </value>
    public ReactiveCommand<Unit, Unit> PasteFromClipboard { get; }

    /// <summary>
    /// Gets the remove all inputs command.
    /// </summary>
    /// <value>
    /// The remove all inputs command.
    /// </value>
    public ReactiveCommand<Unit, Unit> RemoveAll { get; }

    /// <summary>
    /// Refreshes the graph.
    /// </summary>
    /// <value>
    /// The refresh water contacts graph.
    /// </value>
    public ReactiveCommand<Unit, Unit> RefreshWaterContactsGraph { get; }

    /// <summary>
    /// Never assigned here, so it stays null until a caller sets it.
    /// </summary>
    public IObservable<bool> DisableProbabalisticInputsUpdate { get; set; }

    public void SetMaxSpill()
    {
      // With one row or none the maximums are left unchanged, so a stale spill point survives
      // clearing the table.
      if ( this.RockVolumeModel.TopAndBaseReservoirInputs.Count > 1 )
      {
        try
        {
          this.RockVolumeModel.MaxSpillPointArea = this.RockVolumeModel.TopAndBaseReservoirInputs.Last().Area1;
          // Depth is taken from the last row with a non-zero depth, so a trailing row with depth
          // still at zero is skipped; area still comes from the very last row.
          this.RockVolumeModel.MaxSpillPointDepth = this.RockVolumeModel.TopAndBaseReservoirInputs.Last(x => x.Depth1 != 0).Depth1;
        }
        catch
        {
          this.RockVolumeModel.MaxSpillPointArea = 0.0;
          this.RockVolumeModel.MaxSpillPointDepth = 0.0;
        }
      }
    }
  }
}
