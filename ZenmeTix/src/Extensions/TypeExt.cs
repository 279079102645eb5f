/*
 * Finds public instance properties by reflection, including those declared on inherited
 * interfaces, which GetProperty and GetProperties do not return for an interface type even with
 * FlattenHierarchy. For classes the reflection call is made directly; for interfaces a
 * breadth-first walk visits the interface and each interface it inherits exactly once, querying
 * each in turn.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using ZenmeTix.Helpers;

namespace ZenmeTix.Extensions {
	public static class TypeExt {
		public static PropertyInfo GetPublicProperty(this Type type, string propertyName, params Type[] parameterTypes)
		{
			Ensure.ArgumentNotNull(type, nameof(type));
			Ensure.ArgumentNotNullOrEmpty(propertyName, nameof(propertyName));

			if(!type.IsInterface) return type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy, Type.DefaultBinder, null, parameterTypes, null);

			// processed stops an interface reached through several inheritance paths from being
			// queued twice; the queue gives breadth-first order.
			IList<Type> processed = new List<Type> { type };
			Queue<Type> unprocessed = new Queue<Type>();
			unprocessed.Enqueue(type);

			for(; unprocessed.Count > 0;) {
				var next = unprocessed.Dequeue();

				foreach(var iface in next.GetInterfaces())
					if(!processed.Contains(iface)) {
						processed.Add(iface);
						unprocessed.Enqueue(iface);
					}

				// Returns the first match in visiting order, so the queried interface is checked
				// before anything it inherits and null comes back only when no visited interface
				// has the property.
				var result = next.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy, Type.DefaultBinder, null, parameterTypes, null);
				if(result != null)
					return result;
			}

			return null;
		}

		public static PropertyInfo[] GetPublicProperties(this Type type)
		{
			Ensure.ArgumentNotNull(type, nameof(type));

			if(!type.IsInterface)
				return type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);

			IList<PropertyInfo> allProperties = new List<PropertyInfo>();
			IList<Type> processed = new List<Type> { type };
			Queue<Type> unprocessed = new Queue<Type>();
			unprocessed.Enqueue(type);

			for(; unprocessed.Count > 0;) {
				var next = unprocessed.Dequeue();

				foreach(var iface in next.GetInterfaces())
					if(!processed.Contains(iface)) {
						processed.Add(iface);
						unprocessed.Enqueue(iface);
					}

				var result = next.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
				// Properties not yet collected are inserted at the front, so those from
				// later-visited interfaces come first in the result; Contains compares
				// PropertyInfo objects, so same-named properties from different interfaces are
				// both kept.
				allProperties.InsertRange(0, result.Where(x => !allProperties.Contains(x)).ToArray());
			}

			return allProperties.ToArray();
		}
	}
}
