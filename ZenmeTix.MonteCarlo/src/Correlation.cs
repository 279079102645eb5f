/*
 * Holds a set of correlated parameters with their coefficient matrix, converts rank correlations
 * to Pearson values, and repairs matrices that cannot be valid correlations. ForceConsistency
 * picks a repair by size: 2x2 and 3x3 matrices are patched directly, while larger ones go through
 * CorrelationHelper.NearestCorrelationMatrix with defined pairs marked in a pattern. If that
 * fails, extreme ±1 entries are stepped inward on a copy and the solve is retried. The private
 * _adjustedElements map records the cells pulled off ±1 so later calls restore them first, and
 * copies carry that map along.
 */
namespace ZenmeTix.MonteCarlo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ZenmeTix.Extensions;
    using ZenmeTix.Helpers;
    using ZenmeTix.Utility;
    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.LinearAlgebra.Double;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class Correlation : ICorrelation, IValidatable, ICopiesByValue<ICorrelation>, IEquatable<Correlation>
    {
        #region Private Fields
        /// <summary>
        /// Keyed by lower-left (row, column); each value is the ±1 the cell held before adjustOnes
        /// moved it inward.
        /// </summary>
        private readonly Dictionary<(int, int), double> _adjustedElements = new Dictionary<(int, int), double>();
        #endregion

        [JsonIgnore]
        public IList<CorrelationDefinition> Definitions { get; } = new List<CorrelationDefinition>();

        [JsonProperty]
        public CorrelatedParameterInfoList Parameters
        { get; set; } = new CorrelatedParameterInfoList();

        [JsonIgnore]
        public bool IsEnabled
        { get; set; } = true;

        /// <summary>
        /// Pearson input is returned as the same instance, rank kinds get a new converted matrix,
        /// and any other enum value throws ArgumentException.
        /// </summary>
        public static Matrix<double> GetPearsonRho(Matrix<double> rho, CorrelationType correlationType)
        {
            switch (correlationType)
            {
                case CorrelationType.PearsonLinear:
                    {
                        return rho;
                    }

                case CorrelationType.KendallRank:
                    {
                        return ConvertKendallToPearson(rho);
                    }

                case CorrelationType.SpearmanRank:
                    {
                        return ConvertSpearmanToPearson(rho);
                    }

                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Uses sin(πτ/2): 0.5 becomes sin(π/4) ≈ 0.7071, while 0, 1 and -1 map to themselves.
        /// </summary>
        public static double ConvertKendallToPearson(double rho)
        {
            return Math.Sin((rho * Math.PI) / 2);
        }

        /// <summary>
        /// Uses 2·sin(πρ/6): 0.5 becomes 2·sin(π/12) ≈ 0.5176, and 1 becomes 2·sin(π/6) = 1.
        /// </summary>
        public static double ConvertSpearmanToPearson(double rho)
        {
            return 2 * Math.Sin((rho * Math.PI) / 6);
        }

        /// <summary>
        /// Writes into a fresh matrix so the input is untouched; the diagonal is forced to 1 and
        /// only off-diagonal cells are converted.
        /// </summary>
        public static Matrix<double> ConvertKendallToPearson(Matrix<double> rho)
        {
            var copy = Matrix.Build.Dense(rho.RowCount, rho.ColumnCount);
            copy.SetDiagonal(Vector.Build.Dense(copy.RowCount, 1));

            for (int i = 0; i < rho.RowCount; ++i)
            {
                for (int j = 0; j < rho.ColumnCount; ++j)
                {
                    if (i == j)
                    {
                        continue;
                    }

                    copy[i, j] = ConvertKendallToPearson(rho[i, j]);
                }
            }

            return copy;
        }

        public static Matrix<double> ConvertSpearmanToPearson(Matrix<double> rho)
        {
            var copy = Matrix.Build.Dense(rho.RowCount, rho.ColumnCount);
            copy.SetDiagonal(Vector.Build.Dense(copy.RowCount, 1));

            for (int i = 0; i < rho.RowCount; ++i)
            {
                for (int j = 0; j < rho.ColumnCount; ++j)
                {
                    if (i == j)
                    {
                        continue;
                    }

                    copy[i, j] = ConvertSpearmanToPearson(rho[i, j]);
                }
            }

            return copy;
        }

        public Correlation()
            : this(null)
        {
        }

        /// <summary>
        /// A null argument falls back to CorrelationOptions.Default; CorrelationMatrix is left null
        /// by this constructor.
        /// </summary>
        public Correlation(ICorrelationOptions config)
        {
            Options = config ?? CorrelationOptions.Default;
        }

        /// <summary>
        /// Builds a 2x2 matrix with ones on the diagonal and rho in both off-diagonal cells.
        /// dataPath1 is paired with Primary only when Primary ends with dataPath1's last dot
        /// segment; otherwise the paths swap, so the Primary name is added first in both branches.
        /// </summary>
        public Correlation(string dataPath1, string dataPath2, double rho, CorrelationDefinition? definition = null, CorrelationType correlationType = CorrelationType.PearsonLinear, ICorrelationOptions config = null)
        {
            definition = definition ?? new CorrelationDefinition(dataPath1, dataPath2);

            if (doesDataPathMatchDefinition(definition.Value.Primary, dataPath1))
            {
                Parameters.Add(dataPath1, definition?.Primary);
                Parameters.Add(dataPath2, definition?.Secondary);
            }
            else
            {
                Parameters.Add(dataPath2, definition?.Primary);
                Parameters.Add(dataPath1, definition?.Secondary);
            }

            if (definition != null)
            {
                Definitions.Add(definition.Value);
            }

            CorrelationType = correlationType;
            var m = Matrix<double>.Build.Dense(2, 2, 1);
            m[0, 1] = rho;
            m[1, 0] = rho;
            CorrelationMatrix = m;
            Options = config ?? CorrelationOptions.Default;
        }

        [JsonIgnore]
        public ICorrelationOptions Options { get; }

        [JsonProperty]
        [JsonConverter(typeof(MatrixJsonConverter))]
        public Matrix<double> CorrelationMatrix
        { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public CorrelationType CorrelationType { get; set; }

        [JsonIgnore]
        public bool IsInternallyConsistent
        {
            get
            {
                return checkInternallyConsistent(CorrelationMatrix);
            }
        }

        /// <summary>
        /// Repairs CorrelationMatrix in place. For 2x2 only ±1 off-diagonals change; 3x3 also sets
        /// cell (1,2) to the product of (0,1) and (0,2), so 0.8 and 0.5 give 0.4. Both sizes report
        /// AdjustmentsMadeToAllPairs even when nothing changed, and sizes below 2 return
        /// NoAdjustments. `current` is the pair just edited.
        /// </summary>
        public ForceCorrelationConsistencyResult ForceConsistency((int, int)? current = null)
        {
            if (CorrelationMatrix.ColumnCount == 2)
            {
                convertOnesToAlmostOnes(CorrelationMatrix);
                return ForceCorrelationConsistencyResult.AdjustmentsMadeToAllPairs;
            }
            else if (CorrelationMatrix.ColumnCount == 3)
            {
                convertOnesToAlmostOnes(CorrelationMatrix);
                make3x3Consistent();
                return ForceCorrelationConsistencyResult.AdjustmentsMadeToAllPairs;
            }
            else if (CorrelationMatrix.ColumnCount > 3)
            {
                if (current != null)
                {
                    // Dropping the edited pair from the map keeps its new value from being
                    // overwritten by its old ±1 in the restore below.
                    _adjustedElements.Remove(current.Value);
                }

                _adjustedElements.ForEach(ele =>
                {
                    // These checks use '>=' against the dimensions, so an index outside the current
                    // matrix never reaches the indexer.
                    if (ele.Key.Item1 >= CorrelationMatrix.RowCount || ele.Key.Item1 >= CorrelationMatrix.ColumnCount
                        || ele.Key.Item2 >= CorrelationMatrix.RowCount || ele.Key.Item2 >= CorrelationMatrix.ColumnCount)
                    {
                        // do nothing. idk is this kosher
                    }
                    else
                    {
                        CorrelationMatrix[ele.Key.Item1, ele.Key.Item2] = ele.Value;
                        CorrelationMatrix[ele.Key.Item2, ele.Key.Item1] = ele.Value;
                    }
                });

                // The 0/1 pattern marks defined pairs, the diagonal and `current`, and is passed
                // to the solver with the matrix.
                var sacredAddresses = getAllDefinedInputsAsSacred(current);

                ForceCorrelationConsistencyResult result = tryMakeBiggunsConsistent(CorrelationMatrix, sacredAddresses);

                if (result == ForceCorrelationConsistencyResult.UnableToFindSolution)
                {
                    // The fallback works on a copy, so its failed steps leave CorrelationMatrix
                    // unchanged; only a successful solve writes back.
                    result = tryMakeBiggunsConsistentByChangingOnes(Matrix.Build.DenseOfMatrix(this.CorrelationMatrix), sacredAddresses, Convert.ToInt32(Options.ExtremesAdjustment_MaximumSteps), Options.ExtremesAdjustment_MaximumDeviation);
                }

                return result;
            }

            return ForceCorrelationConsistencyResult.NoAdjustments;
        }

        /// <summary>
        /// Step size is maximumDelta / maximumIterations, so 0.1 over 10 iterations moves an entry
        /// of 1 to 0.99, then 0.98, and down to 0.9 at most. Any successful solve maps to
        /// AdjustmentsMadeToAllPairs. If every step fails, or maximumIterations is zero or less so
        /// the loop never runs, it returns UnableToFindSolution.
        /// </summary>
        private ForceCorrelationConsistencyResult tryMakeBiggunsConsistentByChangingOnes(Matrix<double> matrix, Matrix<double> sacredAddressPattern, int maximumIterations, double maximumDelta)
        {
            var stepDelta = maximumDelta / maximumIterations;

            for (int i = 1; i < maximumIterations + 1; i++)
            {
                adjustOnes(matrix, i, stepDelta);

                var result = tryMakeBiggunsConsistent(matrix, sacredAddressPattern);
                if (result != ForceCorrelationConsistencyResult.UnableToFindSolution)
                {
                    return result != ForceCorrelationConsistencyResult.NoAdjustments ? ForceCorrelationConsistencyResult.AdjustmentsMadeToAllPairs : result;
                }
            }

            return ForceCorrelationConsistencyResult.UnableToFindSolution;
        }

        /// <summary>
        /// On iteration n a cell moves only if it sits near where iteration n-1 left it, 1 -
        /// (n-1)·delta or its negative, so the same cells keep stepping inward. Every visited cell
        /// is mirrored to the upper triangle.
        /// </summary>
        private void adjustOnes(Matrix<double> matrix, int iterationCount, double delta)
        {
            matrix.ForEachLowerLeft((i, j, x) =>
            {
                if (MoreMath.AlmostEquals(x, 1 - ((iterationCount - 1) * delta)))
                {
                    matrix[i, j] = 1 - (iterationCount * delta);
                    _adjustedElements[(i, j)] = 1;
                }

                if (MoreMath.AlmostEquals(x, -1 + ((iterationCount - 1) * delta)))
                {
                    matrix[i, j] = -1 + (iterationCount * delta);
                    _adjustedElements[(i, j)] = -1;
                }

                matrix[j, i] = matrix[i, j];
            });
        }

        /// <summary>
        /// Scans the strict lower triangle and mirrors each cell upward, so upper values are
        /// replaced by their lower counterparts. Setting ±0.999999998 keeps the strict (-1, 1)
        /// bound of the 2x2 test and a positive root in the 3x3 test.
        /// </summary>
        private void convertOnesToAlmostOnes(Matrix<double> matrix)
        {
            for (int i = 1; i < matrix.ColumnCount; ++i)
            {
                for (int j = 0; j < i; ++j)
                {
                    if (MoreMath.AlmostEquals(matrix[i, j], 1, MoreMath.Epsilon))
                    {
                        matrix[i, j] = 0.999999998;
                    }

                    if (MoreMath.AlmostEquals(matrix[i, j], -1, MoreMath.Epsilon))
                    {
                        matrix[i, j] = -0.999999998;
                    }

                    matrix[j, i] = matrix[i, j];
                }
            }
        }

        /// <summary>
        /// Null matrices and those under 2 columns return false. For 3x3 with r01 = r02 = 0.9, the
        /// product is 0.81 and the root is 0.19, so r12 must lie in [0.62, 1.0]. Above 3 columns,
        /// any ±1 off-diagonal fails outright; otherwise the smallest eigenvalue must be strictly
        /// positive.
        /// </summary>
        private bool checkInternallyConsistent(Matrix<double> matrix)
        {
            if (matrix == null)
            {
                return false;
            }

            if (matrix.ColumnCount == 2)
            {
                return matrix[1, 0] == matrix[0, 1] && matrix[1, 0] > -1 && matrix[1, 0] < 1;
            }
            else if (matrix.ColumnCount == 3)
            {
                // https://en.wikipedia.org/wiki/Correlation_and_dependence#Correlation_matrices

                double abcorr = matrix[0, 1] * matrix[0, 2];
                double sqrt = Math.Sqrt((1 - (matrix[0, 1] * matrix[0, 1])) * (1 - (matrix[0, 2] * matrix[0, 2])));

                return matrix[1, 2] >= abcorr - sqrt && matrix[1, 2] <= abcorr + sqrt;
            }
            else if (matrix.ColumnCount > 3)
            {
                if (hasPerfectCorrelations(matrix))
                {
                    return false;
                }

                var smallestEigenvalue = matrix.Evd(Symmetricity.Symmetric).EigenValues.Real().Min();

                // http://mathworld.wolfram.com/PositiveDefiniteMatrix.html
                if (smallestEigenvalue > 0)
                {
                    return true;
                }
            }

            return false;
        }

        private bool hasPerfectCorrelations(Matrix<double> matrix)
        {
            for (int i = 1; i < matrix.ColumnCount; ++i)
            {
                for (int j = 0; j < i; ++j)
                {
                    if (MoreMath.AlmostEquals(matrix[i, j], 1, MoreMath.Epsilon) || MoreMath.AlmostEquals(matrix[i, j], -1, MoreMath.Epsilon))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// r01·r02 is the centre of the range the 3x3 check allows for r12.
        /// </summary>
        private void make3x3Consistent()
        {
            double result = CorrelationMatrix[0, 1] * CorrelationMatrix[0, 2];
            CorrelationMatrix[1, 2] = CorrelationMatrix[2, 1] = result;
        }

        /// <summary>
        /// Each solver setting falls back to CorrelationOptions.Default when Options is null. A
        /// NonConvergenceException, or a result that still fails the check, gives
        /// UnableToFindSolution. On success the values are copied into the existing
        /// CorrelationMatrix instance, keeping the object that Equals compares by reference.
        /// </summary>
        private ForceCorrelationConsistencyResult tryMakeBiggunsConsistent(Matrix<double> matrix, Matrix<double> sacredAddressPattern)
        {
            sacredAddressPattern = sacredAddressPattern ?? throw new ArgumentNullException("sacred address matrix");

            Matrix<double> newMatrix;
            try
            {
                (newMatrix, _) = CorrelationHelper.NearestCorrelationMatrix(
                    matrix,
                    sacredAddressPattern,
                    Options?.HighamNCM_MinimumEigenvalue ?? CorrelationOptions.Default.HighamNCM_MinimumEigenvalue,
                    Options?.HighamNCM_Tolerance ?? CorrelationOptions.Default.HighamNCM_Tolerance,
                    Options?.HighamNCM_MaximumIterations ?? CorrelationOptions.Default.HighamNCM_MaximumIterations
                    );

                convertOnesToAlmostOnes(newMatrix);
            }
            catch (MathNet.Numerics.NonConvergenceException)
            {
                return ForceCorrelationConsistencyResult.UnableToFindSolution;
            }

            if (!checkInternallyConsistent(newMatrix))
            {
                return ForceCorrelationConsistencyResult.UnableToFindSolution;
            }

            // copy contents of result args back to args
            newMatrix.CopyTo(CorrelationMatrix);

            return ForceCorrelationConsistencyResult.AdjustmentsMadeToUndefinedPairs;
        }

        /// <summary>
        /// The square pattern is sized by the matrix rows. It holds 1 for the diagonal, for
        /// mostSacred in both orders, and for each non-read-only definition whose two names both
        /// resolve to a non-negative parameter index; read-only definitions stay 0.
        /// </summary>
        private Matrix<double> getAllDefinedInputsAsSacred((int, int)? mostSacred)
        {
            var sacredAddresses = Matrix<double>.Build.Dense(
                CorrelationMatrix.RowCount,
                CorrelationMatrix.RowCount,
                0);

            foreach (var definition in Definitions.Where(x => !x.IsReadOnly))
            {
                var prime = Parameters.Find(x => x.CodeName == definition.Primary);
                var second = Parameters.Find(x => x.CodeName == definition.Secondary);
                int primeInd = Parameters.IndexOf(prime);
                int secondInd = Parameters.IndexOf(second);
                if (primeInd >= 0 && secondInd >= 0)
                {
                    sacredAddresses[primeInd, secondInd] = 1;
                    sacredAddresses[secondInd, primeInd] = 1;
                }
            }

            for (int i = 0; i < CorrelationMatrix.RowCount; ++i)
            {
                sacredAddresses[i, i] = 1;
            }

            if (mostSacred != null)
            {
                sacredAddresses[mostSacred.Value.Item1, mostSacred.Value.Item2] = 1;
                sacredAddresses[mostSacred.Value.Item2, mostSacred.Value.Item1] = 1;
            }

            return sacredAddresses;
        }

        /// <summary>
        /// A target without a matrix first gets an identity sized from this matrix or from
        /// Parameters.Count; with neither, it throws InvalidOperationException. The target's map is
        /// cleared before refilling, so Add meets no duplicate keys.
        /// </summary>
        public void CopyInternals(ICorrelation target)
        {
            target = target ?? throw new ArgumentNullException(nameof(target));

            if (target.CorrelationMatrix == null)
            {
                if (CorrelationMatrix != null)
                {
                    target.CorrelationMatrix = Matrix<double>.Build.DenseIdentity(CorrelationMatrix.RowCount);
                }
                else if (Parameters.Count > 1)
                {
                    target.CorrelationMatrix = Matrix<double>.Build.DenseIdentity(Parameters.Count);
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }

            // When the source has no matrix, the target keeps the matrix prepared above.
            CorrelationMatrix?.CopyTo(target.CorrelationMatrix);

            if (target is Correlation targetAsConcrete)
            {
                targetAsConcrete._adjustedElements.Clear();
                _adjustedElements.ForEach(x => targetAsConcrete._adjustedElements.Add(x.Key, x.Value));
            }
        }

        /// <summary>
        /// Options are shared while parameters and definitions are copied. Because a freshly
        /// constructed Correlation has no matrix, the copy always gets its own identity matrix
        /// filled from this one, so Equals against the source is false.
        /// </summary>
        public Correlation Copy()
        {
            var corr = new Correlation(Options);

            corr.Parameters = Parameters.Copy();
            Definitions.ForEach(x => corr.Definitions.Add(x.Copy()));

            if (corr.CorrelationMatrix == null)
            {
                if (CorrelationMatrix != null)
                {
                    corr.CorrelationMatrix = Matrix<double>.Build.DenseIdentity(CorrelationMatrix.RowCount);
                }
                else if (Parameters.Count > 1)
                {
                    corr.CorrelationMatrix = Matrix<double>.Build.DenseIdentity(Parameters.Count);
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }

            this.CorrelationMatrix?.CopyTo(corr.CorrelationMatrix);
            corr.CorrelationType = CorrelationType;
            corr.IsEnabled = IsEnabled;

            _adjustedElements.ForEach(x => corr._adjustedElements[x.Key] = x.Value);

            return corr;
        }

        ICorrelation ICopiesByValue<ICorrelation>.Copy()
        {
            return Copy();
        }

        /// <summary>
        /// Compares Parameters through their type's != operator, then CorrelationType; matrices and
        /// definitions are not compared.
        /// </summary>
        public bool MostlyEquals(ICorrelation other)
        {
            if (other == null)
            {
                return false;
            }

            if (Parameters != other.Parameters)
            {
                return false;
            }

            return CorrelationType == other.CorrelationType;
        }

        public bool Equals(Correlation other)
        {
            if (!MostlyEquals(other))
            {
                return false;
            }

            // just check reference
            return CorrelationMatrix == other.CorrelationMatrix;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Correlation other))
            {
                return false;
            }

            return Equals(other);
        }

        /// <summary>
        /// Only Parameters are hashed, so correlations differing just in type or matrix share a
        /// hash code.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = HashCodeHelper.Initialize();
            hash = hash.Hash(Parameters);
            return hash.Value;
        }

        /// <summary>
        /// Casting to object keeps the null test from re-entering this operator; two nulls are
        /// equal and one null is unequal.
        /// </summary>
        public static bool operator ==(Correlation lhs, Correlation rhs)
        {
            if ((object)lhs == null || (object)rhs == null)
            {
                return object.Equals(lhs, rhs);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(Correlation lhs, Correlation rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// This is a plain suffix match on dataPath's last dot segment, so "A.Rate" against
        /// "X.InterestRate" is true because "InterestRate" ends with "Rate". A null dataPath
        /// returns false.
        /// </summary>
        private static bool doesDataPathMatchDefinition(string pattern, string dataPath)
        {
            //pattern is stored in the form of a json file path
            //dataPath is an actual json file path.  it may or may not match, depending on whether it uses relative paths.
            /*
            "LoadData.ApplicationId"
        vs
            "ApplicationId"
        OR
            "Input.Int.Load.ApplicationId"
             */
            var patternLast = dataPath?.Split('.').LastOrDefault();

            return dataPath != null && pattern.EndsWith(patternLast);
        }
    }
}
