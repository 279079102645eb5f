using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ZenmeTix.Helpers;

namespace ZenmeTix
{
    /// <summary>
    /// Helpers for property-chain expressions such as x => x.Items[2].Name. In the ZenmeTix
    /// namespace so that ZenmeTix code finds these before ReactiveUI's methods of the same names.
    /// </summary>
    public static class ExpressionExtensions
    {
        /// <summary>
        /// The member and index links of the chain, from the one next to the root parameter (or
        /// constant) to the last; conversions between links are skipped.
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
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                case ExpressionType.TypeAs:
                    return ((UnaryExpression)expression).Operand.GetMemberInfo();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The index values of an index link (constants, or evaluated); null for any other link.
        /// </summary>
        public static object[] GetArgumentsArray(this Expression expression)
        {
            if (expression is IndexExpression index)
            {
                return index.Arguments
                    .Select(x => x is ConstantExpression constant
                        ? constant.Value
                        : Expression.Lambda(x).Compile().DynamicInvoke())
                    .ToArray();
            }

            return null;
        }

        public static Expression Rewrite(this Expression expression) => Reflection.Rewrite(expression);
    }
}
