/*
 * Serializes a tracked property as the string form of its expression, and rebuilds it from that
 * string against one fixed object supplied at construction.
 */
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenmeTix.Helpers;
using static ZenmeTix.Extensions.ExpressionExtensions;

namespace ZenmeTix.MonteCarlo
{
    public class TrackedPropertyJsonConverter<T> : JsonConverter
        where T : class
    {
        public TrackedPropertyJsonConverter(T instance)
        {
            Ensure.ArgumentNotNull(instance, nameof(instance));
            Instance = instance;
        }

        public T Instance { get; }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var property = value as ITrackedProperty;
            if (property == null)
            {
                // Values that are not tracked properties cause nothing to be written.
                return;
            }

            var expressionString = property.PropertyExpression.ToSerializableString("x");
            writer.WriteValue(expressionString);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // The token must be a string. The expression is parsed for T, and every property read
            // by this converter is bound to the same Instance.
            var value = JToken.Load(reader).Value<string>();

            return TrackedProperty.Create<T>(
                Instance,
                Reflection.ExpressionFromString<T>(Instance, value));
        }

        /// <summary>
        /// Claims any type that implements ITrackedProperty, including interfaces.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(ITrackedProperty).IsAssignableFrom(objectType);
        }
    }
}
