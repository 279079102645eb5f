using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace ZenmeTix.Extensions
{
    public static class ExpressionExtensions
    {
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
            return value is string s ? "\"" + s + "\"" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

    }

    public static class NumericTypeExtensions
    {
        /// <summary>
        /// True for the built-in integral and floating point types and decimal, and for nullable
        /// forms of them.
        /// </summary>
        public static bool IsNumeric(this Type type)
        {
            if (type == null) return false;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) return false;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
