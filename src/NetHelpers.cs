using UnityEngine;

/// <summary>
/// Network helpers: scene objects instantiated with agreed view ids, ownership requests, and name
/// hashes that are the same on every machine (sent in RPCs to pick out an object by name).
/// </summary>
public static class NetHelpers
{
	/// <summary>
	/// Instantiates prefab locally; every client does the same with the same sceneViewID, so the
	/// copies' net views share their ids (sceneViewID, sceneViewID+1, ...).
	/// </summary>
	public static GameObject Instantiate(int sceneViewID, Object prefab, Vector3 position, Quaternion rotation)
	{
		GameObject go = Object.Instantiate(prefab, position, rotation) as GameObject;
		if (go != null)
		{
			SetNetViewID(go, sceneViewID);
		}
		return go;
	}

	public static void SetNetViewID(GameObject go, int firstViewID)
	{
		NetView[] netViews = go.GetComponentsInChildren<NetView>(true);
		for (int i = 0; i < netViews.Length; i++)
		{
			netViews[i].netViewID = firstViewID + i;
		}
	}

	public static void SetNetViewIDs(GameObject go, int[] viewIDs)
	{
		NetView[] netViews = go.GetComponentsInChildren<NetView>(true);
		for (int i = 0; i < netViews.Length && i < viewIDs.Length; i++)
		{
			netViews[i].netViewID = viewIDs[i];
		}
	}

	public static void RequestOwnership(GameObject go)
	{
		NetView[] netViews = go.GetComponentsInChildren<NetView>(true);
		for (int i = 0; i < netViews.Length; i++)
		{
			netViews[i].RequestOwnership();
		}
	}

	/// <summary>
	/// FNV-1a over the name's characters: unlike string.GetHashCode, the same in every process.
	/// </summary>
	public static int GetNameHash(string name)
	{
		unchecked
		{
			uint hash = 2166136261;
			if (name != null)
			{
				for (int i = 0; i < name.Length; i++)
				{
					hash = (hash ^ name[i]) * 16777619;
				}
			}
			return (int)hash;
		}
	}

	public static bool HashMatchesName(string name, int hash)
	{
		return GetNameHash(name) == hash;
	}
}
