/*
 * Approximates the sum of count independent, identical lognormal variables by one lognormal whose
 * mean and variance match that sum.
 */
using System;
using MathNet.Numerics.Random;
using MathNet.Numerics.Distributions;
using ZenmeTix.Utility;
using ZenmeTix.Helpers;

namespace ZenmeTix.MonteCarlo.Distributions
{
    public static class LognormalExtensions
    {
        public static MathNet.Numerics.Distributions.LogNormal AggregateMultiple(this MathNet.Numerics.Distributions.LogNormal source, int count)
        {
            Ensure.ArgumentNotNull(source, nameof(source));

            if (count <= 0)
            {
                throw new ArgumentException("Multiplier must be a positive number greater than zero.");
            }

            // A single term returns a fresh lognormal with the same mu and sigma, without passing
            // on a random source.
            if (count == 1)
            {
                return new MathNet.Numerics.Distributions.LogNormal(source.Mu, source.Sigma);
            }

            var lnMu    = source.Mu;
            var lnSigma = source.Sigma;

            var mu1 = count * Math.Exp(lnMu);

            // The new σ² is ln((e^{σ²} − 1)/count + 1); for σ = 1 and count 4 this is ln(1.4296) ≈
            // 0.357, so σ ≈ 0.598, and the next line's μ keeps the summed mean.
            var sigma2 = Math.Log(((Math.Exp(lnSigma * lnSigma) - 1) * ((count) * Math.Exp(2 * lnMu))) / mu1 / mu1 + 1);

            var muNew    = Math.Log(mu1) + (lnSigma * lnSigma) / 2 - sigma2 / 2;
            var sigmaNew = Math.Sqrt(sigma2);

            return new MathNet.Numerics.Distributions.LogNormal(muNew, sigmaNew);
        }
    }
}
