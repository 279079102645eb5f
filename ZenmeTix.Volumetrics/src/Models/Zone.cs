/*
 * Models one zone of a prospect. It holds the zone's sub-models (text inputs, chances, threshold,
 * volume, product identification, yield and group memberships), copies them deeply, treats zones
 * with the same Uid as equal and orders zones by Index. Its link to the owning prospect is left
 * out of JSON, so it must be set again through the constructor or SetProspect. SetUsedProperties
 * clears and rebuilds a private map from ZoneResult member paths to a status, based on the
 * rock-volume method, area and net-pay options, product list and CO2 storage method.
 * IsPropertyUsed reads that map, so its answers reflect the settings as of the last rebuild.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Random;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Volumetrics.Models.Yield;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenmeTix.Volumetrics.Models
{
  /// <summary>
  /// Equality and hashing use only Uid, while CompareTo uses Index, so two zones can sort as equal
  /// without being equal.
  /// </summary>
  public class Zone : Book<Zone>, IZone
  {
    /// <summary>
    /// Excluded from serialization, so a deserialized zone has no prospect until SetProspect is
    /// called.
    /// </summary>
    [JsonIgnore]
    public IProspect Prospect { get; private set; }

    /// <summary>
    /// The IBook portfolio of a zone is its prospect, so it is null whenever Prospect is null.
    /// </summary>
    IPortfolio IBook.Portfolio => Prospect;

    /// <summary>
    /// Creates a new zone with default properties.
    /// </summary>
    public static IZone CreateDefault(string name, IProspect prospect)
    {
      // The uid argument is omitted, so the base constructor receives null and its own choice of
      // identifier applies.
      var zone = new Zone(name, prospect);

      return zone;
    }

    /// <summary>
    /// Sub-model properties start as fresh instances, so a new zone reads them without null checks;
    /// their public setters can still replace them.
    /// </summary>
    public ZoneTextInputsModel TextInputs { get; set; } = new ZoneTextInputsModel();

    public string Type { get; set; }

    public ZoneRandom Random { get; set; } = new ZoneRandom();

    public string PrimaryModel { get; set; }

    public ChanceModel Chances { get; set; } = new ChanceModel();

    public Threshold ZoneThreshold { get; set; } = new Threshold();

    /// <summary>
    /// Only code in this class can replace Volume; Copy does so with Volume.Copy() so the copy
    /// shares no volume model with its source.
    /// </summary>
    public VolumeModel Volume {get; private set;} = new VolumeModel();

    public ProductIdentificationModel ProductIdentification { get; set; } = new ProductIdentificationModel();

    /// <summary>
    /// Not serialized; it reads the same value as Uid.
    /// </summary>
    [JsonIgnore]
    public Guid Guid => Uid;

    /// <summary>
    /// Copy writes the source zone's Uid here, so a copy can be traced back to the zone it came
    /// from.
    /// </summary>
    public Guid SourceUid { get; set; }

    private double _GasConversionFactor = 6.0;

    public double GasConversionFactor
    {
      get => _GasConversionFactor;
      // The new value is not assigned directly: the backing field is passed by reference to
      // MutateAndNotify together with RaisePropertyChanged.
      set => this.MutateAndNotify(ref _GasConversionFactor, value, this.RaisePropertyChanged);
    }

    /// <summary>
    /// Get-only, so the instance is never replaced; Copy therefore fills the members of the new
    /// zone's YieldModel one by one.
    /// </summary>
    public YieldModel Yield { get; } = new YieldModel();

    /// <summary>
    /// Not serialized, so after loading it holds its initializer value of true until set.
    /// </summary>
    [JsonIgnore]
    public bool IsSharedPlayChanceSuccess { get; set; } = true;

    public ZoneGroupMembershipsModel GroupMemberships { get; set; } = new ZoneGroupMembershipsModel();

    /// <summary>
    /// Not serialized and not changed by Validate, which returns success regardless of this flag.
    /// </summary>
    [JsonIgnore]
    public bool IsValid { get; set; } = true;

    /// <summary>
    /// Keys are the strings Helpers.NameOf&lt;ZoneResult&gt;.Full builds from member expressions,
    /// so the setter and IsPropertyUsed must use the same expression form for a lookup to hit.
    /// </summary>
    private Dictionary<string, PropertyStatus> PropertyStatuses { get; set; } = new Dictionary<string, PropertyStatus>();

    /// <summary>
    /// Public parameterless constructor, which Json.NET can use when creating zones; it leaves Name
    /// and Prospect null.
    /// </summary>
    public Zone() : this(null, null)
    {
    }

    public Zone(string name, IProspect prospect, Guid? uid = default) : base(name, prospect, uid)
    {
      // Name is set here even though the base constructor also receives it.
      Name = name;
      Prospect = prospect;
    }

    /// <summary>
    /// Returns ValidationResult.Successful for every zone; no field is checked.
    /// </summary>
    public override ValidationResult Validate()
    {
      return ValidationResult.Successful;
    }

    public void SetProspect(IProspect prospect)
    {
      // Only the reference changes; the zone is not added to or removed from any prospect here.
      Prospect = prospect;
    }

    /// <summary>
    /// Reads the oil proportion sample from whichever rock-volume sub-model matches the evaluation
    /// method; the three AvD methods share AvDRockVolume.
    /// </summary>
    public double GetOilProportionSample()
    {
      if (Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.NetRockVolume)
      {
        return Volume.NetRockVolume.OilProportionPercentSample;
      }
      else if (Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AreaXNet)
      {
        return Volume.AreaXNetPayRockVolume.OilProportionPercentSample;
      }
      else if (Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth ||
                Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopAndBaseDepth ||
                Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDGRV)
      {
        return Volume.AvDRockVolume.OilProportionPercentSample;
      }

      // Any evaluation method not listed above yields 0 rather than an error.
      return 0;
    }

    public void Randomize()
    {
      // Discards the current ZoneRandom and replaces it with a new instance; the old one is not
      // reused.
      Random = new ZoneRandom();
    }

    /// <summary>
    /// Builds a deep copy. The new zone keeps the source's prospect reference but records the
    /// source Uid in SourceUid.
    /// </summary>
    public override Zone Copy()
    {
      // Passes a null prospect to the constructor; the prospect is assigned a few lines down after
      // the base properties are synced.
      var zone = new Zone(Name, null);
      zone.SyncBaseProperties(this);
      // The colour is seeded from Name's hash, so copies of zones with the same name get the same
      // colour within one run; Name must be non-null here or GetHashCode throws.
      zone.ColorHex = ColorGenerator.NewHex(new System.Random(Name.GetHashCode()));
      zone.Type = Type;
      // Each sub-model is copied through its own Copy method so that edits to the copy do not
      // reach the source.
      zone.TextInputs = TextInputs.Copy();
      zone.Index = Index;
      zone.Prospect = Prospect;
      zone.Abbreviation = Abbreviation;
      zone.Chances = Chances.Copy();
      zone.ZoneThreshold = ZoneThreshold.Copy();
      zone.PrimaryModel = PrimaryModel;
      zone.Volume = Volume.Copy();
      zone.ProductIdentification = ProductIdentification.Copy();
      zone.GasConversionFactor = GasConversionFactor;
      // Porosity and saturation samples are assigned directly, while each product yield is copied
      // through its own Copy method.
      zone.Yield.PorositySample = Yield.PorositySample;
      zone.Yield.SaturationSample = Yield.SaturationSample;
      zone.Yield.OilYield = Yield.OilYield.Copy();
      zone.Yield.GasYield = Yield.GasYield.Copy();
      zone.Yield.CO2Yield = Yield.CO2Yield.Copy();
      // The copied yields still point back to the source zone's YieldModel until these lines point
      // them at the new zone's Yield; without this, the copies would read from the old zone.
      zone.Yield.OilYield.YieldParent = zone.Yield;
      zone.Yield.GasYield.YieldParent = zone.Yield;
      zone.Yield.CO2Yield.YieldParent = zone.Yield;
      zone.IsSharedPlayChanceSuccess = IsSharedPlayChanceSuccess;
      zone.IsValid = IsValid;
      // A new dictionary with the same entries, so a later SetUsedProperties on either zone leaves
      // the other's map unchanged.
      zone.PropertyStatuses = new Dictionary<string, PropertyStatus>(PropertyStatuses);
      zone.GroupMemberships = GroupMemberships.Copy();
      // Recorded last so it refers to this zone's Uid regardless of what SyncBaseProperties
      // copied.
      zone.SourceUid = Uid;

      return zone;
    }
    
    /// <summary>
    /// Explicit interface form that returns the same deep copy typed as IZone.
    /// </summary>
    IZone ICopiesByValue<IZone>.Copy()
    {
      return this.Copy();
    }

    /// <summary>
    /// Handles null before calling Equals: two nulls compare equal, and one null compares unequal
    /// through object.Equals.
    /// </summary>
    public static bool operator ==(Zone lhs, Zone rhs)
    {
      if (lhs is null || rhs is null)
      {
        return object.Equals(lhs, rhs);
      }

      return lhs.Equals(rhs);
    }

    /// <summary>
    /// Two zones are equal when their Uids are equal, whatever their other fields hold.
    /// </summary>
    public bool Equals(Zone other)
    {
      if (other is null)
      {
        return false;
      }

      return object.Equals(other.Uid, Uid);
    }

    /// <summary>
    /// Non-Zone objects, including other IZone implementations, are never equal to a zone.
    /// </summary>
    public override bool Equals(object obj)
    {
      return obj is Zone z && Equals(z);
    }

    public static bool operator !=(Zone lhs, Zone rhs)
    {
      // Defined through == so both operators treat null the same way.
      return !(lhs == rhs);
    }

    /// <summary>
    /// Hashes only Uid, matching Equals so equal zones land in the same hash bucket.
    /// </summary>
    public override int GetHashCode()
    {
      var hasher =  HashCodeHelper.Initialize();
      hasher = hasher.Hash(Uid);
      return hasher.Value;
    }

    /// <summary>
    /// Orders by Index alone; a null argument throws because other.Index is read without a check.
    /// </summary>
    public int CompareTo(IZone other)
    {
      return Index.CompareTo(other.Index);
    }

    /// <summary>
    /// Serialized by member name rather than number. SetUsedProperties stores only input or used;
    /// unused is never stored and is what IsPropertyUsed returns for keys that are absent.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PropertyStatus
    {
      used,
      unused,
      input
    }

    /// <summary>
    /// Turns the expression into its NameOf key and looks it up. For example, after
    /// SetUsedProperties under NetRockVolume without GRVNet2GrossPctFill, x =&gt;
    /// x.Resources.NetRockVolume gives input and x =&gt; x.Resources.GrossRockVolume gives unused.
    /// </summary>
    public PropertyStatus IsPropertyUsed(System.Linq.Expressions.Expression<Func<ZoneResult, object>> expression)
    {
      var status = PropertyStatus.unused;
      // TryGetValue overwrites status with the enum default on a miss, so the explicit return
      // below is what guarantees unused for absent keys.
      if (PropertyStatuses.TryGetValue(Helpers.NameOf<ZoneResult>.Full(expression), out status))
        return status;

      return PropertyStatus.unused;
    }

    /// <summary>
    /// Rebuilds the status map in three passes: the rock-volume section chosen by evaluation
    /// method, then product entries, then CO2 entries. Dictionary.Add throws on a duplicate key, so
    /// any key that two branches able to run in the same call both add would raise an exception.
    /// </summary>
    public void SetUsedProperties() 
    {
      // Clearing first lets the method run again after settings change without Add failing on keys
      // from the last run.
      PropertyStatuses.Clear();

      // The three rock-volume branches are exclusive; the final else covers the AvD methods and
      // any other evaluation method.
      if (this.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.NetRockVolume)
      {
        // Under GRVNet2GrossPctFill the gross rock volume, percent fill and net-to-gross are
        // inputs and net rock volume is used. Under any other method, net rock volume itself is
        // the input and no gross keys are added.
        bool isGRV_Nets2Gross = (this.Volume.NetRockVolume.Method == NetRockVolumeMethod.GRVNet2GrossPctFill);

        if (isGRV_Nets2Gross)
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.GrossRockVolume), PropertyStatus.input);
        if (isGRV_Nets2Gross)
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.GrossOilRockVolume), PropertyStatus.used);
        if (isGRV_Nets2Gross)
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.GrossGasRockVolume), PropertyStatus.used);

        if (isGRV_Nets2Gross)
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.NetRockVolume), PropertyStatus.used);
        else
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.NetRockVolume), PropertyStatus.input);
          
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.NetOilRockVolume), PropertyStatus.used);
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.NetGasRockVolume), PropertyStatus.used);

        if (isGRV_Nets2Gross)
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.PercentFill), PropertyStatus.input);
        if (isGRV_Nets2Gross)
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetToGross), PropertyStatus.input);

        // Oil proportion is an input under every net rock volume method.
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilProportion), PropertyStatus.input);
      }
      else if (Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AreaXNet)
      {
        // These flags read the AreaXNet sub-model once; at most one net-pay flag can be true
        // because they compare the same enum field.
        bool isUseNumOfPayZones = this.Volume.AreaXNetPayRockVolume.UseNumOfPayZones;
        bool isNetPayMethod_Direct = (this.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.Direct);
        bool isNetPayMethod_GCF = (this.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.GCF);
        bool isNetPayMethod_LegacyGCF = (this.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.LegacyGCF);
        bool isNetPayMethod_AvDBased = (this.Volume.AreaXNetPayRockVolume.NetPayMethod == NetPayMethods.AvDBasedGCF);
        // Gross rock volume keys are added for any net-pay method except GCF and the enum's zero
        // value.
        bool isGrossRockVolumeUsed = this.Volume.AreaXNetPayRockVolume.NetPayMethod != default(NetPayMethods) && !isNetPayMethod_GCF;

        if (isGrossRockVolumeUsed)
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.GrossRockVolume), PropertyStatus.used);
        if (isGrossRockVolumeUsed)
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.GrossOilRockVolume), PropertyStatus.used);
        if (isGrossRockVolumeUsed)
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.GrossGasRockVolume), PropertyStatus.used);

        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.NetRockVolume), PropertyStatus.used);
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.NetOilRockVolume), PropertyStatus.used);
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.NetGasRockVolume), PropertyStatus.used);
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilProportion), PropertyStatus.input);

        // Under Calculated, productive area is derived from closed area and fill. Under Direct,
        // productive area is entered directly. With pay-zone counts, the per-zone array members
        // are used instead of the single values.
        if (this.Volume.AreaXNetPayRockVolume.AreaMethod == AreaMethods.Calculated)
        {
          // With pay-zone counts enabled, the array members carry the per-zone values and the
          // single-value members are not added.
          if (isUseNumOfPayZones)
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ClosedAreaArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.PercentFillArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ProductiveAreaArray), PropertyStatus.used);
          }
          else
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ClosedArea), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.PercentFill), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ProductiveArea), PropertyStatus.used);
          }
        }

        if (this.Volume.AreaXNetPayRockVolume.AreaMethod == AreaMethods.Direct)
        {
          if (isUseNumOfPayZones)
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ProductiveAreaArray), PropertyStatus.input);
          }
          else
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ProductiveArea), PropertyStatus.input);
          }
        }

        // The pay-zone count itself is an input only when pay-zone counts are in use.
        if (isUseNumOfPayZones)
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NumberOfPayZones), PropertyStatus.input);

        // GCF takes average net thickness and geometric correction factor as inputs, and net pay
        // is used.
        if (isNetPayMethod_GCF)
        { 
          if (isUseNumOfPayZones)
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AverageNetThicknessArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GeometricCorrectionFactorArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetPayArray), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AverageNetThicknessAggregate), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetPayAggregate), PropertyStatus.used);
          }
          else
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AverageNetThickness), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GeometricCorrectionFactor), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgNetPay), PropertyStatus.used);
          }
        }

        // LegacyGCF takes geometric correction factor, net-to-gross and gross pay as inputs; net
        // pay and average gross pay are used.
        if (isNetPayMethod_LegacyGCF)
        {
          if (isUseNumOfPayZones)
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GeometricCorrectionFactorArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetToGrossArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetPayArray), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetPayAggregate), PropertyStatus.used);

            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GrossPayArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgGrossPayArray), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GrossPayAggregate), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgGrossPayAggregate), PropertyStatus.used);
          }
          else
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GeometricCorrectionFactor), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetToGross), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgNetPay), PropertyStatus.used);

            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GrossPay), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgGrossPay), PropertyStatus.used);
          }
        }

        // AvDBasedGCF takes depths, geometric correction factor, gross reservoir and net-to-gross
        // as inputs; gross pay, net pay and column height are used. Fluid contacts follow,
        // depending on the primary products.
        if (isNetPayMethod_AvDBased)
        {
          if (isUseNumOfPayZones)
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GrossReservoirAggregate), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GeometricCorrectionFactorArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CrestalDepthArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.MaximumSpillPointArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GrossPayAggregate), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgGrossPayAggregate), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetPayArray), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetPayAggregate), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ColumnHeightArray), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ColumnHeightAggregate), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetToGrossArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GrossReservoirArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GrossPayArray), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgGrossPayArray), PropertyStatus.used);
          }
          else
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GeometricCorrectionFactor), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CrestalDepth), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.MaximumSpillPoint), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgNetPay), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GrossPay), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgGrossPay), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GrossReservoir), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetToGross), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ColumnHeight), PropertyStatus.used);
          }

          // Only one of the three product cases applies; oil-only adds the oil-water contact,
          // gas-only the gas-water contact, and oil-and-gas both oil-water and gas-oil contacts.
          // Any other product mix adds no contact keys.
          if (Products.IsPrimaryOilOnly(this.ProductIdentification.Products))
          {
            if (isUseNumOfPayZones)
            {
              PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilWaterContactArray), PropertyStatus.used);
            }
            if (!isUseNumOfPayZones)
            {
              PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilWaterContact), PropertyStatus.used);
            }
          }
          else if (Products.IsPrimaryGasOnly(this.ProductIdentification.Products))
          {
            if (isUseNumOfPayZones)
            {
              PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GasWaterContactArray), PropertyStatus.used);
            }
            if (!isUseNumOfPayZones)
            {
              PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GasWaterContact), PropertyStatus.used);
            }
          }
          else if (Products.IsPrimaryOilAndGas(this.ProductIdentification.Products))
          {
            if (isUseNumOfPayZones)
            {
              PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilWaterContactArray), PropertyStatus.used);
            }
            if (isUseNumOfPayZones)
            {
              PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GasOilContactArray), PropertyStatus.used);
            }

            if (!isUseNumOfPayZones)
            {
              PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilWaterContact), PropertyStatus.used);
            }
            if (!isUseNumOfPayZones)
            {
              PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GasOilContact), PropertyStatus.used);
            }
          }
        }


        // Direct takes net pay as an input; with pay zones the per-zone array is the input and its
        // aggregate is used.
        if (isNetPayMethod_Direct)
        {
          if (isUseNumOfPayZones)
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetPayArray), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetPayAggregate), PropertyStatus.used);
          }
          else
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgNetPay), PropertyStatus.input);
          }
        }
      }
      else
      {
        // AvDGRV gets a short list of keys; the other AvD methods also get productive area, gross
        // interval, geometric correction factor and gross pay.
        bool isFillMethodHasGRV = (this.Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDGRV);
        bool isAvDOptionGRV = (Volume.AvDRockVolume.Options.WaterContactSample == AvDOptionsTypes.WaterContactSample.GRV);
        bool isAvDOptionContactsColumnHeight = (Volume.AvDRockVolume.Options.WaterContactSample == AvDOptionsTypes.WaterContactSample.ContactsColumnHeight);

        // All six rock volume results are used under every AvD method.
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.GrossRockVolume), PropertyStatus.used);
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.GrossOilRockVolume), PropertyStatus.used);
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.GrossGasRockVolume), PropertyStatus.used);
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.NetRockVolume), PropertyStatus.used);
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.NetOilRockVolume), PropertyStatus.used);
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Resources.NetGasRockVolume), PropertyStatus.used);

        if (isFillMethodHasGRV)
        {
          // Column height is an input only when the water-contact sample option is ColumnHeight,
          // and percent fill only when it is PercentFill. For example, PercentFill makes percent
          // fill an input and column height used.
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ColumnHeight), (this.Volume.AvDRockVolume.Options.WaterContactSample == AvDOptionsTypes.WaterContactSample.ColumnHeight ? PropertyStatus.input : PropertyStatus.used));
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetToGross), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.PercentFill), (this.Volume.AvDRockVolume.Options.WaterContactSample == AvDOptionsTypes.WaterContactSample.PercentFill ? PropertyStatus.input : PropertyStatus.used));
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgNetPay), PropertyStatus.used);
        }
        else
        {
          // Productive area is an input only when the water-contact option is the enum's default
          // value. Gross interval is an input only for AvDTopDepth.
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ProductiveArea), (Volume.AvDRockVolume.Options.WaterContactSample == default(AvDOptionsTypes.WaterContactSample) ? PropertyStatus.input : PropertyStatus.used));
          // Gross interval is an input under AvDTopDepth and used under AvDTopAndBaseDepth and
          // AvDGRV.
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GrossInterval), (Volume.RockVolumeEvaluationMethod == VolumeEvaluationMethod.AvDTopDepth ? PropertyStatus.input : PropertyStatus.used));
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.NetToGross), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ColumnHeight), (this.Volume.AvDRockVolume.Options.WaterContactSample == AvDOptionsTypes.WaterContactSample.ColumnHeight ? PropertyStatus.input : PropertyStatus.used));
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.PercentFill), (this.Volume.AvDRockVolume.Options.WaterContactSample == AvDOptionsTypes.WaterContactSample.PercentFill ? PropertyStatus.input : PropertyStatus.used));
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GeometricCorrectionFactor), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgNetPay), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GrossPay), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.AvgGrossPay), PropertyStatus.used);
        }

        // With the Contacts option, the three contacts are inputs and oil proportion is used; with
        // any other option the roles swap.
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilProportion), (Volume.AvDRockVolume.Options.WaterContactSample == AvDOptionsTypes.WaterContactSample.Contacts ? PropertyStatus.used : PropertyStatus.input));
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilWaterContact), (Volume.AvDRockVolume.Options.WaterContactSample == AvDOptionsTypes.WaterContactSample.Contacts ? PropertyStatus.input : PropertyStatus.used));
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GasWaterContact), (Volume.AvDRockVolume.Options.WaterContactSample == AvDOptionsTypes.WaterContactSample.Contacts ? PropertyStatus.input : PropertyStatus.used));
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GasOilContact), (Volume.AvDRockVolume.Options.WaterContactSample == AvDOptionsTypes.WaterContactSample.Contacts ? PropertyStatus.input : PropertyStatus.used));
      }

      // Product flags are read from the product list and surface-loss settings; the keys below
      // depend only on them, not on the rock-volume method.
      bool isOil = Products.HasPrimaryOil(ProductIdentification.Products);
      bool isGas = Products.HasPrimaryGas(ProductIdentification.Products);
      bool isCondensate = false;
      bool isSolutionGas = ProductIdentification.Products.Contains(Products.SolutionGas);
      bool isCondensateFromFreeGas = ProductIdentification.Products.Contains(Products.CondensateFromFreeGas);
      bool isCondensateFromSolutionGas = ProductIdentification.Products.Contains(Products.CondensateFromSolutionGas);
      bool isShrinkage = ProductIdentification.CondensateShrinkage;
      bool isFuelFlared = ProductIdentification.SurfaceLossFuelFlared;
      bool isInerts = ProductIdentification.SurfaceLossInerts;
      bool isOilOrCondensate = isOil || isCondensateFromFreeGas || isCondensateFromSolutionGas;
      bool isFree_SolnGas = isGas || isSolutionGas;
      bool isCO2 = Products.HasCO2(ProductIdentification.Products);

      // Recoverable and in-place results are added separately for oil and gas, so a zone with both
      // gets all four.
      if (isOil)
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilRecoverable), PropertyStatus.used);
      if (isGas)
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GasRecoverable), PropertyStatus.used);
      if (isOil)
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilInPlace), PropertyStatus.used);
      if (isGas)
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GasInPlace), PropertyStatus.used);
      // Porosity and saturation keys are added only for zones without CO2; CO2 zones get
      // CO2Porosity instead.
      if (!isCO2)
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ReservoirPorosity), PropertyStatus.input);
      if (!isCO2)
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ReservoirHCSaturation), PropertyStatus.input);
      if (!isCO2)
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.ReservoirWaterSaturation), PropertyStatus.used);
      // Formation volume factor and oil recovery efficiency are inputs for oil; gas expansion
      // factor and gas recovery efficiency for gas.
      if (isOil && !isCondensate)
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FormationVolumeFactor), PropertyStatus.input);
      if (isOil && !isCondensate)
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilRecoveryEfficiency), PropertyStatus.input);
      if (isGas && !isCondensate)
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GasExpansionFactor), PropertyStatus.input);
      if (isGas && !isCondensate)
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.GasRecoveryEfficiency), PropertyStatus.input);
      // Surface-loss inputs follow their own switches in the product identification, independent
      // of the product types.
      if (isFuelFlared)
      {
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.SurfaceLossFuelFlared), PropertyStatus.input);
      }
      if (isInerts)
      {
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.SurfaceLossInerts), PropertyStatus.input);
      }
      // Solution-gas and condensate-from-solution-gas inputs need oil as well as the product
      // entry; shrinkage additionally needs the shrinkage switch.
      if (isOil & isSolutionGas)
      {
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.SolutionGasGOR), PropertyStatus.input);
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.SolutionGasRecoveryEfficiency), PropertyStatus.input);
      }
      if (isOil & isCondensateFromSolutionGas)
      {
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CondensateFromSolutionGas), PropertyStatus.input);
      }
      if (isOil & isShrinkage & isCondensateFromSolutionGas)
      {
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.SolutionGasShrinkage), PropertyStatus.input);
      }
      // Free-gas condensate inputs need gas as well as the product entry; shrinkage additionally
      // needs the shrinkage switch.
      if (isGas & isCondensateFromFreeGas)
      {
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CondensateYield), PropertyStatus.input);
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CondensateRecoveryEfficiency), PropertyStatus.input);
      }
      if (isGas & isShrinkage & isCondensateFromFreeGas)
      {
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FreeGasShrinkage), PropertyStatus.input);
      }

      // CO2 YIELD MODELS
      if (isCO2)
      {
        // CO2 zones always take CO2 porosity as an input and use the storage yield; the remaining
        // keys depend on the storage method.
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2Porosity), PropertyStatus.input);
        PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2StorageYield), PropertyStatus.used);

        // For the saline open-system and brine-filled-trap methods, the storage efficiency method
        // decides which efficiency terms are inputs. Storage efficiency is an input with one
        // parameter and computed from two or four component inputs otherwise.
        if (Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.SalineAquiferOpenSystem
          || Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.BrineFilledTrap)
        {
          // ===== StorageEfficiencyMethod =====
          if (Yield.CO2Yield.StorageEfficiencyMethod == StorageEfficiencyType.oneParameter)
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.StorageEfficiency), PropertyStatus.input);
          }
          if (Yield.CO2Yield.StorageEfficiencyMethod == StorageEfficiencyType.twoParameters)
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.StorageEfficiency), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.MicroscopicDisplacementEfficiency), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.VolumetricAndDisplacementEfficiency), PropertyStatus.input);
          }
          if (Yield.CO2Yield.StorageEfficiencyMethod == StorageEfficiencyType.fourParameters)
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.VolumetricAndDisplacementEfficiency), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.StorageEfficiency), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.MicroscopicDisplacementEfficiency), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.VerticalDisplacementEfficiency), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.HorizontalDisplacementEfficiency), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Accessibility), PropertyStatus.input);
          }
        }
        // For the enhanced-recovery and depleted-reservoir methods, volumetric and displacement
        // efficiency is either a single input or computed from vertical, horizontal and
        // accessibility inputs.
        if (Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.CO2EnhancedOilRecovery ||
          Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.DepletedOilReservoirResidualOilZone ||
          Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.DepletedGasReservoirResidualGasZone)
        {
          if (Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod == VolumetricAndDisplacementEfficiencyType.oneParameter)
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.VolumetricAndDisplacementEfficiency), PropertyStatus.input);
          }
          if (Yield.CO2Yield.VolumetricAndDisplacementEfficiencyMethod == VolumetricAndDisplacementEfficiencyType.threeParameters)
          {
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.VolumetricAndDisplacementEfficiency), PropertyStatus.used);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.VerticalDisplacementEfficiency), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.HorizontalDisplacementEfficiency), PropertyStatus.input);
            PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.Accessibility), PropertyStatus.input);
          }
        }

        // Each storage method below adds its own block; CO2 density is an input for every method
        // except the depleted gas one.
        if (Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.SalineAquiferOpenSystem)
        {
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2Density), PropertyStatus.input);
        }
        // The saline closed-system method needs compressibility and pressure inputs; pore
        // compressibility is used. It adds no efficiency keys from the blocks above.
        if (Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.SalineAquiferClosedSystem)
        {
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2Density), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.WaterCompressibility), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.BulkRockCompressibility), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.PoreCompressibility), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.InitialReservoirPressure), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalReservoirPressure), PropertyStatus.input);
        }

        if (Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.BrineFilledTrap)
        {
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2Density), PropertyStatus.input);
        }

        // Enhanced oil recovery and depleted oil reservoir add the same keys except that only
        // enhanced oil recovery adds the incremental oil recovery efficiency input.
        if (Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.CO2EnhancedOilRecovery)
        {
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2Density), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalWaterSaturation), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.InitialOilSaturation), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilSwellingFactor), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.IncrementalOilRecoveryEfficiency), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalBrineCO2Concentration), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalOilCO2Concentration), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalCO2Saturation), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalOilSaturation), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2TrappedInPores), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2DissolvedInOil), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2DissolvedInBrine), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.TotalTrappedAndDissolvedCO2), PropertyStatus.used);
        }

        if (Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.DepletedOilReservoirResidualOilZone)
        {
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2Density), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalWaterSaturation), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.InitialOilSaturation), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OilSwellingFactor), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalBrineCO2Concentration), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalOilCO2Concentration), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalCO2Saturation), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalOilSaturation), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2TrappedInPores), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2DissolvedInOil), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2DissolvedInBrine), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.TotalTrappedAndDissolvedCO2), PropertyStatus.used);
        }

        // Depleted gas reservoirs use gas saturation and compressibility factors instead of oil
        // terms, and storage efficiency is used rather than an input.
        if (Yield.CO2Yield.CO2_Method == ProductTypes.CO2InjectionStorageMethod.DepletedGasReservoirResidualGasZone)
        {
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2Density), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalWaterSaturation), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalCO2Saturation), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalGasSaturation), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalBrineCO2Concentration), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.OriginalGasCompressibilityFactor), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2CompressibilityFactor), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.FinalReservoirPressure), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.InitialReservoirPressure), PropertyStatus.input);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.StorageEfficiency), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2TrappedInPores), PropertyStatus.used);
          PropertyStatuses.Add(Helpers.NameOf<ZoneResult>.Full(x => x.CO2DissolvedInBrine), PropertyStatus.used);
        }
      }
    }
  }
}
