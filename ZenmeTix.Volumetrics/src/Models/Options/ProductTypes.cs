/*
 * Groups two enums nested in ProductTypes, so callers write ProductTypes.ChanceDependence. Members
 * take implicit values from zero in declaration order, so None is 0 in CO2InjectionStorageMethod
 * but 7 in ChanceDependence, and inserting a member shifts the later values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ZenmeTix.Extensions;

namespace ZenmeTix.Volumetrics.Models.Options
{
  public class ProductTypes
  {
    public enum CO2InjectionStorageMethod
    {
      None,
      UnmineableCoalSeamsWithCBM,
      SalineAquiferOpenSystem,
      SalineAquiferClosedSystem,
      DepletedGasReservoirResidualGasZone,
      DepletedOilReservoirResidualOilZone,
      CO2EnhancedOilRecovery,
      BrineFilledTrap,
      NaturalGasInjection,
      Shale
    };

    public enum ChanceDependence
    {
      FullyIndependent,
      LargelyIndependent,
      LargelyDependent,
      FullyDependent,
      SpecificallyIndivualZoneOutcome,
      VariableConditionalProspect,
      VariableConditionalZone,
      None
    };
  }
}
