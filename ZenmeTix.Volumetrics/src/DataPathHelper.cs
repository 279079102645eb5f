/*
 * Builds and parses dot-separated data paths that address zones under the configurable Root.
 * To(zone) yields the base path Root.Zones[{uid}], and the other To overloads append property
 * names to it. The Get methods read a zone name, zone id, bracketed collection key or last segment
 * back out of a path. RemoveRoot strips the prefix that To adds.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Volumetrics.Models;
using ExpressionExtensions = ZenmeTix.Extensions.ExpressionExtensions;

namespace ZenmeTix.Volumetrics
{
    //  ReSharper disable InconsistentNaming
    public static class DataPathHelper
    {
        public static string To<TProp>(this IZone zone,
            Expression<Func<IZone, TProp>> propertyExpression)
        {
            var body = Reflection.Rewrite(propertyExpression);
            // The base zone path is passed as the prefix for the rewritten expression, and a null
            // result becomes an empty string.
            return body.ToSerializableString(To(zone)) ?? "";
        }

        public static string To(IZone zone)
        {
            // Doubled braces are literal, so a zone with Uid abc yields x.Data.Zones[{abc}], and a
            // null zone or Uid leaves empty braces.
            var pathFormat = "{0}.{1}[{{{2}}}]";
            var pathRoot = Root;
            var collectionName = "Zones";
            var zoneId = zone?.Uid;
            var dataPath = string.Format(pathFormat, pathRoot, collectionName, zoneId);
            return dataPath;
        }

        public static string To(IZone zone,
            string propertyName)
        {
            var dataPath = (To(zone) + "." + propertyName);
            return dataPath;
        }

        public static string To(this IZone zone,
            string property1,
            string property2)
        {
            return (To(zone) + "." + property1 + "." + property2);
        }

        public static string To(this IZone zone,
            string property1,
            string property2,
            string property3)
        {
            return (To(zone) + "." + property1 + "." + property2 + "." + property3);
        }

        public static string To(IZone zone,
            string property1,
            string property2,
            string property3,
            string property4)
        {
            return (To(zone) + "." + property1 + "." + property2 + "." + property3 + "." + property4);
        }

        public static string GetZoneName(string dataPath)
        {
            // Needs single quotes around the name; the match runs on the whole path, so a name
            // may contain dots. A path with no such zone gives null.
            var zoneRegExp = @"Zones\['(.*?)(?:'])";

            var expression = new Regex(zoneRegExp, RegexOptions.CultureInvariant | RegexOptions.Multiline);
            return expression.Matches(dataPath).OfType<Match>().Where(match => match.Success).Select(x => x.Groups[1].ToString()).FirstOrDefault();
        }

        public static Guid GetZoneId(this string dataPath)
        {
            var zoneRegExp = @"Zones\['?(.*?)'?]";

            // Only the first dot-separated segment that starts with Zones is searched, and
            // optional quotes inside the brackets are dropped. Guid.TryParse accepts the braced
            // form that To writes, and anything unparseable gives Guid.Empty.
            var split = dataPath.Split('.');
            var result0 = split.Where(x => x.StartsWith("Zones")).FirstOrDefault();

            var expression = new Regex(zoneRegExp, RegexOptions.CultureInvariant | RegexOptions.Multiline);
            var result1 = expression.Matches(result0).OfType<Match>().Where(match => match.Success).Select(x => x.Groups[1].ToString()).FirstOrDefault();

            Guid collectionId;
            if (Guid.TryParse(result1, out collectionId) == true)
            {
                return collectionId;
            }

            return Guid.Empty;
        }

        public static string GetCollectionId(string dataPath, string collectionName)
        {
            // The lazy capture stops at the first closing bracket after the collection name, and
            // only the first match is returned, or null if there is none.
            var zoneRegExp = "." + collectionName + @"\['?(.*?)'?]";

            var expression = new Regex(zoneRegExp, RegexOptions.CultureInvariant | RegexOptions.Multiline);
            return expression.Matches(dataPath).OfType<Match>().Where(match => match.Success).Select(x => x.Groups[1].ToString()).FirstOrDefault();
        }

        public static string GetPropertyName(string dataPath)
        {
            var split = dataPath.Split('.');
            // For x.Data.Zones[{id}].Height this returns Height.
            return split.LastOrDefault();
        }

        /// <summary>
        /// This field is public and writable, and both To and RemoveRoot read it, so a new value
        /// changes paths built or stripped afterwards.
        /// </summary>
        public static string Root = "x.Data";

        public static string RemoveRoot(string dataPath)
        {
            // Drops Root and the dot after it, so x.Data.Zones[{id}] becomes Zones[{id}]. A path
            // shorter than that prefix makes Remove throw.
            return dataPath.Remove(0, Root.Length + 1);
        }
    }
}
