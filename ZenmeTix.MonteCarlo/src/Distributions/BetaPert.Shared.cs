/*
 * Models a Beta-PERT distribution on [Minimum, Maximum]. It derives alpha and beta shape values
 * from minimum, mode and maximum, and wraps a MathNet Beta on the unit interval. Samples,
 * quantiles, mean, median and spread are mapped out to the range by scaleValue, while density and
 * cumulative calls map their argument back to [0, 1] with unscaleValue. WithPercentiles fits the
 * bounds so two stated percentiles land on two stated values, keeping the mode fixed.
 * WithParameters picks the constructor or the percentile fit by the runtime type of the parameter
 * object, and returns null for anything else.
 */
using System;
using System.Linq;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;

namespace ZenmeTix.MonteCarlo.Distributions
{
    /// <summary>
    /// Represents a Beta-Pert distribution and provides methods for scaling prior to sampling, and
    /// for calculating the mean and mode from the parameters
    /// </summary>
    public class BetaPert : IContinuousDistribution
    {
        /// <summary>
        /// Unit-interval Beta that the members delegate to. When the shape values fail MathNet's
        /// check, it is built with both shapes 0, which InverseCumulativeDistribution detects and
        /// answers with 0.
        /// </summary>
        private readonly MathNet.Numerics.Distributions.Beta _baseDistrib;

        ///<summary>
        ///Creates a Beta-Pert distribution whose bounds are adjusted iteratively until it matches the two percentile values.
        ///</summary>
        public static BetaPert WithPercentiles(double percentile1,
                                               double value1,
                                               double likeliest,
                                               double percentile2,
                                               double value2,
                                               Random randomSource = null,
                                               double tolerance = 1e-3,
                                               int maxIterations = 50)
        {
            // Relative error of estimate p against target y, e.g. y = 100 and p = 98 gives 0.02,
            // compared with tolerance below.
            double pctDiff(double y, double p)
            {
                return Math.Abs((y - p) / y);
            }

            // Adjust the values and percentiles so that the lower percentile matches the lower value
             (double newPercentile1, double newValue1, double newPercentile2, double newValue2) =
                    adjustValuesAndPercentiles(percentile1, value1, percentile2, value2);

            // The first guess uses the two target values themselves as minimum and maximum; since
            // they sit inside the distribution at their percentiles, the loop usually has to widen
            // these bounds.
            var dist = new BetaPert(newValue1,
                                    newValue2,
                                    likeliest,
                                    randomSource);

            var iterations = 0;
            var v1Est = dist.InverseCumulativeDistribution(newPercentile1);
            var v2Est = dist.InverseCumulativeDistribution(newPercentile2);
            // Stops once both quantile errors are within tolerance or after maxIterations refits;
            // the last fit is returned either way, with no signal of whether it converged.
            while ((pctDiff(newValue1, v1Est) > tolerance || pctDiff(newValue2, v2Est) > tolerance) && (iterations < maxIterations))
            {
                // Each bound moves by how far its quantile missed, e.g. target 10 with estimate 12
                // lowers the minimum by 2; the likeliest value is never moved.
                var min = dist.Minimum + newValue1 - v1Est;
                var max = newValue2   - v2Est + dist.Maximum;

                dist = new BetaPert(min,
                                    max,
                                    likeliest,
                                    randomSource);
                iterations++;

                v1Est = dist.InverseCumulativeDistribution(newPercentile1);
                v2Est = dist.InverseCumulativeDistribution(newPercentile2);
            }

            return dist;
        }

