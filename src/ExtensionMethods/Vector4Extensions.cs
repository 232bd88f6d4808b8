/*
 * Compares two Vector4s one component at a time with the float AlmostEquals check; every component
 * must differ by less than the tolerance, and a non-Vector4 argument gives false.
 */
using UnityEngine;

namespace ExtensionMethods
{
	public static class Vector4Extensions
	{
		public static bool AlmostEquals(this Vector4 thisVector4, object other, float tolerance)
		{
			if (other is Vector4)
			{
				Vector4 val = (Vector4) other;
				return thisVector4.x.AlmostEquals(val.x, tolerance) 
					&& thisVector4.y.AlmostEquals(val.y, tolerance) 
					&& thisVector4.z.AlmostEquals(val.z, tolerance) 
					&& thisVector4.w.AlmostEquals(val.w, tolerance);
			}
			else
			{
				return false;
			}
		}
	}
}
