using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ZenmeTix.Extensions;

namespace ZenmeTix.Helpers
{
    /// <summary>
    /// Resolves values along chains of member and index expressions, either from lambda bodies or
    /// from dotted text such as "x.Items[2].Name"; reads and writes go through reflection on the
    /// live objects.
    /// </summary>
    public static class Reflection
    {
        // Converts natural expressions to a better format for dynamically resolving compound property names.
        private static ExpressionRewriter expressionRewriter = new ExpressionRewriter();

        public static Expression Rewrite(Expression expression) => expressionRewriter.Visit(expression);

        /// <summary>
        /// Returns the value for the given property expression based on the current property value
        /// </summary>
        ///    Recieves a property expression, that should be in the following format only: x => x.PropertyName1.PropertyName2.PropertyName...PropertyNameN
        ///    Supported input: x => x.Text
        ///                     x => x.Item.Child.Text
        ///    NOT supported input: x => x.ToString()
        ///                         x => "string"
        ///                         x => new ParentTarget { Child = new ChildTarget() { Text = "name" } }.ToString()        
        public static TProp GetValueForExpression<TObj, TProp>(TObj current, Expression<Func<TObj, TProp>> propertyExpression)
        {
            // The body is rewritten before it is split, so the chain reflects the rewritten form,
            // not the lambda as written.
            var expression = Reflection.Rewrite(propertyExpression.Body);
            var propertyChain = expression.GetExpressionChain();

            TProp changeValue;
            // A null owner anywhere along the chain yields default(TProp), so a broken chain and a
            // real default value look the same to the caller.
            if (TryGetValueForPropertyChain<TProp>(out changeValue, current, propertyChain))
            {
                return changeValue;
            }
            else
            {
                return default(TProp);
            }
        }

        /// <summary>
        /// Walks all links but the last, feeding each result into the next. Returns false with
        /// default when an owner on the way, including the final one, is null; a link with no
        /// usable fetcher throws instead, and an empty chain throws from Last().
        /// </summary>
        public static bool TryGetValueForPropertyChain<TValue>(out TValue changeValue, object current, IEnumerable<Expression> expressionChain)
        {
            foreach (var node in expressionChain.SkipLast(1))
            {
                if (current == null)
                {
                    changeValue = default(TValue);
                    return false;
                }

                var nodeToConvert = node;
                var runtimeType = current.GetType();
                // When the link's declared type is a base or interface of the actual object's
                // type, the link is wrapped in a conversion to the runtime type before its fetcher
                // is looked up; equal or unrelated types are used as they are.
                if (node.Type != runtimeType && node.Type.IsAssignableFrom(runtimeType))
                {
                    nodeToConvert = Expression.Convert(node, runtimeType);
                }
                current = Reflection.GetValueFetcherOrThrow(nodeToConvert).Invoke(current, nodeToConvert.GetArgumentsArray());
            }

            if (current == null)
            {
                changeValue = default(TValue);
                return false;
            }

            var propertyFetchExpr = expressionChain.Last();
            // The final value is cast directly, so a boxed value of another type, e.g. an int read
            // as long, throws InvalidCastException.
            changeValue = (TValue)Reflection.GetValueFetcherOrThrow(propertyFetchExpr).Invoke(current, propertyFetchExpr.GetArgumentsArray());

            return true;
        }

        public static Func<object, object[], object> GetValueFetcherOrThrow(Expression expression)
        {
            var fetcher = Reflection.GetValueFetcherForProperty(expression);
            if (fetcher == null)
            {
                throw new ArgumentException("badness");
            }
            return fetcher;
        }

        public static Func<object, object[], object> GetValueFetcherForProperty(Expression expression)
        {
            var info = expression.GetMemberInfo();
            // An array access has no member; its argument values are captured once here and the
            // fetcher ignores the args passed to it. Example: grid[1,2] becomes
            // Array.GetValue(new[] {1, 2}).
            if (info == null && expression.NodeType == ExpressionType.Index)
            {
                // Cast<int> unboxes, so every argument value must already be an Int32; any other
                // type throws InvalidCastException.
                var indexArgs = expression.GetArgumentsArray().Cast<int>().ToArray();
                return (obj, args) => ((Array)obj).GetValue(indexArgs);
            }

            // Any other node with no member info reaches the MemberInfo overload with null and
            // gets a null fetcher.
            return Reflection.GetValueFetcherForProperty(info);
        }

