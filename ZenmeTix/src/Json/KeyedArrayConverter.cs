/*
 * Newtonsoft converter that writes a Dictionary<TKey, TValue> as a JSON array of objects, each
 * holding its key under a named property ("Id" unless another is given), and reads such an array
 * back into a dictionary. WriteJson turns each value into a JObject and puts the key in as its
 * first property; ReadJson walks the array one object at a time, takes the key out of it and
 * deserialises the whole object as the value, using the runtime type of DefaultValueFactory's
 * result when it returns one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenmeTix.Json
{
	public class KeyedArrayConverter<TKey, TValue> : JsonConverter
    {
        private const string defaultKeyAttribute = "Id";

        public KeyedArrayConverter() : this(keyAttribute: null, defaultValueFactory: null) {}

        public KeyedArrayConverter(string keyAttribute) : this(keyAttribute, defaultValueFactory: null) {}

        private Func<TValue> defaultDefaultValueFactory = () => default(TValue);

        public KeyedArrayConverter(string keyAttribute, Func<TValue> defaultValueFactory)
        {
            this.KeyAttribute = keyAttribute ?? defaultKeyAttribute;
            this.DefaultValueFactory = defaultValueFactory ?? this.defaultDefaultValueFactory;
        }

        public string KeyAttribute { get; set; }

        public Func<TValue> DefaultValueFactory { get; set; }

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// This first serialisation only checks the JSON shape; a value that does not serialise
			// as an object is written unchanged.
			var token = JToken.FromObject(value, serializer.WithoutConverters());
			var dictionary = value as Dictionary<TKey, TValue>;

			//we can't serialize as a keyed array unless the value serializes as an object. So if it doesn't just serialize normally
			if (token.Type != JTokenType.Object)
			{
				token.WriteTo(writer);
				return;
			}

			writer.WriteStartArray();

			foreach (var kvp in dictionary)
			{
				var item = JObject.FromObject(kvp.Value, serializer);
				// Putting the key first means key 5 with value {"Name":"a"} is written as
				// {"Id":5,"Name":"a"}.
				item.AddFirst(new JProperty(this.KeyAttribute, kvp.Key));
				item.WriteTo(writer);
			}

			writer.WriteEndArray();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}

			var keyFactoryDefault = default(TKey);
			// A non-null instance from the factory lets each value be deserialised as that runtime
			// type, such as a subtype; a null result falls back to TValue.
			var valueType = this.DefaultValueFactory()?.GetType() ?? typeof(TValue);
			var dictionary = new Dictionary<TKey, TValue>();

			// Moves from the StartArray token onto the first element.
			ReadAndAssert(reader);

			// The loop ends at the first token that is not an object, normally EndArray.
			while (reader.TokenType == JsonToken.StartObject)
			{
				var item = JToken.ReadFrom(reader) as JObject;
				if (item.TryGetValue(this.KeyAttribute, out var keyToken))
				{
					// Object keys are deserialised with the serializer's converters, other tokens
					// are converted directly; an item without the key property reuses the previous
					// item's key, or default(TKey) for the first item.
					keyFactoryDefault = keyToken.Type == JTokenType.Object
						? JsonConvert.DeserializeObject<TKey>(keyToken.ToString(), serializer.Converters.ToArray())
						: keyToken.Value<TKey>();
				}

                // The key property stays in the item text, so it also reaches the value's
                // deserialisation; a repeated key overwrites the earlier entry.
                dictionary[keyFactoryDefault] = (TValue)JsonConvert.DeserializeObject(item.ToString(), valueType, serializer.Settings(JsonSerializerExtensions.ShouldKeepConverters.Keep));

                // ReadFrom leaves the reader on the object's EndObject, so one Read moves on to
                // the next element.
                ReadAndAssert(reader);
            }

			return dictionary;
		}

		public override bool CanRead { get { return true; } }

		public override bool CanWrite { get { return true; } }

		public override bool CanConvert(Type objectType)
		{
			return (objectType == typeof(Dictionary<TKey, TValue>));
		}

		private static void ReadAndAssert(JsonReader reader)
		{
			if (!reader.Read())
			{
				throw new JsonSerializationException("Unexpected end when reading Dictionary.");
			}
		}
	}
}
