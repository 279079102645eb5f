using System;
using Newtonsoft.Json;

namespace ZenmeTix.Json
{
   /// <summary>
   /// Reads JSON written for an interface into the concrete type <typeparamref name="T"/>. Writing
   /// is left to the serializer's default handling.
   /// </summary>
   public class ConcreteImplConverter<T> : JsonConverter where T : new()
   {
      public override bool CanConvert(Type objectType) => objectType.IsAssignableFrom(typeof(T));

      public override bool CanWrite => false;

      public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
      {
         if (reader.TokenType == JsonToken.Null)
         {
            return null;
         }

         var target = existingValue is T existing ? existing : new T();
         serializer.Populate(reader, target);
         return target;
      }

      public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
      {
         throw new NotSupportedException();
      }
   }
}
