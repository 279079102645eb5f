/*
 * Keeps the active prospect's zones in step with its unit settings: any change to the four unit
 * choices copies the prospect's shared unit options onto each zone's volume and yield objects.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;
namespace ZenmeTix.Volumetrics.Wpf.Views
{
  // ReSharper disable once ClassNeverInstantiated.Global
  public class ProspectUnitsViewModel : ReactiveObject
  {
    public ProspectUnitsViewModel()
    {
      // Null values are dropped, so Prospect keeps the last non-null prospect and stays null until
      // the first one arrives.
      ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.ActiveChanged.WhereNotNull().ToProperty(this, x => x.Prospect, out _Prospect);

      // WhenAnyValue follows the whole path, so replacing Prospect also triggers this and
      // re-applies units to the new prospect's zones.
      this.WhenAnyValue(x => x.Prospect.Config.ProspectUnits.RockVolumeUnits,
        x => x.Prospect.Config.ProspectUnits.AreaUnits,
        x => x.Prospect.Config.ProspectUnits.DepthAndThicknessUnits,
        x => x.Prospect.Config.ProspectUnits.YieldUnits).Subscribe(_ =>
      {
        foreach (IZone zone in Prospect.Data.Zones)
        {
          zone.Volume.AreaXNetPayRockVolume.GlobalOptions = Prospect.Config.ProspectUnits;
          zone.Volume.AvDRockVolume.GlobalOptions         = Prospect.Config.ProspectUnits;
          zone.Volume.NetRockVolume.GlobalOptions = Prospect.Config.ProspectUnits;
          zone.Yield.YieldUnit                            = Prospect.Config.ProspectUnits.YieldUnits;
        }
      });

      // Read once here; later config changes are not picked up.
      AllowCO2Sequestration = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.AllowCO2Sequestration;
    }

    private bool _AllowCO2Sequestration = default;

    public bool AllowCO2Sequestration
    {
      get => _AllowCO2Sequestration;
      set => this.RaiseAndSetIfChanged(ref _AllowCO2Sequestration, value);
    }

    private readonly ObservableAsPropertyHelper<IProspect> _Prospect;

    public IProspect Prospect => _Prospect.Value;
  }
}
