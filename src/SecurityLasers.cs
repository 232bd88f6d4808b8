/*
 * Runs a group of laser emitters that fire a TriggerCollider and score an event when a visible
 * player crosses any beam. The lasers switch off while this object's Health, or an optional second
 * Health, is stunned. Health change callbacks hide the emitters on a stun, DUOUpdate brings them
 * back once neither Health is stunned, and DUOLateUpdate casts every beam and reacts to hits.
 * Activation and deactivation are also reported to a SecurityLasersAudioGroup, which may be
 * assigned after OnEnable has run.
 */
using UnityEngine;

public class SecurityLasers : GenericDeterministicUpdateObject, IHealthListener
{
	public float m_maxLaserDistance = 10f;

	private const float m_minTimeToReactivate = 10f;

	public SecurityLaserEmitter[] m_emitters;

	private SecurityLasersAudioGroup m_audioGroup;

	/// <summary>
	/// Set when OnEnable runs before the audio group is assigned, so the AudioGroup setter can send
	/// the missed LaserActivated.
	/// </summary>
	private bool m_needToEnableAudioWhenGroupSet;

	public TriggerCollider m_trigger;

	/// <summary>
	/// Holds the previous frame's hit result, so scoring fires only on the frame a beam first
	/// becomes broken.
	/// </summary>
	private bool m_triggeredLastFrame;

	private PlayerScoreTracking m_playerScoreTracking;

	private Health m_health;

	public Health m_additionalHealthTarget;

	/// <summary>
	/// True from a stun until DUOUpdate restores the emitters. It stops a deactivation from being
	/// counted twice in the audio group.
	/// </summary>
	private bool m_wasStunned;

	private NetView m_netView;

	/// <summary>
	/// Static and shared by all lasers, so one scoring trip starts a cooldown for every laser in
	/// the level.
	/// </summary>
	private static float m_lastActivateTimeAnyLaser = 0f;

