/*
 * Newtonsoft converter for a family of types under T that records each object's concrete type in a
 * discriminator property ("$type" by default) and uses it on read to create the right instance.
 * Writing asks TypeValueGetter for the discriminator and then writes every readable, non-ignored,
 * non-null public property; reading loads the object, passes the discriminator string to
 * FactoryMethod and populates the returned instance from the same JSON. The constructors fill in
 * default factory and getter delegates for any that are not supplied.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenmeTix.Json
{
	public class VirtuallyTypedJsonConverter<T> : JsonConverter where T : class
	{
		public VirtuallyTypedJsonConverter() : this(typeAttribute: null, factoryMethod: null, typeValueGetter: null) { }

		public VirtuallyTypedJsonConverter(string typeAttribute) : this(typeAttribute, factoryMethod: null, typeValueGetter: null) { }

		public VirtuallyTypedJsonConverter(string typeAttribute, Func<string, T> factoryMethod) : this(typeAttribute, factoryMethod, typeValueGetter: null) { }

		private string defaultTypeAttribute = "$type";

		/// <summary>
		/// Treats the discriminator as a type name for Type.GetType and returns null if it does not
		/// resolve or is not assignable to T; Activator then needs a public parameterless
		/// constructor.
		/// </summary>
		private Func<string, T> defaultFactoryMethod = x =>
		{
			var type = Type.GetType(x);
			if (type == null || !typeof(T).IsAssignableFrom(type))
			{
				return null;
			}

			return (T)Activator.CreateInstance(type);
		};

		/// <summary>
		/// Looks for a public static field on the value's runtime type named after the type
		/// attribute and returns its string value, or null if there is none.
		/// </summary>
		private Func<string, T, string> defaultTypeValueGetter = (x, value) =>
		{
			var field = value.GetType().GetField(x, BindingFlags.Public | BindingFlags.Static);
			if (field != null)
			{
				return (string)field.GetValue(value);
			}

			return null;
		};

		public VirtuallyTypedJsonConverter(string typeAttribute, Func<string, T> factoryMethod, Func<string, T, string> typeValueGetter)
		{
			this.TypeAttribute = typeAttribute ?? this.defaultTypeAttribute;
			this.FactoryMethod = factoryMethod ?? this.defaultFactoryMethod;

			// Types implementing IVirtuallyTyped supply their own discriminator through
			// VirtualType unless a getter is passed in.
			if (typeValueGetter == null && typeof(IVirtuallyTyped).IsAssignableFrom(typeof(T)))
			{
				this.TypeValueGetter = (_, x) => ((IVirtuallyTyped)x).VirtualType;
			}
			else
			{
				this.TypeValueGetter = typeValueGetter ?? this.defaultTypeValueGetter;
			}
		}

		public string TypeAttribute { get; private set; }

		public Func<string, T> FactoryMethod { get; private set; }

		public Func<string, T, string> TypeValueGetter { get; private set; }

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var json = new JObject();
			// A null discriminator leaves the property out, and ReadJson throws on JSON without
			// it.
			var type = this.TypeValueGetter(this.TypeAttribute, (T)value);

			if (type != null)
			{
				json.Add(new JProperty(this.TypeAttribute, type));
			}

			// Attributes are matched by name, so any attribute called JsonIgnoreAttribute excludes
			// a property; values go through the full serializer, so converters for nested values
			// still apply.
			foreach (var property in value.GetType().GetProperties().Where(x => x.CanRead && !x.CustomAttributes.Any(a => a.AttributeType.Name == "JsonIgnoreAttribute")))
			{
				var prop = property.GetValue(value);
				if(prop != null)
				{
					json.Add(property.Name, JToken.FromObject(prop, serializer));
				}
			}

			json.WriteTo(writer);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			var j = JObject.Load(reader);
			if (j.TryGetValue(this.TypeAttribute, out var type))
			{
				// The discriminator token's string form goes to the factory; a null result means
				// no instance could be made.
				var result = this.FactoryMethod(type.ToString());
				if (result == null)
					throw new JsonSerializationException($"Could not create a new {objectType.Name}.");

				// Populate fills the instance the factory created instead of constructing one, so
				// the concrete type it chose is kept.
				serializer.Populate(j.CreateReader(), result);

				return result;
			}

			throw new JsonSerializationException($"{objectType.Name} does not have a virtual type. No object created.");
		}

		public override bool CanRead { get { return true; } }

		public override bool CanWrite { get { return true; } }

		public override bool CanConvert(Type objectType)
		{
			// T itself and every type assignable to it are handled.
			return (typeof(T).IsAssignableFrom(objectType));
		}
	}
}
