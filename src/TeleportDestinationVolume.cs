/*
 * Returns its own transform's position and rotation, and always reports success.
 */
using UnityEngine;

public class TeleportDestinationVolume : MonoBehaviour
{
	public bool GetSpawnPosition(out Vector3 position, out Quaternion rotation)
	{
		position = transform.position;
		rotation = transform.rotation;
		return true;
	}
}
