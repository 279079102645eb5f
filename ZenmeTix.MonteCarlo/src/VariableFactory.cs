/*
 * Static entry point for building IVariable instances. Both overloads forward to one shared
 * VariableImplementer, which does the validation and construction.
 */
using ZenmeTix.Helpers;
using MathNet.Numerics.Distributions;
using System;
using System.Linq.Expressions;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
	/// A factory for constructing instances of variable interfaces and implementers.
	/// </summary>
	public static class Variable
    {
        static readonly VariableImplementer implementer = new VariableImplementer();

        public static IVariable<TInstance> Create<TInstance>(
            TInstance instance,
            Expression propertyExpression,
            IDistribution distribution)
            where TInstance : class
        {
            return implementer.CreateVariable(
                instance,
                propertyExpression,
                distribution);
        }

        public static IVariable<TInstance> Create<TInstance, TProperty>(
            
            TInstance instance,
            Expression<Func<TInstance, TProperty>> propertyExpression,
            IDistribution distribution)
            where TInstance : class
        {
            // The lambda is checked here because its Body is read before the implementer can check
            // it. For x => x.Price, only the member access x.Price is passed on.
            Ensure.ArgumentNotNull(propertyExpression, nameof(propertyExpression));
            return implementer.CreateVariable(
                instance,
                propertyExpression.Body,
                distribution);
        }
    }
}