        /// <summary>
        /// Get the function that can be used to return the value for the given member.
        /// </summary>
        /// <param name="member">
        /// The Field or Property info to fetch the value from.
        /// </param>
        /// <returns>
        /// The value fetcher that is given the instance member and arguments.
        /// </returns>
        public static Func<object, object[], object> GetValueFetcherOrThrow(MemberInfo member)
        {
            var fetcher = Reflection.GetValueFetcherForProperty(member);
            if (fetcher == null)
            {
                throw new ArgumentException($"Type '{member.DeclaringType}' must have a property '{member.Name}'");
            }

            return fetcher;
        }

        /// <summary>
        /// Get the function that can be used to return the value for the given member
        /// </summary>
        /// <param name="member">
        /// The Field or Property info to fetch the value from
        /// </param>
        /// <returns>
        /// The value fetcher that is given the instance member and arguments.
        /// </returns>
        public static Func<object, object[], object> GetValueFetcherForProperty(MemberInfo member)
        {
            // Get the function to retrieve it
            if (member is FieldInfo field)
            {
                // Fields take no index, so args are ignored here.
                return (obj, args) => field.GetValue(obj);
            }
            if (member is PropertyInfo prop)
            {
                // Binds to PropertyInfo.GetValue(object, object[]), so args become the indexer
                // arguments; for a plain property they must be null or empty.
                return prop.GetValue;
            }
            // Methods, events, types and a null member give null; callers decide whether that
            // throws.
            return null;
        }

        /// <summary>
        /// Intermediate links are only read; only the last link is assigned. Returns false when an
        /// owner on the way or the final owner is null, the chain is empty, or, with shouldThrow
        /// false, no fetcher or setter is found.
        /// </summary>
        public static bool TrySetValueToPropertyChain<TValue>(
            this object target,
            IEnumerable<Expression> expressionChain,
            TValue value,
            bool shouldThrow = true)
        {
            foreach (var node in expressionChain.SkipLast(1))
            {
                if (target == null)
                {
                    return false;
                }

                var fetcher = shouldThrow
                    ? Reflection.GetValueFetcherOrThrow(node)
                    : Reflection.GetValueFetcherForProperty(node);

                if (fetcher == null)
                {
                    return false;
                }

                target = fetcher(target, node.GetArgumentsArray());
            }

            if (target == null)
            {
                return false;
            }

            var propSetExpr = expressionChain.LastOrDefault();
            if (propSetExpr == null)
            {
                return false;
            }

            var args = propSetExpr.GetArgumentsArray();
            // An array owner takes only the first argument, converted with Convert.ToInt32, so
            // only one-dimensional arrays can be written; an element of the wrong type makes
            // Array.SetValue throw.
            if (target.GetType().IsArray)
            {
                var arr = target as Array;
                arr.SetValue(value, Convert.ToInt32(args[0]));
            }
            else
            {
                var setter = shouldThrow
                    ? Reflection.GetValueSetterOrThrow(propSetExpr.GetMemberInfo())
                    : Reflection.GetValueSetterForProperty(propSetExpr.GetMemberInfo());

                if (setter == null)
                {
                    return false;
                }

                // For an indexer property args supply the index, e.g. dict["k"] is set with args
                // {"k"}.
                setter(target, value, args);
            }

            return true;
        }

        /// <summary>
        /// Get the function which sets the value of the given member.
        /// <para />
        /// Usage: setterFunction(TargetInstance, NewValue, new object[] {});
        /// </summary>
        /// <param name="member">
        /// The Property or Field Info for which the value will be set.
        /// </param>
        /// <returns>
        /// A function that sets the member when given a target instance object.
        /// </returns>
        public static Action<object, object, object[]> GetValueSetterForProperty(MemberInfo member)
        {
            // Get the function to retrieve it
            if (member is FieldInfo field)
            {
                return (obj, val, args) => field.SetValue(obj, val);
            }
            if (member is PropertyInfo prop)
            {
                // Binds to PropertyInfo.SetValue(object, object, object[]); a non-null setter is
                // returned even for a read-only property, which then throws only when called.
                return prop.SetValue;
            }
            return null;
        }

