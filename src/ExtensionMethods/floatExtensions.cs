/*
 * Strict tolerance test: 1.0 against 1.05 within 0.1 is true, a difference equal to the tolerance
 * is false, and a non-float argument, even a boxed double, is false.
 */
using UnityEngine;

namespace ExtensionMethods
{
	public static class floatExtensions
	{
		public static bool AlmostEquals(this float thisFloat, object other, float tolerance)
		{
			if (other is float)
			{
				float val = (float)other;
				return Mathf.Abs(thisFloat - val) < tolerance;
			}
			else
			{
				return false;
			}
		}
	}
}
