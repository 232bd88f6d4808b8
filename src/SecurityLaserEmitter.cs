/*
 * Draws one laser beam with a two-point LineRenderer and reports whether it currently hits a
 * visible player. Activate fixes the start point at the emitter's current position and shows the
 * line. Each EmitLaser call raycasts forward to place the end point, and Deactive hides the line.
 */
using UnityEngine;

public class SecurityLaserEmitter : MonoBehaviour
{
	private float m_maxLaserDistance;

	private LineRenderer m_lineRenderer;

	private RaycastHit[] hits = new RaycastHit[10];

	private void Awake()
	{
		m_lineRenderer = base.gameObject.GetComponent<LineRenderer>();
		m_lineRenderer.SetVertexCount(2);
	}

	public void Activate(float maxLaserDistance)
	{
		m_maxLaserDistance = maxLaserDistance;
		if (!m_lineRenderer)
		{
			m_lineRenderer = base.gameObject.GetComponent<LineRenderer>();
		}
		m_lineRenderer.SetPosition(0, base.transform.position);
		m_lineRenderer.enabled = true;
	}

	public void Deactive()
	{
		m_lineRenderer.enabled = false;
	}

	public bool EmitLaser()
	{
		bool result = false;
		RaycastHit hitInfo;
		if (Physics.Raycast(base.transform.position, base.transform.forward, out hitInfo, m_maxLaserDistance, -5, QueryTriggerInteraction.Ignore))
		{
			m_lineRenderer.SetPosition(1, hitInfo.point);
			if (ColliderRegistry<MovingEntity>.ColliderIsRegistered(hitInfo.collider))
			{
				PlayerControl player = MovingEntity.GetPlayer(hitInfo.collider.gameObject);
				if (player != null)
				{
					// Players with gear invisibility are not detected. The beam's end is moved to
					// the first hit along the ray that is not their collider, so the beam appears
					// to pass through them.
					result = !player.GearInvisibilityActive;
					if (!result)
					{
						PhysicsHelper.RaycastAllInOrder(base.transform.position, base.transform.forward, m_maxLaserDistance, hits, false, -5, QueryTriggerInteraction.UseGlobal);
						for (int i = 0; i < hits.Length; i++)
						{
							if (hits[i].collider != hitInfo.collider)
							{
								m_lineRenderer.SetPosition(1, hits[i].point);
								break;
							}
						}
					}
				}
			}
		}
		else
		{
			Debug.LogWarning("Looks like this laser is not projecting far enough[ click me ]", this);
		}
		return result;
	}
}
