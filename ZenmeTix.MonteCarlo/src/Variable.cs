/*
 * Binds a MathNet distribution to a property chain on an instance, and on each SampleAndUpdate
 * call writes fresh samples through Reflection. The type of the last expression in the chain
 * decides the shape: for an array of the matching element type, a new array of the same length is
 * filled and written back, and otherwise a single sample is written. Continuous and discrete
 * distributions take parallel branches, and a distribution that is neither kind leaves the
 * property unchanged.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using MathNet.Numerics.Distributions;
using System;
using System.Linq;
using System.Linq.Expressions;


namespace ZenmeTix.MonteCarlo
{
    public class Variable<TInstance> : TrackedProperty<TInstance>, IVariable<TInstance>
        where TInstance : class
    {
        /// <summary>
        /// The distribution is only stored here and is not checked until SampleAndUpdate.
        /// </summary>
        public Variable(TInstance instance, Expression propertyExpression, IDistribution distribution)
            : base(instance, propertyExpression)
        {
            this.Distribution = distribution;
        }

        public IDistribution Distribution { get; }

        public void SampleAndUpdate()
        {
            // The null check happens at sampling time, not in the constructor.
            Ensure.ArgumentNotNull(this.Distribution, nameof(this.Distribution));

            // The last element's Type selects the branch below; the whole chain is passed to
            // Reflection when the value is set.
            var exprs = this.PropertyExpression.GetExpressionChain();

            // The IDistribution just came from the client, ie it is unknown to us
            // and might not be a IContinuousDistribution

            if (this.Distribution is IContinuousDistribution distributionCT)
            {
                // The idea is:
                // Ok we will start working with doubles

                // store double samples in a double arr, or a float

                if (exprs.LastOrDefault().Type == typeof(double[]))
                {
                    // The current array is read only to learn its length.
                    Reflection.TryGetValueForPropertyChain(out double[] arr, this.Instance, this.PropertyExpression.GetExpressionChain());

                    // With no existing array, nothing is written.
                    if (arr != null)
                    {
                        // get property, we need length..

                        var newArr = new double[arr.Length];

                        // Samples fills the new array in place, one draw per element.
                        distributionCT.Samples(newArr);

                        // A new array replaces the old one, so anything holding the old array does
                        // not see the new samples.
                        Reflection.TrySetValueToPropertyChain(this.Instance, exprs, newArr, true);
                    }

                } 
                else if(exprs.LastOrDefault().Type == typeof(float))
                {
                    // we want to store the result as a float
                    Reflection.TrySetValueToPropertyChain(this.Instance, exprs, Convert.ToSingle(distributionCT.Sample()), true);
                }
                else
                {
                    // Any other target type receives one double sample.
                    Reflection.TrySetValueToPropertyChain(this.Instance, exprs, distributionCT.Sample(), true);
                }            
                               

            }
            else if (this.Distribution is IDiscreteDistribution distributionDI)
            {
             
                // Reached only for discrete distributions; mirrors the continuous branch with int
                // arrays.
                if (exprs.LastOrDefault().Type == typeof(int[]))
                {

                    Reflection.TryGetValueForPropertyChain(out int[] arr, this.Instance, this.PropertyExpression.GetExpressionChain());

                    if (arr == null)
                    {
                        // Without an existing array there is no length to copy, so the property is
                        // left unchanged.
                        return;
                    }

                    var newArr = new int[arr.Length];

                    distributionDI.Samples(newArr);

                    Reflection.TrySetValueToPropertyChain(this.Instance, exprs, newArr, true);
                }
                else if(exprs.LastOrDefault().Type == typeof(int))
                {
                    Reflection.TrySetValueToPropertyChain(this.Instance, exprs, Convert.ToSingle(distributionDI.Sample()), true);
                }
                else
                {
               
                    // Any other target type receives one int sample.
                    Reflection.TrySetValueToPropertyChain(this.Instance, exprs, distributionDI.Sample(), true);
                }

            }

        }

    }
}
