/*
 * Fixed-position camera that turns to face m_target. Start logs a clickable error when no target
 * is set. GetTargetPosition reports whether a target exists.
 */
using UnityEngine;

public class StaticTrackTargetCamera : CameraBase
{
	public GameObject m_target;

	protected override void Awake()
	{
		base.Awake();
		SetCamera(GetComponent<Camera>());
	}

	protected override void Start()
	{
		if (null == m_target)
		{
			Debug.LogError("Camera target has not been specified [click me]", this);
		}
		base.Start();
	}

	public override Vector3 GetPosition()
	{
		return base.transform.position;
	}

	public override Quaternion GetRotation()
	{
		// Recomputed on every call as the look direction from the camera to the target.
		return Quaternion.LookRotation((m_target.transform.position - base.transform.position).normalized);
	}

	public override GameObject GetTarget()
	{
		return m_target;
	}

	public override bool GetTargetPosition(out Vector3 pos)
	{
		// With no target it returns false and a zero position.
		pos = (m_target != null) ? m_target.transform.position : Vector3.zero;
		return m_target != null;
	}
}
