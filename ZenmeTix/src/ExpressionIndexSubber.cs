/*
 * Rewrites an expression tree so that special-name method calls, such as indexer getters, whose
 * argument refers to a value of type T become index accesses with a constant index taken from a
 * fixed substitution value. Visit accepts only a small set of node kinds and replaces a lambda
 * with its rewritten body. VisitMethodCall reads the argument's property chain and resolves it
 * against the substitution through reflection. getIndexerProperty then finds an indexer whose
 * parameter type matches the resulting constant.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Reflection;

namespace ZenmeTix
{
    public class ExpressionIndexSubber<T> : ExpressionVisitor
    {
        /// <summary>
        /// Fixed at construction and used for every call this visitor rewrites.
        /// </summary>
        private readonly T _substitution;

        public ExpressionIndexSubber(T substitution)
        {
            _substitution = substitution;
        }

        public override Expression Visit(Expression node)
        {
            // Any node kind not listed below throws NotSupportedException.
            switch (node.NodeType)
            {
                case ExpressionType.ArrayIndex: return VisitBinary((BinaryExpression)node);
                case ExpressionType.ArrayLength: return VisitUnary((UnaryExpression)node);
                case ExpressionType.Call: return VisitMethodCall((MethodCallExpression)node);
                case ExpressionType.Index: return VisitIndex((IndexExpression)node);
                case ExpressionType.MemberAccess: return VisitMember((MemberExpression)node);
                case ExpressionType.Parameter: return VisitParameter((ParameterExpression)node);
                case ExpressionType.Constant: return VisitConstant((ConstantExpression)node);
                case ExpressionType.Convert: return VisitUnary((UnaryExpression)node);
                case ExpressionType.Lambda:
                    var l = (LambdaExpression)node;
                    // The lambda is replaced by its rewritten body, so the result is no longer a
                    // lambda.
                    return Visit(l.Body);

            }
            throw new NotSupportedException($"Unsupported expression type: '{node.NodeType}'");
        }

        private bool argumentsContainCorrectType(IEnumerable<Expression> arguments)
        {
            // True when some argument is a member access on a T-typed expression, or is itself a
            // T-typed parameter.
            bool hasMemberArg = arguments.Any(arg => (arg as MemberExpression)?.Expression?.Type == typeof(T));
            bool hasParamArg = arguments.Any(arg => (arg as ParameterExpression)?.Type == typeof(T));
            return hasMemberArg || hasParamArg;
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (!node.Method.IsSpecialName)
            {
                throw new NotSupportedException("get_Item is the only supported method for substitution.");
            }

            var instance = this.Visit(node.Object);
            var arguments = this.Visit(node.Arguments);

            // if the arguments don't contain the object of the correct type, 
            // don't mess with them.
            if (!argumentsContainCorrectType(arguments))
            {
                // Calls that do not involve T are rebuilt unchanged, apart from their visited
                // instance and arguments.
                return Expression.Call(instance, node.Method, arguments);
            }

            // evaluate the indexing chain
            var exprChain = arguments.LastOrDefault().Rewrite().GetExpressionChain();
            ConstantExpression maybeIndex = null;
            if (exprChain.IsNullOrEmpty())
            {
                // An empty chain makes the whole substitution value the index.
                maybeIndex = Expression.Constant(_substitution);
            }
            else
            {
                object obj;
                if (!Helpers.Reflection.TryGetValueForPropertyChain(out obj, _substitution, exprChain))
                {
                    // A chain that cannot be resolved on the substitution throws
                    // NotImplementedException.
                    throw new NotImplementedException();
                }
                maybeIndex = Expression.Constant(obj);
            }

            var property = getIndexerProperty(instance, maybeIndex);
            // The result is an IndexExpression with one constant argument, not a method call.
            return Expression.MakeIndex(instance, property, new ConstantExpression[] {maybeIndex});

        }

        private PropertyInfo getIndexerProperty(Expression instance, ConstantExpression constantExpr)
        {
            // get the single indexer that has a parameter with correct type
            var indexers = instance.Type.GetRuntimeProperties();
            // An interface type that declares no properties of its own returns none here, so the
            // search falls through to the interfaces it extends. Otherwise First throws
            // InvalidOperationException when no property matches.
            if(indexers.Count() > 0)
            {
                // Matches by the name Item and by a parameter type equal to the constant's type,
                // so an int constant selects an int indexer.
                return indexers.First(property => property.Name == "Item"
                    && property.GetIndexParameters().Any(parameter =>
                          parameter.ParameterType == constantExpr?.Type));
            }
            else
            {
                foreach(var type in instance.Type.GetInterfaces())
                {
                    var theProperty = type.GetRuntimeProperties().FirstOrDefault(property => property.Name == "Item"
                        && property.GetIndexParameters().Any(parameter =>
                              parameter.ParameterType == constantExpr?.Type));
                    if(theProperty != null)
                    {
                        return theProperty;
                    }
                }
            }

            // Reached only when none of the interfaces offers a matching indexer.
            throw new InvalidOperationException();
        }
    }
}
