/*
 * Turns TriangularParameters into a MathNet Triangular distribution, returning null for any other
 * parameter type or when MathNet rejects the values.
 */
using System;
using System.Linq;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;

namespace ZenmeTix.MonteCarlo.Distributions
{
    public static class Triangular
    {
        /// <summary>
        /// Creates a Triangular distribution from a TriangularParameters object.
        /// </summary>
        public static MathNet.Numerics.Distributions.Triangular WithParameters(IDistributionParameters parameters, System.Random randomSource = null)
        {
            // MathNet takes lower, upper, then mode, which is why Likeliest is passed last.
            if (parameters is TriangularParameters triParams && MathNet.Numerics.Distributions.Triangular.IsValidParameterSet(triParams.Minimum, triParams.Maximum, triParams.Likeliest))
            {
                return new MathNet.Numerics.Distributions.Triangular(triParams.Minimum, triParams.Maximum, triParams.Likeliest, randomSource);
            }

            return null;
        }
    }
}
