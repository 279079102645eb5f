/*
 * Derives rescaled copies of units and filters a unit list down to the product-volume units that
 * accept a given product's fluid type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.Helpers;

namespace ZenmeTix
{
  public static class UnitHelpers
  {
    public static string ProductToken = "%8ECB8FC5-685D-4418-AE86-7A8A1B978FE4%";

    public static UnitOfMeasurement ScaleBy(this UnitOfMeasurement source,
                                            double scalar, Func<string, string> abbreviationMutator)
    {
      var name   = source.Name;
      // A null mutator or a null result keeps the old abbreviation. The constructor resets Shift
      // and PluralAbbreviation, and it throws when the new scale is zero.
      var abbrev = abbreviationMutator?.Invoke(source.Abbreviation) ?? source.Abbreviation;
      return new UnitOfMeasurement(name, abbrev, source.Scale * scalar, source.Type,
                                   source.NumberFormat, source.LabelFormatString,
                                   source.AllowedFluidTypes.ToArray());
    }

    public static IEnumerable<UnitOfMeasurement>
      UnitsForProduct(Product product, IEnumerable<UnitOfMeasurement> unitList)
    {
      Ensure.ArgumentNotNullOrEmpty(unitList, nameof(unitList));

      // Filtering is deferred until the result is enumerated; only the argument check runs at call
      // time.
      return unitList.Where(uom => uom.Type == UnitOfMeasurementType.ProductVolume &&
                                   uom.AllowedFluidTypes.Contains(product.FluidType));
    }
  }
}
