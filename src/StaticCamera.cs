/*
 * Camera that reports its own transform as its position and rotation and has no target.
 */
using UnityEngine;

public class StaticCamera : CameraBase
{
	protected override void Awake()
	{
		base.Awake();
		SetCamera(GetComponent<Camera>());
	}

	public override Vector3 GetPosition()
	{
		return base.transform.position;
	}

	public override Quaternion GetRotation()
	{
		return base.transform.rotation;
	}

	public override GameObject GetTarget()
	{
		return null;
	}

	/// <summary>
	/// Returns false with a zero position to show there is no target.
	/// </summary>
	public override bool GetTargetPosition(out Vector3 pos)
	{
		pos = Vector3.zero;
		return false;
	}
}
