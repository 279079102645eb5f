/*
 * Pairs a DataPath with an optional display code name and an active flag, with value equality,
 * hashing and copying over all three. CodeName falls back to the path text when no name is set, so
 * every entry has a usable name to show.
 */
using System;
using Newtonsoft.Json;
using ZenmeTix.Utility;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// This class associates a DataPath with a CodeName, this is useful since the DataPath can theoretically
    /// be long and unruly. The codename can then be used to refer to the corresponding DataPath in
    /// various dialogs.
    /// </summary>
    [JsonObject]
    public class CorrelatedParameterInfo : ICopiesByValue<CorrelatedParameterInfo>, IEquatable<CorrelatedParameterInfo>
    {
        private string _CodeName;

        /// <summary>
        /// The emptiness check runs on the path's text through DataPath's implicit string
        /// conversion; new entries start active.
        /// </summary>
        public CorrelatedParameterInfo(DataPath dataPath)
        {
            if (string.IsNullOrEmpty(dataPath))
                throw new ArgumentNullException(nameof(dataPath));
            DataPath = dataPath;
            IsActive = true;
        }

        [JsonProperty]
        public string CodeName
        {
            get
            {
                // Blank or whitespace names fall back to the path, e.g. an unset name with path
                // "x.Data.Rate" reads back as "x.Data.Rate".
                if (!string.IsNullOrWhiteSpace(_CodeName))
                    return _CodeName;

                return DataPath.ToString();
            }
            set
            {
                _CodeName = value;
            }
        }

        [JsonProperty]
        public DataPath DataPath { get; set; }

        [JsonProperty]
        public bool IsActive { get; internal set; }

        public CorrelatedParameterInfo Copy()
        {
            // Copy reads CodeName through the getter, so an unnamed source yields a copy whose
            // name is explicitly set to the path text; the two still compare equal.
            return new CorrelatedParameterInfo(DataPath.Copy())
            {
                CodeName = CodeName,
                IsActive = IsActive
            };
        }

        #region Equality Methods

        public bool Equals(CorrelatedParameterInfo other)
        {
            if (other is null) return false;

            // Paths compare case-insensitively through DataPath.Equals, while code names compare
            // case-sensitively as strings, both after the getter's fallback.
            return Equals(other.DataPath, DataPath) &&
                Equals(other.CodeName, CodeName) &&
                Equals(other.IsActive, IsActive);
        }

        public override bool Equals(object obj)
        {
            return obj is CorrelatedParameterInfo other && Equals(other);
        }

        public override int GetHashCode()
        {
            HashCodeHelper hash = HashCodeHelper.Initialize()
                .Hash(DataPath)
                .Hash(CodeName)
                .Hash(IsActive);

            return hash.Value;
        }

        public static bool operator ==(CorrelatedParameterInfo lhs, CorrelatedParameterInfo rhs)
        {
            // With a null side, static object.Equals is true only when both are null.
            if (lhs is null || rhs is null) return Equals(lhs, rhs);
            return lhs.Equals(rhs);
        }

        public static bool operator !=(CorrelatedParameterInfo lhs, CorrelatedParameterInfo rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            // E.g. "Rate | x.Data.Rate | is NOT active" for an inactive entry.
            return $"{CodeName} | {DataPath} | is{(IsActive ? "" : " NOT")} active";
        }

        #endregion
    }
}
