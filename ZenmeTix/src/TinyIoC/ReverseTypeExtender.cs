namespace ZenmeTix.TinyIoC {
    using System;
    using System.Reflection;

    /// <summary>
    /// Extension methods that mirror Type properties, so callers can write type.IsClass() as a
    /// method call. Inside each body the member is read without parentheses, which binds to the
    /// property and not back to the extension, so there is no recursion. A null type throws
    /// NullReferenceException from the property read.
    /// </summary>
    static class ReverseTypeExtender {
        /// <summary>
        /// Represents whether the class is a class.
        /// </summary>
        ///
        /// <param name="type"> The  Type to act upon. </param>
        public static bool IsClass(this Type type) {
            return type.IsClass;
        }

        /// <summary>
        /// Represents whether the class is an abstract class.
        /// </summary>
        ///
        /// <param name="type"> The  Type to act upon. </param>
        public static bool IsAbstract(this Type type) {
            return type.IsAbstract;
        }

        /// <summary>
        /// Represents whether the class is an interface.
        /// </summary>
        ///
        /// <param name="type"> The  Type to act upon. </param>
        public static bool IsInterface(this Type type) {
            return type.IsInterface;
        }

        /// <summary>
        /// Represents whether the class is a primitive dataType.
        /// </summary>
        ///
        /// <param name="type"> The  Type to act upon. </param>
        public static bool IsPrimitive(this Type type) {
            return type.IsPrimitive;
        }

        /// <summary>
        /// Represents whether the class value type is a primitive dataType.
        /// </summary>
        ///
        /// <param name="type"> The  Type to act upon. </param>
        public static bool IsValueType(this Type type) {
            return type.IsValueType;
        }

        /// <summary>
        /// Represents whether the class is a generic type.
        /// </summary>
        ///
        /// <param name="type"> The  Type to act upon. </param>
        public static bool IsGenericType(this Type type) {
            return type.IsGenericType;
        }

        /// <summary>
        /// Represents whether the class is a generic parameter.
        /// </summary>
        ///
        /// <param name="type"> The  Type to act upon. </param>
        public static bool IsGenericParameter(this Type type) {
            // For an open parameter such as the T in List<T>, this is true while IsGenericType is
            // false.
            return type.IsGenericParameter;
        }

        /// <summary>
        /// Represents whether the class is a generic type definition.
        /// </summary>
        ///
        /// <param name="type"> The  Type to act upon. </param>
        public static bool IsGenericTypeDefinition(this Type type) {
            return type.IsGenericTypeDefinition;
        }

        /// <summary>
        /// Represents the class base type.
        /// </summary>
        ///
        /// <param name="type"> The  Type to act upon. </param>
        public static Type BaseType(this Type type) {
            // Null for System.Object and for interfaces, so callers walking up the hierarchy must
            // stop on null.
            return type.BaseType;
        }

        /// <summary>
        /// Represents the class assembly.
        /// </summary>
        ///
        /// <param name="type"> The  Type to act upon. </param>
        public static Assembly Assembly(this Type type) {
            return type.Assembly;
        }
    }
}
