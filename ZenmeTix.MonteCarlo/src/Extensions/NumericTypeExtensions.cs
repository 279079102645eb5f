/*
 * Reports whether a type, or the type inside a nullable, is one of the built-in numeric types,
 * judged by its type code.
 */
using System;

namespace ZenmeTix.Extensions
{
    public static class NumericTypeExtensions
    {
        /// <summary>
        /// True for the built-in integral and floating point types and decimal, and for nullable
        /// forms of them.
        /// </summary>
        public static bool IsNumeric(this Type type)
        {
            if (type == null) return false;
            // Nullable forms are unwrapped first, so int? counts as numeric.
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Enums are rejected explicitly, because GetTypeCode returns the code of their
            // underlying integral type.
            if (type.IsEnum) return false;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                // Char, Boolean, String, DateTime and object codes all fall through to false.
                default:
                    return false;
            }
        }
    }
}
