/*
 * Models the oil side of a volumetric yield estimate. Porosity and saturation are divided by the
 * formation volume factor and multiplied by a unit factor from YieldUnit to give InPlace.
 * Recoverable applies the recovery efficiency to that result. The YieldParent back-reference, set
 * by YieldModel, lets the recovery efficiency setter pass its value to the sibling CO2Yield when
 * that object is in CO2 enhanced oil recovery mode. The solution gas and condensate samples are
 * held and copied but are not used in this class's calculations.
 */
using Newtonsoft.Json;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Utility;

#nullable disable
namespace ZenmeTix.Volumetrics.Models.Yield
{
  public class OilYield : ObservableObject, ICopiesByValue<OilYield>
  {
    /// <summary>
    /// FormationVolumeFactorSample is the divisor in InPlace. The 1.0 default keeps a fresh
    /// instance's InPlace finite.
    /// </summary>
    private double _FormationVolumeFactorSample = 1.0;
    private double _PorositySample;
    private double _SaturationSample;
    private double _RecoveryEfficiencySample;
    private double _SolutionGasGORSample;
    private double _SolutionGasRecoveryEfficiencySample;
    private double _CondensateSample;
    private double _CondensateRecoveryEfficiencySample = 1.0;
    private SolutionGasRecoveryType _SolutionGasRecoveryType;
    private double _SolutionGasShrinkageSample;

    /// <summary>
    /// The back-reference is left out of JSON, so serializing a YieldModel does not cycle back
    /// through its children.
    /// </summary>
    [JsonIgnore]
    public YieldModel YieldParent { get; set; }

    public double PorositySample
    {
      get => this._PorositySample;
      set => this.RaiseAndSetIfChanged<OilYield, double>(ref this._PorositySample, value, "PorositySample");
    }

    public double SaturationSample
    {
      get => this._SaturationSample;
      set => this.RaiseAndSetIfChanged<OilYield, double>(ref this._SaturationSample, value, "SaturationSample");
    }

    public double FormationVolumeFactorSample
    {
      get => this._FormationVolumeFactorSample;
      set
      {
        this.RaiseAndSetIfChanged<OilYield, double>(ref this._FormationVolumeFactorSample, value, "FormationVolumeFactorSample");
      }
    }

    public double RecoveryEfficiencySample
    {
      get => this._RecoveryEfficiencySample;
      set
      {
        // Reads YieldParent and its CO2Yield only when they are set; without them no sync occurs.
        // Under CO2 enhanced oil recovery the value is also written to CO2Yield's
        // incremental oil recovery efficiency, even when it has not changed.
        if (this.YieldParent?.CO2Yield?.CO2_Method == ProductTypes.CO2InjectionStorageMethod.CO2EnhancedOilRecovery)
          this.YieldParent.CO2Yield.IncrementalOilRecoveryEfficiencySample = value;
        // The CO2Yield write happens before this field is stored. A listener reacting to
        // CO2Yield's change therefore still sees the old value here.
        this.RaiseAndSetIfChanged<OilYield, double>(ref this._RecoveryEfficiencySample, value, "RecoveryEfficiencySample");
      }
    }

    public double SolutionGasGORSample
    {
      get => this._SolutionGasGORSample;
      set
      {
        this.RaiseAndSetIfChanged<OilYield, double>(ref this._SolutionGasGORSample, value, "SolutionGasGORSample");
      }
    }

    public double SolutionGasRecoveryEfficiencySample
    {
      get => this._SolutionGasRecoveryEfficiencySample;
      set
      {
        this.RaiseAndSetIfChanged<OilYield, double>(ref this._SolutionGasRecoveryEfficiencySample, value, "SolutionGasRecoveryEfficiencySample");
      }
    }

    public double CondensateSample
    {
      get => this._CondensateSample;
      set
      {
        this.RaiseAndSetIfChanged<OilYield, double>(ref this._CondensateSample, value, "CondensateSample");
      }
    }

    public SolutionGasRecoveryType SolutionGasRecoveryType
    {
      get => this._SolutionGasRecoveryType;
      set
      {
        this.RaiseAndSetIfChanged<OilYield, SolutionGasRecoveryType>(ref this._SolutionGasRecoveryType, value, "SolutionGasRecoveryType");
      }
    }

    public double CondensateRecoveryEfficiencySample
    {
      get => this._CondensateRecoveryEfficiencySample;
      set
      {
        this.RaiseAndSetIfChanged<OilYield, double>(ref this._CondensateRecoveryEfficiencySample, value, "CondensateRecoveryEfficiencySample");
      }
    }

    public double SolutionGasShrinkageSample
    {
      get => this._SolutionGasShrinkageSample;
      set => this.RaiseAndSetIfChanged<OilYield, double>(ref this._SolutionGasShrinkageSample, value, "SolutionGasShrinkageSample");
    }

    /// <summary>
    /// This is a plain property with no notification; YieldModel.YieldUnit pushes its value here.
    /// </summary>
    public ProspectUnitsTypes.YieldUnits YieldUnit { get; set; }

    private double CF_OilYield
    {
      get
      {
        switch (this.YieldUnit)
        {
          case ProspectUnitsTypes.YieldUnits.BblMCF_AcreFeet:
            return 7758.0;
          case ProspectUnitsTypes.YieldUnits.MetresCubed_Hectare:
            return 10000.0;
          case ProspectUnitsTypes.YieldUnits.MetresCubed_KilometreSquared:
            return 1000000.0;
          // An unlisted unit gives 0.0, so InPlace and Recoverable become zero.
          default:
            return 0.0;
        }
      }
    }

    /// <summary>
    /// Using the InPlace example of 1241.28 with a recovery efficiency of 0.3 gives 372.384.
    /// </summary>
    public double Recoverable => this.InPlace * this.RecoveryEfficiencySample;

    public double InPlace
    {
      get
      {
        // Example: porosity 0.2, saturation 0.8, factor 1.0 and BblMCF_AcreFeet give 0.2 * 0.8 /
        // 1.0 * 7758 = 1241.28. A factor of 0 gives an infinite or NaN result through double
        // division, not an exception.
        return this.PorositySample * this.SaturationSample / this.FormationVolumeFactorSample * this.CF_OilYield;
      }
    }

    /// <summary>
    /// YieldParent is assigned first in the initializer. When that parent's CO2Yield uses CO2
    /// enhanced oil recovery, setting RecoveryEfficiencySample here writes the same value into the
    /// original parent's CO2Yield. The copy keeps pointing at the original parent until
    /// YieldModel.Copy repoints it.
    /// </summary>
    public OilYield Copy()
    {
      return new OilYield()
      {
        YieldParent = this.YieldParent,
        PorositySample = this.PorositySample,
        SaturationSample = this.SaturationSample,
        FormationVolumeFactorSample = this.FormationVolumeFactorSample,
        RecoveryEfficiencySample = this.RecoveryEfficiencySample,
        SolutionGasGORSample = this.SolutionGasGORSample,
        SolutionGasRecoveryEfficiencySample = this.SolutionGasRecoveryEfficiencySample,
        CondensateSample = this.CondensateSample,
        CondensateRecoveryEfficiencySample = this.CondensateRecoveryEfficiencySample,
        SolutionGasShrinkageSample = this.SolutionGasShrinkageSample,
        SolutionGasRecoveryType = this.SolutionGasRecoveryType,
        YieldUnit = this.YieldUnit
      };
    }
  }
}
