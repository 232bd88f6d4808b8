/*
 * Compares two matrices column by column, checking each column per component within the tolerance
 * through the Vector4 and float AlmostEquals extensions; a non-Matrix4x4 argument gives false.
 */
using UnityEngine;

namespace ExtensionMethods
{
	public static class Matrix4x4Extensions
	{
		public static bool AlmostEquals(this Matrix4x4 thisMatrix4x4, object other, float tolerance)
		{
			if (other is Matrix4x4)
			{
				Matrix4x4 val = (Matrix4x4) other;
				return thisMatrix4x4.GetColumn(0).AlmostEquals(val.GetColumn(0),tolerance)
					&& thisMatrix4x4.GetColumn(1).AlmostEquals(val.GetColumn(1),tolerance)
					&& thisMatrix4x4.GetColumn(2).AlmostEquals(val.GetColumn(2),tolerance)
					&& thisMatrix4x4.GetColumn(3).AlmostEquals(val.GetColumn(3),tolerance);
			}
			else
			{
				return false;
			}
		}
	}
}
