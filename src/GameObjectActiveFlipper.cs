/*
 * Mirrors a watched object's active state inversely onto a set of objects, acting only on update
 * ticks where that state differs from the one recorded at the end of the previous tick or in
 * Start.
 */
using UnityEngine;

public class GameObjectActiveFlipper : GenericDeterministicUpdateObject 
{
	public GameObject m_watchObject;
	public GameObject[] m_flipObjects;
	private bool m_statusLastFrame;

	public override bool DoFixedUpdate
	{
		get
		{
			return false;
		}
	}

	public override bool DoLateUpdate
	{
		get
		{
			return false;
		}
	}

	public override bool DoUpdate
	{
		get
		{
			return true;
		}
	}

	protected override void Start()
	{
		base.Start();
		this.m_statusLastFrame = this.m_watchObject.GetActive();
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();
		if (this.m_statusLastFrame != this.m_watchObject.GetActive())
		{
			GameObject[] flipObjects = this.m_flipObjects;
			for (int i = 0; i < flipObjects.Length; i++)
			{
				GameObject gameObject = flipObjects[i];
				// For example, when the watched object becomes active, every flip object is
				// deactivated.
				gameObject.SetActive(!this.m_watchObject.GetActive());
			}
		}
		this.m_statusLastFrame = this.m_watchObject.GetActive();
	}
}
