/*
 * Turns a continuous distribution into a quantile function. It first uses reflection to look for a
 * public instance method on the runtime type, since the interface does not declare one. If that
 * fails, it builds a closure that inverts CumulativeDistribution by bisection between the
 * distribution's Minimum and Maximum, widening infinite ends first.
 */
using System;
using System.Reflection;
using MathNet.Numerics.Distributions;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// Finds the inverse cumulative distribution function (the quantile function) of a continuous
    /// distribution.
    /// </summary>
    public static class InverseCumulativeDistribution
    {
        /// <summary>
        /// The distribution's own InverseCumulativeDistribution(double) where it has one; otherwise
        /// its CumulativeDistribution inverted by bisection.
        /// </summary>
        public static Func<double, double> ForDistribution(IContinuousDistribution distribution)
        {
            // A null distribution fails at once, not when the returned function is first called.
            if (distribution == null) throw new ArgumentNullException(nameof(distribution));

            var method = distribution.GetType().GetMethod(
                "InverseCumulativeDistribution",
                BindingFlags.Public | BindingFlags.Instance,
                null,
                new[] { typeof(double) },
                null);
            if (method != null && method.ReturnType == typeof(double))
            {
                // The delegate is bound to this distribution instance.
                return (Func<double, double>)method.CreateDelegate(typeof(Func<double, double>), distribution);
            }

            return p => bisect(distribution, p);
        }

        private static double bisect(IContinuousDistribution distribution, double p)
        {
            // Probabilities that are NaN or outside 0..1 give NaN rather than an exception.
            if (double.IsNaN(p) || p < 0 || p > 1) return double.NaN;

            double lo = distribution.Minimum, hi = distribution.Maximum;
            // Endpoints are returned directly and may be infinite.
            if (p == 0) return lo;
            if (p == 1) return hi;

            // Open ends are widened from the median until they hold p.
            double centre = double.IsInfinity(lo) || double.IsInfinity(hi) ? 0d : (lo + hi) / 2d;
            double step = 1d;
            if (double.IsNegativeInfinity(lo))
            {
                // The lower end starts one below the centre (or below hi, if smaller) and moves
                // down by doubling steps until CumulativeDistribution(lo) ≤ p: from centre 0 it
                // tries -1, -3, -7, -15 and so on.
                lo = Math.Min(centre, double.IsInfinity(hi) ? centre : hi) - step;
                while (distribution.CumulativeDistribution(lo) > p) { step *= 2; lo -= step; }
            }
            step = 1d;
            if (double.IsPositiveInfinity(hi))
            {
                // The upper end widens the same way, from the larger of the centre and lo, until
                // CumulativeDistribution(hi) ≥ p.
                hi = Math.Max(centre, lo) + step;
                while (distribution.CumulativeDistribution(hi) < p) { step *= 2; hi += step; }
            }

            // Stops after 200 halvings, or once the interval is within 1e-12 relative to the
            // endpoints' magnitude, or 1e-12 absolute near zero.
            for (int i = 0; i < 200 && hi - lo > 1e-12 * Math.Max(1d, Math.Abs(hi) + Math.Abs(lo)); i++)
            {
                var mid = (lo + hi) / 2d;
                // lo only moves while CumulativeDistribution(mid) < p, so the interval closes on
                // the smallest x where the cumulative probability reaches p.
                if (distribution.CumulativeDistribution(mid) < p) lo = mid; else hi = mid;
            }
            return (lo + hi) / 2d;
        }
    }
}
