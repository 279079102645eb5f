/*
 * Nested types derive from or implement the Monte Carlo app, portfolio, book, book collection and
 * configuration types, so the design-time properties of this partial class have concrete objects
 * to return. The classes add little of their own: the app supplies a name, an environment and a
 * default configuration, the portfolio a fixed path, and the config and collection types take
 * everything from their bases.
 */
using System;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;

namespace ZenmeTix.Wpf
{
    public static partial class DesignTime
    {
        /// <summary>
        /// Closes Book&lt;T&gt; over itself so that members typed by the generic parameter return
        /// DesignTimeBook; the constructor hands name, portfolio and the optional uid straight to
        /// the base.
        /// </summary>
        public class DesignTimeBook : Book<DesignTimeBook>
        {
            public DesignTimeBook(string name, IPortfolio portfolio, Guid? uid = null) : base(name, portfolio, uid)
            {
            }

            public override DesignTimeBook Copy()
            {
                throw new NotImplementedException();
            }

            public override ValidationResult Validate()
            {
                throw new NotImplementedException();
            }
        }

        private class DesignTimePortfolioConfig : MonteCarloPortfolioConfig
        {
        }

        private class DesignTimeBookCollection : BookCollection<DesignTimeBook>
        {
            public DesignTimeBookCollection()
            : base()
            {
            }
        }

        private class DesignTimeApp : MonteCarloApp<DesignTimePortfolio, DesignTimeAppConfig>
        {
            /// <summary>
            /// Passes a fixed name and null for the second base argument; GetConfig below supplies
            /// a new DesignTimeAppConfig with default values on each call.
            /// </summary>
            public DesignTimeApp() : base("Design Time App", null)
            {
            }

            /// <summary>
            /// A new environment object is built from the app's Name on each read, so two reads
            /// give two separate instances.
            /// </summary>
            public IO.IEnvironment Environment => new IO.ZenmeTixEnvironment(Name);

            protected override Newtonsoft.Json.JsonSerializer GetSerializer()
            {
                throw new System.NotImplementedException();
            }

            protected override IPortfolioLoader<DesignTimePortfolio> GetLoader(Newtonsoft.Json.JsonSerializer serializer)
            {
                throw new System.NotImplementedException();
            }

            protected override DesignTimeAppConfig GetConfig()
            {
                return new DesignTimeAppConfig();
            }
        }

        private class DesignTimeAppConfig : MonteCarloApplicationConfiguration
        {

        }

        private class DesignTimePortfolio : IMonteCarloPortfolio, IPortfolio
        {
            /// <summary>
            /// Reads always return the same fixed path, and assignments are discarded, so the value
            /// cannot change.
            /// </summary>
            public string Path
            {
                get => @"C:\Design-time";
                set { }
            }

            public Guid Uid { get; } = Guid.Empty;

            IPortfolioConfig IPortfolio.Config => throw new NotImplementedException();

            IMonteCarloPortfolioConfig IMonteCarloPortfolio.Config => throw new NotImplementedException();

            public IDistributionMap Distributions => throw new NotImplementedException();

            public bool TrySaveToDisk(string path, Newtonsoft.Json.JsonSerializer serializer)
            {
                throw new NotImplementedException();
            }

            public IPortfolio Anonymize()
            {
                throw new NotImplementedException();
            }

            public IPortfolioData Data => throw new NotImplementedException();

            public ICorrelationList Correlations => throw new NotImplementedException();
        }
    }
}
