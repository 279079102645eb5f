/*
 * Models the gas side of a volumetric yield estimate. Each input sample is stored in a field whose
 * setter goes through RaiseAndSetIfChanged. InPlace multiplies porosity, saturation and expansion
 * factor by a unit factor chosen from YieldUnit, and Recoverable scales that by recovery
 * efficiency. YieldModel normally supplies porosity, saturation, unit and the YieldParent
 * back-reference. The condensate recovery efficiency depends on CondensateRecoveryType, so callers
 * must set the type first.
 */
using Newtonsoft.Json;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Utility;

#nullable disable
namespace ZenmeTix.Volumetrics.Models.Yield
{
  public class GasYield : ObservableObject, ICopiesByValue<GasYield>
  {
    /// <summary>
    /// The 25.0 default gives a fresh instance a non-zero expansion factor, so InPlace is not zero
    /// merely because this sample was left unset.
    /// </summary>
    private double _GasExpansionFactorSample = 25.0;
    private double _PorositySample;
    private double _SaturationSample;
    private double _RecoveryEfficiencySample;
    private double _SurfaceLossFlared;
    private double _SurfaceLossNonHC;
    private double _CondensateSample;
    /// <summary>
    /// This stays at 1.0 unless the type is Retrograde, matching what the getter reports in every
    /// other case.
    /// </summary>
    private double _CondensateRecoveryEfficiencySample = 1.0;
    private CondensateRecoveryType _CondensateRecoveryType;
    private double _FreeGasShrinkageSample;

    /// <summary>
    /// The back-reference is left out of JSON, so serializing a YieldModel does not walk from this
    /// child back to its parent.
    /// </summary>
    [JsonIgnore]
    public YieldModel YieldParent { get; set; }

    public double PorositySample
    {
      get => this._PorositySample;
      set => this.RaiseAndSetIfChanged<GasYield, double>(ref this._PorositySample, value, "PorositySample");
    }

    public double SaturationSample
    {
      get => this._SaturationSample;
      set => this.RaiseAndSetIfChanged<GasYield, double>(ref this._SaturationSample, value, "SaturationSample");
    }

    public double GasExpansionFactorSample
    {
      get => this._GasExpansionFactorSample;
      set => this.RaiseAndSetIfChanged<GasYield, double>(ref this._GasExpansionFactorSample, value, "GasExpansionFactorSample");
    }

    public double RecoveryEfficiencySample
    {
      get => this._RecoveryEfficiencySample;
      set => this.RaiseAndSetIfChanged<GasYield, double>(ref this._RecoveryEfficiencySample, value, "RecoveryEfficiencySample");
    }

    public double SurfaceLossFlaredSample
    {
      get => this._SurfaceLossFlared;
      set => this.RaiseAndSetIfChanged<GasYield, double>(ref this._SurfaceLossFlared, value, "SurfaceLossFlaredSample");
    }

    /// <summary>
    /// The surface loss, condensate and shrinkage samples are stored and copied, but InPlace and
    /// Recoverable here do not read them.
    /// </summary>
    public double SurfaceLossNonHCSample
    {
      get => this._SurfaceLossNonHC;
      set => this.RaiseAndSetIfChanged<GasYield, double>(ref this._SurfaceLossNonHC, value, "SurfaceLossNonHCSample");
    }

    public double CondensateSample
    {
      get => this._CondensateSample;
      set => this.RaiseAndSetIfChanged<GasYield, double>(ref this._CondensateSample, value, "CondensateSample");
    }

    public CondensateRecoveryType CondensateRecoveryType
    {
      get => this._CondensateRecoveryType;
      set => this.RaiseAndSetIfChanged<GasYield, CondensateRecoveryType>(ref this._CondensateRecoveryType, value, "CondensateRecoveryType");
    }

    public double CondensateRecoveryEfficiencySample
    {
      get
      {
        // A stored value is kept but hidden when the type is not Retrograde. For example, with
        // Retrograde, setting 0.6 reads back 0.6. Switching to another type reads 1.0, and
        // switching back shows 0.6 again.
        return this.CondensateRecoveryType == CondensateRecoveryType.Retrograde ? this._CondensateRecoveryEfficiencySample : 1.0;
      }
      set
      {
        if (this.CondensateRecoveryType == CondensateRecoveryType.Retrograde)
          this.RaiseAndSetIfChanged<GasYield, double>(ref this._CondensateRecoveryEfficiencySample, value, "CondensateRecoveryEfficiencySample");
        else
          this._CondensateRecoveryEfficiencySample = 1.0;
      }
    }

    public double FreeGasShrinkageSample
    {
      get => this._FreeGasShrinkageSample;
      set => this.RaiseAndSetIfChanged<GasYield, double>(ref this._FreeGasShrinkageSample, value, "FreeGasShrinkageSample");
    }

    /// <summary>
    /// This is a plain property with no notification; YieldModel.YieldUnit pushes its value here.
    /// </summary>
    public ProspectUnitsTypes.YieldUnits YieldUnit { get; set; }

    private double CF_GasYield
    {
      get
      {
        switch (this.YieldUnit)
        {
          case ProspectUnitsTypes.YieldUnits.BblMCF_AcreFeet:
            return 43.56;
          case ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare:
            return 10.0;
          case ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared:
            return 1000.0;
          // An unlisted unit gives 0.0, which makes InPlace and Recoverable zero rather than
          // failing.
          default:
            return 0.0;
        }
      }
    }

    /// <summary>
    /// Using the InPlace example of 174.24 with a recovery efficiency of 0.5 gives 87.12.
    /// </summary>
    public double Recoverable => this.InPlace * this.RecoveryEfficiencySample;

    public double InPlace
    {
      // Example: porosity 0.2, saturation 0.8, expansion factor 25 and BblMCF_AcreFeet give 0.2 *
      // 0.8 * 25 * 43.56 = 174.24.
      get => this.PorositySample * this.SaturationSample * this.GasExpansionFactorSample * this.CF_GasYield;
    }

    /// <summary>
    /// CondensateRecoveryType is assigned before CondensateRecoveryEfficiencySample, so a
    /// Retrograde value survives the copy instead of being reset to 1.0. YieldParent still refers
    /// to the original YieldModel until YieldModel.Copy repoints it.
    /// </summary>
    public GasYield Copy()
    {
      return new GasYield()
      {
        YieldParent = this.YieldParent,
        CondensateRecoveryType = this.CondensateRecoveryType,
        PorositySample = this.PorositySample,
        SaturationSample = this.SaturationSample,
        GasExpansionFactorSample = this.GasExpansionFactorSample,
        RecoveryEfficiencySample = this.RecoveryEfficiencySample,
        SurfaceLossFlaredSample = this.SurfaceLossFlaredSample,
        SurfaceLossNonHCSample = this.SurfaceLossNonHCSample,
        CondensateSample = this.CondensateSample,
        CondensateRecoveryEfficiencySample = this.CondensateRecoveryEfficiencySample,
        FreeGasShrinkageSample = this.FreeGasShrinkageSample,
        YieldUnit = this.YieldUnit
      };
    }
  }
}
