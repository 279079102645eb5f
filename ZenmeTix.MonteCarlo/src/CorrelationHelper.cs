/*
 * Repairs correlation matrices. NearestCorrelationMatrix repeats apStep. Each step projects onto
 * symmetric matrices with eigenvalues of at least delta in proj_spd, then onto matrices with fixed
 * entries in proj_pattern. A correction matrix dS is carried between steps, and the loop stops
 * when the two projections agree within the tolerance. AtRiskAdjustment instead shifts and
 * rescales the spectrum in a single step.
 */
using System;
using ZenmeTix;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace ZenmeTix.MonteCarlo
{
    public static class CorrelationHelper
    {
        #region Higham NCM
        /// <summary>
        /// Positive entries above pattern's diagonal mark pairs that keep their input values. With
        /// a pattern the diagonal also keeps the input's values; without one it is set to 1.
        /// Returns the pattern-side projection and the number of steps taken.
        /// </summary>
        public static (Matrix<double> matrix, uint iterations) NearestCorrelationMatrix(Matrix<double> matrix, Matrix<double> pattern = null, double delta = 0.0, double tolerance = double.NaN, uint maxIterations = 100)
        {
            if (!matrix.IsSymmetric())
            {
                throw new ArgumentException("Matrix must be symmetric.");
            }

            if (pattern != null)
            {
                if (matrix.ColumnCount != pattern.ColumnCount || matrix.RowCount != pattern.RowCount)
                {
                    throw new ArgumentException("Pattern matrix must match the dimension of matrix.");
                }
            }

            if (delta < 0 || delta > 1)
            {
                throw new ArgumentOutOfRangeException("Delta must be >0 and ≤1");
            }

            if (!double.IsNaN(tolerance) && tolerance < 0)
            {
                throw new ArgumentOutOfRangeException("Tolerance must be NaN or ≥0");
            }

            var X = Matrix<double>.Build.DenseOfMatrix(matrix);
            Matrix<double> R;
            uint iteration = 0;
            double deltaValue = double.PositiveInfinity;
            var deltaS = Matrix<double>.Build.Dense(X.RowCount, X.ColumnCount, 0);

            if (double.IsNaN(tolerance))
            {
                // The default tolerance grows with size, e.g. a 4x4 matrix gives 16e-9.
                tolerance = matrix.RowCount * matrix.ColumnCount * 1e-9;
            }

            while (deltaValue > tolerance)
            {
                (R, X, deltaS) = apStep(matrix, X, deltaS, pattern, delta);
                // Relative Frobenius gap between the eigenvalue-floored R and the pattern-fixed X.
                deltaValue = (R - X).FrobeniusNorm() / X.FrobeniusNorm();
                iteration++;

                // This check runs before the loop test, so with the default of 100 a 101st step
                // throws even if it met the tolerance.
                if (iteration > maxIterations)
                {
                    throw new NonConvergenceException();
                }
            }

            return (X, iteration);
        }
        private static (Matrix<double> R, Matrix<double> Y, Matrix<double> dS) apStep(Matrix<double> original, Matrix<double> Y, Matrix<double> dS, Matrix<double> pattern, double delta)
        {
            // The change that proj_spd made on the previous step is taken back before projecting
            // again; dS carries it between steps.
            var R = Y - dS;
            var permutedResult = proj_spd(R, delta);
            dS = permutedResult - R;
            Y = proj_pattern(original, permutedResult, pattern);
            return (permutedResult, Y, dS);
        }

        private static Matrix<double> proj_pattern(Matrix<double> original, Matrix<double> permuted, Matrix<double> pattern)
        {
            var output = Matrix<double>.Build.DenseOfMatrix(permuted);

            if (pattern == null)
            {
                for (int i = 0; i < permuted.ColumnCount; i++)
                {
                    output[i, i] = 1.0;
                }
            }
            else
            {
                // Visits pairs whose row is below their column and copies both (i,j) and (j,i)
                // from the original wherever the pattern entry is positive.
                pattern.ForEachLowerLeft((i, j, patternElement) =>
                {
                    if (patternElement > 0)
                    {
                        output[i, j] = original[i, j];
                        output[j, i] = original[j, i];
                    }
                });

                // Every diagonal entry is visited, so the whole diagonal comes from the original
                // whatever the pattern holds there.
                pattern.ForEachDiagonal((i, patternElement) =>
                {
                    output[i, i] = original[i, i];
                });
            }

            return output;
        }

        private static Matrix<double> proj_spd(Matrix<double> matrix, double eigenvalueFloor)
        {
            // Eigenvalues pass through MoreMath.Clamp with eigenvalueFloor as floor, then the
            // matrix is rebuilt as V·D·Vᵀ.
            var evd = matrix.Evd(Symmetricity.Symmetric);
            var diagMatrix = Matrix<double>.Build.DenseOfMatrix(evd.D);

            for (int i = 0; i < diagMatrix.RowCount; i++)
            {
                diagMatrix[i, i] = MoreMath.Clamp(diagMatrix[i, i], eigenvalueFloor, double.MaxValue);
            }

            var redesigned = evd.EigenVectors * diagMatrix * evd.EigenVectors.Transpose();

            // Averaging with the transpose removes rounding asymmetry before the next symmetric
            // eigendecomposition.
            return (redesigned + redesigned.Transpose()) / 2.0;
        }
        #endregion

        /// <summary>
        /// Example: a smallest eigenvalue of -0.2 gives scale -0.3, so (M + 0.3I)/1.3 keeps a unit
        /// diagonal at 1, scales off-diagonals by about 0.77 and lifts the smallest eigenvalue to
        /// 0.1/1.3, about 0.077.
        /// </summary>
        public static Matrix<double> AtRiskAdjustment(Matrix<double> matrix)
        {
            Matrix<double> identity;
            var smallestEigenValue = matrix.Evd().EigenValues.Real().Minimum();
            double scale = 1.5 * smallestEigenValue;
            identity = scale * Matrix<double>.Build.DenseIdentity(matrix.ColumnCount);
            identity = matrix - identity;
            identity /= 1.0 - scale;
            return identity;
        }
    }
}
