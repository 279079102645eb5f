/*
 * Json.NET writes the wrapper with BsonDataWriter, and reading builds the matching closed wrapper
 * type at run time before returning its Value. Both directions fall back to default serializer
 * settings when none are given.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace ZenmeTix.Json
{
    /// <summary>
    /// BSON encoding of single values. A BSON document must be an object, so the value is kept in
    /// a one-member wrapper.
    /// </summary>
    public static class BsonExtensions
    {
        private sealed class Wrapper<T>
        {
            public T Value { get; set; }
        }

        public static byte[] ToBson<T>(this T value, JsonSerializerSettings settings = null)
        {
            var serializer = JsonSerializer.Create(settings ?? new JsonSerializerSettings());
            using (var stream = new MemoryStream())
            using (var writer = new BsonDataWriter(stream))
            {
                serializer.Serialize(writer, new Wrapper<T> { Value = value });
                // Flushing before ToArray ensures any buffered bytes are in the stream.
                writer.Flush();
                return stream.ToArray();
            }
        }

        internal static T FromBson<T>(byte[] bytes, JsonSerializerSettings settings = null)
        {
            // Null bytes give null, and unboxing null into a non-nullable value type throws.
            return (T)FromBson(bytes, typeof(T), settings);
        }

        internal static object FromBson(byte[] bytes, Type type, JsonSerializerSettings settings = null)
        {
            if (bytes == null) return null;
            var serializer = JsonSerializer.Create(settings ?? new JsonSerializerSettings());
            using (var stream = new MemoryStream(bytes))
            using (var reader = new BsonDataReader(stream))
            {
                // A null type falls back to object.
                var wrapperType = typeof(Wrapper<>).MakeGenericType(type ?? typeof(object));
                var wrapper = serializer.Deserialize(reader, wrapperType);
                // Value is read by reflection because the wrapper type is only known at run time.
                return wrapperType.GetProperty(nameof(Wrapper<object>.Value)).GetValue(wrapper);
            }
        }
    }
}
