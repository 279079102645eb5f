/*
 * Turns an instance, a property expression and a distribution into a Variable. Both public
 * overloads end in one private method that rejects null arguments, rewrites the expression and
 * allows only numeric or double[] targets.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using MathNet.Numerics.Distributions;
using System;
using System.Linq.Expressions;
using System.Reactive;

namespace ZenmeTix.MonteCarlo
{
	public class VariableImplementer
	{
        IVariable<TInstance> createVariable<TInstance>(
            TInstance instance,
            Expression propertyExpression,
            IDistribution distribution)
            where TInstance : class
        {
            Ensure.ArgumentNotNull(instance, nameof(instance));
            Ensure.ArgumentNotNull(propertyExpression, nameof(propertyExpression));
            Ensure.ArgumentNotNull(distribution, nameof(distribution));

            // The type check below uses the rewritten expression, and the rewritten form is what
            // the new Variable keeps.
            var rewritten = propertyExpression.Rewrite();

            var type = rewritten.Type;

            // A string property, for example, throws here, while a double[] property passes even
            // though it is not numeric.
            if (!type.IsNumeric() && type != typeof(double[]))
            {
                throw new ArgumentException("The property expression must reference a numeric type or a double[].");
            }

            return new Variable<TInstance>(instance, rewritten, distribution);
        }

        public IVariable<TInstance> CreateVariable<TInstance, TProperty>(
            TInstance instance,
            Expression<Func<TInstance, TProperty>> propertyExpression,
            IDistribution distribution)
            where TInstance : class
        {
            // This check must come before Body is read, since the private method's null check
            // would come too late.
            Ensure.ArgumentNotNull(propertyExpression, nameof(propertyExpression));
            return createVariable(
                instance,
                propertyExpression.Body,
                distribution);
        }

        public IVariable<TInstance> CreateVariable<TInstance>(
            TInstance instance,
            Expression propertyExpression,
            IDistribution distribution)
            where TInstance : class
        {
            return createVariable(
                instance,
                propertyExpression,
                distribution);
        }
    }
}
