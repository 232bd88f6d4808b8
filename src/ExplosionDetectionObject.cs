using UnityEngine;

/// <summary>
/// Marks a collider whose detection device (camera, laser) explosions can affect.
/// </summary>
public class ExplosionDetectionObject : MonoBehaviour
{
	public GameObject m_DetectionObject;
}
