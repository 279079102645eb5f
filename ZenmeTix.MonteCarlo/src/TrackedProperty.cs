/*
 * Identifies one property path on one object so the simulator can track it and write to it.
 * TrackedProperty<TInstance> holds the instance and the expression, and caches both a serializable
 * string of the expression and the type at the end of its chain. The static Create methods
 * validate arguments and build it, SetToValue writes through the chain, and the comparer keys
 * properties by instance type and expression text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;

using ZenmeTix.Extensions;
using ZenmeTix.Helpers;

namespace ZenmeTix.MonteCarlo
{
    public class TrackedProperty<TInstance> : ITrackedProperty<TInstance>
        where TInstance : class
    {
        readonly string _expressionString = string.Empty;

        public TrackedProperty(TInstance instance, Expression propertyExpression)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            Instance = instance;

            PropertyExpression = propertyExpression
                ?? throw new ArgumentNullException("propertyExpression");
            // Computed once with parameter name "x" and returned by ToString, so later changes to
            // PropertyExpression through the protected setter do not update it.
            _expressionString = PropertyExpression.ToSerializableString("x");

            // The last link of the expression chain gives the tracked value's type. An empty chain
            // leaves Type null.
            Type = PropertyExpression.GetExpressionChain().LastOrDefault()?.Type;
        }

        [JsonIgnore]
        public TInstance Instance { get; protected set; }
        object ITrackedProperty.Instance => Instance;

        public Expression PropertyExpression { get; protected set; }

        public Type Type { get; protected set; }

        public override string ToString()
        {
            return _expressionString;
        }
    }

    public static class TrackedProperty
    {
        public static ITrackedProperty Create<TInstance, TProperty>(
            TInstance instance,
            Expression<Func<TInstance, TProperty>> propertyExpression)
            where TInstance : class
        {

            Ensure.ArgumentNotNull(instance, nameof(instance));
            Ensure.ArgumentNotNull(propertyExpression, nameof(propertyExpression));

            // Only the lambda body is kept, after Rewrite, so the stored expression is the body
            // rather than the whole lambda. The second overload stores its expression unchanged.
            Expression rewritten = propertyExpression.Body.Rewrite();
            return new TrackedProperty<TInstance>(instance, rewritten);
        }

        public static ITrackedProperty Create<TInstance>(
           TInstance instance,
           Expression propertyExpression)
            where TInstance : class
        {

            Ensure.ArgumentNotNull(instance, nameof(instance));
            Ensure.ArgumentNotNull(propertyExpression, nameof(propertyExpression));

            return new TrackedProperty<TInstance>(instance, propertyExpression);
        }
    }

    public static class TrackedPropertyExtensions
    {
        public static void SetToValue<T>(this ITrackedProperty property, T value)
        {
            Ensure.ArgumentNotNull(property, nameof(property));

            // Validate final setter target.
            var memberInfo = property.PropertyExpression.GetMemberInfo();
            // Throws when the final member has no setter, before the chain write below begins.
            memberInfo.GetValueSetterOrThrow();

            property.Instance.TrySetValueToPropertyChain(
                property.PropertyExpression.GetExpressionChain(),
                value,
                true);
        }
    }

    /// <summary>
    /// Property equality based on type of instance and string expression.
    /// </summary>
    public class TrackedPropertyEqualityComparer : EqualityComparer<ITrackedProperty>
    {
        private static readonly Lazy<TrackedPropertyEqualityComparer> instance
            = new Lazy<TrackedPropertyEqualityComparer>();

        public static TrackedPropertyEqualityComparer Instance
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// Two properties on different objects of the same runtime type with the same expression
        /// text are equal. Object identity is not compared.
        /// </summary>
        public override bool Equals(ITrackedProperty x, ITrackedProperty y)
        {
            if (x.Instance.GetType().Equals(y.Instance.GetType())
                && string.Equals(
                    x.PropertyExpression.ToString(),
                    y.PropertyExpression.ToString(),
                    StringComparison.InvariantCulture))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mixes the hash of the instance type with the hash of the expression text, FNV-style, so
        /// it agrees with Equals. A null argument hashes as type object with empty text.
        /// </summary>
        public override int GetHashCode(ITrackedProperty obj)
        {
            const int FnvOffsetBias = unchecked((int)2166136261);
            const int FnvPrime = 16777619;

            unchecked
            {
                int hash = FnvOffsetBias * FnvPrime;
                hash = (hash ^ (obj?.Instance.GetType() ?? new object().GetType()).GetHashCode()) * FnvPrime;
                return hash ^ (obj?.PropertyExpression?.ToString() ?? string.Empty).GetHashCode();
            }
        }
    }
}
