using UnityEngine;

namespace ExtensionMethods
{
	/// <summary>
	/// Finds components by an interface they implement rather than by component type.
	/// </summary>
	public static class GameObjectExtensions
	{
		/// <summary>
		/// The first component on the object that implements T, or null.
		/// </summary>
		public static T GetInterface<T>(this GameObject go) where T : class
		{
			return go.GetComponent(typeof(T)) as T;
		}

		public static T[] GetInterfaces<T>(this GameObject go) where T : class
		{
			return go.GetComponents<T>();
		}

		/// <summary>
		/// Searches the object and its children, depth first; inactive objects only when asked.
		/// </summary>
		public static T GetInterfaceInChildren<T>(this GameObject go, bool includeInactive) where T : class
		{
			return go.GetComponentInChildren(typeof(T), includeInactive) as T;
		}

		public static T[] GetInterfacesInChildren<T>(this GameObject go, bool includeInactive = false) where T : class
		{
			return go.GetComponentsInChildren<T>(includeInactive);
		}
	}
}
