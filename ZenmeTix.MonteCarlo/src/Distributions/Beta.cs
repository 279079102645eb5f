/*
 * Provides a Beta distribution stretched from the unit interval onto [Minimum, Maximum]. It wraps
 * a MathNet Beta and maps every sample, quantile and mean-like moment through a linear scale, and
 * every CDF or density argument back through its inverse. It can be built from alpha and beta
 * directly, or from two percentile–value pairs. For the pairs, a Normal through the same points
 * gives a starting mean and variance, its tails can widen the range past [0, 1], and a few Newton
 * steps then move the mean and variance until the Beta's quantiles hit the two values. Alpha and
 * beta then follow from the method of moments, and invalid or unfittable inputs give null rather
 * than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using MathNet.Numerics.Distributions;
using ZenmeTix.Helpers;
using ZenmeTix.Annotations;

namespace ZenmeTix.MonteCarlo.Distributions {
	public class Beta : IContinuousDistribution {
		/// <summary>
		/// Unit-interval Beta that holds alpha, beta and the random source; this wrapper only adds
		/// the [Minimum, Maximum] mapping.
		/// </summary>
		private readonly MathNet.Numerics.Distributions.Beta _baseDistribution;

		public static Beta WithPercentiles(double percentile1,
			double value1,
			double percentile2,
			double value2,
			Random randomSource = null) {
			if (!inputsAreValid(percentile1, value1, percentile2, value2)) {
				return null;
			}

			(var alpha, var beta, var minimum, var maximum) = calculateParameters(percentile1, value1, percentile2, value2);

			// A failed fit, or one that ends on unusable shape values, gives null here instead of
			// reaching the constructor.
			if (!MathNet.Numerics.Distributions.Beta.IsValidParameterSet(alpha, beta)) {
				return null;
			}

			return new Beta(alpha, beta, minimum, maximum, randomSource);
		}

		/// <summary>
		/// Only the alpha–beta and percentile parameter kinds are handled; any other kind, or one
		/// whose values fail its own check, gives null.
		/// </summary>
		public static Beta WithParameters(IDistributionParameters parameters, Random randomSource = null) {
			Ensure.ArgumentNotNull(parameters, nameof(parameters));

			BetaParameters.WithAlphaBeta alphaBeta = parameters as BetaParameters.WithAlphaBeta;
			// This path uses the base-only constructor, so the range stays at the default Minimum
			// 0 and Maximum 1.
			if (alphaBeta != null && MathNet.Numerics.Distributions.Beta.IsValidParameterSet(alphaBeta.Alpha, alphaBeta.Beta)) {
				//WithAb parameters are immutable, it doesn't matter if there's a copy or the same reference
				return new Beta(new MathNet.Numerics.Distributions.Beta(alphaBeta.Alpha, alphaBeta.Beta, randomSource));
			}

			BetaParameters.WithPercentiles percentilesBase = parameters as BetaParameters.WithPercentiles;
			// Passing IsValid does not guarantee a result, since WithPercentiles can still return
			// null when the fit fails.
			if (percentilesBase != null && percentilesBase.IsValid()) {
				return WithPercentiles(
					percentilesBase.Percentile1,
					percentilesBase.Value1,
					percentilesBase.Percentile2,
					percentilesBase.Value2,
					randomSource);
			}

			return null;
		}

		/// <summary>
		/// 	Calculates whether the given percentile - value pairs for percentiles would result in a valid Beta distribution.
		/// </summary>
		public static bool IsValidParameterSet(double percentile1,
			double value1,
			double percentile2,
			double value2) {
			// Runs the same checks and iterative fit as WithPercentiles and discards the range, so
			// it costs about as much as building the distribution.
			if (!inputsAreValid(percentile1, value1, percentile2, value2)) {
				return false;
			}

			(var alpha, var beta, _, _) = calculateParameters(percentile1, value1, percentile2, value2);
			return MathNet.Numerics.Distributions.Beta.IsValidParameterSet(alpha, beta);
		}

		public double Minimum { get; private set; }
		/// <summary>
		/// Together with Minimum's default of 0 this gives the unit interval.
		/// </summary>
		public double Maximum { get; private set; } = 1;

		private Beta(double a, double b, double min, double max, Random randomSource = null) {
			_baseDistribution = new MathNet.Numerics.Distributions.Beta(a, b, randomSource);
			Minimum = min;
			Maximum = max;
		}

		private Beta(MathNet.Numerics.Distributions.Beta baseDistribution) {
			_baseDistribution = baseDistribution;
		}

		#region ContinuousDistribution Imp

		public double Sample() {
			// Maps a unit-interval draw linearly: with Minimum -2 and Maximum 3, a draw of 0.4
			// gives -2 + 5 × 0.4 = 0.
			return scaleValue(_baseDistribution.Sample(), Minimum, Maximum);
		}

		public IEnumerable<double> Samples() {
			// The mapping is applied lazily as the base sequence is enumerated.
			return _baseDistribution.Samples().Select(x => scaleValue(x, Minimum, Maximum));
		}

		public void Samples(double[] values) {
			for (int i = 0; i < values.Length; i++) {
				values[i] = Sample();
			}
		}

		public Random RandomSource {
			get
			{
				return _baseDistribution.RandomSource;
			}
			set
			{
				_baseDistribution.RandomSource = value;
			}
		}

		public double A => _baseDistribution.A;

		public double B => _baseDistribution.B;

		//Minimum property declared above

		public double Mode => scaleValue(_baseDistribution.Mode, Minimum, Maximum);

		public double Mean => scaleValue(_baseDistribution.Mean, Minimum, Maximum);

		public double Median => scaleValue(_baseDistribution.Median, Minimum, Maximum);

		/// <summary>
		/// p passes through unchanged because the linear map keeps order, so only the unit quantile
		/// needs scaling.
		/// </summary>
		public double InverseCumulativeDistribution(double p) {
			return scaleValue(_baseDistribution.InverseCumulativeDistribution(p), Minimum, Maximum);
		}

		/// <summary>
		/// x is mapped back onto [0, 1] first; points outside the range map below 0 or above 1.
		/// </summary>
		public double CumulativeDistribution(double x) {
			return _baseDistribution.CumulativeDistribution(normalizeValue(x, Minimum, Maximum));
		}

		public double Density(double x) {
			// Dividing by the width is the change-of-variables factor: on [0, 4] the density is a
			// quarter of the unit density at the mapped point.
			return _baseDistribution.Density(normalizeValue(x, Minimum, Maximum)) / (Maximum - Minimum);
		}

		public double DensityLn(double x) {
			// Same width factor as Density, in log form.
			return _baseDistribution.DensityLn(normalizeValue(x, Minimum, Maximum)) - Math.Log(Maximum - Minimum);
		}

		public double Entropy => _baseDistribution.Entropy;

		/// <summary>
		/// Skewness is unchanged by a linear stretch with positive width, so the base value is
		/// returned as is.
		/// </summary>
		public double Skewness => _baseDistribution.Skewness;

		/// <summary>
		/// Standard deviation scales by the width; the variance below scales by its square.
		/// </summary>
		public double StdDev => _baseDistribution.StdDev * (Maximum - Minimum);

		public double Variance => _baseDistribution.Variance * (Maximum - Minimum) * (Maximum - Minimum);

		#endregion

		/// <summary>
		/// scaleValue and normalizeValue are inverses; normalizing divides by the width, so equal
		/// limits give infinite or NaN results.
		/// </summary>
		private static double scaleValue(double x, double minimum, double maximum) {
			return minimum + (maximum - minimum) * x;
		}

		private static double normalizeValue(double x, double minimum, double maximum) {
			return (x - minimum) / (maximum - minimum);
		}

		/// <summary>
		/// Equal values pass; a larger first value, equal percentiles, or a percentile at or beyond
		/// 0 or 1 fails. Example: (0.1, 2, 0.9, 5) passes, (0.9, 5, 0.1, 2) fails on value order.
		/// </summary>
		public static bool inputsAreValid(double percentile1, double value1, double percentile2, double value2) {
			if (value1 > value2) {
				//Values must be sorted
				return false;
			}
			if (percentile1 == percentile2) {
				//Percentiles must be distinct
				return false;
			}
			if (percentile1 <= 0 || percentile1 >= 1 || percentile2 <= 0 || percentile2 >= 1) {
				//Percentiles must be a percentage > 0% and < 100%
				return false;
			}

			return true;
		}

		/// <summary>
		/// 	This utility function calculates the parameters Alpha and Beta for a distribution such that those parameters would have the distribution in the approximate shape defined by the inputs.
		/// </summary>
		/// <param name="percentile1"> Probability on [0,1] corresponding to value1 </param>
		/// <param name="value1"> Model output corresponding to Probability1 </param>
		/// <param name="percentile2"> Probability on [0,1] corresponding to value2 </param>
		/// <param name="value2"> Model output corresponding to Probability2 </param>
		/// <returns> Returns alpha and beta from Minimum to Maximum in that order. </returns>
		private static (double, double, double, double) calculateParameters(double percentile1,
			double value1,
			double percentile2,
			double value2) {
			// Step for the forward-difference slopes in tryAlterMeanAndVar.
			const double delta = 1E-4;
			double alpha;
			double large;
			double p1, p2;
			double minimum = 0;
			double maximum = 1;

			// alpha takes the smaller value and large the larger; p1 and p2 are the probabilities
			// matched to them.
			if (value1 < value2) {
				alpha = value1;
				large = value2;

				if (percentile1 < percentile2) {
					p1 = percentile1;
					p2 = percentile2;
				} else {
					// When percentile order runs against value order, each percentile is replaced
					// by its complement: (0.9, 2, 0.1, 5) gives p1 = 0.1 for 2 and p2 = 0.9 for 5.
					p1 = 1 - percentile1;
					p2 = 1 - percentile2;
				}
			} else {
				// Both callers check inputsAreValid first, so this branch is only reached with
				// equal values.
				large = value1;
				alpha = value2;

				if (percentile1 < percentile2) {
					p2 = percentile1;
					p1 = percentile2;
				} else {
					p2 = 1 - percentile1;
					p1 = 1 - percentile2;
				}
			}

			// The Normal through the two points supplies the starting mean and spread; if it
			// cannot be built, the fit gives up.
			var baseCopy = Normal.WithPercentiles(p1, alpha, p2, large);
			if (baseCopy == null) {
				return (double.NaN, double.NaN, 0, 1);
			}

			// When a value lies below 0 or above 1, the range is widened to the Normal's 0.1% or
			// 99.9% quantile on that side; otherwise it stays [0, 1].
			if (alpha < 0) {
				minimum = baseCopy.InverseCumulativeDistribution(0.001);
			}

			if (large > 1) {
				maximum = baseCopy.InverseCumulativeDistribution(0.999);
			}

			// Starting guess on the unit interval: a Normal with mean 0.5 and standard deviation
			// 0.1 in range [0, 1] gives mean 0.5 and variance 0.01.
			double mean = normalizeValue(baseCopy.Mean, minimum, maximum);
			double variance = (baseCopy.StdDev / (maximum - minimum)) * (baseCopy.StdDev / (maximum - minimum));

			// A mean or variance of about zero would divide by zero in the moment formulas, so the
			// fit gives up.
			if (MoreMath.AlmostEquals(mean, 0) || MoreMath.AlmostEquals(variance, 0)) {
				return (double.NaN, double.NaN, 0, 1);
			}

			// The targets move onto the unit interval so they compare directly with unit Beta
			// quantiles.
			alpha = normalizeValue(alpha, minimum, maximum);
			large = normalizeValue(large, minimum, maximum);

			double dbeta, dalpha;
			int i = 0;
			// At most 11 passes; the loop ends earlier once both mean and variance change by no
			// more than 0.1% relative to the previous pass.
			do {
				var oldmean = mean;
				var oldvar = variance;
				if (!tryAlterMeanAndVar(mean, variance, p1, alpha, p2, large, delta, out var deltaMean, out var deltaVar)) {
					return (double.NaN, double.NaN, 0, 1);
				}
				if (double.IsNaN(deltaMean) || double.IsNaN(deltaVar) || double.IsInfinity(deltaMean) || double.IsNaN(deltaVar)) {
					return (double.NaN, double.NaN, 0, 1);
				}
				mean += deltaMean;
				// A step that would make the variance zero or negative halves it instead, keeping
				// the moment formulas defined.
				if (((deltaVar + variance) <= 0)) {
					variance = variance / 2;
				} else {
					variance += deltaVar;
				}
				dbeta = Math.Abs((mean - oldmean) / oldmean);
				dalpha = Math.Abs((variance - oldvar) / oldvar);
				++i;
			} while (i <= 10 && ((dbeta > 1E-3) || (dalpha > 1E-3)));

			var alphabeta = _alpha(mean, variance);
			//https://stats.stackexchange.com/questions/12232/calculating-the-parameters-of-a-beta-distribution-using-the-mean-and-variance
			return (alphabeta, _beta(alphabeta, mean), minimum, maximum);
		}

		///https://stats.stackexchange.com/questions/12232/calculating-the-parameters-of-a-beta-distribution-using-the-mean-and-variance
		private static double _alpha(double mean, double variance) {
			// alpha = m(m(1−m)/v − 1); for m 0.5 and v 0.01 this is 0.5 × (25 − 1) = 12, and it
			// drops to zero or below once v reaches m(1−m).
			return mean * ((mean * (1 - mean) / variance) - 1);
		}

		///https://stats.stackexchange.com/questions/12232/calculating-the-parameters-of-a-beta-distribution-using-the-mean-and-variance
		private static double _beta(double alpha, double mean) {
			// beta = alpha(1−m)/m, so with m 0.5 beta equals alpha, giving 12 and 12 in the
			// example above.
			return alpha * (1 - mean) / mean;
		}

		/// <summary>
		/// Computes one Newton step: it finds how far the current Beta's quantiles at pSmall and
		/// pLarge miss the targets, estimates by forward differences how those quantiles move when
		/// mean or variance grows by increment, and solves the two-by-two system. It returns false,
		/// leaving both outputs NaN, when any of the three mean–variance points gives invalid shape
		/// values.
		/// </summary>
		private static bool tryAlterMeanAndVar(double mean,
			double variance,
			double pSmall,
			double small,
			double pLarge,
			double large,
			double increment,
			out double deltaMean,
			out double deltaVar) {

			deltaMean = double.NaN;
			deltaVar = double.NaN;

			var a = _alpha(mean, variance);
			var b = _beta(a, mean);
			if (!MathNet.Numerics.Distributions.Beta.IsValidParameterSet(a, b)) {
				return false;
			}

			var currentDistributionWithPScale = new MathNet.Numerics.Distributions.Beta(a, b);

			var currentCdfPSmall = currentDistributionWithPScale.InverseCumulativeDistribution(pSmall);
			var currentCdfPLarge = currentDistributionWithPScale.InverseCumulativeDistribution(pLarge);
			// Errors are target minus current quantile, so a positive error asks the quantile to
			// rise.
			var currentSmallCdfError = small - currentCdfPSmall;
			var currentLargeCdfError = large - currentCdfPLarge;

			a = _alpha(mean + increment, variance);
			b = _beta(a, (mean + increment));
			if (!MathNet.Numerics.Distributions.Beta.IsValidParameterSet(a, b)) {
				return false;
			}

			var distributionWithMeanIncrement = new MathNet.Numerics.Distributions.Beta(a, b);
			var cdfOfPSmallWithMeanIncrement = distributionWithMeanIncrement.InverseCumulativeDistribution(pSmall);
			var cdfOfPLargeWithMeanIncrement = distributionWithMeanIncrement.InverseCumulativeDistribution(pLarge);
			// Forward-difference slopes of both quantiles with respect to the mean.
			var meanIncrementCdfSmallError = (cdfOfPSmallWithMeanIncrement - currentCdfPSmall) / increment;
			var meanIncrementCdfLargeError = (cdfOfPLargeWithMeanIncrement - currentCdfPLarge) / increment;

			a = _alpha(mean, variance + increment);
			b = _beta(a, mean);
			if (!MathNet.Numerics.Distributions.Beta.IsValidParameterSet(a, b)) {
				return false;
			}

			var distributionWithVarIncrement = new MathNet.Numerics.Distributions.Beta(a, b);
			cdfOfPSmallWithMeanIncrement = distributionWithVarIncrement.InverseCumulativeDistribution(pSmall);
			cdfOfPLargeWithMeanIncrement = distributionWithVarIncrement.InverseCumulativeDistribution(pLarge);
			// Slopes of both quantiles with respect to the variance.
			var varIncrementCdfSmallError = (cdfOfPSmallWithMeanIncrement - currentCdfPSmall) / increment;
			var varIncrementCdfLargeError = (cdfOfPLargeWithMeanIncrement - currentCdfPLarge) / increment;

			// Each row is divided by its variance slope and the rows subtracted, removing the
			// variance step and leaving the mean step; the next statement does the same with the
			// mean slopes to get the variance step.
			deltaMean = (currentSmallCdfError / varIncrementCdfSmallError - currentLargeCdfError / varIncrementCdfLargeError)
				/ (meanIncrementCdfSmallError / varIncrementCdfSmallError - meanIncrementCdfLargeError / varIncrementCdfLargeError);
			deltaVar = (currentSmallCdfError / meanIncrementCdfSmallError - currentLargeCdfError / meanIncrementCdfLargeError)
				/ (varIncrementCdfSmallError / meanIncrementCdfSmallError - varIncrementCdfLargeError / meanIncrementCdfLargeError);
			return true;
		}

	}
}
