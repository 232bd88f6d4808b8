using UnityEngine;

namespace ExtensionMethods
{
	public static class QuaternionExtensions
	{
		/// <summary>
		/// Each component is compared alone, as Vector4Extensions.AlmostEquals does.
		/// </summary>
		public static bool AlmostEquals(this Quaternion thisQuaternion, object other, float tolerance)
		{
			// Anything not a Quaternion, null included, is never almost equal.
			if (other is Quaternion)
			{
				Quaternion val = (Quaternion)other;
				// q and -q are the same rotation but compare unequal here.
				return thisQuaternion.x.AlmostEquals(val.x, tolerance)
					&& thisQuaternion.y.AlmostEquals(val.y, tolerance)
					&& thisQuaternion.z.AlmostEquals(val.z, tolerance)
					&& thisQuaternion.w.AlmostEquals(val.w, tolerance);
			}
			return false;
		}
	}
}
