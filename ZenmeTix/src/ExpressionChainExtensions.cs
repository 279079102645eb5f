using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ZenmeTix
{
    /// <summary>
    /// Extension forms of the property-chain helpers of ZenmeTix.Extensions.ExpressionExtensions.
    /// In the ZenmeTix namespace so that ZenmeTix code finds these before ReactiveUI's
    /// ExpressionMixins of the same names.
    /// </summary>
    public static class ExpressionChainExtensions
    {
        /// <summary>
        /// The member and index links of the chain, from the one next to the root parameter (or
        /// constant) to the last; conversions between links are skipped. Indexer calls (get_Item)
        /// and array element reads of an expression that was not rewritten count as index links.
        /// </summary>
        public static IEnumerable<Expression> GetExpressionChain(this Expression expression)
        {
            var chain = new List<Expression>();
            var current = expression;

            while (current != null)
            {
                switch (current.NodeType)
                {
                    case ExpressionType.MemberAccess:
                        chain.Insert(0, current);
                        current = ((MemberExpression)current).Expression;
                        break;
                    case ExpressionType.Index:
                        chain.Insert(0, current);
                        current = ((IndexExpression)current).Object;
                        break;
                    case ExpressionType.Call when isIndexerCall(current):
                        chain.Insert(0, current);
                        current = ((MethodCallExpression)current).Object;
                        break;
                    case ExpressionType.ArrayIndex:
                        chain.Insert(0, current);
                        current = ((BinaryExpression)current).Left;
                        break;
                    case ExpressionType.Convert:
                    case ExpressionType.ConvertChecked:
                    case ExpressionType.TypeAs:
                        current = ((UnaryExpression)current).Operand;
                        break;
                    case ExpressionType.Lambda:
                        current = ((LambdaExpression)current).Body;
                        break;
                    default:
                        current = null;
                        break;
                }
            }

            return chain;
        }

        /// <summary>
        /// The field or property a link reads; an indexer's property; null for an array element or
        /// any other node.
        /// </summary>
        public static MemberInfo GetMemberInfo(this Expression expression)
        {
            switch (expression?.NodeType)
            {
                case ExpressionType.MemberAccess:
                    return ((MemberExpression)expression).Member;
                case ExpressionType.Index:
                    return ((IndexExpression)expression).Indexer;
                case ExpressionType.Call when isIndexerCall(expression):
                    var getter = ((MethodCallExpression)expression).Method;
                    return getter.DeclaringType.GetProperties().FirstOrDefault(p => p.GetGetMethod() == getter);
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                case ExpressionType.TypeAs:
                    return ((UnaryExpression)expression).Operand.GetMemberInfo();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The expression in the form Reflection resolves (see ExpressionRewriter).
        /// </summary>
        public static Expression Rewrite(this Expression expression) => Helpers.Reflection.Rewrite(expression);

        /// <summary>
        /// The index values of an index link (constants, or evaluated); null for a member link.
        /// </summary>
        public static object[] GetArgumentsArray(this Expression expression)
        {
            switch (expression)
            {
                case IndexExpression index:
                    return index.Arguments.Select(valueOf).ToArray();
                case MethodCallExpression call when isIndexerCall(call):
                    return call.Arguments.Select(valueOf).ToArray();
                case BinaryExpression binary when binary.NodeType == ExpressionType.ArrayIndex:
                    return new[] { valueOf(binary.Right) };
                default:
                    return null;
            }
        }

        private static object valueOf(Expression argument)
            => argument is ConstantExpression constant
                ? constant.Value
                : Expression.Lambda(argument).Compile().DynamicInvoke();

        private static bool isIndexerCall(Expression expression)
            => expression is MethodCallExpression call
               && call.Object != null
               && call.Method.IsSpecialName
               && call.Method.Name == "get_Item";
    }
}
