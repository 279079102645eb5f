/*
 * Holds application-wide settings (feature flags, units, a default product list and a
 * product-to-unit map), starting with empty collections and P10IsLargerValue set to true. The
 * constructor is protected, so instances come only from subclasses, which can reassign
 * DefaultProducts and raise PropertyChanged through RaisePropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ZenmeTix.Annotations;
using ZenmeTix.Units;
using Newtonsoft.Json;

namespace ZenmeTix
{
  /// <inheritdoc />
  public class ApplicationConfiguration : IApplicationConfiguration
  {
    /// <inheritdoc />
    protected ApplicationConfiguration()
    {
      FeatureFlags         = new FeatureFlagCollection();
      Units                = new UnitOfMeasurementCollection();
      P10IsLargerValue     = true;
      DefaultProducts = Products.DefaultProductList;
    }

    /// <inheritdoc />
    public IFeatureFlagCollection FeatureFlags { get; }

    /// <inheritdoc />
    public bool P10IsLargerValue { get; set; }

    /// <inheritdoc />
    public IUnitOfMeasurementCollection Units { get; }

    /// <inheritdoc />
    public EquivalentUnit EquivalentUnit { get; }

    /// <inheritdoc />
    [NotNull]
    [JsonProperty]
    public IProductList DefaultProducts { get; protected set; }
    
    /// <inheritdoc />
    public virtual IDictionary<Product, UnitOfMeasurement> ProductUnitOfMeasurementMap { get; } = new Dictionary<Product, UnitOfMeasurement>();

    #region PropertyChanged

    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Each invocation reads the current PropertyChanged delegate, so handlers added after the
    /// lambda was fetched still run, and with no subscribers the call does nothing.
    /// </summary>
    protected System.Action<PropertyChangedEventArgs> RaisePropertyChanged => args => PropertyChanged?.Invoke(this, args);

    #endregion
  }
}
