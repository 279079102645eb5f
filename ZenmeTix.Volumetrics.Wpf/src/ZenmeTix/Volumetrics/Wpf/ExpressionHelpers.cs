using System.Linq.Expressions;

namespace ZenmeTix.Volumetrics.Wpf
{
    public static class ExpressionHelpers
    {
        /// <summary>
        /// Name of the property a lambda such as <c>x =&gt; x.PercentFill</c> reads.
        /// </summary>
        public static string PropertyName(this LambdaExpression expression)
        {
            return ((MemberExpression)expression.Body).Member.Name;
        }
    }
}
