/*
 * Builds a standalone JsonSerializerSettings that mirrors a configured JsonSerializer, for code
 * that takes settings rather than a serializer. Files passes the result, built from the app
 * serializer, into TryLoadFromDisk when reading results archives. Converters are copied first
 * unless the caller asks to drop them, then each handling, format, culture and resolver option is
 * assigned one by one.
 */
using ZenmeTix;
using ZenmeTix.Volumetrics;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Json;
using Newtonsoft.Json;
using System.Linq;
using System.Runtime.Serialization;
using SC = System.ComponentModel;
using ZenmeTix.Helpers;
using JEx = ZenmeTix.Json.JsonSerializerExtensions;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Modernizer
{
    /// <summary>
    /// Extensions to the <see cref="JsonSerializer"/> class.
    /// </summary>
    public static partial class Helpers
    {
        /// <summary>
        /// Copies the settings from the source onto a new instance of
        /// <see cref="JsonSerializerSettings"/>.
        /// </summary>
        /// <param name="source">
        /// The serializer object that the settings will be copied from.
        /// </param>
        /// <returns>
        /// The copied settings as a new instance of
        /// <see cref="JsonSerializerSettings"/>.
        /// </returns>
        public static JsonSerializerSettings MCSerializerSettings(
            this JsonSerializer source,
            JEx.ShouldKeepConverters shouldKeep = JEx.ShouldKeepConverters.Yes
            )
        {
            Ensure.ArgumentNotNull(source, (nameof(source)));

            var returnValue = new JsonSerializerSettings();

            // With any ShouldKeepConverters value other than Yes, or a source with no converters,
            // the new settings keep their own empty converter list.
            if (shouldKeep == JEx.ShouldKeepConverters.Yes
                && source.Converters != null
                && source.Converters.Count > 0)
            {
                for (var i = 0; i < source.Converters.Count; i++)
                {
                    // Inserting at the same index keeps the source order, which matters because
                    // Json.NET uses the first converter that can handle a type; the converter
                    // objects themselves are shared, not cloned.
                    returnValue.Converters.Insert(i, source.Converters[i]);
                }
            }

            returnValue.TypeNameHandling =
                source.TypeNameHandling;
            returnValue.MetadataPropertyHandling =
                source.MetadataPropertyHandling;
            returnValue.TypeNameAssemblyFormatHandling =
                source.TypeNameAssemblyFormatHandling;
            returnValue.PreserveReferencesHandling =
                source.PreserveReferencesHandling;
            returnValue.ReferenceLoopHandling =
                source.ReferenceLoopHandling;
            returnValue.MissingMemberHandling =
                source.MissingMemberHandling;
            returnValue.ObjectCreationHandling =
                source.ObjectCreationHandling;
            returnValue.NullValueHandling =
                source.NullValueHandling;
            returnValue.DefaultValueHandling =
                source.DefaultValueHandling;
            returnValue.ConstructorHandling =
                source.ConstructorHandling;
            returnValue.Context =
                source.Context;
            // The contract resolver is assigned by reference, so the copy and the source share the
            // same resolver instance.
            returnValue.ContractResolver =
                source.ContractResolver;
            if (returnValue.ReferenceResolverProvider != null)
            {
                returnValue.ReferenceResolverProvider = returnValue.ReferenceResolverProvider;
            }
            returnValue.TraceWriter =
                source.TraceWriter;
            returnValue.SerializationBinder =
                source.SerializationBinder;
            returnValue.Formatting =
                source.Formatting;
            returnValue.DateFormatHandling =
                source.DateFormatHandling;
            returnValue.DateTimeZoneHandling =
                source.DateTimeZoneHandling;
            returnValue.DateParseHandling =
                source.DateParseHandling;
            returnValue.DateFormatString =
                source.DateFormatString;
            returnValue.FloatFormatHandling =
                source.FloatFormatHandling;
            returnValue.FloatParseHandling =
                source.FloatParseHandling;
            returnValue.StringEscapeHandling =
                source.StringEscapeHandling;
            returnValue.Culture =
                source.Culture;
            returnValue.MaxDepth =
                source.MaxDepth;

            // Value-typed options are fixed at copy time, so later changes to the source
            // serializer do not reach the returned settings.
            return returnValue;
        }
    }
}
