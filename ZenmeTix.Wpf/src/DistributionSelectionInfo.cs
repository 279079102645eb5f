/*
 * Represents one selectable distribution type for a picker: a display label, the virtual type key
 * that identifies it, and optional mapping data. Its identity is the key alone. The struct pairs
 * the previous and the new selection for change notifications.
 */
using ZenmeTix.MonteCarlo;
using ReactiveUI;
using System;

namespace ZenmeTix.Wpf
{
    public class DistributionSelectionInfo : ReactiveObject
    {
        public DistributionSelectionInfo(string displayName, string virtualType)
        {
            this.DisplayName = displayName;
            this.VirtualType = virtualType;
        }

        public string DisplayName { get; }
        public string VirtualType { get; }
        public IDistributionMapping Mapping { get; set; }

        /// <summary>
        /// True once Mapping is assigned; ToString then appends "(data)" with no space, e.g.
        /// "Triangular(data)".
        /// </summary>
        public bool HasData => Mapping != null;

        public string HasDataIndicator
        {
            get
            {
                if (HasData)
                    return "(data)";

                return string.Empty;
            }
        }

        public override string ToString()
        {
            return $"{DisplayName}{HasDataIndicator}";
        }

        /// <summary>
        /// Only VirtualType is compared, so two instances with different labels or mappings are
        /// equal; GetHashCode uses the same key to stay consistent with this.
        /// </summary>
        public bool Equals(DistributionSelectionInfo other)
        {
            if (other is null)
            {
                return false;
            }

            return other.VirtualType == this.VirtualType;
        }

        public override bool Equals(object obj) => Equals(obj as DistributionSelectionInfo);

        public override int GetHashCode() => this.VirtualType.GetHashCode();

        public static bool operator ==(DistributionSelectionInfo lhs, DistributionSelectionInfo rhs)
        {
            // When a side is null, Object.Equals gives true only when both sides are null.
            if (lhs is null || rhs is null)
            {
                return Object.Equals(lhs, rhs);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(DistributionSelectionInfo lhs, DistributionSelectionInfo rhs) => !(lhs == rhs);
    }

    public struct DistributionSelectionInfoChangeEventArgs
    {
        public DistributionSelectionInfoChangeEventArgs(DistributionSelectionInfo oldInfo, DistributionSelectionInfo newInfo)
        {
            OldInfo = oldInfo;
            NewInfo = newInfo;
        }

        public DistributionSelectionInfo OldInfo { get; }
        public DistributionSelectionInfo NewInfo { get; }
    }
}
