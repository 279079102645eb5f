/*
 * Element-visiting extensions for MathNet matrices, used by CorrelationHelper when it projects
 * onto a pattern. Each passes indices and the current value to a callback and writes nothing
 * itself.
 */
namespace MathNet.Numerics.LinearAlgebra
{
    public static class MatrixHelpers
    {
        public static void ForEachDiagonal<T>(this Matrix<T> matrix, System.Action<int, T> action) where T : struct, System.IEquatable<T>, System.IFormattable
        {
            for (int i = 0; i < matrix.RowCount; i++)
            {
                action(i, matrix[i, i]);
            }
        }

        /// <summary>
        /// Visits the entries whose row index is below the column index, e.g. for 3x3: (0,1),
        /// (0,2), (1,2).
        /// </summary>
        public static void ForEachLowerLeft<T>(this Matrix<T> matrix, System.Action<int, int, T> action) where T : struct, System.IEquatable<T>, System.IFormattable
        {
            for (int j = 1; j < matrix.ColumnCount; j++)
            {
                for (int i = 0; i < j; i++)
                {
                    action(i, j, matrix[i, j]);
                }
            }
        }
    }
}
