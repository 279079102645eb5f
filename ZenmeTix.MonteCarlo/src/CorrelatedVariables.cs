/*
 * Couples Monte Carlo variables through a Gaussian copula and writes each correlated draw back
 * into the objects the variables point at. BuildCopula first derives a working correlation from
 * the caller's one. Inactive or unmatched parameters are dropped, and non-array parameters keep
 * their relative order at the front. Each double[] variable is expanded into one parameter per
 * element after them, and the matrix is rebuilt to that layout. It then adds one inverse-CDF
 * marginal per working parameter in order, so copula column i belongs to working parameter i.
 * SampleAndUpdate relies on that alignment and on fields only BuildCopula sets, so it needs an
 * earlier BuildCopula call that returned true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;

namespace ZenmeTix.MonteCarlo
{
    public class CorrelatedVariables : ICorrelatedVariables
    {
        private GaussianCopula _copula;
        private readonly ICorrelation _originalCorrelation;
        /// <summary>
        /// Rebuilt from _originalCorrelation.Copy() on every BuildCopula call.
        /// </summary>
        private ICorrelation _workingCorrelation;
        private readonly IList<IVariable> _originalVariables;
        /// <summary>
        /// Assigned the same list as _originalVariables, not a copy, so both fields see the same
        /// entries.
        /// </summary>
        private IList<IVariable> _workingVariables;

        /// <summary>
        /// A null variables list becomes an empty one, so later lookups find no match instead of
        /// failing on null.
        /// </summary>
        public CorrelatedVariables(ICorrelation correlation, IList<IVariable> variables = default)
        {
            _originalCorrelation = correlation;
            _originalVariables = variables ?? new List<IVariable>();
        }

        /// <summary>
        /// Returns the caller's correlation, not the expanded working copy.
        /// </summary>
        public ICorrelation Correlation => _originalCorrelation;
        public IList<IVariable> Variables => _originalVariables;

        /// <summary>
        /// Returns false, with _copula left as it was, when no parameter is both active and
        /// matched; otherwise _copula is replaced with a copula built on randomSource.
        /// </summary>
        public bool BuildCopula(Random randomSource = default)
        {
            if (!buildWorkingCorrelationAndVariables()) return false;

            // Throws when the distribution is not an IContinuousDistribution, which includes null.
            void addMarginalForDataPath(IDistribution distribution, string dataPath)
            {
                var contDist = distribution as IContinuousDistribution;
                if (contDist != null)
                {
                    _copula.MarginalInvCDFs.Add(x => InverseCumulativeDistribution.ForDistribution(contDist)(x));
                }
                else
                {
                    throw new InvalidOperationException("There was an error finding the marginal distribution.");
                }
            }

            // Formats an element suffix, e.g. Index(2) gives "[2]".
            string Index(object index) => string.Format("[{0}]", index);
            
            _copula = new GaussianCopula(randomSource) { CorrelationMatrix = _workingCorrelation.CorrelationMatrix };

            for (int i = 0; i < _workingCorrelation.Parameters.Count; i++)
            {
                var param = _workingCorrelation.Parameters[i];

                // matchesDataPath strips the index from paths for array variables, so an element
                // path such as Costs[1] is compared as Costs.
                var variable = _workingVariables.FirstOrDefault(x => matchesDataPath(x, (string)param.DataPath));

                // With no matching variable the distribution passed on is null, so
                // addMarginalForDataPath throws.
                if (variable == null) // can't find it
                {
                    addMarginalForDataPath(variable?.Distribution, (string)param.DataPath);
                }
                else
                {
                    var chain = variable.PropertyExpression.GetExpressionChain();
                    double[] doubleArray;

                    if(chain.LastOrDefault()?.Type == typeof(double[]) // last in propExpression is a double[]
                    && Reflection.TryGetValueForPropertyChain(out doubleArray, variable.Instance, chain)) // and we can access it
                    {
                        addMarginalForDataPath(variable?.Distribution, param + Index(i));
                    }
                    else
                    {
                        addMarginalForDataPath(variable?.Distribution, (string)param.DataPath);
                    }
                }
            }

            return true;
        }

        public void SampleAndUpdate()
        {
            // One draw: a single row whose column i belongs to working parameter i.
            var sample = _copula.Sample();
            for (int i = 0; i < sample.ColumnCount; i++)
            {
                var param = _workingCorrelation.Parameters[i];
                var variable = Variables.Where(x => matchesDataPath(x, (string)param.DataPath)).FirstOrDefault();

                if (variable != null)
                {
                    IEnumerable<Expression> chain = Enumerable.Empty<Expression>();

                    // For an array the chain is resolved from the indexed path, e.g. Costs[1], so
                    // the value lands in that element; a failed lookup is swallowed and chain
                    // stays empty.
                    if(variable.Type.IsArray)
                    {
                        try
                        {
                            chain = Reflection.GetExpressionChainOrThrow<object>((string)param.DataPath, variable.Instance);
                        } catch { }
                    }
                    else
                    {
                        chain = variable.PropertyExpression.GetExpressionChain();
                    }

                    // float targets get the double narrowed with Convert.ToSingle; every other
                    // target receives the double as is.
                    if (chain.LastOrDefault().Type == typeof(float))
                    {
                        Reflection.TrySetValueToPropertyChain(variable.Instance, chain, Convert.ToSingle(sample[0, i]), true);
                    }
                    else
                    {
                        Reflection.TrySetValueToPropertyChain(variable.Instance, chain, sample[0, i], true);
                    }
                }
            }
        }

        /// <summary>
        /// The comparison is case-insensitive against variable.ToString(); for array variables only
        /// the text before the last '[' is compared.
        /// </summary>
        private bool matchesDataPath(IVariable variable, string dataPath)
        {
            if (variable.Type.IsArray)
            {
                dataPath = removeIndexFrom(dataPath);
            }
            
            return string.Equals(variable.ToString(), dataPath, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Cuts from the last '[' on, e.g. Rates[0][2] becomes Rates[0]; a path with no '[' comes
        /// back unchanged.
        /// </summary>
        private string removeIndexFrom(string dataPath)
        {
            var index = dataPath.LastIndexOf('[');

            if (index > -1) return dataPath.Remove(index);
            else return dataPath;
        }

        /// <summary>
        /// The parameter order built here is what copyCorrelsFromOriginalToWorking and the copula
        /// columns depend on.
        /// </summary>
        private bool buildWorkingCorrelationAndVariables()
        {
            string Index(object index) => string.Format("[{0}]", index);

            _workingCorrelation = _originalCorrelation.Copy();
            _workingCorrelation.Parameters.Clear();

            _workingVariables = _originalVariables;

            // make array-to-list correlation changes
            var nonArrayActions = new List<(int originalIndex, int newIndex)>();
            // Each entry pairs an original parameter index with a new position: for non-arrays the
            // index in the working list, for array elements the index among all array elements.
            var arrayActions = new List<(int originalIndex, int newIndex)>();
            void rearrangeAndExpandDataPaths()
            {
                // Non-array parameters are inserted at this counter, so they stay in original
                // order ahead of every array element, which is appended at the end.
                int lastNonArrayIndex = 0;

                for (int i = 0; i < _originalCorrelation.Parameters.Count; i++)
                {
                    var param = _originalCorrelation.Parameters[i];
                    var variable = _workingVariables.FirstOrDefault(x => (DataPath)x.ToString() == param.DataPath);

                    if (variable != null && param.IsActive)
                    {
                        // Only variables of exactly double[] are expanded; any other type, other
                        // arrays included, stays one parameter.
                        if (variable.Type == typeof(double[]))
                        {
                            // The array is read now, so its current length fixes how many element
                            // parameters are made.
                            if(!Reflection.TryGetValueForPropertyChain(out double[] arr, variable.Instance, variable.PropertyExpression.GetExpressionChain()))
                                throw new InvalidOperationException("There was a problem accessing the array");

                            var arrStart = arrayActions.Count;
                            // Example: Costs of length 3 adds Costs[0], Costs[1] and Costs[2],
                            // each with the parent's code name.
                            for (int j = 0; j < arr.Length; j++)
                            {
                                arrayActions.Add((i, arrStart + j));
                                _workingCorrelation.Parameters.Add((DataPath)((string)param.DataPath + Index(j)), param.CodeName);
                            }
                        }
                        else
                        {
                            _workingCorrelation.Parameters.Insert(lastNonArrayIndex, param);
                            nonArrayActions.Add((i, lastNonArrayIndex));
                            lastNonArrayIndex++;
                        }
                    }
                }
            }
            rearrangeAndExpandDataPaths();

            if (_workingCorrelation.Parameters.Count == 0) return false;

            // The matrix is resized to the working count; starting from identity gives every
            // diagonal a 1.
            _workingCorrelation.CorrelationMatrix = Matrix<double>.Build.DenseIdentity(_workingCorrelation.Parameters.Count);
            copyCorrelsFromOriginalToWorking(nonArrayActions, arrayActions);

            // Copied blocks plus the within-array coefficient need not form a valid correlation
            // matrix, so ForceConsistency runs whenever IsInternallyConsistent is false.
            if (!_workingCorrelation.IsInternallyConsistent) 
                _workingCorrelation.ForceConsistency();

            return true;
        }

        /// <summary>
        /// Example: original A, B (double[] of length 2), C becomes A, C, B[0], B[1];
        /// nonArrayActions is (0,0),(2,1), arrayActions is (1,0),(1,1), and B's elements sit at
        /// working rows 2 and 3.
        /// </summary>
        private void copyCorrelsFromOriginalToWorking(List<(int originalIndex, int newIndex)> nonArrayActions, List<(int originalIndex, int newIndex)> arrayActions)
        {
            int nonArrayCount = nonArrayActions.Count();	// there is no skipping
            for (int i = 0; i < nonArrayActions.Count; i++)
            {
                var wrk = nonArrayActions[i].newIndex;
                var orig = nonArrayActions[i].originalIndex;
                for (int j = 0; j < nonArrayActions.Count; j++)
                {
                    _workingCorrelation.CorrelationMatrix[wrk, nonArrayActions[j].newIndex] = _originalCorrelation.CorrelationMatrix[orig, nonArrayActions[j].originalIndex];
                }
            }

            for (int i = 0; i < arrayActions.Count; i++)
            {
                var ork = arrayActions[i].originalIndex;
                // Array elements follow all non-array parameters, hence the offset.
                var wrk = nonArrayCount + arrayActions[i].newIndex;	// nonArrayCount has no skipping

                // Each element inherits its parent array's correlation with every non-array
                // parameter, written in both directions.
                for (int j = 0; j < nonArrayActions.Count; j++)
                {
                    var ok = nonArrayActions[j].originalIndex;
                    var wk = nonArrayActions[j].newIndex;
                    _workingCorrelation.CorrelationMatrix[wrk, wk] = _originalCorrelation.CorrelationMatrix[ork, ok];
                    _workingCorrelation.CorrelationMatrix[wk, wrk] = _originalCorrelation.CorrelationMatrix[ok, ork];
                }

                // j starts at 1 because pairs with the first element are written from both sides
                // while i is 0, and that element's diagonal is already 1 from the identity.
                for (int j = 1; j < arrayActions.Count; j++)
                {
                    var o = arrayActions[j].originalIndex;
                    var w = nonArrayCount + arrayActions[j].newIndex;
                    if (wrk == w) // the diagonal - should be 1 if ok but bonafide good check
                    {
                        _workingCorrelation.CorrelationMatrix[wrk, w] = 1;
                    }
                    else if (ork == o) // the array item off-diagonal
                    {
                        // Elements of the same array share the
                        // ArrayExpansion_InterArrayCorrelationCoefficient from the working
                        // options, 0.1 in CorrelationOptions by default.
                        _workingCorrelation.CorrelationMatrix[wrk, w] = _workingCorrelation.CorrelationMatrix[w, wrk] = _workingCorrelation.Options.ArrayExpansion_InterArrayCorrelationCoefficient;
                    }
                    else // the array col-to-col correlations
                    {
                        // Elements of two different arrays take the correlation between their
                        // parent arrays.
                        _workingCorrelation.CorrelationMatrix[wrk, w] = _originalCorrelation.CorrelationMatrix[ork, o];
                        _workingCorrelation.CorrelationMatrix[w, wrk] = _originalCorrelation.CorrelationMatrix[o, ork];
                    }
                }
            }
        }
    }
}
