/*
 * Returns a copy of a color with only its alpha replaced; the original is unchanged.
 */
using UnityEngine;

namespace ExtensionMethods
{
	public static class ColorExtensions
	{
		public static Color ModifiedAlpha(this Color color, float alpha)
		{
			Color newCol = color;
			newCol.a = alpha;
			return newCol;
		}
	}

}
