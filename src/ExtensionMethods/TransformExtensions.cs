using UnityEngine;

namespace ExtensionMethods
{
	public static class TransformExtensions
	{
		/// <summary>
		/// The T on the child found by name (a path such as "Arm/Hand" works too), or null.
		/// </summary>
		public static T Find<T>(this Transform transform, string name) where T : Component
		{
			Transform child = transform.Find(name);
			return (child != null) ? child.GetComponent<T>() : null;
		}
	}
}
