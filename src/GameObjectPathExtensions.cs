using System.Text;
using UnityEngine;

/// <summary>
/// Global, like their callers, which do not import ExtensionMethods.
/// </summary>
public static class GameObjectPathExtensions
{
	public static bool GetActive(this GameObject gameObject)
	{
		return gameObject.activeSelf;
	}

	/// <summary>
	/// The names from the root object down to this one joined by separator, e.g. "Level|Door|Frame";
	/// rooted puts a separator first, as in "/Level/Door/Frame" (the form GameObject.Find takes).
	/// </summary>
	public static string GetPath(this GameObject gameObject, char separator = '/', bool rooted = true)
	{
		StringBuilder path = new StringBuilder(gameObject.name);
		for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
		{
			path.Insert(0, separator).Insert(0, parent.gameObject.name);
		}
		if (rooted)
		{
			path.Insert(0, separator);
		}
		return path.ToString();
	}
}
