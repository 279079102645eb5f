/*
 * Holds the display and formatting data for one parameter, and bases equality on CodeName alone.
 * The hash is also built from CodeName, so equal values always hash alike and the struct can serve
 * as a dictionary or set key. The == and != operators use the same Equals, and a shared NotFound
 * value is the result of failed lookups.
 */
using System;

using ZenmeTix.Utility;

namespace ZenmeTix.Wpf
{
    public partial struct ParameterInfo : IParameterInfo, IEquatable<ParameterInfo>
    {
        public string CodeName { get; }

        public string DisplayName { get; }

        public string ShortDisplayName { get; }

        public string Description { get; }

        public string DataPathPattern { get; }

        public string NumberFormat { get; }

        public UnitOfMeasurement UnitOfMeasurement { get; }

        public bool Equals(ParameterInfo other)
        {
            // Identity rests on CodeName alone. Two infos with the same CodeName compare equal
            // even if their other fields differ. A default struct has a null CodeName, which
            // compares equal only to another null CodeName.
            return string.Equals(other.CodeName, CodeName);
        }

        public override bool Equals(object obj)
        {
            // Only a boxed ParameterInfo can match, so another IParameterInfo implementation with
            // the same CodeName still compares unequal.
            if(obj is ParameterInfo)
            {
                return Equals((ParameterInfo)obj);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return HashCodeHelper.Initialize()
                                 .Hash(CodeName)
                                 .Value;
        }

        public static bool operator ==(ParameterInfo lhs, ParameterInfo rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(ParameterInfo lhs, ParameterInfo rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// ParameterService.TryGetInfo returns this sentinel together with false when neither the
        /// name lookup nor the pattern lookup finds a parameter.
        /// </summary>
        public static ParameterInfo NotFound = new ParameterInfo("***NOT FOUND***",
                                                                 "***NOT FOUND***",
                                                                 "???",
                                                                 "Parameter Info was not found",
                                                                 "***NOT FOUND***",
                                                                 null,
                                                                 null);
    }
}
