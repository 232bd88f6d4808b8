using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class AlertZone : MonoBehaviour
{
	public enum ZoneType
	{
		Neutral = 0,
		Alert = 1
	}

	public ZoneType m_ZoneType;

	#region DEBUG
	public bool m_HideAllDebug = false;
	public bool m_HideColourDebug = false;
	public bool m_HideWireframeDebug = false;
	#endregion

	#region REFERENCES
	Rigidbody m_Rigidbody;
	#endregion

	#region UNITY_FUNCTIONS

	void Awake()
	{
		m_Rigidbody = GetComponent<Rigidbody>();

		if (m_Rigidbody == null)
		{
			m_Rigidbody = gameObject.AddComponent<Rigidbody>();
			Debug.LogWarning("There is no rigidbody attached to this alert zone, its most likely an old zone. Please add a rigidbody", gameObject);
		}

		m_Rigidbody.isKinematic = true;
		m_Rigidbody.useGravity = false;
	}

	#if DEVELOPMENT_BUILD || UNITY_EDITOR
	void OnDrawGizmos()
	{
		if (!m_HideAllDebug)
		{
			if (!m_HideColourDebug)
			{
				Color alphaCol = new Color();

				if (m_ZoneType == ZoneType.Neutral)
				{
					alphaCol = new Color(0.0f, 1.0f, 0.0f, 0.5f);
				}
				else if (m_ZoneType == ZoneType.Alert)
				{
					alphaCol = new Color(1.0f, 0.0f, 0.0f, 0.5f);
				}

				Gizmos.color = alphaCol;

				Gizmos.DrawCube(transform.position, (transform).GetComponent<Collider>().bounds.size);
			}

			if (!m_HideWireframeDebug)
			{
				Gizmos.color = Color.black;

				Gizmos.DrawWireCube(transform.position, (transform).GetComponent<Collider>().bounds.size);
			}
		}
	}
	#endif
	#endregion
}
