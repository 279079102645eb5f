/*
 * Serializes a DataPath as its full text in a JSON string and reads one back from a string token,
 * so a path round-trips as "x.Data.Rate" rather than as an object.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// Converts a data path to json serializeable string
    /// </summary>
    public class DataPathJsonConverter : JsonConverter
    {
        public override bool CanWrite => true;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var dataPath = value as DataPath;
            // A value that is not a DataPath writes nothing.
            if (dataPath == null)
                return;

            serializer.Serialize(writer, dataPath.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                return new DataPath((string)reader.Value);
            }
            // Any token other than a string reads as null.
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(DataPath).IsAssignableFrom(objectType);
        }
    }
}
