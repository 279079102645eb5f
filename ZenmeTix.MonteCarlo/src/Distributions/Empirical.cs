/*
 * Turns an empirical table into a continuous distribution. The constructor sorts the value and
 * probability pairs by value, builds a cumulative probability for each value and derives
 * interpolation knots from them. InverseCumulativeDistribution reads the table by the chosen
 * interpolation method and drives Sample, Median and the moments, which are integrated over 2000
 * quantiles. CumulativeDistribution maps values back to probabilities, and Density is its
 * numerical derivative.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;
using ZenmeTix.Helpers;

namespace ZenmeTix.MonteCarlo.Distributions
{
    /// <summary>
    /// A distribution given by a table of values and their probabilities, weights or cumulative
    /// probabilities (see <see cref="EmpiricalParameters"/>). Stepwise and closest-value tables
    /// only ever give the listed values; linear and logarithmic tables interpolate between them.
    /// </summary>
    public class Empirical : IContinuousDistribution
    {
        /// <summary>
        /// Midpoint steps for moment: the quantiles read are 0.00025, 0.00075, and so on up to
        /// 0.99975.
        /// </summary>
        private const int IntegrationSteps = 2000;

        private readonly double[] _values;
        private readonly double[] _cumulative;
        private readonly double[] _knots;
        private readonly InterpolationMethod _method;

        public Empirical(IDistributionParameters parameters, Random randomSource = null)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));
            var empirical = parameters as EmpiricalParameters
                ?? throw new ArgumentException($"{nameof(Empirical)} needs {nameof(EmpiricalParameters)}.", nameof(parameters));
            var result = empirical.Validate();
            if (!result.Success)
            {
                throw new ArgumentException(result.Message, nameof(parameters));
            }

            // Sorting keeps each probability with its value, so the cumulative sums below are
            // taken in value order.
            var pairs = empirical.Values.Zip(empirical.Probabilities, (v, p) => (Value: v, P: p)).OrderBy(x => x.Value).ToArray();
            _values = pairs.Select(x => x.Value).ToArray();
            _method = empirical.ValueInterpolationMethod;

            if (empirical.ProbabilityType == ProbabilityType.CumulativeProbability)
            {
                _cumulative = pairs.Select(x => x.P).ToArray();
            }
            else
            {
                // Weights need not sum to 1: values 10, 20, 30 with weights 1, 1, 2 give total 4,
                // cumulative 0.25, 0.5, 1.0 and knots 0.125, 0.375, 0.75.
                var total = pairs.Sum(x => x.P);
                var running = 0d;
                _cumulative = pairs.Select(x => running += x.P / total).ToArray();
            }

            // Interpolating tables place each value at the middle of its probability step.
            _knots = _cumulative.Select((c, i) => empirical.ProbabilityType == ProbabilityType.CumulativeProbability
                ? c
                : (c + (i == 0 ? 0d : _cumulative[i - 1])) / 2d).ToArray();

            // MathNet's shared SystemRandomSource is used when none is given.
            RandomSource = randomSource ?? SystemRandomSource.Default;
        }

        public Random RandomSource { get; set; }

        private bool isStepwise => _method == InterpolationMethod.Stepwise || _method == InterpolationMethod.ClosestValue;

        public double InverseCumulativeDistribution(double p)
        {
            // Probabilities outside [0, 1] give NaN rather than an exception.
            if (double.IsNaN(p) || p < 0 || p > 1) return double.NaN;

            // Picks the value whose cumulative probability is nearest p, keeping the lower value
            // on ties: p = 0.4 with cumulative 0.25, 0.5, 1.0 gives 20.
            if (_method == InterpolationMethod.ClosestValue)
            {
                var best = 0;
                for (int i = 1; i < _values.Length; i++)
                    if (Math.Abs(_cumulative[i] - p) < Math.Abs(_cumulative[best] - p)) best = i;
                return _values[best];
            }

            // Returns the first value whose cumulative probability reaches p: p = 0.5 gives 20, p
            // = 0.51 gives 30.
            if (_method == InterpolationMethod.Stepwise)
            {
                for (int i = 0; i < _values.Length; i++)
                    if (_cumulative[i] >= p) return _values[i];
                return _values[_values.Length - 1];
            }

            // The end values are held beyond the first and last knot. Otherwise k is the first
            // knot not below p: p = 0.5 with knots 0.125, 0.375, 0.75 gives k = 2, t = 1/3 and 20
            // + 10/3 ≈ 23.33.
            if (p <= _knots[0]) return _values[0];
            if (p >= _knots[_knots.Length - 1]) return _values[_values.Length - 1];
            int k = 1;
            while (_knots[k] < p) k++;
            var t = (_knots[k] == _knots[k - 1]) ? 0d : (p - _knots[k - 1]) / (_knots[k] - _knots[k - 1]);
            // Logarithmic interpolation needs both neighbours positive; otherwise it falls back to
            // linear.
            if (_method == InterpolationMethod.Logarithmic && _values[k - 1] > 0 && _values[k] > 0)
            {
                return Math.Exp(Math.Log(_values[k - 1]) + t * (Math.Log(_values[k]) - Math.Log(_values[k - 1])));
            }
            return _values[k - 1] + t * (_values[k] - _values[k - 1]);
        }

        public double CumulativeDistribution(double x)
        {
            // Returns the cumulative probability of the largest value not above x, and 0 below the
            // smallest value.
            if (isStepwise)
            {
                var c = 0d;
                for (int i = 0; i < _values.Length && _values[i] <= x; i++) c = _cumulative[i];
                return c;
            }

            // Otherwise x is located between neighbouring values and mapped onto the knots: x = 25
            // gives k = 2, t = 0.5 and 0.375 + 0.5 × 0.375 = 0.5625.
            if (x < _values[0]) return 0d;
            if (x >= _values[_values.Length - 1]) return 1d;
            int k = 1;
            while (_values[k] <= x) k++;
            var span = _values[k] - _values[k - 1];
            var t = span == 0 ? 1d : (x - _values[k - 1]) / span;
            if (_method == InterpolationMethod.Logarithmic && _values[k - 1] > 0 && x > 0)
            {
                t = (Math.Log(x) - Math.Log(_values[k - 1])) / (Math.Log(_values[k]) - Math.Log(_values[k - 1]));
            }
            return _knots[k - 1] + t * (_knots[k] - _knots[k - 1]);
        }

        public double Density(double x)
        {
            // Central difference of CumulativeDistribution with a step scaled to x: at x = 1000
            // the width is 0.001, and below |x| = 1 it is 1e-6. For stepwise tables the result is
            // 0 away from the listed values.
            const double h = 1e-6;
            var width = Math.Max(h, Math.Abs(x) * h);
            return (CumulativeDistribution(x + width) - CumulativeDistribution(x - width)) / (2 * width);
        }

        public double DensityLn(double x) => Math.Log(Density(x));

        /// <summary>
        /// Inverse transform sampling: a uniform draw from RandomSource read through the quantile
        /// function.
        /// </summary>
        public double Sample() => InverseCumulativeDistribution(RandomSource.NextDouble());

        public void Samples(double[] values)
        {
            for (int i = 0; i < values.Length; i++) values[i] = Sample();
        }

        /// <summary>
        /// Never ends, so callers must take a finite number of samples.
        /// </summary>
        public IEnumerable<double> Samples()
        {
            while (true) yield return Sample();
        }

        public double Minimum => _values[0];
        public double Maximum => _values[_values.Length - 1];
        public double Median => InverseCumulativeDistribution(0.5);

        /// <summary>
        /// The value with the largest probability step, the first value's step being its own
        /// cumulative probability; on ties the lower value wins.
        /// </summary>
        public double Mode
        {
            get
            {
                var best = 0;
                for (int i = 1; i < _values.Length; i++)
                    if (_cumulative[i] - _cumulative[i - 1] > (best == 0 ? _cumulative[0] : _cumulative[best] - _cumulative[best - 1])) best = i;
                return _values[best];
            }
        }

        /// <summary>Moments are integrated over the quantile function.</summary>
        private double moment(Func<double, double> f) =>
            Enumerable.Range(0, IntegrationSteps).Sum(i => f(InverseCumulativeDistribution((i + 0.5) / IntegrationSteps))) / IntegrationSteps;

        public double Mean => moment(x => x);
        /// <summary>
        /// Each call recomputes Mean before integrating again, so Variance costs 4000 quantile
        /// evaluations and Skewness 8000.
        /// </summary>
        public double Variance { get { var m = Mean; return moment(x => (x - m) * (x - m)); } }
        public double StdDev => Math.Sqrt(Variance);
        /// <summary>
        /// NaN when every quantile read is the same value, as the standardised cube is then
        /// undefined.
        /// </summary>
        public double Skewness { get { var m = Mean; var s = StdDev; return s == 0 ? double.NaN : moment(x => Math.Pow((x - m) / s, 3)); } }

        public double Entropy
        {
            get
            {
                // Discrete Shannon entropy in nats over each value's probability step, skipping
                // zero steps since m·ln m tends to 0.
                if (isStepwise)
                {
                    return -Enumerable.Range(0, _values.Length)
                        .Select(i => _cumulative[i] - (i == 0 ? 0d : _cumulative[i - 1]))
                        .Where(m => m > 0)
                        .Sum(m => m * Math.Log(m));
                }
                // Treats each segment between neighbouring values as uniform, with the knot
                // difference as its mass, and adds −mass·ln(mass/span); segments with zero mass or
                // zero width add nothing.
                var entropy = 0d;
                for (int k = 1; k < _values.Length; k++)
                {
                    var mass = _knots[k] - _knots[k - 1];
                    var span = _values[k] - _values[k - 1];
                    if (mass > 0 && span > 0) entropy -= mass * Math.Log(mass / span);
                }
                return entropy;
            }
        }
    }
}
