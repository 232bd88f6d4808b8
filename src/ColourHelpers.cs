using UnityEngine;

public static class ColourHelpers
{
	/// <summary>
	/// A colour from 0xRRGGBBAA.
	/// </summary>
	public static Color ConvertColourFromHex(uint rgba)
	{
		return new Color(((rgba >> 24) & 0xFF) / 255.0f, ((rgba >> 16) & 0xFF) / 255.0f, ((rgba >> 8) & 0xFF) / 255.0f, (rgba & 0xFF) / 255.0f);
	}
}
