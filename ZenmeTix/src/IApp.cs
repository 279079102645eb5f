using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using ZenmeTix.Licensing;
using ZenmeTix.TinyIoC;

namespace ZenmeTix
{
    /// <summary>
    /// The running application: its name, licence, container, serializer, configuration and open
    /// portfolios.
    /// </summary>
    public interface IApp
    {
        string Name { get; }
        string AppVersion { get; }
        string SupportEmail { get; }
        string SaveFileExtension { get; }
        TinyIoCContainer Container { get; }
        JsonSerializer Serializer { get; }
        ILicense License { get; }
        IApplicationConfiguration Config { get; }
        IPortfolioCollection Portfolios { get; }

        void SetLicense(ILicense license);

        /// <summary>
        /// Must be called before using the app.
        /// </summary>
        void Initialize();
    }

    /// <summary>
    /// An app with its own portfolio and configuration types; disposing it checks the licence in.
    /// </summary>
    public interface IApp<TPortfolio, TConfig> : IApp, System.IDisposable
        where TPortfolio : class, IPortfolio
        where TConfig : IApplicationConfiguration
    {
        new TConfig Config { get; }
        new IPortfolioCollection<TPortfolio> Portfolios { get; }
    }

    /// <summary>
    /// The unit settings of a configuration.
    /// </summary>
    public interface IUnitsConfig
    {
        bool P10IsLargerValue { get; }
        IUnitOfMeasurementCollection Units { get; }
        EquivalentUnit EquivalentUnit { get; }
    }

    public interface IApplicationConfiguration : IUnitsConfig, INotifyPropertyChanged
    {
        IFeatureFlagCollection FeatureFlags { get; }
        IProductList DefaultProducts { get; }
        IDictionary<Product, UnitOfMeasurement> ProductUnitOfMeasurementMap { get; }
    }

    public interface IFeatureFlag
    {
        bool IsEnabled { get; }
    }

    /// <summary>
    /// Feature flags by key; an unknown key gives the default flag.
    /// </summary>
    public interface IFeatureFlagCollection
    {
        IFeatureFlag this[string key] { get; set; }
        IFeatureFlag Default { get; set; }
    }
}
