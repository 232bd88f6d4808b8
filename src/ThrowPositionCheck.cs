using UnityEngine;

/// <summary>
/// On the throwing hand while a throw is under way: the position is restricted when something
/// solid lies between the thrower's body and the hand, so the throw would start inside a wall.
/// </summary>
public class ThrowPositionCheck : MonoBehaviour
{
	public bool m_PositionRestricted;

	private MovingEntity m_owner;

	private void OnEnable()
	{
		m_PositionRestricted = false;
		if (m_owner == null)
		{
			m_owner = GetComponentInParent<MovingEntity>();
		}
	}

	private void LateUpdate()
	{
		if (m_owner == null)
		{
			return;
		}
		Vector3 body = new Vector3(m_owner.transform.position.x, transform.position.y, m_owner.transform.position.z);
		Vector3 toHand = transform.position - body;
		RaycastHit hit;
		m_PositionRestricted |= toHand.sqrMagnitude > 0f && Physics.Raycast(body, toHand, out hit, toHand.magnitude, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
	}
}