        /// <summary>
        /// Get the function which sets the value of the given member.
        /// </summary>
        /// <param name="member">
        /// The Property or Field Info for which the value will be set.
        /// </param>
        /// <returns>
        /// A function that sets the member when given a target instance object.
        /// </returns>
        public static Action<object, object, object[]> GetValueSetterOrThrow(this MemberInfo member)
        {
            var setter = Reflection.GetValueSetterForProperty(member);
            if (setter == null)
            {
                throw new ArgumentException($"Type '{member.DeclaringType}' must have a property '{member.Name}'");
            }

            return setter;
        }

        /// <summary>
        /// Parses a given dotted path string into an IEnumerable set of expressions starting with <see cref="ParameterExpression" />."
        /// </summary>
        /// <param name="path">
        /// The .NET path to a property beginning from the given instance.
        /// ex: GetExpressionChainOrThrow("Author.FirstName", aBook)
        /// </param>
        /// <param name="instance">
        /// The instance that contains the path.
        /// </param>
        /// <typeparam name="T">
        /// The type that is being extended by this method (obtained via the "this" keyword).
        /// </typeparam>
        /// <returns>
        /// An IEnumerable of <see cref="Expression" /> objects.
        /// </returns>
        public static IEnumerable<Expression> GetExpressionChainOrThrow<T>(string path, T instance)
        {
            // With a non-null instance every segment, the first included, resolves against the
            // runtime type of the value it is read from; typeof(T) only matters when instance is
            // null.
            return Reflection.GetExpressionChainOrThrowImpl<T>(path, typeof(T), instance);
        }

        public static IEnumerable<Expression> GetExpressionChainOrThrow(string path, Type instanceType)
        {
            // With no instance every segment resolves against declared property types only.
            return Reflection.GetExpressionChainOrThrowImpl<object>(path, instanceType, null);
        }

        /// <summary>
        /// The first dotted segment stands for the root and is never resolved: "x.Author.FirstName"
        /// yields Author then FirstName, and a one-segment path yields an empty chain. Dots inside
        /// brackets split like any other, so an index key cannot contain '.'.
        /// </summary>
        private static IEnumerable<Expression> GetExpressionChainOrThrowImpl<T>(string path, Type instanceType, T instance)
        {
            var expressions = new List<Expression>();

            var pathParts = path.Split('.');

            // This root parameter only supplies the owner type for the first real segment; it is
            // removed before returning.
            var parameter = Expression.Parameter(instanceType);
            expressions.Add(parameter);

            object current = instance;

            foreach (var part in pathParts.Skip(1))
            {
                // Following the live value lets a segment name a property declared only on a
                // derived type; once a value is null the rest falls back to the previous link's
                // static type.
                if (current != null)
                {
                    parameter = Expression.Parameter(current.GetType());
                }
                else
                {
                    parameter = Expression.Parameter(expressions.Last().Type);
                }

                if (part.Contains('[') && part.EndsWith("]"))
                {
                    // We're dealing with an Index accessor.
                    handleIndexes(part, parameter, ref current, ref expressions);
                }
                else
                {
                    // Expression.Property finds properties only, not fields; an unknown name
                    // throws ArgumentException.
                    var expression = Expression.Property(parameter, part);
                    expressions.Add(expression);
                }

                if (expressions.Count > 1
                    && current != null)
                {
                    // Reads the live value so the next segment sees its runtime type; for an index
                    // segment this applies the index to the collection already fetched in
                    // handleIndexes.
                    current = Reflection.GetValueFetcherOrThrow(expressions.Last()).Invoke(current, expressions.Last().GetArgumentsArray());
                }
            }

            // The result starts at the first member link, not at a parameter.
            expressions.RemoveAt(0);

            return expressions;
        }

