using UnityEngine;

public static class TextureScale
{
	/// <summary>
	/// Resizes the texture in place to width x height, each new pixel sampled bilinearly from the
	/// old ones.
	/// </summary>
	public static void Bilinear(Texture2D texture, int width, int height)
	{
		int oldWidth = texture.width;
		int oldHeight = texture.height;
		Color[] source = texture.GetPixels();
		Color[] result = new Color[width * height];
		// Maps the first and last new pixel onto the first and last old one, e.g. 4 wide to 7 wide
		// gives a ratio of 0.5. A new size of 1 samples only column or row 0.
		float xRatio = (width > 1) ? (oldWidth - 1) / (float)(width - 1) : 0.0f;
		float yRatio = (height > 1) ? (oldHeight - 1) / (float)(height - 1) : 0.0f;
		for (int y = 0; y < height; y++)
		{
			float sy = y * yRatio;
			int y0 = Mathf.Min((int)sy, oldHeight - 1);
			int y1 = Mathf.Min(y0 + 1, oldHeight - 1);
			for (int x = 0; x < width; x++)
			{
				float sx = x * xRatio;
				int x0 = Mathf.Min((int)sx, oldWidth - 1);
				int x1 = Mathf.Min(x0 + 1, oldWidth - 1);
				Color bottom = Color.Lerp(source[(y0 * oldWidth) + x0], source[(y0 * oldWidth) + x1], sx - x0);
				Color top = Color.Lerp(source[(y1 * oldWidth) + x0], source[(y1 * oldWidth) + x1], sx - x0);
				result[(y * width) + x] = Color.Lerp(bottom, top, sy - y0);
			}
		}
		// Resize leaves the texture's contents undefined, so the pixels are read first and written
		// back after.
		texture.Resize(width, height);
		texture.SetPixels(result);
		texture.Apply();
	}
}