        /// <summary>
        /// Reorders so value1 is the lower value and pairs it with the matching percentile. When
        /// the lower value does not have the lower percentile, both are mirrored (p becomes 1 − p)
        /// so they line up with the ascending values.
        /// </summary>
        private static (double newPercentile1, double newValue1, double newPercentile2, double newValue2) adjustValuesAndPercentiles(double percentile1, double value1, double percentile2, double value2)
        {
            double p1, v1, p2, v2;
            // Example: (value1 10, percentile1 0.9) and (value2 20, percentile2 0.1) keep the
            // values but mirror both percentiles, so the returned pairs are (0.1, 10) and (0.9,
            // 20).
            if (value1 < value2)
            {
                v1 = value1;
                v2 = value2;

                if (percentile1 < percentile2)
                {
                    p1 = percentile1;
                    p2 = percentile2;
                }
                else
                {
                    p1 = 1d - percentile1;
                    p2 = 1d - percentile2;
                }
            }
            else
            {
                // Here value2 is the lower value, so it becomes v1, and the percentiles are either
                // swapped to stay ascending or mirrored as above.
                v1 = value2;
                v2 = value1;

                if (percentile1 > percentile2)
                {
                    p1 = percentile2;
                    p2 = percentile1;
                }
                else
                {
                    p1 = 1d - percentile2;
                    p2 = 1d - percentile1;
                }
            }

            return (p1, v1, p2, v2);
        }

        /// <summary>
        /// Returns null when the parameters are neither type handled here or fail IsValid;
        /// percentile fits always use tolerance 1e-3 and 50 iterations.
        /// </summary>
        public static BetaPert WithParameters(IDistributionParameters parameters, Random randomSource = null)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            if (parameters is BetaPertParameters pertParams && pertParams.IsValid())
            {
                return new BetaPert(pertParams.Minimum, pertParams.Maximum, pertParams.Likeliest, randomSource);
            }
            else if (parameters is BetaPertParameters.WithPercentiles pctParams && pctParams.IsValid())
            {
                return WithPercentiles(pctParams.Percentile1, pctParams.Value1, pctParams.Likeliest, pctParams.Percentile2, pctParams.Value2, randomSource, 1e-3, 50);
            }

            return null;
        }

        /// <summary>
        /// Bounds and mode are stored as given without any ordering check; only the derived shapes
        /// are tested.
        /// </summary>
        public BetaPert(double minimum, double maximum, double likeliest, Random randomSource = null)
        {
            Maximum = maximum;
            Minimum = minimum;
            Mode    = likeliest;

            var alpha = CalculateAlpha(minimum, maximum, likeliest);
            var beta  = CalculateBeta(minimum, maximum, likeliest);

            var source = randomSource ?? SystemRandomSource.Default;
            if (MathNet.Numerics.Distributions.Beta.IsValidParameterSet(alpha, beta))
            {
                _baseDistrib = new MathNet.Numerics.Distributions.Beta(alpha, beta, source);
            }
            else
            {
                _baseDistrib = new MathNet.Numerics.Distributions.Beta(0d, 0d, source);
            }
        }

        /// <summary>
        /// Computes 1 + 4(mode − min)(max − mode)/(max − min)²; for min 0, mode 2, max 10 this is 1
        /// + 64/100 = 1.64. Equal min and max divide by zero.
        /// </summary>
        private static double sharedTerm(double min, double max, double mode)
        {
            var commonDenominator = max - min;
            return 1d +  (4d * ((mode - min) * (max - mode) / commonDenominator / commonDenominator));
        }

        /// <summary>
        /// Multiplies the shared term by 2(max + 4·mode − 5·min)/(3(max − min)); for 0, 2, 10 that
        /// is 1.64 × 36/30 ≈ 1.968. Whenever max ≠ min, alpha and beta sum to four times the shared
        /// term.
        /// </summary>
        public static double CalculateAlpha(double minimum, double maximum, double likeliest)
        {
            var sharedTerm = BetaPert.sharedTerm(minimum, maximum, likeliest);

            var alpha_preMultipliedTerm = (2 * (maximum + 4 * likeliest - 5 * minimum)) / (3 * (maximum - minimum));

            return sharedTerm * alpha_preMultipliedTerm;
        }

