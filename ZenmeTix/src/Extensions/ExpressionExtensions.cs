using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using ZenmeTix.Helpers;

namespace ZenmeTix.Extensions
{
    /// <summary>
    /// Property-chain expressions: rewriting, links and text form.
    /// </summary>
    public static class ExpressionExtensions
    {
        /// <summary>
        /// The expression in the form Reflection resolves (see ExpressionRewriter).
        /// </summary>
        public static Expression Rewrite(this Expression expression) => Reflection.Rewrite(expression);

        /// <summary>
        /// The member and index links of a property chain; see ExpressionChainExtensions. Not an
        /// extension method here, so files that also use ReactiveUI see no ambiguous call.
        /// </summary>
        public static IEnumerable<Expression> GetExpressionChain(Expression expression)
            => ExpressionChainExtensions.GetExpressionChain(expression);

        /// <summary>
        /// The property chain as text, such as "x.Zones[2].Name", with <paramref name="rootName"/>
        /// standing for the parameter or constant the chain starts from.
        /// </summary>
        public static string ToSerializableString(this Expression expression, string rootName = "x")
        {
            if (expression == null) return null;

            var text = new StringBuilder(rootName ?? string.Empty);
            foreach (var link in expression.GetExpressionChain())
            {
                switch (link)
                {
                    case MemberExpression member:
                        text.Append('.').Append(member.Member.Name);
                        break;
                    case MethodCallExpression call when call.Method.Name == "get_Item":
                        appendIndex(text, call.Object, call.Arguments.ToArray());
                        break;
                    case IndexExpression index:
                        appendIndex(text, index.Object, index.Arguments.ToArray());
                        break;
                    case BinaryExpression binary when binary.NodeType == ExpressionType.ArrayIndex:
                        appendIndex(text, binary.Left, new[] { binary.Right });
                        break;
                    case MethodCallExpression call:
                        text.Append('.').Append(call.Method.Name).Append("()");
                        break;
                }
            }
            return text.ToString();
        }

        private static void appendIndex(StringBuilder text, Expression owner, Expression[] arguments)
        {
            text.Append('[')
                .Append(string.Join(",", arguments.Select(valueText)))
                .Append(']');
        }

        private static string valueText(Expression argument)
        {
            var value = argument is ConstantExpression constant
                ? constant.Value
                : Expression.Lambda(argument).Compile().DynamicInvoke();
            // Written as the path parser reads them back: "key" for strings, {guid} for Guids.
            if (value is string s) return "\"" + s + "\"";
            if (value is Guid g) return g.ToString("B");
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

    }
}