        /// <summary>
        /// The given part should be in the form:
        /// 	Collections["MyKey"]["MyIndex3"]
        /// Where:
        /// 	Property path is Collections
        /// 	Indexes are ["MyKey"] and ["MyIndex3"]
        ///
        /// Output:
        /// 	Collections, then Collections["MyKey"], then that result's ["MyIndex3"]
        /// </summary>
        /// <param name="part">
        /// The entire part to handle
        /// </param>
        /// <param name="parentExpression">
        /// The parent expression
        /// </param>
        /// <param name="current">
        /// Either the current object instance, or null
        /// </param>
        /// <param name="expressions">
        /// The output expressions
        /// </param>
        private static void handleIndexes(string part, ParameterExpression parentExpression, ref object current, ref List<Expression> expressions, bool isRoot = false)
        {
            // A second bracketed key indexes what the first one returns, so each key gets its own link.
            var indexOfNextKey = part.IndexOf("][", StringComparison.Ordinal);
            if (indexOfNextKey >= 0)
            {
                handleIndexes(part.Remove(indexOfNextKey + 1), parentExpression, ref current, ref expressions, isRoot);
                if (current != null)
                {
                    current = Reflection.GetValueFetcherOrThrow(expressions.Last()).Invoke(current, expressions.Last().GetArgumentsArray());
                }
                handleIndexes(part.Substring(indexOfNextKey + 1), Expression.Parameter(expressions.Last().Type), ref current, ref expressions, true);
                return;
            }

            // Need to get the property name first
            var indexOfFirstQuoteToken = part.IndexOf('[');
            // Example: part Items["k"] gives preIndex Items and, after the two removals below,
            // indexes "k" still in its quotes.
            var preIndex = part.Remove(indexOfFirstQuoteToken);

            Expression newExpression;
            if (!isRoot)
            {
                newExpression = Expression.Property(parentExpression, preIndex);
                expressions.Add(newExpression);

                if (current != null)
                {
                    // current now holds the collection; the caller applies the index to it.
                    current = Reflection.GetValueFetcherOrThrow(newExpression).Invoke(current, newExpression.GetArgumentsArray());
                }
            }
            else
            {
                newExpression = parentExpression;
            }

            // Now we're left with ["MyKey"], let's remove that many characters, based on our current property length.
            var indexes = part.Remove(0, preIndex.Length + 1);

            // Up next, "MyKey"], and now we'll just snatch the element from between the brackets: "MyKey"
            indexes = indexes.Remove(indexes.Length - 1);

            // If it's an array, we assume it's an integer indexer (which is allowed with string.Split)
            if (newExpression.Type.IsArray)
            {
                // Array indexes are comma-separated integers, one per dimension: Grid[1,2] gives
                // constants 1 and 2; non-numeric text throws FormatException from Convert.ToInt32.
                var split = indexes.Split(',');
                var allConstants = split.Select(x => Expression.Constant(Convert.ToInt32(x)));

                var access = Expression.ArrayAccess(Expression.Parameter(newExpression.Type), allConstants);
                expressions.Add(access);
                return;
            }

            PropertyInfo item;
            ConstantExpression[] constants;
            // A fresh parameter of the collection's type stands in as the object; GetExpression
            // later replaces it with the preceding link.
            var param2 = Expression.Parameter(newExpression.Type);
            // Any quote makes the key a string: one leading and one trailing quote of either kind
            // are stripped, e.g. 'a' becomes a, and a string indexer is looked up.
            if (indexes.Contains('"') || indexes.Contains('\''))
            {
                if (indexes.StartsWith("\"") || indexes.StartsWith("'"))
                {
                    indexes = indexes.Remove(0, 1);
                }
                if (indexes.EndsWith("\"") || indexes.EndsWith("'"))
                {
                    indexes = indexes.Remove(indexes.Length - 1);
                }
                constants = new[] { Expression.Constant(indexes) };
                item = param2.Type.GetPublicProperty("Item", typeof(string));
            }
            // Check for Guid.ToString()
            else if (indexes.StartsWith("{"))
            {
                // Braces are stripped; a parsable Guid uses a Guid indexer if the type has one,
                // otherwise the unbraced text goes to a string indexer.
                indexes = indexes.Remove(0, 1);
                indexes = indexes.Remove(indexes.Length - 1);

                if (Guid.TryParse(indexes, out var guid))
                {
                    constants = new[] { Expression.Constant(guid) };
                    item = param2.Type.GetPublicProperty("Item", typeof(Guid));
                    if (item == null)
                    {
                        // OK, must be a Guid, which could have possiblly been a string.
                        constants = new[] { Expression.Constant(indexes) };
                        item = param2.Type.GetPublicProperty("Item", typeof(string));
                    }
                }
                else
                {
                    constants = new[] { Expression.Constant(indexes) };
                    item = param2.Type.GetPublicProperty("Item", typeof(string));
                }
            }
            else if (Int32.TryParse(indexes, out var intIndex))
            {
                // Bare integers pick an int indexer, e.g. 007 becomes 7; any other bare text is a
                // string key.
                constants = new[] { Expression.Constant(intIndex) };
                item = param2.Type.GetPublicProperty("Item", typeof(int));
            }
            else
            {
                constants = new[] { Expression.Constant(indexes) };
                item = param2.Type.GetPublicProperty("Item", typeof(string));
            }

            expressions.Add(Expression.MakeIndex(param2, item, constants));
        }

