/*
 * Holds one OilYield, one GasYield and one CO2Yield, and points each one's YieldParent at this
 * model. Porosity, saturation and unit are set once here and pushed down to the children, which
 * then compute their own in-place and recoverable figures. Copy builds an independent model with
 * copied children and repoints their parents to the new copy.
 */
using System;
using System.ComponentModel;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Utility;

#nullable disable
namespace ZenmeTix.Volumetrics.Models.Yield
{
  public class YieldModel : ObservableObject, INotifyPropertyChanged
  {
    private OilYield _OilYield = new OilYield();
    private GasYield _GasYield = new GasYield();
    private CO2Yield _CO2Yield = new CO2Yield();
    private double _PorositySample;
    private double _SaturationSample;
    private ProspectUnitsTypes.YieldUnits _YieldUnit;

    public YieldModel()
    {
      // These links let OilYield reach CO2Yield through its parent. The child setters below
      // neither set YieldParent nor re-push porosity, saturation or unit into a newly assigned
      // child.
      this.OilYield.YieldParent = this;
      this.CO2Yield.YieldParent = this;
      this.GasYield.YieldParent = this;
    }

    public ProductIdentificationModel Products { get; set; }

    public double PorositySample
    {
      get => this._PorositySample;
      set
      {
        // Children receive the value even when this model's own value is unchanged. They may
        // therefore notify while the model does not.
        this.OilYield.PorositySample = value;
        this.GasYield.PorositySample = value;
        this.CO2Yield.PorositySample = value;
        this.RaiseAndSetIfChanged<YieldModel, double>(ref this._PorositySample, value, "PorositySample");
      }
    }

    public double SaturationSample
    {
      get => this._SaturationSample;
      set
      {
        this.OilYield.SaturationSample = value;
        this.GasYield.SaturationSample = value;
        // CO2Yield takes the saturation as its initial oil saturation rather than under its own
        // saturation name.
        this.CO2Yield.InitialOilSaturationSample = value;
        this.RaiseAndSetIfChanged<YieldModel, double>(ref this._SaturationSample, value, "SaturationSample");
      }
    }

    /// <summary>
    /// For example, a saturation of 0.8 gives 0.2. Nothing bounds the input, so a saturation above
    /// 1 gives a negative result.
    /// </summary>
    public double WaterSaturation => 1.0 - this.SaturationSample;

    public OilYield OilYield
    {
      get => this._OilYield;
      set => this.RaiseAndSetIfChanged<YieldModel, OilYield>(ref this._OilYield, value, "OilYield");
    }

    public GasYield GasYield
    {
      get => this._GasYield;
      set => this.RaiseAndSetIfChanged<YieldModel, GasYield>(ref this._GasYield, value, "GasYield");
    }

    public CO2Yield CO2Yield
    {
      get => this._CO2Yield;
      set => this.RaiseAndSetIfChanged<YieldModel, CO2Yield>(ref this._CO2Yield, value, "CO2Yield");
    }

    public ProspectUnitsTypes.YieldUnits YieldUnit
    {
      get => this._YieldUnit;
      set
      {
        // Only the gas and oil children receive the unit; CO2Yield is not updated here.
        this.GasYield.YieldUnit = value;
        this.OilYield.YieldUnit = value;
        this.RaiseAndSetIfChanged<YieldModel, ProspectUnitsTypes.YieldUnits>(ref this._YieldUnit, value, "YieldUnit");
      }
    }

    public YieldModel Copy()
    {
      // The copied children are assigned first, so the later saturation, porosity and unit setters
      // fan out into the copies. Products is shared with the original, not copied.
      YieldModel copy = new YieldModel()
      {
        OilYield = this.OilYield.Copy(),
        GasYield = this.GasYield.Copy(),
        CO2Yield = this.CO2Yield.Copy(),
        Products = this.Products,
        SaturationSample = this.SaturationSample,
        PorositySample = this.PorositySample,
        YieldUnit = this.YieldUnit
      };
      // The constructor linked its default children, which the initializer then replaced. The
      // copied children still point at the original model, so these lines repoint them to the new
      // copy.
      copy.OilYield.YieldParent = copy;
      copy.CO2Yield.YieldParent = copy;
      copy.GasYield.YieldParent = copy;
      return copy;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected Action<PropertyChangedEventArgs> RaisePropertyChanged
    {
      get
      {
        // Each read returns a new delegate. Raising does nothing when no handler is attached.
        return args =>
        {
          if (this.PropertyChanged == null)
            return;
          this.PropertyChanged(this, args);
        };
      }
    }
  }
}
