/*
 * Abstract base for an application host that holds its licence, IoC container, JSON serializer,
 * configuration and portfolio collection. The constructor records the name and licence and
 * publishes the instance through _LognormalApp.Initialize. Initialize must run before use and
 * works in a fixed order: it checks out the licence (except under a unit-test runner), builds the
 * container, creates the serializer whose contract resolver reads that container, passes the
 * serializer to the loader behind the portfolio collection, fetches the configuration, and then
 * runs app-specific setup. Dispose checks the licence back in at most once.
 */
using System;
using System.Runtime;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Log = NLog.LogManager;

using ZenmeTix.Helpers;
using ZenmeTix.Json;
using ZenmeTix.IO;
using ZenmeTix.Licensing;
using ZenmeTix.TinyIoC;
using ZenmeTix.Utility;

namespace ZenmeTix
{
    public abstract class App<TPortfolio,TConfig> : IApp<TPortfolio,TConfig> 
        where TPortfolio : class, IPortfolio
        where TConfig : IApplicationConfiguration
    {
        #region Properties

        public string SaveFileExtension { get; protected set; } = "txt";

        protected App(string appName, ILicense license)
        {
            Name = appName;
            License = license;

            SupportEmail = "techsupport@vendor.example";

            // Runs in the base constructor, before any derived constructor body, so Current refers
            // to this object from then on even though Initialize has not run yet.
            _LognormalApp.Initialize(this);
        }

        public string Name
        {
            get;
            protected set;
        }

        public string AppVersion
        {
            get;
            protected set;
        }

        public string SupportEmail
        {
            get;
            protected set;
        }

        public TinyIoCContainer Container
        {
            get;
            private set;
        }

        public JsonSerializer Serializer
        {
            get;
            private set;
        }

        public ILicense License
        {
            get;
            protected set;
        }

        public TConfig Config
        {
            get;
            private set;
        }
        IApplicationConfiguration IApp.Config
        {
            get
            {
                return this.Config;
            }
        }


        #endregion

        #region Portfolios

        public IPortfolioCollection<TPortfolio> Portfolios { get; private set; }

        IPortfolioCollection IApp.Portfolios => Portfolios;

        public void SetLicense(ILicense license)
        {
            License = license;
        }

        /// <summary>
        /// Must be called before using the app.
        /// </summary>
        public void Initialize()
        {
            // Under a unit-test runner the licence is neither required nor checked out. Otherwise
            // a null License throws here, before anything is built.
            if(!ModeDetector.InUnitTestRunner())
            {
                Ensure.ArgumentNotNull(License, "License");
                // Takes one unit from the licence; Dispose(true) later returns it with CheckIn.
                License.CheckOut(1);
            }

            // Must come before GetSerializer, because the contract resolver is built from
            // Container; swapping the order would hand it a null container on first run.
            BuildApplicationContainer();
            
            Serializer = GetSerializer();
            // Subclasses get the serializer configured just above, so loaded portfolios are
            // deserialized through the IoC-aware resolver.
            IPortfolioLoader<TPortfolio> loader = GetLoader(Serializer);
            Portfolios = new PortfolioCollection<TPortfolio>(loader);
            // Config is fetched only after Container, Serializer and Portfolios are set, so a
            // GetConfig override can use any of them.
            Config = GetConfig();
            InitializeApp();
        }

        #endregion

        #region Context

        protected abstract IPortfolioLoader<TPortfolio> GetLoader(JsonSerializer serializer);

        protected abstract TConfig GetConfig();

        #endregion

        #region IoC

        private void BuildApplicationContainer()
        {
            TinyIoCContainer localContainer = new TinyIoCContainer();
            ConfigureApplicationContainer(localContainer);
            // Container is assigned only after registration finishes, so a registration that
            // throws leaves the previous Container (null on first run) in place.
            Container = localContainer;
        }

        protected virtual void ConfigureApplicationContainer(TinyIoCContainer container)
        {
            Registrations.RegisterTypes(container);
        }

        protected virtual JsonSerializer GetSerializer()
        {
            // Reuses the existing Serializer when Initialize runs again, so callers holding the
            // old serializer keep a live one; only the first run creates a new one.
            JsonSerializer serializer = Serializer ?? new JsonSerializer();

            // if the serializer isn't using the IContractResolver, use it.
            if (serializer.ContractResolver is DefaultContractResolver)
            {
                // The check matches DefaultContractResolver and any type derived from it. Such a
                // resolver is replaced with one that resolves through the current Container; a
                // resolver of any other type set by an override is kept.
                serializer.ContractResolver = new IoCContractResolver(Container);
            }

            return serializer;
        }

        #endregion

        #region Initialization

        protected virtual void InitializeApp()
        {
            // The temp folder is created first so the cleanup below has a path to work on.
            ZenmeTixEnvironment.Current.EnsureTempPath();
            
            // delete any temporary files remaining from last time.
            // N.B. do not be tempted to move this to Dispose/Destructor, as nothing is
            // guaranteed when .NET app crashes, and temporary files would persist.
            ZenmeTixEnvironment.Current.DeleteTempFiles();
        }
        #endregion

        #region IDisposable
        #region Fields

        /// <summary>
        /// Guards Dispose(bool) so the licence is checked in at most once, however many times
        /// Dispose is called.
        /// </summary>
        private bool disposedValue = false;

        #endregion

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only on explicit disposal. A null licence is tolerated here, unlike in
                    // Initialize.
                    License?.CheckIn();
                }
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion


        /// <summary>
        /// Sealed so derived apps keep reference equality, the default hash code and the default
        /// ToString.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public sealed override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public sealed override string ToString()
        {
            return base.ToString();
        }
    }
}
