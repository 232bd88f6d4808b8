/*
 * Reflection helpers: the element type of arrays or generic types, detection of IEnumerable<T>,
 * and a test for default values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ExtensionMethods
{
	public static class TypeExtensions
	{
		/// <summary>
		/// Arrays give their element type; other types give their first generic argument, so
		/// Dictionary&lt;string,int&gt; gives string; non-generic types give null.
		/// </summary>
		public static Type GetEnumeratedType(this Type type)
		{
			// Type is Array
			// short-circuit if you expect lots of arrays 
			Type elType = type.GetElementType();
			if (null != elType)
				return elType;
			
			// type is IEnumerable<T>;
			Type[] baseTypes = type.GetGenericArguments();
			if (baseTypes.Length > 0)
				return baseTypes[0];
			
			return null;
		}

		public static bool IsIEnumerable(this Type type)
		{
			return type.GetInterfaces().Any(
				t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>)
				);
		}

		/// <summary>
		/// True for null references, numeric zero and structs whose fields all hold defaults.
		/// </summary>
		public static bool IsDefault<T>(this T t)
		{
			return EqualityComparer<T>.Default.Equals(t, default(T));
		}
	}
}
