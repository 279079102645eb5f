using System.Linq;
using Newtonsoft.Json;

namespace ZenmeTix.Json
{
    /// <summary>
    /// An object whose concrete type is written to and read from JSON under a name of its own.
    /// </summary>
    public interface IVirtuallyTyped
    {
        string VirtualType { get; }
    }

    public static class JsonSerializerExtensions
    {
        public enum ShouldKeepConverters
        {
            No,
            Yes,
            Keep = Yes,
        }

        /// <summary>
        /// The settings the serializer works with, with or without its converters; null for a
        /// null serializer.
        /// </summary>
        public static JsonSerializerSettings Settings(this JsonSerializer serializer, ShouldKeepConverters keepConverters = ShouldKeepConverters.Yes)
        {
            if (serializer == null)
                return null;

            return new JsonSerializerSettings
            {
                CheckAdditionalContent = serializer.CheckAdditionalContent,
                ConstructorHandling = serializer.ConstructorHandling,
                Context = serializer.Context,
                ContractResolver = serializer.ContractResolver,
                Converters = keepConverters == ShouldKeepConverters.No ? new JsonConverter[0] : serializer.Converters.ToList(),
                Culture = serializer.Culture,
                DateFormatHandling = serializer.DateFormatHandling,
                DateFormatString = serializer.DateFormatString,
                DateParseHandling = serializer.DateParseHandling,
                DateTimeZoneHandling = serializer.DateTimeZoneHandling,
                DefaultValueHandling = serializer.DefaultValueHandling,
                EqualityComparer = serializer.EqualityComparer,
                FloatFormatHandling = serializer.FloatFormatHandling,
                FloatParseHandling = serializer.FloatParseHandling,
                Formatting = serializer.Formatting,
                MaxDepth = serializer.MaxDepth,
                MetadataPropertyHandling = serializer.MetadataPropertyHandling,
                MissingMemberHandling = serializer.MissingMemberHandling,
                NullValueHandling = serializer.NullValueHandling,
                ObjectCreationHandling = serializer.ObjectCreationHandling,
                PreserveReferencesHandling = serializer.PreserveReferencesHandling,
                ReferenceLoopHandling = serializer.ReferenceLoopHandling,
                SerializationBinder = serializer.SerializationBinder,
                StringEscapeHandling = serializer.StringEscapeHandling,
                TraceWriter = serializer.TraceWriter,
                TypeNameAssemblyFormatHandling = serializer.TypeNameAssemblyFormatHandling,
                TypeNameHandling = serializer.TypeNameHandling,
            };
        }

        /// <summary>
        /// A serializer like this one but without converters, e.g. to write a value the way it
        /// would be written if the calling converter were not there.
        /// </summary>
        public static JsonSerializer WithoutConverters(this JsonSerializer serializer)
        {
            return JsonSerializer.Create(serializer.Settings(ShouldKeepConverters.No));
        }
    }
}
