/*
 * Describes a unit as a value type holding a name, an abbreviation, a multiplicative Scale, a
 * category and the product fluid types it may measure. It also holds format strings that Label
 * uses to multiply a value by Scale and render it with the abbreviation. Static instances grouped
 * into nested classes by category cover common units. Equality and hashing use only Name,
 * Abbreviation, Scale, Shift and Type, so two units that differ only in formats, plural
 * abbreviation or fluid types compare equal and hash alike.
 */
using System;
using System.Globalization;
using ZenmeTix.Annotations;
using ZenmeTix.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenmeTix
{
  public struct UnitOfMeasurement : IEquatable<UnitOfMeasurement>
  {
    #region Field Definitions

    public string Name;
    public string Abbreviation;
    public string PluralAbbreviation;
    /// <summary>
    /// This is the factor Label multiplies values by; the constructor rejects zero.
    /// </summary>
    public double Scale;
    /// <summary>
    /// Shift is excluded from JSON and zeroed by the constructor, yet it still takes part in
    /// equality and hashing.
    /// </summary>
    [JsonIgnore]
    public double Shift;
    [JsonConverter(typeof(StringEnumConverter))]
    public UnitOfMeasurementType Type;
    [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
    [NotNull]
    public ProductFluidType[] AllowedFluidTypes;

    #endregion

    /// <summary>
    /// PluralAbbreviation starts equal to abbreviation and Shift starts at 0; the default formats
    /// render whole numbers followed by the abbreviation.
    /// </summary>
    public UnitOfMeasurement(string name, string abbreviation, double scale,
                             UnitOfMeasurementType type, string numberFormat = "N0", string labelFormatString = "{0:N0} {1}", ProductFluidType[] allowedFluidTypes = null)
    {
      // The comparison is exact: -0.0 also counts as zero, while any tiny nonzero scale passes.
      if (scale == 0)
      {
        throw new ArgumentException(@"Scale factor cannot be zero.");
      }

      Name                  = name;
      Abbreviation          = abbreviation;
      PluralAbbreviation    = abbreviation;
      Scale                 = scale;
      Shift                 = 0.0;
      Type                  = type;
      // A null argument becomes an empty array, which UnitsForProduct treats as matching no fluid
      // type.
      AllowedFluidTypes     = allowedFluidTypes ?? Array.Empty<ProductFluidType>();
      NumberFormat          = numberFormat;
      LabelFormatString     = labelFormatString;
    }

    /// <summary>
    /// A unit that only names and labels values: scale 1, numbers shown with format and labels
    /// with displayFormat (by default the number followed by the abbreviation).
    /// </summary>
    public UnitOfMeasurement(string name, string abbreviation, string format = "N0", string displayFormat = null,
                             UnitOfMeasurementType type = UnitOfMeasurementType.None)
      : this(name, abbreviation, 1.0, type, format, displayFormat ?? "{0:" + format + "} {1}")
    {
    }

    /// <summary>
    /// Label uses NumberFormat only when LabelFormatString is null or empty.
    /// </summary>
    public string NumberFormat { get; }

    /// <summary>
    /// A composite format in which {0} is the scaled value and {1} is the abbreviation.
    /// </summary>
    public string LabelFormatString { get; }

    #region Instances

    #region Empty instance

    /// <summary>
    /// Empty unit of measure. Used for converting distances for wellbore schematic.
    /// </summary>
    public static UnitOfMeasurement
      Empty = new UnitOfMeasurement("Empty", string.Empty, 1.0, UnitOfMeasurementType.Other);

    #endregion

    #region Equivalent instance

    /// <summary>
    /// This is a product-volume unit with no fluid types, so UnitsForProduct never returns it.
    /// </summary>
    public static UnitOfMeasurement
      Equivalent = new UnitOfMeasurement("Equivalent", "Equiv Unit", 1.0, UnitOfMeasurementType.ProductVolume);
    #endregion

    #region Currency instance


    /// <summary>
    /// Standard currency. Used to enable heirarchy labels in Cop_API to show costs.
    /// </summary>
    public static UnitOfMeasurement
      Currency = new UnitOfMeasurement("Currency", CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol, 1.0,
                                       UnitOfMeasurementType.Currency, "C0", "{0:C0}");

    #endregion

    /// <summary>
    /// The % custom specifier multiplies by 100, so Label(0.125) yields 12.5% in cultures that use
    /// a period as the decimal separator.
    /// </summary>
    public static UnitOfMeasurement 
      Percent = new UnitOfMeasurement("Percent", "%", 1.0, UnitOfMeasurementType.Currency, "0.##%", "{0:0.##%}");

    /// <summary>
    /// Both units accept hydrocarbon gas and Other fluid types.
    /// </summary>
    public static class GasVolumes
    {
      #region MCF instances

      public static UnitOfMeasurement
        MCF = new UnitOfMeasurement("Gas Volume - MCF", "MCF", 1.0, UnitOfMeasurementType.ProductVolume,
                                    allowedFluidTypes: new[] { ProductFluidType.HydrocarbonGas, ProductFluidType.Other });

      /// <summary>
      /// Label(1000) computes 1000 × 0.02817399 = 28.17399, which the default N0 label renders as
      /// "28 10³m³".
      /// </summary>
      public static UnitOfMeasurement
        ThousandCubicMeters =
          new UnitOfMeasurement("Gas Volume - Thousand Cubic Meters", "10³m³", 0.02817399,
                                UnitOfMeasurementType.ProductVolume,
                                allowedFluidTypes: new[] { ProductFluidType.HydrocarbonGas, ProductFluidType.Other });

      #endregion
    }

    /// <summary>
    /// Both units accept hydrocarbon liquid and Other fluid types.
    /// </summary>
    public static class LiquidVolumes
    {
      #region Barrels instances

      public static UnitOfMeasurement
        Barrels = new UnitOfMeasurement("Liquid Volume - Standard Barrel", "BBL", 1.0, UnitOfMeasurementType.ProductVolume,
                                        allowedFluidTypes : new[] { ProductFluidType.HydrocarbonLiquid, ProductFluidType.Other });

      /// <summary>
      /// Label(100) computes 15.89873, which renders as "16 m³".
      /// </summary>
      public static UnitOfMeasurement
        CubicMeters = new UnitOfMeasurement("Liquid Volume - Cubic Meters", "m³", 0.1589873,
                                            UnitOfMeasurementType.ProductVolume,
                                            allowedFluidTypes: new[] { ProductFluidType.HydrocarbonLiquid, ProductFluidType.Other });
      #endregion
    }

    /// <summary>
    /// Tons and Tonnes share the same scale and type but remain unequal because their Name and
    /// Abbreviation differ.
    /// </summary>
    public static class OtherVolumes
    {
      public static UnitOfMeasurement
        Tons = new UnitOfMeasurement("Other Volumes - tons", "tons", 1.0,
                                    UnitOfMeasurementType.ProductVolume, allowedFluidTypes : new[] { ProductFluidType.Other });

      public static UnitOfMeasurement
        Tonnes = new UnitOfMeasurement("Other Volumes - tonnes", "tonnes", 1.0,
                                    UnitOfMeasurementType.ProductVolume, allowedFluidTypes : new[] { ProductFluidType.Other });
    }
    public static class Energy
    {
      #region MMBTU instances

      public static UnitOfMeasurement
        MMBTU = new UnitOfMeasurement("Energy - MMBTU", "MMBTU", 1.0, UnitOfMeasurementType.Energy);

      /// <summary>
      /// Label(10) computes 10.548523206751098, which renders as "11 GJ".
      /// </summary>
      public static UnitOfMeasurement
        GJ = new UnitOfMeasurement("Energy - GJ", "GJ", 1.0548523206751098, UnitOfMeasurementType.Energy);

      #endregion
    }

    public static class LandArea
    {
      #region Land instances

      public static UnitOfMeasurement
        Acres = new UnitOfMeasurement("Land Area - Acres", "acres", 1.0, UnitOfMeasurementType.Land);

      #endregion
    }

    public static class VolumetricLand
    {
      #region Volumetric Land instances

      public static UnitOfMeasurement
        SquareMiles = new UnitOfMeasurement("Volumetric Land - Sq Mile", "sq mile", 1.0, UnitOfMeasurementType.VolumetricLand);

      #endregion
    }

    public static class Depth
    {
      #region Depth instances

      public static UnitOfMeasurement
        Feet = new UnitOfMeasurement("Depth - Feet", "feet", 1.0, UnitOfMeasurementType.Depth);

      /// <summary>
      /// Label(1000) computes 304.7999902464, which renders as "305 m".
      /// </summary>
      public static UnitOfMeasurement
        Meters = new UnitOfMeasurement("Depth - Meters", "m", 0.3047999902464, UnitOfMeasurementType.Depth);
      #endregion
    }
    #endregion

    /// <summary>
    /// When LabelFormatString is null or empty, the value is formatted unscaled with NumberFormat,
    /// which falls back to N0 when blank. Otherwise the value is scaled and passed with the
    /// abbreviation to the label format.
    /// </summary>
    public string Label(double value)
    {
      string numberFormat = string.IsNullOrWhiteSpace(NumberFormat) ? "N0" : NumberFormat;
      string labelFormat = LabelFormatString;
      if (string.IsNullOrEmpty(labelFormat))
      {
        return value.ToString(numberFormat, CultureInfo.CurrentCulture);
      }

      // numberFormat is ignored on this path. For example, Barrels.Label(1234.4) gives "1,234 BBL"
      // in a culture with comma grouping.
      return string.Format(CultureInfo.CurrentCulture,
                           LabelFormatString,
                           value * Scale,
                           Abbreviation);
    }

    #region Overrides of Object

    public override string ToString()
    {
      // A null abbreviation yields an empty string rather than null.
      return Abbreviation ?? "";
    }

    #endregion

    #region IEquatable

    public bool Equals(UnitOfMeasurement other)
    {
      return equals(other);
    }

    #region Overrides of Object

    public override bool Equals(object obj)
    {
      // Anything that is not a boxed UnitOfMeasurement, including null, becomes a null nullable
      // and compares false.
      return equals(obj as UnitOfMeasurement?);
    }

    public bool equals(UnitOfMeasurement? other)
    {
      if (other == null)
      {
        return false;
      }

      // Scale and Shift are compared exactly, so doubles that differ only in the last bit make
      // different units.
      return Equals(other.Value.Name, Name) && Equals(other.Value.Abbreviation, Abbreviation) && Equals(other.Value.Scale, Scale) &&
             Equals(other.Value.Shift, Shift) && Equals(other.Value.Type, Type);
    }

    /// <summary>
    /// Hashes the same five fields that equals compares, which keeps equal units at equal hash
    /// codes; the two lists must change together.
    /// </summary>
    public override int GetHashCode()
    {
      var result = HashCodeHelper.Initialize();
      result = result.Hash(Name);
      result = result.Hash(Abbreviation);
      result = result.Hash(Scale);
      result = result.Hash(Shift);
      result = result.Hash(Type);
      return result.Value;
    }

    #endregion

    // Since this is a value type, support value equality.
    // ReSharper disable once MemberCanBePrivate.Global
    public static bool operator ==(UnitOfMeasurement lhs, UnitOfMeasurement rhs)
    {
      return lhs.Equals(rhs);
    }

    public static bool operator !=(UnitOfMeasurement lhs, UnitOfMeasurement rhs)
    {
      return !(lhs == rhs);
    }

    #endregion
  }
}
