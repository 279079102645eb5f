/*
 * Rebuilds a property-chain expression tree node by node so that Reflection sees one node shape
 * per kind of link. Visit routes each node kind to a handler and throws NotSupportedException for
 * any other kind. Member, index and indexer-call nodes are rebuilt over a rewritten owner. Index
 * arguments go through rewriteArgument, which evaluates the ones that do not depend on a
 * parameter. asType puts back a conversion where dropping one leaves an owner of the wrong static
 * type.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace ZenmeTix.Helpers
{
    /// <summary>
    /// Rewrites a property-chain expression into the form Reflection resolves: indexer calls
    /// (get_Item) and array element reads become IndexExpressions, array lengths become the
    /// Length property, conversions around the whole chain are dropped, and index arguments that
    /// do not depend on a lambda parameter are evaluated to constants.
    /// </summary>
    public class ExpressionRewriter : ExpressionVisitor
    {
        public override Expression Visit(Expression node)
        {
            if (node == null)
                return null;

            switch (node.NodeType)
            {
                case ExpressionType.ArrayIndex:
                    var binary = (BinaryExpression)node;
                    // A one-dimensional arr[i] arrives as a binary ArrayIndex node and leaves as
                    // an IndexExpression, the same node kind Reflection gets for indexers.
                    return Expression.ArrayAccess(Visit(binary.Left), rewriteArgument(binary.Right));
                case ExpressionType.ArrayLength:
                    return Expression.Property(Visit(((UnaryExpression)node).Operand), nameof(Array.Length));
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                case ExpressionType.TypeAs:
                    // Only the conversion node is removed; its operand continues through Visit.
                    return Visit(((UnaryExpression)node).Operand);
                case ExpressionType.Call:
                    return VisitMethodCall((MethodCallExpression)node);
                case ExpressionType.Index:
                    return VisitIndex((IndexExpression)node);
                case ExpressionType.MemberAccess:
                    return VisitMember((MemberExpression)node);
                case ExpressionType.Lambda:
                    // The lambda is reduced to its body, so the result is a bare chain whose
                    // parameters stay free.
                    return Visit(((LambdaExpression)node).Body);
                case ExpressionType.Parameter:
                case ExpressionType.Constant:
                    return node;
                default:
                    throw new NotSupportedException($"Unsupported expression type: '{node.NodeType}'");
            }
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            if (node.Expression == null)
                return node; // static member

            return Expression.MakeMemberAccess(asType(Visit(node.Expression), node.Expression.Type), node.Member);
        }

        protected override Expression VisitIndex(IndexExpression node)
        {
            var instance = asType(Visit(node.Object), node.Object.Type);
            var arguments = node.Arguments.Select(rewriteArgument);
            // A null Indexer means an array element read, so it is rebuilt with ArrayAccess
            // instead of MakeIndex.
            return node.Indexer != null
                ? Expression.MakeIndex(instance, node.Indexer, arguments)
                : Expression.ArrayAccess(instance, arguments);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var arguments = node.Arguments.Select(rewriteArgument).ToArray();

            // Multi-dimensional array element read: array.Get(i, j)
            if (node.Object != null && node.Object.Type.IsArray && node.Method.Name == "Get")
                return Expression.ArrayAccess(Visit(node.Object), arguments);

            // Static calls, ordinary methods and special-name getters other than get_Item all end
            // here.
            if (node.Object == null || !node.Method.IsSpecialName || node.Method.Name != "get_Item")
                throw new NotSupportedException("Indexers (get_Item) are the only supported method calls.");

            var instance = asType(Visit(node.Object), node.Object.Type);
            // MakeIndex needs the indexer property, not its getter, so the property whose get
            // method is the called method is looked up; First throws if none matches.
            var indexer = node.Method.DeclaringType.GetProperties()
                .First(p => p.GetGetMethod() == node.Method);
            return Expression.MakeIndex(instance, indexer, arguments);
        }

        private Expression rewriteArgument(Expression argument)
        {
            if (argument is ConstantExpression)
                return argument;

            // A fresh finder is used for each argument because its flag can only be set, never
            // reset.
            if (new ParameterFinder().Find(argument))
                return Visit(argument);

            // Captured variables and other closed expressions are evaluated once.
            var value = Expression.Lambda(argument).Compile().DynamicInvoke();
            // For x.Zones[i] with a captured i of 2, the argument becomes Constant(2) of type int;
            // keeping argument.Type keeps a null result typed.
            return Expression.Constant(value, argument.Type);
        }

        /// <summary>
        /// A dropped conversion is put back where a member is not reachable from the operand's type.
        /// </summary>
        private static Expression asType(Expression expression, Type type)
        {
            // For ((Derived)x.Base).Prop, the visited owner has type Base, which Derived is not
            // assignable from, so Convert to Derived is added again.
            return type.IsAssignableFrom(expression.Type) ? expression : Expression.Convert(expression, type);
        }

        private class ParameterFinder : ExpressionVisitor
        {
            private bool _found;

            public bool Find(Expression expression)
            {
                Visit(expression);
                return _found;
            }

            /// <summary>
            /// Any ParameterExpression in the subtree counts, including one declared by a nested
            /// lambda.
            /// </summary>
            protected override Expression VisitParameter(ParameterExpression node)
            {
                _found = true;
                return node;
            }
        }
    }
}
