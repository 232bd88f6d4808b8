using UnityEngine;
using UnityEngine.Events;

public class Doozer : LateOrderedUpdateObject
{
	// We're pretty limiting...just an OnEnable, OnDisable and OnSnooze
	public override uint updateOrderIndex { get { return 0u; } }
	public override bool DoFixedUpdate { get { return false; } }
	public override bool DoLateUpdate { get { return false; } }
	/// <summary>
	/// An update is only requested when a snooze event exists with a positive time; a zero or
	/// negative time logs a warning and never fires.
	/// </summary>
	public override bool DoUpdate { get { return ShouldSnooze(); } }

	public UnityEvent m_DoozeOnEnable;
	public UnityEvent m_DoozeOnDisable;
	public UnityEvent m_DoozeOnSnooze;
	public float	  m_snoozeTime;
	public bool		  m_runSnoozeWhilePaused;

	private float	m_startTime;
	private bool	m_snoozed;

	/// <summary>
	/// Called from DoUpdate, so it runs again on every update-list rebuild and can repeat the
	/// warning.
	/// </summary>
	private bool ShouldSnooze()
	{
		if ((m_DoozeOnSnooze != null) && (m_DoozeOnSnooze.GetPersistentEventCount () > 0))
		{
			if (m_snoozeTime > 0.0f)
			{
				return true;
			}
			else
			{
				// Moving this to the editor (i.e. reset button) breaks play in editor mode
				Debug.LogWarning ("Snoozing with a time of zero, please fix me [click me]", this);
			}
		}
		return false;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// We do this first to allow whatever (typically bool and enable/disables) before other shizzle
		// is cleaned up
		if(null != m_DoozeOnEnable)
		{
			m_DoozeOnEnable.Invoke();
		}

		// Just record the current time
		m_startTime = m_runSnoozeWhilePaused ? Time.realtimeSinceStartup : Time.timeSinceLevelLoad;
		// Each enable re-arms the snooze, so it fires once per enable.
		m_snoozed	= false;
	}


	protected override void OnDisable()
	{
		// We do this first to allow whatever (typically bool and enable/disables) before other shizzle
		// is setup
		if(null != m_DoozeOnDisable)
		{
			m_DoozeOnDisable.Invoke();
		}
		// Base disable runs after the event, so listeners still see this object registered.
		base.OnDisable();
	}

	public override void DUOUpdate ()
	{
		base.DUOUpdate ();
		if (!m_snoozed)
		{
			float curTime = m_runSnoozeWhilePaused ? Time.realtimeSinceStartup : Time.timeSinceLevelLoad;
			if (curTime >= (m_startTime + m_snoozeTime))
			{
				m_DoozeOnSnooze.Invoke ();
				// Latch set so the snooze fires only once until the next OnEnable.
				m_snoozed = true;
			}
		}
	}
}
