using System.Linq.Expressions;

namespace ZenmeTix.Volumetrics.Wpf
{
    public static class ExpressionHelpers
    {
        /// <summary>
        /// Name of the property a lambda such as <c>x =&gt; x.PercentFill</c> reads; a value wrapped
        /// in a conversion is unwrapped first.
        /// </summary>
        public static string PropertyName(this LambdaExpression expression)
        {
            var body = expression.Body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert
                ? unary.Operand
                : expression.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