        /// <summary>
        /// Converts the given string to an expression chain, and then translates that to an actual expression object
        /// </summary>
        public static bool TryGetExpressionFromString<T>(T instance, string propertyPath, out Expression expression)
        {
            expression = Reflection.ExpressionFromString<T>(instance, propertyPath);
            return expression != null;
        }

        public static Expression ExpressionFromString<T>(T instance, string propertyPath)
        {
            Ensure.ArgumentNotNull(instance, nameof(instance));

            return Reflection.ExpressionFromStringImpl<T>(instance, instance.GetType(), propertyPath);
        }

        public static Expression ExpressionFromString(Type instanceType, string propertyPath)
        {
            return Reflection.ExpressionFromStringImpl<object>(null, instanceType, propertyPath);
        }

        private static Expression ExpressionFromStringImpl<T>(T instance, Type instanceType, string propertyPath)
        {
            IEnumerable<Expression> expressions = null;
            // Any failure while resolving, including an exception from a getter on the live
            // instance, is swallowed and reported as a null expression.
            try
            {
                expressions = Reflection.GetExpressionChainOrThrowImpl(propertyPath, instanceType, instance);
            }
            catch { }

            if (expressions == null)
            {
                // Failed to get an expression chain for either the given instance or its most-derived type (which is null for the static method invocation path above)
                return null;
            }

            return expressions.GetExpression(instance);
        }

        /// <summary>
        /// Folds the chain into one nested expression by making each link's object the expression
        /// built so far; the first link keeps its own parameter. instance is only checked for null.
        /// Links other than member access and index throw NotSupportedException.
        /// </summary>
        public static Expression GetExpression<T>(this IEnumerable<Expression> expressions, T instance)
        {
            Ensure.ArgumentNotNullOrEmpty(expressions, nameof(expressions));
            Ensure.ArgumentNotNull(instance, nameof(instance));

            var final = expressions.First();
            foreach (var part in expressions.Skip(1))
            {
                switch (part.NodeType)
                {
                    case ExpressionType.MemberAccess:
                        var m = (MemberExpression)part;
                        // A segment resolved against a runtime type expects that type as its
                        // object, so the expression built so far is converted to it.
                        if (final.Type != m.Expression.Type)
                        {
                            final = Expression.Convert(final, m.Expression.Type);
                        }
                        final = m.Update(final);
                        continue;

                    case ExpressionType.Index:
                        var i = (IndexExpression)part;
                        final = i.Update(final, i.Arguments);
                        continue;

                    default:
                        throw new NotSupportedException($"Unsupported expression type: '{part.NodeType}'");
                }
            }
            return final;
        }
    }
}
