/*
 * Copies the computed results of a NetRockVolumeModel into a flat NetRockVolumeOutputs value. The
 * wrapper holds a settable model, and DumpOutputs reads eleven of its properties in one call and
 * passes them by position to the struct constructor. The model must be set before DumpOutputs
 * runs, since a null model throws NullReferenceException on the first property read.
 */
using ZenmeTix.Volumetrics.Models.Volume;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.NRV
{
  internal class NetToGrossRockVolumeWrapper
  {

    public NetRockVolumeModel? NetRockVolumeModel
    {
      get; set;
    }

    /// <summary>
    /// Mapping is by position: PercentFill becomes PercentTrapFill, NetToGrossRatio becomes
    /// Net2Gross and CrossCheckProductiveAreaSample becomes ProductiveArea. Every argument is a
    /// double, so reordering either parameter list would swap values without a compile error.
    /// </summary>
    public NetRockVolumeOutputs DumpOutputs()
    {
      return new NetRockVolumeOutputs(NetRockVolumeModel.GrossRockVolume, NetRockVolumeModel.GrossOilRockVolume,
                          NetRockVolumeModel.GrossGasRockVolume,
                          NetRockVolumeModel.NetRockVolume, NetRockVolumeModel.NetOilRockVolume,
                          NetRockVolumeModel.NetGasRockVolume,
                          NetRockVolumeModel.PercentFill,
                          NetRockVolumeModel.NetToGrossRatio,
                          NetRockVolumeModel.OilProportion,
                          NetRockVolumeModel.CrossCheckProductiveAreaSample,
                          NetRockVolumeModel.NetPay);
    }

  }

  /// <summary>
  /// Being a struct, each DumpOutputs result is its own copy of the numbers, and setting its
  /// properties does not change the model.
  /// </summary>
  internal struct NetRockVolumeOutputs
  {
    /// <summary>
    /// Each parameter is stored in the property of the same position, in declaration order.
    /// </summary>
    public NetRockVolumeOutputs(double grossRockVolume, double grossOilRockVolume, double grossGasRockVolume,
                                double netRockVolume, double netOilRockVolume, double netGasRockVolume,
                                double percentTrapFill,
                                double net2Gross,
                                double oilProportion,
                                double productiveArea,
                                double netPay)
    {
      this.GrossRockVolume = grossRockVolume;
      this.GrossOilRockVolume = grossOilRockVolume;
      this.GrossGasRockVolume = grossGasRockVolume;
      this.NetRockVolume = netRockVolume;
      this.NetOilRockVolume = netOilRockVolume;
      this.NetGasRockVolume = netGasRockVolume;
      this.PercentTrapFill = percentTrapFill;
      this.Net2Gross = net2Gross;
      this.OilProportion = oilProportion;
      this.ProductiveArea = productiveArea;
      this.NetPay = netPay;
    }

    public double GrossRockVolume { get; set;  }
    public double GrossOilRockVolume { get; set; }
    public double GrossGasRockVolume { get; set; }
    public double NetRockVolume { get; set; }
    public double NetOilRockVolume { get; set; }
    public double NetGasRockVolume { get; set; }
    public double PercentTrapFill { get; set; }
    public double Net2Gross { get; set; }
    public double OilProportion { get; set; }
    public double ProductiveArea { get; set; }
    public double NetPay { get; set; }

  }
}
