using ZenmeTix.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// Applies correlations to a collection of <see cref="IVariable"/> instances and
    /// facilitates sampling and updating those <see cref="IVariable"/> instances.
    /// </summary>
    /// <remarks>
    /// This produces random samples using copulas which build joint random sample distributions
    /// from target distributions and random numbers while sampling and preserving the target distributions and
    /// the correlation amongst them.
    /// </remarks>
    public class VariableSamplerAndUpdater : IVariableSamplerAndUpdater
    {
        private readonly IMonteCarloApplicationConfiguration _config;
        private bool _isPrepared;
        private readonly Func<ICorrelation, Random> _randomProvider;

        /// <summary>
        /// Passes null for the correlation and variables, which the main constructor turns into
        /// empty collections.
        /// </summary>
        public VariableSamplerAndUpdater(
            IMonteCarloApplicationConfiguration config,
            Func<ICorrelation, Random> randomProvider = null)
            : this((ICorrelationList)null, null, config, randomProvider)
        {
        }

        /// <summary>
        /// Constructs an instance of a <see cref="VariableSamplerAndUpdater"/>.
        /// </summary>
        /// <param name="correlation">The correlation which correlated data must adhere to.</param>
        /// <param name="variables">The<see cref="Variable"/> collection to analyze.</param>
        /// <param name="config">Configuration settings for the analysis engine.</param>
        /// <param name="randomProvider">
        /// Provides a <see cref="Random"/> instance to consume in sampling. If this is null,
        /// the engine will use the shared <see cref="MoreMath.Distributions"/> instance.
        /// </param>
        public VariableSamplerAndUpdater(
            ICorrelation correlation,
            IList<IVariable> variables,
            IMonteCarloApplicationConfiguration config,
            Func<ICorrelation, Random> randomProvider = null)
            : this(new CorrelationList { correlation }, variables, config, randomProvider)
        {
        }

        /// <summary>
        /// Constructs an instance of a <see cref="VariableSamplerAndUpdater"/>.
        /// </summary>
        /// <param name="correlations">The correlations which correlated data must adhere to.</param>
        /// <param name="variables">The<see cref="Variable"/> collection to analyze.</param>
        /// <param name="config">Configuration settings for the analysis engine.</param>
        /// <param name="randomProvider">
        /// Provides a <see cref="Random"/> instance to consume in sampling. If this is null,
        /// the engine will use the shared <see cref="MoreMath.Distributions"/> instance.
        /// </param>
        public VariableSamplerAndUpdater(
            ICorrelationList correlations,
            IList<IVariable> variables,
            IMonteCarloApplicationConfiguration config,
            Func<ICorrelation, Random> randomProvider = null)
        {
            // Null collections become empty ones, so preparing and sampling never have to check
            // for null.
            Correlations = correlations ?? new CorrelationList();
            Variables = variables ?? new List<IVariable>();

            // A null config is allowed and is treated as correlations being disabled.
            _config = config;
            _randomProvider = randomProvider;
        }

        public ICorrelationList Correlations { get; }
        public IList<IVariable> Variables { get; }

        private readonly List<ICorrelatedVariables> _correlatedVariables = new List<ICorrelatedVariables>();
        private readonly List<IVariable> _uncorrelatedVariables = new List<IVariable>();

        /// <summary>
        /// Prepares all the <see cref="IVariable"/> instances for sampling.
        /// </summary>
        public void PrepareForSampling()
        {
            _uncorrelatedVariables.Clear();
            _correlatedVariables.Clear();

            // Every variable starts as uncorrelated, and only variables taken into a working
            // copula are removed.
            _uncorrelatedVariables.AddRange(Variables);

            // Corr engine may not be enabled but could still be prepared so it is not invalid when 
            // different then configured sampling types configured.
            if (_config?.CorrelationOptions?.CorrelationsAreEnabled != true)
            {
                _isPrepared = true;
                return;
            }

            // Correlations are applied in list order and each one claims only variables still left
            // over. A variable named by two correlations therefore belongs to the first one that
            // builds its copula.
            foreach (var correlation in Correlations
                .Where(x => x.IsEnabled && x.Parameters.Count() > 0))
            {
                var (correlated, uncorrelated) = classifyVariables(correlation, _uncorrelatedVariables);

                if (correlated.Count > 0)
                {
                    var cv = new CorrelatedVariables(correlation, correlated);

                    _correlatedVariables.Add(cv);

                    // A null random provider passes null to BuildCopula.
                    if (!cv.BuildCopula(_randomProvider?.Invoke(correlation)))
                    {
                        // If the copula cannot be built, its variables stay uncorrelated and are
                        // sampled on their own.
                        _correlatedVariables.Remove(cv);
                    }
                    else
                    {
                        correlated.ForEach(v => _uncorrelatedVariables.Remove(v));
                    }
                }
            }

            _isPrepared = true;
        }

        public void SampleAndUpdate()
        {
            if (!_isPrepared)
            {
                throw new InvalidOperationException("You must call PrepareForSampling before attempting to sample and update.");
            }

            // Correlated groups are sampled before independent variables on every call.
            _correlatedVariables.ForEach(cv => cv.SampleAndUpdate());
            _uncorrelatedVariables.ForEach(v => v.SampleAndUpdate());
        }

        private (
            IList<IVariable> correlated,
            IList<IVariable> uncorrelated) classifyVariables(ICorrelation correlation, IList<IVariable> source)
        {
            var resultsCorrelated = new List<IVariable>();
            var resultsUncorrelated = new List<IVariable>();
            foreach (var variable in source)
            {
                // Variables are matched to parameters by comparing data paths built from their
                // property expressions.
                if (correlation.Parameters.Any(x => x.DataPath.Equals((DataPath)variable.PropertyExpression)))
                {
                    resultsCorrelated.Add(variable);
                }
                else
                {
                    resultsUncorrelated.Add(variable);
                }
            }
            return (resultsCorrelated, resultsUncorrelated);
        }
    }
}
