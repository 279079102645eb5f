/*
 * Parses a dotted path string of the form protocol:path?query into its parts and keeps the
 * original text as its identity. Construction, Replace and the string conversion all run through
 * buildFromString, which fills Protocol, Query, QueryDetails, PropertyName and Path. Equality and
 * hashing use only the full text, ignoring case, while the converters and comparers in this
 * namespace build on that text and on the parsed parts.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace ZenmeTix.MonteCarlo
{
    [TypeConverter(typeof(DataPathConverter))]
    [DebuggerDisplay("{_fullPath}")]
    public class DataPath : IEquatable<DataPath>, ICopiesByValue<DataPath>
    {
        /// <summary>
        /// Each access builds a new instance from DefaultRoot.
        /// </summary>
        public static DataPath Default { get { return new DataPath(DefaultRoot); } }
        public static string DefaultRoot = "x.Data";
        /// <summary>
        /// These separators are mutable statics, so changing one alters how every later path is
        /// parsed and split.
        /// </summary>
        public static char ProtocolSeparator = ':';
        public static char PathSeparator = '.';
        public static char QuerySeparator = '?';
        public static char IndexPrefix = '[';
        public static char IndexPostfix = ']';

        private string _fullPath = string.Empty;
        private string _pathWithoutProtocolOrQuery = string.Empty;

        /// <summary>
        /// This is the protocol defined by the DataPath. The default DataPath does not
        /// have a protocol, so this will be string.Empty;
        /// </summary>
        [JsonIgnore]
        public string Protocol { get; private set; } = string.Empty;

        /// <summary>
        /// The query (without the '?' prefix) defined by the DataPath. If there is no query
        /// this will be string.Empty.
        /// </summary>
        [JsonIgnore]
        public string Query { get; private set; } = string.Empty;

        [JsonIgnore]
        public Dictionary<string, string> QueryDetails { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Constructor which defaults to Default (root) when empty string is supplied
        /// </summary>
        /// <param name="dataPath"></param>
        public DataPath(string dataPath)
        {
            // Null, empty or whitespace text yields the default root path.
            if (string.IsNullOrWhiteSpace(dataPath))
                buildFromString(Default);
            else
                buildFromString(dataPath);
        }

        [JsonIgnore]
        public string PropertyName { get; private set; }

        [JsonIgnore]
        public string Path { get; private set; }

        private void buildFromString(string dataPath)
        {
            // Worked example: "db:x.Data.Items[2].Rate?unit=m" gives Protocol "db", Query
            // "unit=m", path part "x.Data.Items[2].Rate", PropertyName "Rate" and Path
            // "x.Data.Items[2]".
            _fullPath = dataPath;
            _pathWithoutProtocolOrQuery = _fullPath;

            if (_fullPath.Contains(ProtocolSeparator.ToString()))
            {
                // Only the first ':' separates the protocol; any later ':' stays in the path part.
                Protocol = _fullPath.Substring(0, _fullPath.IndexOf(ProtocolSeparator));
                _pathWithoutProtocolOrQuery = _pathWithoutProtocolOrQuery
                    .Substring(_fullPath.IndexOf(ProtocolSeparator) + 1);
            }

            if (_pathWithoutProtocolOrQuery.Contains(QuerySeparator.ToString()))
            {
                // The first '?' after the protocol starts the query; everything after it, further
                // '?' included, is query text.
                Query = _pathWithoutProtocolOrQuery.Substring(
                    _pathWithoutProtocolOrQuery.IndexOf(QuerySeparator) + 1);

                _pathWithoutProtocolOrQuery = _pathWithoutProtocolOrQuery
                    .Substring(0, _pathWithoutProtocolOrQuery.IndexOf(QuerySeparator));

                fillQueryDetails();
            }

            // Without any '.', LastIndexOf returns -1, so PropertyName is the whole path part and
            // Path becomes empty through the Math.Max clamp.
            PropertyName = _pathWithoutProtocolOrQuery
                .Substring(_pathWithoutProtocolOrQuery.LastIndexOf(PathSeparator) + 1);

            Path = _pathWithoutProtocolOrQuery.Substring(
                0,
                Math.Max(0, _pathWithoutProtocolOrQuery.LastIndexOf(PathSeparator)));
        }

        public static implicit operator DataPath(Expression propertyExpression)
        {
            return new DataPath(propertyExpression.ToSerializableString());
        }

        public static implicit operator DataPath(string dataPath)
        {
            return new DataPath(dataPath);
        }

        public static implicit operator string(DataPath dataPath)
        {
            return dataPath.ToString();
        }

        public override string ToString()
        {
            return _fullPath;
        }

        #region Equality Methods

        public bool Equals(DataPath other)
        {
            if (other is null)
                return false;

            // Compares the whole text including protocol and query, ignoring case, so "X.DATA"
            // equals "x.Data".
            return string.Equals(other._fullPath, _fullPath, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is DataPath dataPath && Equals(dataPath);
        }

        public override int GetHashCode()
        {
            // Hashing with the same case-insensitive comparer keeps equal paths on equal hash
            // codes.
            HashCodeHelper hash = HashCodeHelper.Initialize()
                .Hash(StringComparer.InvariantCultureIgnoreCase.GetHashCode(_fullPath));

            return hash.Value;
        }

        public static bool operator ==(DataPath lhs, DataPath rhs)
        {
            // Static object.Equals handles null operands: two nulls are equal, one null is not.
            return Equals(lhs, rhs);
        }

        public static bool operator !=(DataPath lhs, DataPath rhs)
        {
            return !(lhs == rhs);
        }

        #endregion

        #region ICopyByValue Methods

        public DataPath Copy()
        {
            return new DataPath(_fullPath);
        }

        #endregion

        public bool IsNullOrEmpty()
        {
            return string.IsNullOrWhiteSpace(_fullPath);
        }

        public string[] Split()
        {
            // Splits only the path part, e.g. ["x","Data","Items[2]","Rate"] for the example
            // above.
            return _pathWithoutProtocolOrQuery.Split(PathSeparator);
        }

        public bool Contains(string needle)
        {
            // Case-sensitive substring search over the full text, protocol and query included.
            return ToString().Contains(needle);
        }

        public DataPath Replace(string oldValue, string newValue)
        {
            // Changes this instance in place and returns it, so any holder of the same object,
            // including a dictionary using it as a key, sees the new text.
            buildFromString(_fullPath.Replace(oldValue, newValue));
            return this;
        }

        public DataPath SubPath(int start)
        {
            // Offsets count in the full text, protocol included; e.g. "x.Data.Rate" from 2 gives
            // "Data.Rate".
            return (DataPath)_fullPath.Substring(start);
        }

        public DataPath SubPath(int start, int length)
        {
            return (DataPath)_fullPath.Substring(start, length);
        }

        #region Private Methods

        private Dictionary<string, string> fillQueryDetails()
        {
            // This code is adapted from System.Web.HttpUtility and it is not using Uri for parsing 
            // in order to avoid unnecessary URL escaping and/or other parsing artifacts

            string qsRaw = Query;
            int length = qsRaw?.Length ?? 0;
            // Each pass reads one '&'-separated segment; the outer loop's increment then steps
            // past the '&'.
            for (int i = 0; i < length; i++)
            {
                int start = i;
                int equalSignAt = -1;
                while (i < length)
                {
                    char c = qsRaw[i];
                    if (c == '=')
                    {
                        // Only the first '=' splits name from value, so "a=b=c" gives name "a" and
                        // value "b=c".
                        if (equalSignAt < 0)
                            equalSignAt = i;
                    }
                    else if (c == '&')
                    {
                        break;
                    }
                    i += 1;
                }

                string name = null;
                string value;
                if (equalSignAt >= 0)
                {
                    name = qsRaw.Substring(start, (equalSignAt - start));
                    value = qsRaw.Substring(equalSignAt + 1, (i - equalSignAt) - 1);
                }
                else
                {
                    value = qsRaw.Substring(start, (i - start));
                }

                // Segments without '=' are stored under the empty key, and a repeated name keeps
                // its last value; e.g. "unit=m&flag&unit=s" gives {"unit":"s","":"flag"}.
                QueryDetails[name ?? string.Empty] = value;
            }

            return QueryDetails;
        }

        #endregion
    }
}
