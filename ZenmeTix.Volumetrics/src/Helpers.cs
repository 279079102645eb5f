/*
 * Adds a test for non-finite doubles and turns member-access lambdas into dotted member paths.
 */
using System;
using System.Linq.Expressions;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics
{
    public static class Helpers
    {
        public static bool IsNotReal(this double input)
        {
            var results = (double.IsNaN(input)) ||
                          (double.IsInfinity(input)) ||
                          (double.IsNegativeInfinity(input)) ||
                          (double.IsPositiveInfinity(input));

            return results;
        }

        public static class NameOf<TSource>
        {
            public static string Full(Expression<Func<TSource, object>> expression)
            {
                // Value-typed members are boxed to object inside a Convert node, which is
                // unwrapped here. The body must be a member access, wrapped or not.
                var mexp = expression.Body as MemberExpression;
                if (mexp == null)
                {
                    var uexp = expression.Body as UnaryExpression;
                    if (uexp != null && uexp.NodeType == ExpressionType.Convert)
                    {
                        mexp = uexp.Operand as MemberExpression;
                    }
                }

                var result = mexp.ToString();
                // ToString gives, for example, x.Address.City, and cutting through the first dot
                // drops the parameter, leaving Address.City.
                result = result.Substring(result.IndexOf('.') + 1);

                return result;
            }

            public static string Full(string sourceFieldName, Expression<Func<TSource, object>> expression)
            {
                var result = NameOf<TSource>.Full(expression);
                // With source order and o => o.Total this gives order.Total, and a null or empty
                // source leaves the path unprefixed.
                result = string.IsNullOrEmpty(sourceFieldName) ? result : sourceFieldName + "." + result;

                return result;
            }
        }
    }
}