        /// <summary>
        /// Same pattern with 2(5·max − 4·mode − min)/(3(max − min)); for 0, 2, 10 it gives 1.64 ×
        /// 84/30 ≈ 4.592, and 1.968 + 4.592 = 6.56 = 4 × 1.64.
        /// </summary>
        public static double CalculateBeta(double minimum, double maximum,double likeliest)
        {
            var sharedTerm  = BetaPert.sharedTerm(minimum, maximum, likeliest);
            var beta_preMultipliedTerm = (2 * (5 * maximum - 4 * likeliest - minimum)) / (3 * (maximum - minimum));

            return sharedTerm * beta_preMultipliedTerm;
        }

        /// <summary>
        /// Maps a unit-interval value onto the range, e.g. 0.25 on [0, 10] becomes 2.5;
        /// unscaleValue is its inverse.
        /// </summary>
        private double scaleValue(double x)
        {
            return Minimum + ((Maximum - Minimum) *  x);
        }

        private double unscaleValue(double x)
        {
            return (x - Minimum) / (Maximum - Minimum);
        }

        public double InverseCumulativeDistribution(double p)
        {
            // A and B are the Beta shape values; near-zero shapes mark the fallback built in the
            // constructor.
            if (MoreMath.AlmostEquals(_baseDistrib.A, 0d, MoreMath.Epsilon) ||
                MoreMath.AlmostEquals(_baseDistrib.B, 0d, MoreMath.Epsilon))
            {
                return 0d;
            }

            // The quantile is taken on [0, 1] and then scaled, which keeps its order because
            // scaling is increasing when Maximum exceeds Minimum.
            return scaleValue(_baseDistrib.InverseCumulativeDistribution(p));
        }


        /// <inheritdoc />
        public double Maximum { get; }

        /// <inheritdoc />
        public double Minimum { get; }

        /// <inheritdoc />
        public double Mode { get; }

        #region IContinuousDistribution Implementation

        /// <inheritdoc />
        public double Mean => scaleValue(_baseDistrib.Mean);

        /// <inheritdoc />
        public double Median => scaleValue(_baseDistrib.Median);

        /// <inheritdoc />
        public double Sample()
        {
            return scaleValue(_baseDistrib.Sample());
        }

        /// <inheritdoc />
        public System.Collections.Generic.IEnumerable<double> Samples()
        {
            // Lazily maps the base's sample stream, so it ends only when the base's stream does.
            return _baseDistrib.Samples().Select(x => scaleValue(x));
        }

        /// <inheritdoc />
        public void Samples(double[] values)
        {
            // Each slot is filled by a separate Sample call drawing from the same random source.
            for (int i = 0; i< values.Length; i++)
            {
                values[i] = Sample();
            }
        }

        /// <inheritdoc />
        public double Density(double x)
        {
            // The unit-scale density is divided by (Maximum − Minimum) for the scaled range.
            return _baseDistrib.Density(unscaleValue(x)) / (Maximum - Minimum);
        }

        /// <inheritdoc />
        public double DensityLn(double x)
        {
            // Subtracts the log of the width, matching Density's division by (Maximum − Minimum).
            return _baseDistrib.DensityLn(unscaleValue(x)) - Math.Log(Maximum - Minimum);
        }

        /// <inheritdoc />
        public double CumulativeDistribution(double x)
        {
            // Probabilities need no rescaling: only the argument is mapped to [0, 1].
            return _baseDistrib.CumulativeDistribution(unscaleValue(x));
        }

        #endregion

        #region IUnivariateDistribution Implementation

        /// <inheritdoc />
        public double Entropy => _baseDistrib.Entropy;

        /// <inheritdoc />
        public double Skewness => _baseDistrib.Skewness;

        /// <inheritdoc />
        public double StdDev => _baseDistrib.StdDev * (Maximum - Minimum);

        /// <inheritdoc />
        public double Variance => _baseDistrib.Variance * (Maximum - Minimum) * (Maximum - Minimum);

        /// <inheritdoc />
        public Random RandomSource { get => _baseDistrib.RandomSource;
            // Assigning replaces the random source on the wrapped Beta, so later samples draw from
            // it.
            set => _baseDistrib.RandomSource = value; }

        #endregion
    }
}
