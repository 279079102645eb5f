using System.Collections.Generic;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// Application settings with the distributions allowed by name, the default correlations and
    /// the random sequence option, as read from the configuration file.
    /// </summary>
    public class MonteCarloApplicationConfiguration : ApplicationConfiguration, IMonteCarloApplicationConfiguration
    {
        protected MonteCarloApplicationConfiguration()
            : base()
        {
        }

        /// <inheritdoc />
        public RandomNumberSequenceGenerationOptions RandomNumberSequenceOption { get; set; }

        /// <inheritdoc />
        public IDictionary<string, DistributionInfo> AllowedDistributions { get; set; } = new Dictionary<string, DistributionInfo>();

        /// <inheritdoc />
        public IList<CorrelationDefinition> CorrelationDefinitions { get; set; } = new List<CorrelationDefinition>();

        /// <inheritdoc />
        public CorrelationOptions CorrelationOptions { get; set; } = new CorrelationOptions();
    }
}
