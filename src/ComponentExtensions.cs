using UnityEngine;

/// <summary>
/// Global, like the callers that do not import ExtensionMethods (NetView).
/// </summary>
public static class ComponentExtensions
{
	/// <summary>
	/// The path of the component's object (GameObjectPathExtensions.GetPath) followed by the
	/// component's type name, e.g. "|Screen|Title|UI_LocalisedText", for log messages.
	/// </summary>
	public static string GetComponentPath(this Component component, char separator = '|', bool rooted = true)
	{
		return component.gameObject.GetPath(separator, rooted) + separator + component.GetType().Name;
	}
}
