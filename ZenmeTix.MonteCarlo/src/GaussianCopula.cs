/*
 * Draws correlated samples: a zero-mean multivariate normal with the correlation matrix as
 * covariance is drawn, each component is mapped through the standard normal CDF into (0,1), and
 * each result then passes through that column's marginal inverse CDF. Setting CorrelationMatrix
 * fixes Dimension and rebuilds the normal sampler, so it has to be set before Sample or Validate,
 * and MarginalInvCDFs needs one function per column, in column order. CreateNew wires this up from
 * a correlation and a distribution map.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Random;

namespace ZenmeTix.MonteCarlo
{
    public class GaussianCopula : IValidatable
    {
        #region Ctor

        public GaussianCopula(Random randomSource = null)
        {
            // The same random source is passed to the normal sampler on each rebuild, so a seeded
            // source makes the draws repeatable.
            _randomSource = randomSource ?? new Random();
            MarginalInvCDFs = new List<Func<double, double>>();
        }

        #endregion

        #region Private Fields

        private readonly Random _randomSource;
        private MatrixNormal _matrixNormal;

        #endregion

        #region Public Properties

        public int Dimension { get; private set; }

        private Matrix<double> _CorrelationMatrix;
        public Matrix<double> CorrelationMatrix
        {
            get { return _CorrelationMatrix; }
            set
            {
                _CorrelationMatrix = value;
                // Dimension is the column count, which also sizes the mean vector in
                // buildMatrixNormal.
                Dimension = CorrelationMatrix.ColumnCount;
                _matrixNormal = buildMatrixNormal();
            }
        }

        public IList<Func<double, double>> MarginalInvCDFs { get; }

        #endregion

        #region Public Methods

        [NotNull]
        public Matrix<double> Sample()
        {
            Matrix<double> sample = Matrix<double>.Build.Dense(1, Dimension);
            // A Dimension×1 column of correlated standard normals.
            Matrix<double> transform = _matrixNormal.Sample();

            for (int i = 0; i < Dimension; i++)
                sample[0, i] = MathNet.Numerics.Distributions.Normal.CDF(0, 1, transform[i, 0]);

            for (int i = 0; i < Dimension; i++)
                sample[0, i] = MarginalInvCDFs[i](sample[0, i]);

            return sample;
        }

        [NotNull]
        public Matrix<double> Sample(int sampleCount)
        {
            // Each row is a separate call to Sample drawing from the shared source; a sampleCount
            // of 0 gives an empty 0×Dimension matrix.
            Matrix<double> matrix = Matrix<double>.Build.Dense(sampleCount, Dimension);

            for (int i = 0; i < sampleCount; i++)
            {
                Matrix<double> sample = Sample();
                for (int j = 0; j < Dimension; j++)
                {
                    matrix[i, j] = sample[0, j];
                }
            }

            return matrix;
        }

        #endregion

        #region Private Methods

        [NotNull]
        private MatrixNormal buildMatrixNormal()
        {
            // Matrix normal relies on three parameters: mean, row covariance, and column covariance.
            // Since we want a multivariate normal distribution we use a zero mean vector,
            // the correlation matrix as the row covariance and a 1x1 identity as the column covariance.
            Matrix<double> mean = Matrix<double>.Build.Sparse(Dimension, 1);
            Matrix<double> variance = Matrix<double>.Build.Sparse(1, 1, 1);

            return new MatrixNormal(mean, CorrelationMatrix, variance, _randomSource);
        }

        #endregion

        #region IValidatable Methods

        public ValidationResult Validate()
        {
            var invalidReasons = new List<string>();

            if (MarginalInvCDFs.Count != CorrelationMatrix.ColumnCount)
            {
                invalidReasons.Add("Incorrect number of marginal inv cdf functions.");
            }

            try
            {
                // This draw advances the shared random source, so calling Validate changes the
                // sequence later samples produce.
                _matrixNormal.Sample();
            }
            catch (ArgumentException)
            {
                // An ArgumentException from drawing is reported as an inconsistent correlation
                // matrix rather than thrown.
                invalidReasons.Add("The correlation matrix is inconsistent");
            }

            return invalidReasons.ToValidationResult();
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Tester method to facilitate testing of the gaussian copula without having to create the whole system
        /// </summary>
        public static GaussianCopula CreateNew(
            IDistributionMap distributions,
            ICorrelation correlation,
            IDistributionFactory distributionFactory = null,
            Func<IDistributionMapping, Random> distributionRandomProvider = null,
            Func<Random> copulaRandomProvider = null)
        {
            distributionFactory = distributionFactory ?? DistributionFactory.Default;
            distributionRandomProvider = distributionRandomProvider ?? (_ => new SystemRandomSource());
            copulaRandomProvider = copulaRandomProvider ?? (() => new SystemRandomSource());

            // The matrix is set first so Dimension and the normal sampler exist before marginals
            // are added.
            GaussianCopula copula = new GaussianCopula(copulaRandomProvider())
            {
                CorrelationMatrix = correlation.CorrelationMatrix
            };


            // Functions are appended in correlation.Parameters order, and Sample applies the i-th
            // one to column i, so that order must match the matrix's columns.
            foreach (CorrelatedParameterInfo param in correlation.Parameters)
            {
                IDistributionMapping dist = distributions[param.DataPath];
                if (dist != null && dist.Parameters != null)
                {
                    // Each mapping gets its own random source from distributionRandomProvider.
                    var inner = distributionFactory.CreateDistribution<IContinuousDistribution>(
                        dist.Parameters, distributionRandomProvider(dist));

                    if(inner != null)
                    {
                        copula.MarginalInvCDFs.Add(
                            new Func<double, double>(
                                x => InverseCumulativeDistribution.ForDistribution(inner)(x)));
                    }
                    else
                    {
                        // An identity marginal leaves the uniform (0,1) value unchanged in that
                        // column, here and when no mapping or parameters are found.
                        copula.MarginalInvCDFs.Add(x => x);
                    }
                }
                else
                {
                    copula.MarginalInvCDFs.Add(x => x);
                }
            }

            return copula;
        }

        #endregion
    }
}
