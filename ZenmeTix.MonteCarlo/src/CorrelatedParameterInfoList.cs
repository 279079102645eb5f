/*
 * Holds an ordered list of correlated parameter entries with helpers to add, rename or repoint
 * them by path or by code name. Update first looks for a matching path, then for a matching code
 * name, and UpdateOrAdd appends only when neither is found. Equality compares entries pairwise in
 * list order.
 */
using System;
using System.Collections.Generic;
using ZenmeTix.Utility;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// A List of Correlated parameter information
    /// </summary>
    public class CorrelatedParameterInfoList :
        List<CorrelatedParameterInfo>,
        ICopiesByValue<CorrelatedParameterInfoList>
    {
        /// <summary>
        /// Add given path without a code name.  If another parameter has the same code name,
        /// they will overlap each other
        /// </summary>
        /// <param name="dataPath"></param>
        public void Add(DataPath dataPath)
        {
            // With no explicit name, the new entry's CodeName reads as the path text.
            Add(new CorrelatedParameterInfo(dataPath));
        }

        /// <summary>
        /// Add with codeName will ensure that a parameter will not overlap with another one having the same code name
        /// </summary>
        /// <param name="dataPath"></param>
        /// <param name="codeName"></param>
        public void Add(DataPath dataPath, string codeName)
        {
            Add(new CorrelatedParameterInfo(dataPath)
            {
                CodeName = codeName
            });
        }

        public bool Update(DataPath dataPath, string codeName)
        {
            // DataPath == compares the full text case-insensitively; only the first match is
            // renamed.
            CorrelatedParameterInfo paramMatch = Find(x => x.DataPath == dataPath);
            if (paramMatch != null)
            {
                paramMatch.CodeName = codeName;
                return true;
            }

            // Names compare case-insensitively and are read through the getter fallback, so
            // Update("x.Data.Other", "x.data.rate") matches an unnamed entry whose path is
            // "x.Data.Rate" and repoints it.
            CorrelatedParameterInfo codeMatch = Find(x => codeName.Equals(x.CodeName, StringComparison.InvariantCultureIgnoreCase));
            if (codeMatch != null)
            {
                codeMatch.DataPath = dataPath;
                return true;
            }

            return false;
        }

        public void UpdateOrAdd(DataPath dataPath, string codeName)
        {
            if (!Update(dataPath, codeName))
                Add(dataPath, codeName);
        }

        public void Fill(IEnumerable<CorrelatedParameterInfo> parameterInfos)
        {
            // Clearing first makes Fill replace the contents rather than append to them.
            Clear();
            AddRange(parameterInfos);
        }

        #region Copy Methods

        public CorrelatedParameterInfoList Copy()
        {
            var ret = new CorrelatedParameterInfoList();
            // The entries come from CopyAll, and the returned list is a separate instance from
            // this one.
            ret.AddRange(this.CopyAll());
            return ret;
        }

        #endregion

        #region Equality Methods

        public bool Equals(CorrelatedParameterInfoList other)
        {
            if (other is null) return false;
            // Lists of different length are unequal without inspecting entries; same-length lists
            // must match position by position, so order matters.
            if (other.Count != Count) return false;

            bool matchedAll = true;
            for (int i = 0; i < Count; i++)
            {
                matchedAll = this[i].Equals(other[i]) && matchedAll;
                if (!matchedAll) return false;
            }

            return matchedAll;
        }

        public override bool Equals(object obj)
        {
            return obj is CorrelatedParameterInfoList list && Equals(list);
        }

        public override int GetHashCode()
        {
            HashCodeHelper hashCodeHelper = HashCodeHelper.Initialize()
                .Hash(this);

            return hashCodeHelper.Value;
        }

        public static bool operator ==(CorrelatedParameterInfoList lhs, CorrelatedParameterInfoList rhs)
        {
            if (lhs is null || rhs is null) return Equals(lhs, rhs);
            return lhs.Equals(rhs);
        }

        public static bool operator !=(CorrelatedParameterInfoList lhs, CorrelatedParameterInfoList rhs)
        {
            return !(lhs == rhs);
        }

        #endregion
    }
}
