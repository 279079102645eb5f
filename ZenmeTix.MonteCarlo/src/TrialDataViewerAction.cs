/*
 * Describes what a trial data viewer last did and how many trials it counted at each stage, as a
 * value type with full value equality.
 */
using System;

namespace ZenmeTix.MonteCarlo
{
    public enum TrialDataViewerAction
    {
        /// <summary>
        /// None is 0, so default(TrialDataViewerAction) is None. The remaining members take
        /// consecutive values in declaration order, so inserting one shifts every later value.
        /// </summary>
        None = 0,
        Undefined,
        Refreshed,
        Filtered,
        Sorted,
        Enabled,
        Disabled,
        // from TrialDataViewerAction.EarlierVersion.cs: each step as an in-progress and completed pair
        Initialized,
        PreFiltering,
        PreFiltered,
        Ranking,
        Ranked,
        Filtering,
    }

    public struct TrialDataViewerStateInfo : IEquatable<TrialDataViewerStateInfo>
    {
        public TrialDataViewerAction Action;
        public int OriginalTrialCount;
        public int UnfilteredTrialCount;
        public int FilteredTrialCount;

        /// <summary>
        /// Undefined with -1 counts marks an unset state. This differs from
        /// default(TrialDataViewerStateInfo), which is None with zero counts, so the two are not
        /// equal.
        /// </summary>
        public static TrialDataViewerStateInfo Default
        {
            get
            {
                return new TrialDataViewerStateInfo(
                    TrialDataViewerAction.Undefined,
                    -1,
                    -1,
                    -1);
            }
        }

        public TrialDataViewerStateInfo(
            TrialDataViewerAction action,
            int originalTrialCount,
            int unfilteredTrialCount,
            int filteredTrialCount)
        {
            Action = action;
            OriginalTrialCount = originalTrialCount;
            UnfilteredTrialCount = unfilteredTrialCount;
            FilteredTrialCount = filteredTrialCount;
        }

        /// <summary>
        /// All four fields must match. object.Equals boxes each pair and compares the boxed values.
        /// </summary>
        public bool Equals(TrialDataViewerStateInfo other)
        {
            return object.Equals(other.Action, Action)
                && object.Equals(other.OriginalTrialCount, OriginalTrialCount)
                && object.Equals(other.UnfilteredTrialCount, UnfilteredTrialCount)
                && object.Equals(other.FilteredTrialCount, FilteredTrialCount);
        }

        public override bool Equals(object obj)
        {
            if (obj is TrialDataViewerStateInfo)
            {
                var other = (TrialDataViewerStateInfo)obj;
                return Equals(other);
            }

            return false;
        }

        /// <summary>
        /// Hashes the same four fields that Equals compares, in field order, so equal values give
        /// equal hashes. The fields are public and mutable, so a value changed after use as a key
        /// hashes differently.
        /// </summary>
        public override int GetHashCode()
        {
            var code = Utility.HashCodeHelper.Initialize();
            {
                code = code.Hash(Action);
                code = code.Hash(OriginalTrialCount);
                code = code.Hash(UnfilteredTrialCount);
                code = code.Hash(FilteredTrialCount);
            }
            return code.Value;
        }

        public static bool operator ==(TrialDataViewerStateInfo lhs, TrialDataViewerStateInfo rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(TrialDataViewerStateInfo lhs, TrialDataViewerStateInfo rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Prints the action and the three counts; for example, Filtered with 100, 80 and 20 gives
        /// "Filtered 100/80/20".
        /// </summary>
        public override string ToString()
        {
            return Action.ToString() + string.Format(" {0}/{1}/{2}", OriginalTrialCount, UnfilteredTrialCount, FilteredTrialCount);
        }
    }
}