	void IHealthListener.HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint)
	{
		// Only stuns matter: damage or healing with zero stun time is ignored.
		if (!(stunTime > 0f))
		{
			return;
		}
		if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLaserTriggerTarget))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLaserTriggerTarget, "SecurityLasers.HealthChangedCallback: {0} : Disable Emitter - Health={1} m_wasStunned={2}", base.gameObject.name, m_health.Stunned(), m_wasStunned);
		}
		// A repeated stun during an active stun still hides the emitters and reschedules the
		// power-on sound. It does not decrement the group's active count again.
		bool wasAlreadyStunned = m_wasStunned;
		m_wasStunned = true;
		SecurityLaserEmitter[] emitters = m_emitters;
		foreach (SecurityLaserEmitter securityLaserEmitter in emitters)
		{
			securityLaserEmitter.gameObject.SetActive(false);
		}
		if (!(AudioGroup != null) || m_emitters.Length <= 0)
		{
			return;
		}
		if (!wasAlreadyStunned)
		{
			AudioGroup.LaserDeactivated();
		}
		// Asks for the power-on sound at the end of this stun, counted from now.
		AudioGroup.RequestPowerOnSoundInSeconds(this, stunTime);
	}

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
			return true;
		}
	}

	public override bool DoUpdate
	{
		get
		{
			return true;
		}
	}

	public SecurityLasersAudioGroup AudioGroup
	{
		get
		{
			return m_audioGroup;
		}
		set
		{
			m_audioGroup = value;
			// Sends the activation that OnEnable could not send while the group was unassigned.
			// Clearing the flag means it is sent only once.
			if (m_needToEnableAudioWhenGroupSet && m_audioGroup != null)
			{
				EnableAudio();
				m_needToEnableAudioWhenGroupSet = false;
			}
		}
	}

	protected override void Start()
	{
		base.Start();
		m_netView = GetComponent<NetView>();
		if (m_netView != null && m_netView.netViewID != 0)
		{
			if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLaserTriggerTarget))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLaserTriggerTarget, "SecurityLasers: {0} - NetView = {1} - ViewID = {2}", base.gameObject.ToString(), m_netView.ToString(), m_netView.netViewID);
			}
		}
		else
		{
			if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLaserTriggerTarget))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLaserTriggerTarget, "SecurityLasers: Failed to find NetView - {0}", base.gameObject.ToString());
			}
			Debug.LogErrorFormat("SecurityLasers: Failed to find NetView - {0}", base.gameObject.ToString());
		}
		if (m_trigger != null && m_trigger.Conditions.Count != 0)
		{
			Debug.LogError("Security Lasers attached to a trigger which has conditions. Please remove the conditions.", m_trigger);
		}
		m_playerScoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
		m_health = base.gameObject.GetComponent<Health>();
		if (m_health != null)
		{
			m_health.AddHealthChangeListener(this);
		}
		else
		{
			Debug.LogError("Error: Missing health component on Security Laser [CLICK ME]", base.gameObject);
		}
		if (m_additionalHealthTarget != null)
		{
			m_additionalHealthTarget.AddHealthChangeListener(this);
		}
	}

	protected override void OnDestroy()
	{
		if (m_health != null)
		{
			m_health.RemoveHealthChangeListener(this);
		}
		base.OnDestroy();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLaserTriggerTarget))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLaserTriggerTarget, "SecurityLasers.OnEnable: {0}", base.gameObject.name);
		}
		SecurityLaserEmitter[] emitters = m_emitters;
		foreach (SecurityLaserEmitter securityLaserEmitter in emitters)
		{
			securityLaserEmitter.Activate(m_maxLaserDistance);
		}
		if (AudioGroup != null)
		{
			EnableAudio();
		}
		else
		{
			m_needToEnableAudioWhenGroupSet = true;
		}
	}

	private void EnableAudio()
	{
		// A laser with no emitters is never counted, which matches the Length checks on every
		// deactivation path.
		if (m_emitters.Length <= 0)
		{
			return;
		}
		AudioGroup.LaserActivated();
	}

	protected override void OnDisable()
	{
		if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLaserTriggerTarget))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLaserTriggerTarget, "SecurityLasers.OnDisable: {0}", base.gameObject.name);
		}
		SecurityLaserEmitter[] emitters = m_emitters;
		foreach (SecurityLaserEmitter securityLaserEmitter in emitters)
		{
			securityLaserEmitter.Deactive();
		}
		if (AudioGroup != null && m_emitters.Length > 0)
		{
			AudioGroup.LaserDeactivated();
		}
		// Clears any pending activation, so a group assigned while this laser is disabled does not
		// count it.
		m_needToEnableAudioWhenGroupSet = false;
		base.OnDisable();
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();
		// Restores the emitters only after a stun has been seen and both Health components have
		// recovered.
		if (m_wasStunned && !m_health.Stunned() && (m_additionalHealthTarget == null || (m_additionalHealthTarget != null && !m_additionalHealthTarget.Stunned())))
		{
			if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLaserTriggerTarget))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLaserTriggerTarget, "SecurityLasers.Update: {0} : Enable Emitter - Health={1} m_wasStunned={2}", base.gameObject.name, m_health.Stunned(), m_wasStunned);
			}
			SecurityLaserEmitter[] emitters = m_emitters;
			foreach (SecurityLaserEmitter securityLaserEmitter in emitters)
			{
				securityLaserEmitter.gameObject.SetActive(true);
			}
			if (AudioGroup != null && m_emitters.Length > 0)
			{
				AudioGroup.LaserActivated();
			}
			m_wasStunned = false;
		}
	}

	public override void DUOLateUpdate()
	{
		base.DUOLateUpdate();
		// Stunned lasers neither emit nor fire the trigger.
		if (m_health.Stunned() || (m_additionalHealthTarget != null && m_additionalHealthTarget.Stunned()))
		{
			return;
		}
		bool flag = false;
		SecurityLaserEmitter[] emitters = m_emitters;
		foreach (SecurityLaserEmitter securityLaserEmitter in emitters)
		{
			// Every emitter is cast even after one hits, so each line's end point is updated this
			// frame.
			flag |= securityLaserEmitter.EmitLaser();
		}
		if (flag && m_trigger != null)
		{
			if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLaserTriggerTarget))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLaserTriggerTarget, "SecurityLasers.LateUpdate: {0} : Force Trigger - Health={1} m_wasStunned={2}", base.gameObject.name, m_health.Stunned(), m_wasStunned);
			}
			m_trigger.ForceActivate();
		}
		// Scores only on a new trip, and only more than 10 seconds after any laser last scored,
		// timed from level load. Example: a trip at 8 s scores nothing, while one at 12 s scores
		// and blocks further scoring until after 22 s.
		if (flag && !m_triggeredLastFrame && Time.timeSinceLevelLoad > m_lastActivateTimeAnyLaser + 10f)
		{
			m_playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.LasersTriggered, -1, false);
			StatEventSystem.ReportStat(StatsEvent.LasersTriggered);
			m_lastActivateTimeAnyLaser = Time.timeSinceLevelLoad;
			if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLaserTriggerTarget))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLaserTriggerTarget, "SecurityLasers.LateUpdate: {0} : Setup Timer - triggered={1} m_lastActivateTimeAnyLaser={2}", base.gameObject.name, flag, m_lastActivateTimeAnyLaser);
			}
		}
		m_triggeredLastFrame = flag;
	}
}
