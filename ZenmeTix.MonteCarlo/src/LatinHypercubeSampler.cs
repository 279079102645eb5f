using System;
using System.Collections.Generic;
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo.Distributions;
using MathNet.Numerics.Distributions;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// Class which performs latin hypercube sampling to produce an unbiased estimate of the expected probability
    /// distribution.  Unlike monte carlo sampling which relies on sampling a random distribution, Latin Hypercube sampling
    /// evenly distributes its samples across the probabilty distribution
    ///
    /// See <see href="https://en.wikipedia.org/wiki/Latin_hypercube_sampling">Wiki Article</see>
    /// for sampling info.
    /// </summary>
    public class LatinHypercubeSampler
    {

        #region Ctor && Privates

        public LatinHypercubeSampler(IContinuousDistribution distribution)
        {
            Ensure.ArgumentNotNull(distribution, nameof(distribution));
            Distribution = distribution;

        }


        private Func<double, double> _invCumDistFunc;

        #endregion

        #region Floating Parameters
        private IContinuousDistribution _Distribution;
        public IContinuousDistribution Distribution
        {
            get { return _Distribution; }
            set
            {
                _Distribution = value;
                _invCumDistFunc = InverseCumulativeDistribution.ForDistribution(_Distribution);
            }
        }

        private int _SegmentCount;
        public int SegmentCount
        {
            get { return _SegmentCount; }
            set
            {
                _SegmentCount = value;
                SegmentSize = 1.0 / (_SegmentCount);
            }
        }

        public double SegmentSize { get; private set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Main Sampling implementation for the algorithm
        /// Code taken from the following article.
        /// 
        /// http://www.healthknowledge.org.uk/e-learning/statistics/5-modelling/7-latin-hypercube-sampling
        /// </summary>
        /// <returns></returns>
        public IEnumerable<double> Sample()
        {
            for (int i = 0; i < SegmentCount; i++)
            {
                double r = i * SegmentSize + 0.5 * SegmentSize;
                yield return _invCumDistFunc(r);
            }
        }

        #endregion
    }
}
