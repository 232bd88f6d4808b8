/*
 * Normalizes and outputs the length: (3,4,0) gives (0.6,0.8,0) with length 5; lengths not above
 * float.Epsilon give a zero vector.
 */
using UnityEngine;

namespace ExtensionMethods
{
	public static class Vector3Extensions
	{
		public static Vector3 Normalize(this Vector3 v, out float magnitude)
		{
			magnitude = v.magnitude;
			if (magnitude > float.Epsilon)
			{
				return v / magnitude;
			}
			else
			{
				return Vector3.zero;
			}
		}
	}
}
